// Stand-in for UnityEngine.JsonUtility: JSON by the engine's rules (public and [SerializeField] fields, not properties; [Serializable] nested types, arrays, List<T>, enums as numbers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly JsonSerializerOptions compact = Build(false);
        static readonly JsonSerializerOptions pretty = Build(true);

        static JsonSerializerOptions Build(bool indented)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(FieldsOnly);
            return new JsonSerializerOptions
            {
                TypeInfoResolver = resolver,
                WriteIndented = indented,
                NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            if (t.IsArray)
            {
                Type e = t.GetElementType();
                return t.GetArrayRank() == 1 && !e.IsArray && IsSerializableType(e);
            }
            if (t.IsGenericType)
            {
                if (t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    Type e = t.GetGenericArguments()[0];
                    return !e.IsArray && IsSerializableType(e);
                }
                return false;
            }
            if (t.Assembly == typeof(Object).Assembly && t.IsValueType)
            {
                return true;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            info.Properties.Clear();
            if (info.CreateObject == null && !info.Type.IsValueType && !info.Type.IsAbstract)
            {
                Type type = info.Type;
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                info.CreateObject = () => ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
            }
            List<Type> chain = new List<Type>();
            for (Type t = info.Type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            HashSet<string> names = new HashSet<string>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                    {
                        continue;
                    }
                    if (!IsSerializableType(f.FieldType) || !names.Add(f.Name))
                    {
                        continue;
                    }
                    FieldInfo field = f;
                    JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = obj => WriteValue(field, field.GetValue(obj));
                    p.Set = (obj, value) => field.SetValue(obj, value);
                    info.Properties.Add(p);
                }
            }
        }

        // The engine writes an empty string or list where a field holds none.
        static object WriteValue(FieldInfo f, object value)
        {
            if (value != null)
            {
                return value;
            }
            Type t = f.FieldType;
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(t);
            }
            // A null field of any other type, such as a [Serializable] class, is written as JSON
            // null here; Unity never writes null for such a field but an object with default
            // values.
            return null;
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            // A top-level array is written here as a JSON array, where Unity gives "{}" for it.
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            // Types derived from Object are created here like any other type; Unity's FromJson
            // throws for them.
            return JsonSerializer.Deserialize(json, type, compact);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException(nameof(objectToOverwrite));
            }
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            JsonTypeInfo info = compact.GetTypeInfo(objectToOverwrite.GetType());
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                foreach (JsonProperty prop in doc.RootElement.EnumerateObject())
                {
                    foreach (JsonPropertyInfo p in info.Properties)
                    {
                        if (p.Name == prop.Name)
                        {
                            p.Set(objectToOverwrite, prop.Value.Deserialize(p.PropertyType, compact));
                            break;
                        }
                    }
                }
            }
        }
    }
}
