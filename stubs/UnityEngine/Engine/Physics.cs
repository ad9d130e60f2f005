// Stand-in for UnityEngine.Physics, RaycastHit and the colliders: rays are tested against the enabled colliders of active objects.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // The nearest distance along the ray at which it enters this collider, or false.
        internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            return IntersectBox(ray, Vector3.zero, Vector3.one, out distance, out normal);
        }

        // Tests a box given in this object's local space (so rotation and scale apply).
        internal bool IntersectBox(Ray ray, Vector3 center, Vector3 size, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(ray.origin);
            Vector3 d = t.InverseTransformVector(ray.direction);
            float[] ori = { o.x - center.x, o.y - center.y, o.z - center.z };
            float[] dir = { d.x, d.y, d.z };
            float[] half = { Math.Abs(size.x) * 0.5f, Math.Abs(size.y) * 0.5f, Math.Abs(size.z) * 0.5f };
            float tmin = float.NegativeInfinity;
            float tmax = float.PositiveInfinity;
            int axis = 0;
            float sign = -1f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-9f)
                {
                    if (ori[i] < -half[i] || ori[i] > half[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-half[i] - ori[i]) / dir[i];
                float t2 = (half[i] - ori[i]) / dir[i];
                float s = -Math.Sign(dir[i]);
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }
                if (t1 > tmin)
                {
                    tmin = t1;
                    axis = i;
                    sign = s;
                }
                tmax = Math.Min(tmax, t2);
            }
            if (tmax < Math.Max(tmin, 0f))
            {
                return false;
            }
            // A ray starting inside the box has a negative tmin, so its exit point at tmax counts
            // as the hit; Unity's Raycast reports no collider that contains the ray's origin.
            float tl = tmin >= 0f ? tmin : tmax;
            Vector3 local = new Vector3(o.x + d.x * tl, o.y + d.y * tl, o.z + d.z * tl);
            distance = Vector3.Distance(ray.origin, t.TransformPoint(local));
            Vector3 n = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            normal = t.TransformDirection(n);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            return IntersectBox(ray, center, size, out distance, out normal);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = transform.TransformPoint(center);
            Vector3 dir = ray.direction.normalized;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, dir);
            float q = Vector3.Dot(oc, oc) - r * r;
            float disc = b * b - q;
            if (disc < 0f)
            {
                return false;
            }
            float root = MathF.Sqrt(disc);
            float t = -b - root;
            if (t < 0f)
            {
                // From inside the sphere the far root gives a hit at the exit point; Unity reports
                // no hit in that case.
                t = -b + root;
            }
            if (t < 0f)
            {
                return false;
            }
            distance = t;
            normal = (ray.GetPoint(t) - c).normalized;
            return true;
        }
    }

    /// <summary>
    /// A MeshCollider is tested as the unit box about its object's origin; Unity tests the mesh's
    /// triangles.
    /// </summary>
    public class MeshCollider : Collider
    {
    }

    public struct RaycastHit
    {
        internal Collider m_collider;

        public Collider collider
        {
            get { return m_collider; }
        }

        public Transform transform
        {
            // Always the collider's own transform; Unity gives the attached Rigidbody's transform
            // when there is one.
            get { return m_collider?.transform; }
        }

        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Ray r = new Ray(ray.origin, ray.direction.normalized);
            bool found = false;
            foreach (Object o in SceneRuntime.FindObjects(typeof(Collider), false))
            {
                Collider c = (Collider)o;
                if (!c.enabled || ((1 << c.gameObject.layer) & layerMask) == 0)
                {
                    continue;
                }
                if (c.Intersect(r, out float d, out Vector3 n) && d <= maxDistance && (!found || d < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { m_collider = c, distance = d, point = r.GetPoint(d), normal = n };
                }
            }
            return found;
        }
    }
}
