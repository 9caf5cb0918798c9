// Stand-in for the Unity engine (UnityEngine): cameras, renderers, materials and render settings (no drawing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float fov = 60f;
        Rect viewport = new Rect(0f, 0f, 1f, 1f);

        public static Camera main
        {
            get
            {
                foreach (Object o in EngineHost.FindActive(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.gameObject.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public float fieldOfView
        {
            get { return fov; }
            set { fov = value; }
        }

        public Rect rect
        {
            get { return viewport; }
            set { viewport = value; }
        }

        public Rect pixelRect
        {
            get { return new Rect(viewport.x * Screen.width, viewport.y * Screen.height, viewport.width * Screen.width, viewport.height * Screen.height); }
        }

        public int pixelWidth
        {
            get { return (int)pixelRect.width; }
        }

        public int pixelHeight
        {
            get { return (int)pixelRect.height; }
        }

        float TanHalfFov
        {
            get { return Mathf.Sin(fov * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fov * 0.5f * Mathf.Deg2Rad); }
        }

        float Aspect
        {
            get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depth = local.z == 0f ? 1e-6f : local.z;
            float vx = 0.5f + local.x / (depth * TanHalfFov * Aspect) * 0.5f;
            float vy = 0.5f + local.y / (depth * TanHalfFov) * 0.5f;
            return new Vector3(vx, vy, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * TanHalfFov * Aspect * position.z, (position.y - 0.5f) * 2f * TanHalfFov * position.z, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            Vector3 local = new Vector3((v.x - 0.5f) * 2f * TanHalfFov * Aspect, (v.y - 0.5f) * 2f * TanHalfFov, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Renderer : Component
    {
        bool isEnabled = true;
        Material[] shared = new Material[0];
        [NonSerialized] bool instanced;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public Material material
        {
            get
            {
                Instance();
                return shared[0];
            }
            set
            {
                if (shared.Length == 0)
                {
                    shared = new Material[1];
                }
                shared[0] = value;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return (Material[])shared.Clone();
            }
            set
            {
                shared = value == null ? new Material[0] : (Material[])value.Clone();
                instanced = true;
            }
        }

        public Material sharedMaterial
        {
            get { return shared.Length == 0 ? null : shared[0]; }
            set
            {
                if (shared.Length == 0)
                {
                    shared = new Material[1];
                }
                shared[0] = value;
                instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set
            {
                shared = value == null ? new Material[0] : (Material[])value.Clone();
                instanced = false;
            }
        }

        public Bounds bounds
        {
            // A zero-size box at the transform's position, where Unity gives the world-space box
            // around the rendered mesh, so neither size nor centre here follows any mesh.
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        void Instance()
        {
            if (shared.Length == 0)
            {
                shared = new Material[] { new Material("Default-Material") };
            }
            if (instanced)
            {
                return;
            }
            for (int i = 0; i < shared.Length; i++)
            {
                if (!Object.IsNull(shared[i]))
                {
                    Material copy = new Material(shared[i]);
                    copy.name = shared[i].name + " (Instance)";
                    shared[i] = copy;
                }
            }
            instanced = true;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; }
        public SkinQuality quality { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        float startWidth = 1f;
        float endWidth = 1f;

        public void SetVertexCount(int count)
        {
            Array.Resize(ref positions, Math.Max(0, count));
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }

    public class Projector : Behaviour
    {
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public class Light : Behaviour
    {
        Color lightColor = Color.white;

        public Color color
        {
            get { return lightColor; }
            set { lightColor = value; }
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Any name yields a new shader carrying that name, even one that matches no shader,
            // where Unity returns null for an unknown name.
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public class Texture : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class LightProbes : Object
    {
    }

    public static class LightmapSettings
    {
        public static LightProbes lightProbes { get; set; }
    }

    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        Material()
        {
        }

        internal Material(string name)
        {
            this.name = name;
        }

        public Material(Material source)
        {
            CopyFrom(source);
        }

        void CopyFrom(Material source)
        {
            name = source.name;
            shader = source.shader;
            shaderKeywords = source.shaderKeywords == null ? null : (string[])source.shaderKeywords.Clone();
            renderQueue = source.renderQueue;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        internal override Object CloneAsset()
        {
            return new Material(this);
        }

        public Shader shader { get; set; }
        public string[] shaderKeywords { get; set; }
        public int renderQueue { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetOrDefault(offsets, "_MainTex", Vector2.zero); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetOrDefault(scales, "_MainTex", Vector2.one); }
            set { SetTextureScale("_MainTex", value); }
        }

        // Every property a material of the game's shaders may carry counts as present.
        public bool HasProperty(string propertyName)
        {
            // Unity answers false for a name the material's shader does not define; here nothing
            // is checked, so code guarded by HasProperty always goes on.
            return true;
        }

        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public float GetFloat(string propertyName) { return GetOrDefault(floats, propertyName, 0f); }
        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
        public Color GetColor(string propertyName) { return GetOrDefault(colors, propertyName, Color.white); }
        public void SetVector(string propertyName, Vector4 value) { vectors[propertyName] = value; }
        public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }
        public Texture GetTexture(string propertyName) { return GetOrDefault(textures, propertyName, null); }
        public void SetTextureOffset(string propertyName, Vector2 value) { offsets[propertyName] = value; }
        public void SetTextureScale(string propertyName, Vector2 value) { scales[propertyName] = value; }

        static T GetOrDefault<T>(Dictionary<string, T> values, string key, T fallback)
        {
            T value;
            return values.TryGetValue(key, out value) ? value : fallback;
        }
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientLight { get; set; }
        public static Material skybox { get; set; }
        public static float haloStrength { get; set; }
        public static float flareStrength { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public class GUIStyle
    {
    }
}
