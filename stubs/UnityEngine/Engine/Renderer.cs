// Stand-in for UnityEngine.Renderer, MeshRenderer, MeshFilter and Rendering.ShadowCastingMode: keep the state code reads back, draw nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_enabled = true;
        Material m_sharedMaterial;
        bool m_materialInstanced;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get
            {
                if (m_sharedMaterial is null)
                {
                    m_sharedMaterial = new Material();
                    m_sharedMaterial.name = "Default-Material";
                }
                return m_sharedMaterial;
            }
            set
            {
                m_sharedMaterial = value;
                m_materialInstanced = false;
            }
        }

        // The engine gives each renderer its own copy of the shared material on first use.
        public Material material
        {
            get
            {
                if (!m_materialInstanced)
                {
                    Material source = sharedMaterial;
                    m_sharedMaterial = new Material(source);
                    m_sharedMaterial.name = source.name + " (Instance)";
                    m_materialInstanced = true;
                }
                return m_sharedMaterial;
            }
            set
            {
                m_sharedMaterial = value;
                m_materialInstanced = true;
            }
        }

        // A copy shares the material until it asks for its own (Instantiate).
        internal override void CopyEngineState(Component source, System.Func<object, object> remap)
        {
            base.CopyEngineState(source, remap);
            m_materialInstanced = false;
        }

        // No mesh is drawn: the bounds are a unit box scaled like the object, centred on it.
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z)));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}
