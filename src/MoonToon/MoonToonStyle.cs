/*
 * A scriptable style asset holding the MoonToon palette, toon banding, outline, shadow-outline,
 * sky, star and fog settings. The fog gradients are baked lazily into 128×1 ramp textures, each
 * cached until a shared revision counter moves past the value it was built at. The counter is
 * bumped by RefreshRamps, which OnValidate calls on every editor change. Apply copies only the
 * lighting palette, banding and strata subset of these values onto a material, and leaves the
 * other settings for other readers of the asset.
 */
using UnityEngine;
namespace MoonToon
{
    [CreateAssetMenu(menuName = "MoonToon/Style")] public class MoonToonStyle:ScriptableObject{
        public enum Background{Skybox,Space,Gradient}
        public Color shadow=new Color(.32f,.26f,.48f),light=new Color(1f,.93f,.8f),bottom=new Color(.5f,.32f,.38f),top=new Color(1f,.78f,.48f);[Range(2,8)]public int steps=3;[Range(.001f,.5f)]public float softness=.08f;
        public bool outline=true;public Color outlineColor=new Color(.035f,.025f,.05f,1);[Tooltip("Full contour width in render-target pixels."),Range(.5f,10)]public float thickness=2.5f;
        [Range(.1f,10)]public float nearOutlineWidth=1.2f;[Range(.1f,10)]public float farOutlineWidth=.5f;[Min(0)]public float nearOutlineDistance=2;[Min(.01f)]public float farOutlineDistance=20;[Range(0,1)]public float outlineOpacity=1;
        [Tooltip("Relative depth discontinuity. Smaller values detect more edges."),Range(.001f,.1f)]public float depthThreshold=.012f;[Range(.001f,.05f)]public float depthSoftness=.006f;
        [Tooltip("Normal angle in degrees. Terrain internal normals remain masked out."),Range(1,90)]public float normalThreshold=28;[Range(1,45)]public float normalSoftness=8;
        [Range(.01f,1)]public float colorThreshold=.18f;[Range(.001f,.3f)]public float colorSoftness=.04f;
        public float fadeStart=30,fadeEnd=110;
        public bool shadowOutline=true;public Color shadowOutlineColor=new Color(.11f,.075f,.14f,1);[Range(.5f,8)]public float shadowOutlineWidth=2;[Range(0,1)]public float shadowOutlineOpacity=.8f;[Range(.02f,1)]public float shadowEdgeThreshold=.25f;[Range(.001f,.3f)]public float shadowEdgeSoftness=.08f;
        public Color spaceColor=new Color(1/255f,3/255f,9/255f);
        public Color skyHorizon=new Color(.55f,.67f,.76f),skyZenith=new Color(.12f,.18f,.34f);[Range(.1f,4)]public float skyExponent=.65f;
        [Tooltip("Fraction of sky cells containing a star. Zero disables stars."),Range(0,1)]public float starDensity=.06f;[Range(0,2)]public float starBrightness=.65f;[Tooltip("Approximate star diameter in render-target pixels."),Range(.5f,3)]public float starSize=1.2f;public int starSeed=173;
        [Range(0,1)]public float shadowPaletteMode=.65f;
        public Color castShadow=new Color(.24f,.21f,.34f);
        [Range(.1f,3)]public float lightingContrast=1.2f;[Range(0,1)]public float lightThreshold=.35f;[Range(0,1)]public float castShadowStrength=.65f;[Range(.001f,.5f)]public float castShadowSoftness=.15f;
        [Tooltip("Apply procedural rock layers to compatible surface materials.")]public bool rockStrata;
        [Range(0,5)]public float colorSensitivity,depthSensitivity=1,normalSensitivity=1;[Range(0,1)]public float distanceThickness;[Tooltip("Blend stroke width between near/far values based on camera distance.")]public bool widthByDistance;
        public bool outlineOnly;
        public bool fog;public bool useDistanceFog=true,useHeightFog=true;
        /// <summary>
        /// Built stamps start at -1 while revision starts at 0, so the first read of either ramp
        /// property always bakes. Being non-serialized, both textures and stamps reset whenever the
        /// asset reloads.
        /// </summary>
        public Gradient distanceGradient=new Gradient(),heightGradient=new Gradient();[System.NonSerialized] Texture2D distanceRamp,heightRamp;[System.NonSerialized] int builtDistance=-1,builtHeight=-1,revision;
        public Color fogColor=Color.white;public float fogStart=20,fogEnd=100,fogDensity=.6f,height=5,heightFalloff=.1f;[Range(0,1)]public float heightFog=.3f;
        public Background background;public Material skyboxMaterial;[Tooltip("Blend Space Background Color toward Horizon/Zenith. Use very dark gradient colors for lunar space."), Range(0,1)]public float spaceGradientStrength;
        /// <summary>
        /// Gradient edits made from code do not trigger OnValidate, so such callers must call this
        /// before the ramps show the change.
        /// </summary>
        public void RefreshRamps()=>++revision;
        void OnValidate()=>RefreshRamps();
        public Texture2D DistanceRamp=>Ramp(ref distanceRamp,distanceGradient,ref builtDistance);
        public Texture2D HeightRamp=>Ramp(ref heightRamp,heightGradient,ref builtHeight);
        /// <summary>
        /// Rebuilds when the texture is missing or stale, reusing an existing texture rather than
        /// allocating a new one. Sampling at i/127 hits both gradient ends exactly: pixel 0 reads
        /// t=0, pixel 127 reads t=1, pixel 64 reads about 0.504. The texture is linear with no
        /// mipmaps and clamped, so edge lookups stay at the end colours. Apply(false,false) uploads
        /// the pixels while keeping a CPU copy.
        /// </summary>
        Texture2D Ramp(ref Texture2D texture,Gradient gradient,ref int built){if(texture&&built==revision)return texture;built=revision;if(!texture)texture=new Texture2D(128,1,TextureFormat.RGBA32,false,true){hideFlags=HideFlags.HideAndDontSave,wrapMode=TextureWrapMode.Clamp};var pixels=new Color[128];for(int i=0;i<128;i++)pixels[i]=gradient.Evaluate(i/127f);texture.SetPixels(pixels);texture.Apply(false,false);return texture;}
        /// <summary>
        /// The ramps are hidden and never saved, so they must be destroyed here. A later property
        /// read recreates them, because the null texture check fails even though the stamp still
        /// matches.
        /// </summary>
        void OnDisable(){if(distanceRamp)DestroyImmediate(distanceRamp);if(heightRamp)DestroyImmediate(heightRamp);}
        /// <summary>
        /// Null materials, shaders outside the MoonToon/ prefix and the Stylized Ice shader are
        /// left untouched. Properties set unguarded are assumed to exist on every other MoonToon
        /// shader.
        /// </summary>
        public void Apply(Material m){if(!m||!m.shader.name.StartsWith("MoonToon/")||m.shader.name=="MoonToon/Stylized Ice")return;m.SetColor("_ShadowColor",shadow);m.SetColor("_CastShadowColor",castShadow);if(m.HasProperty("_ShadowPaletteMode"))m.SetFloat("_ShadowPaletteMode",shadowPaletteMode);m.SetFloat("_Contrast",lightingContrast);m.SetFloat("_Threshold",lightThreshold);m.SetFloat("_ShadowStrength",castShadowStrength);m.SetFloat("_ShadowSoftness",castShadowSoftness);m.SetColor("_LightColor",light);m.SetColor("_BottomColor",bottom);m.SetColor("_TopColor",top);
            if(m.HasProperty("_Strata"))m.SetFloat("_Strata",rockStrata?1:0);
            // The integer band count is written as a float shader property.
            m.SetFloat("_Steps",steps);m.SetFloat("_Softness",softness);}
    }
}
