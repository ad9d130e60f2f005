// Stand-in for UnityEngine.Camera: the perspective or orthographic projection between world, screen and viewport; draws nothing.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;

        static Camera cachedMain;

        // The first enabled camera on an active object tagged MainCamera (kept until it stops being one).
        public static Camera main
        {
            get
            {
                Camera c = cachedMain;
                if (!(c is null) && !c.isDestroyed && c.m_enabled && c.m_gameObject.activeInHierarchy && c.m_gameObject.CompareTag("MainCamera"))
                {
                    return c;
                }
                cachedMain = null;
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    c = go.GetComponent<Camera>();
                    if (c != null && c.enabled)
                    {
                        cachedMain = c;
                        return c;
                    }
                }
                return null;
            }
        }

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        float TanHalfFov
        {
            get { return MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f); }
        }

        // Camera-space offset (z forward) of a viewport point at the given depth.
        Vector3 ViewportToCamera(float vx, float vy, float depth)
        {
            float nx = vx * 2f - 1f;
            float ny = vy * 2f - 1f;
            if (orthographic)
            {
                return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, depth);
            }
            float t = TanHalfFov;
            return new Vector3(nx * t * aspect * depth, ny * t * depth, depth);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Transform tr = transform;
            Quaternion rot = tr.rotation;
            Vector3 near = ViewportToCamera(position.x, position.y, nearClipPlane);
            Vector3 origin = tr.position + rot * near;
            Vector3 dir = orthographic ? rot * Vector3.forward : (rot * ViewportToCamera(position.x, position.y, 1f)).normalized;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform tr = transform;
            Vector3 local = Quaternion.Inverse(tr.rotation) * (position - tr.position);
            float z = local.z;
            if (orthographic)
            {
                return new Vector3((local.x / (orthographicSize * aspect) + 1f) * 0.5f, (local.y / orthographicSize + 1f) * 0.5f, z);
            }
            float t = TanHalfFov;
            float d = z == 0f ? 1e-6f : z;
            return new Vector3((local.x / (d * t * aspect) + 1f) * 0.5f, (local.y / (d * t) + 1f) * 0.5f, z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }
}
