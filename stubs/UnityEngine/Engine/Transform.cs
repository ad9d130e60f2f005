// Stand-in for UnityEngine.Transform: the hierarchy with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 position
        {
            get { return m_parent is null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent is null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { m_localRotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 lossyScale
        {
            // This multiplies the scales per axis and ignores any parent rotation, unlike Unity,
            // whose lossyScale takes a rotated parent into account.
            get { return m_parent is null ? m_localScale : Mul(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!(t.m_parent is null))
                {
                    t = t.m_parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Vector3 x = TransformVector(Vector3.right);
                Vector3 y = TransformVector(Vector3.up);
                Vector3 z = TransformVector(Vector3.forward);
                Vector3 p = position;
                Matrix4x4 m = Matrix4x4.identity;
                m.m00 = x.x; m.m10 = x.y; m.m20 = x.z;
                m.m01 = y.x; m.m11 = y.y; m.m21 = y.z;
                m.m02 = z.x; m.m12 = z.y; m.m22 = z.z;
                m.m03 = p.x; m.m13 = p.y; m.m23 = p.z;
                return m;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent) || isDestroyed)
            {
                return;
            }
            if (!(parent is null) && (parent.isDestroyed || parent.IsChildOf(this)))
            {
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = m_gameObject.activeInHierarchy;
            if (!(m_parent is null))
            {
                m_parent.children.Remove(this);
            }
            m_parent = parent;
            if (!(parent is null))
            {
                parent.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = parent is null ? Vector3.one : parent.lossyScale;
                m_localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            bool nowActive = m_gameObject.activeInHierarchy;
            if (wasActive != nowActive)
            {
                SceneRuntime.PropagateActive(m_gameObject, nowActive);
            }
        }

        public Transform GetChild(int index)
        {
            // A placeholder stands for a prefab or scene object: the children it is asked for are made blank.
            while (m_gameObject.isPlaceholder && index >= children.Count)
            {
                Placeholders.NewChild("Child" + children.Count, m_gameObject);
            }
            if (index < 0 || index >= children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return children[index];
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (c.m_gameObject.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next is null)
                {
                    if (!t.m_gameObject.isPlaceholder)
                    {
                        return null;
                    }
                    // A placeholder stands for a prefab or scene object: the child it is asked for is made blank.
                    next = Placeholders.NewChild(part, t.m_gameObject).m_transform;
                }
                t = next;
            }
            return t;
        }

        public Transform FindChild(string n)
        {
            return Find(n);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; !(t is null); t = t.m_parent)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
            }
            return false;
        }



        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, unlike Unity, which reorders it among the
            // scene's root objects.
            if (m_parent is null)
            {
                return;
            }
            List<Transform> list = m_parent.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_localPosition + m_localRotation * Mul(m_localScale, position);
            return m_parent is null ? p : m_parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_parent is null ? position : m_parent.InverseTransformPoint(position);
            Vector3 q = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
            return new Vector3(Div(q.x, m_localScale.x), Div(q.y, m_localScale.y), Div(q.z, m_localScale.z));
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = m_localRotation * Mul(m_localScale, vector);
            return m_parent is null ? v : m_parent.TransformVector(v);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 p = m_parent is null ? vector : m_parent.InverseTransformVector(vector);
            Vector3 q = Quaternion.Inverse(m_localRotation) * p;
            return new Vector3(Div(q.x, m_localScale.x), Div(q.y, m_localScale.y), Div(q.z, m_localScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public void Translate(Vector3 translation)
        {
            position = position + TransformDirection(translation);
        }

        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z));
        }

        public void Rotate(Vector3 eulers)
        {
            m_localRotation = m_localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }

        /// <summary>
        /// This iterates a copy of the children, so children added or removed during a loop do not
        /// show in it, unlike Unity, whose enumerator reads the live child list by index.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        internal override void CopyEngineState(Component source, Func<object, object> remap)
        {
            Transform s = (Transform)source;
            m_localPosition = s.m_localPosition;
            m_localRotation = s.m_localRotation;
            m_localScale = s.m_localScale;
        }

        internal static Vector3 Mul(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }


    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
