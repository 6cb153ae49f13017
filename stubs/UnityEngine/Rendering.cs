// Stand-in for Unity's rendering types: keeps materials, textures, curves and renderer settings plainly
// (nothing is drawn) so the game's scripts can run.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum LightProbeUsage { Off, BlendProbes }
    public enum ReflectionProbeUsage { Off, BlendProbes }
}

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal readonly HashSet<string> properties;

        /// <summary>For the host: a shader with the given property names.</summary>
        public Shader(string name, params string[] properties)
        {
            this.name = name;
            this.properties = new HashSet<string>(properties ?? new string[0]);
        }

        public static int PropertyToID(string name) => ids.TryGetValue(name, out var id) ? id : ids[name] = ids.Count + 1;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
        }

        public Shader shader { get; set; }
        public bool HasProperty(string name) => shader != null && shader.properties.Contains(name);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out var f) ? f : 0f;
        internal MaterialPropertyBlock CopyTo(MaterialPropertyBlock to) { foreach (var p in floats) to.floats[p.Key] = p.Value; return to; }
    }

    public class Texture2D : Object
    {
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width; this.height = height;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>
        /// Copies as many colours as fit and drops the rest, while Unity rejects an array shorter
        /// than width times height.
        /// </summary>
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        public Color GetPixel(int x, int y)
        {
            if (width <= 0 || height <= 0) return default;
            // Coordinates are always clamped, whatever wrapMode says, unlike Unity, which wraps
            // them when wrapMode is Repeat.
            x = Math.Clamp(x, 0, width - 1); y = Math.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }
    }

    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    /// <summary>Colour and alpha keys interpolated linearly and clamped at the ends; a new gradient is white and opaque.</summary>
    [Serializable]
    public class Gradient
    {
        GradientColorKey[] colors = { new GradientColorKey(new Color(1f, 1f, 1f, 1f), 0f), new GradientColorKey(new Color(1f, 1f, 1f, 1f), 1f) };
        GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            colors = (GradientColorKey[])(colorKeys ?? new GradientColorKey[0]).Clone();
            alphas = (GradientAlphaKey[])(alphaKeys ?? new GradientAlphaKey[0]).Clone();
            Array.Sort(colors, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(alphas, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float time) => new Color(Channel(time, k => colors[k].color.r), Channel(time, k => colors[k].color.g),
            Channel(time, k => colors[k].color.b), Interpolate(alphas.Length, k => alphas[k].time, k => alphas[k].alpha, time, 1f));

        float Channel(float time, Func<int, float> valueOf) => Interpolate(colors.Length, k => colors[k].time, valueOf, time, 1f);

        /// <summary>Linear between the keys around t (sorted by time), clamped at the ends; `none` without keys.</summary>
        static float Interpolate(int count, Func<int, float> timeOf, Func<int, float> valueOf, float t, float none)
        {
            if (count == 0) return none;
            if (t <= timeOf(0)) return valueOf(0);
            for (int i = 1; i < count; i++)
            {
                float t0 = timeOf(i - 1), t1 = timeOf(i);
                if (t <= t1) return valueOf(i - 1) + (valueOf(i) - valueOf(i - 1)) * (t1 > t0 ? (t - t0) / (t1 - t0) : 1f);
            }
            return valueOf(count - 1);
        }
    }

    public struct Keyframe { public float time; public float value; public Keyframe(float time, float value) { this.time = time; this.value = value; } }

    /// <summary>Keys kept as given; nothing here evaluates a curve.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
    }

    public class Mesh : Object
    {
        readonly List<string> shapes = new List<string>();

        public int blendShapeCount => shapes.Count;
        public int GetBlendShapeIndex(string blendShapeName) => shapes.IndexOf(blendShapeName);

        /// <summary>Adds a named blend shape; a further frame for an existing name adds no new shape.</summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            // The frame weight and delta arrays are neither kept nor checked against a vertex
            // count, unlike Unity.
            if (!shapes.Contains(shapeName)) shapes.Add(shapeName);
        }
    }

    public class Sprite : Object { }

    public class Renderer : Component
    {
        [NonSerialized] MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// The box is empty and sits at the object's position, while Unity's renderer bounds
        /// enclose the drawn geometry.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties == null ? null : properties.CopyTo(new MaterialPropertyBlock());
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.floats.Clear(); block?.CopyTo(dest); }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        float[] weights = new float[0];

        public Mesh sharedMesh { get; set; }

        public void SetBlendShapeWeight(int index, float value)
        {
            if (!Valid(index)) return;
            if (weights.Length <= index) Array.Resize(ref weights, sharedMesh.blendShapeCount);
            weights[index] = value;
        }

        public float GetBlendShapeWeight(int index) => Valid(index) && index < weights.Length ? weights[index] : 0f;

        bool Valid(int index)
        {
            if (sharedMesh != null && index >= 0 && index < sharedMesh.blendShapeCount) return true;
            Debug.LogError($"SkinnedMeshRenderer: blend shape index {index} is out of range.");
            return false;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float maxParticleSize { get; set; } = 0.5f;
    }

    public static class Resources
    {
        static Shader blank;

        /// <summary>Reads Resources/&lt;path&gt;.mat next to the program; other asset types are not shipped, so they load as null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Material)) return null;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".mat");
            if (!File.Exists(file)) return null;
            string name = "";
            foreach (var line in File.ReadLines(file))
                if (line.Trim().StartsWith("m_Name:")) { name = line.Trim().Substring("m_Name:".Length).Trim(); break; }
            // Every loaded material shares one shader with no properties, so HasProperty is false
            // for every name, and only the name is read from the file, unlike Unity, which loads
            // the real shader and its values.
            return (T)(Object)new Material(blank ??= new Shader("")) { name = name };
        }
    }
}
