/*
 * Checks that MoonToonStyle writes its colours and settings into a material with the MoonToon/Lit
 * shader, leaves a Standard material alone, sets no strata on the ice shader and passes over a
 * null material. It also checks that the distance ramp texture samples the gradient, is rebuilt in
 * place by RefreshRamps and is destroyed together with the style.
 */
using MoonToon;
using UnityEngine;
using Xunit;

public class ToonStyleTests : GameTest
{
    [Fact]
    public void AppliesOnlyToMoonToonShadersAndRebuildsRampsOnRefresh()
    {
        var style = ScriptableObject.CreateInstance<MoonToonStyle>();
        style.rockStrata = true;
        // Each test shader is built with the properties it declares: Lit and ice declare _Strata,
        // and Standard declares _ShadowColor.
        var toon = new Material(new Shader("MoonToon/Lit", "_Strata"));
        var other = new Material(new Shader("Standard", "_ShadowColor"));
        var ice = new Material(new Shader("MoonToon/Stylized Ice", "_Strata"));
        foreach (var material in new[] { toon, other, ice, null }) style.Apply(material);

        Assert.Equal(style.shadow, toon.GetColor("_ShadowColor"));
        Assert.Equal(style.top, toon.GetColor("_TopColor"));
        Assert.Equal(style.lightingContrast, toon.GetFloat("_Contrast"));
        Assert.Equal(3f, toon.GetFloat("_Steps"));
        Assert.Equal(1f, toon.GetFloat("_Strata"));
        // The shader has no _ShadowPaletteMode, so it is left unset.
        Assert.Equal(0f, toon.GetFloat("_ShadowPaletteMode"));
        Assert.Equal(default, other.GetColor("_ShadowColor"));
        Assert.Equal(0f, ice.GetFloat("_Strata"));

        style.distanceGradient.SetKeys(new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(1f, 0f) });
        var ramp = style.DistanceRamp;
        Assert.Equal((128, 1, TextureWrapMode.Clamp), (ramp.width, ramp.height, ramp.wrapMode));
        Assert.Equal(Color.black, ramp.GetPixel(0, 0));
        Assert.Equal(Color.white, ramp.GetPixel(127, 0));
        // Pixel x samples the gradient at x / 127, so the two ends hit 0 and 1 exactly and pixel
        // 64 sits at 64/127.
        Assert.Equal(style.distanceGradient.Evaluate(64f / 127f), ramp.GetPixel(64, 0));

        // A changed gradient shows only after RefreshRamps, in the same texture.
        style.distanceGradient.SetKeys(new[] { new GradientColorKey(Color.red, 0f) }, new[] { new GradientAlphaKey(1f, 0f) });
        Assert.Same(ramp, style.DistanceRamp);
        Assert.Equal(Color.black, ramp.GetPixel(0, 0));
        style.RefreshRamps();
        Assert.Same(ramp, style.DistanceRamp);
        Assert.Equal(Color.red, ramp.GetPixel(0, 0));

        var height = style.HeightRamp;
        Object.DestroyImmediate(style);
        // Destroying the style also destroys both ramps, so Unity's overloaded == reports them as
        // null.
        Assert.True(ramp == null && height == null);
    }
}
