// Stand-in for UnityEngine.AndroidJavaClass and AndroidJavaObject: there is no Java side, so every call answers a blank value (an empty object, zero, null).
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        protected readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        static T Blank<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject("java.lang.Object");
            }
            return default(T);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Debug.Log("AndroidJavaObject.Call " + className + "." + methodName);
            return Blank<T>();
        }

        public T Get<T>(string fieldName)
        {
            return Blank<T>();
        }

        public T GetStatic<T>(string fieldName)
        {
            return Blank<T>();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
