/*
 * Tests the static InteractionParticles helper: one-shot effects, looping effects attached to an
 * anchor, pickup effects chosen per item, and the missing-material path. Effects are found by
 * scanning every ParticleSystem, and each is named after its effect followed by " Particles". The
 * last test moves the material file beside the test binary and clears the class's private static
 * cache through reflection, which forces a fresh load. It restores the file in a finally block so
 * later tests still find it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ParticlesTests : GameTest
{
    static ParticleSystem[] Systems() => Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None);

    [Fact]
    public void EffectIsConfiguredThenGone_LoopFollowsAnchorUntilStopped()
    {
        GameObject anchor = null;
        // The anchor sits 2 m up with a scale of 2, and the steam checks below rely on both.
        LoadScene(() => { anchor = new GameObject("Anchor"); anchor.transform.position = new Vector3(0f, 2f, 0f); anchor.transform.localScale = Vector3.one * 2f; });
        // A scale of 10 acts as 3.
        InteractionParticles.Play(InteractionParticleEffect.IceBreak, new Vector3(1f, 0f, 0f), Vector3.right, 10f);
        var ps = Assert.Single(Systems());
        Assert.Equal("IceBreak Particles", ps.gameObject.name);
        // The effect is expected 0.12 m out along the given normal, at (1.12,0,0).
        Assert.True((ps.transform.position - new Vector3(1.12f, 0f, 0f)).magnitude < 1e-4f);
        Assert.True(Vector3.Dot(ps.transform.forward, Vector3.right) > 0.999f);
        // The burst count and start speed reflect the scale after it is capped.
        Assert.Equal(40, ps.emission.GetBurst(0).count);
        Assert.Equal(7.2f, ps.main.startSpeed.constantMax, 3);
        var renderer = ps.GetComponent<ParticleSystemRenderer>();
        Assert.Equal("Particle", renderer.sharedMaterial.name);
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        // The shape value is read from the renderer's property block, not from the shared
        // material.
        Assert.Equal(1f, block.GetFloat(Shader.PropertyToID("_Shape")));
        Assert.True(ps.isPlaying);
        // After 1.5 s the one-shot system has removed itself.
        Host.Run(1.5f);
        Assert.Empty(Systems());

        var steam = InteractionParticles.CreateLoop(InteractionParticleEffect.Steam, anchor.transform, new Vector3(0f, 1f, 0f));
        Assert.Same(anchor.transform, steam.transform.parent);
        // The loop's local scale stays 1 even though the anchor is scaled by 2.
        Assert.True(steam.transform.localScale == Vector3.one);
        // Steam fades in.
        Assert.Equal(0f, steam.colorOverLifetime.color.gradient.Evaluate(0f).a);
        anchor.transform.position = new Vector3(5f, 2f, 0f);
        Host.Run(5f);
        // The loop moved with the anchor along x, so it is parented and not placed once.
        Assert.True((steam.transform.position - new Vector3(5f, 4.04f, 0f)).magnitude < 1e-4f);
        Assert.True(steam.isPlaying && steam.particleCount > 0);
        InteractionParticles.StopLoop(steam);
        // StopLoop clears the particles at once, and the object is gone one step later.
        Assert.Equal(0, steam.particleCount);
        Host.Step();
        Assert.Empty(Systems());
        // With no anchor, CreateLoop gives null and creates nothing.
        Assert.Null(InteractionParticles.CreateLoop(InteractionParticleEffect.Steam, null, Vector3.zero));
    }

    [Fact]
    public void PickupUsesItemEffectElseDefaultByType()
    {
        LoadScene(() => { });
        var items = new[] { Item("Лёд"), Item("Бревно", ItemType.Wood), Item("Ягода", ItemType.Food), Item("Камень"), Item("Искра", ItemType.Wood) };
        items[0].pickupEffect = InteractionParticleEffect.IceHit;
        items[4].pickupEffect = InteractionParticleEffect.Sparks;
        // Six calls, including one for a null item, are expected to leave five systems.
        foreach (var item in items) InteractionParticles.PlayPickup(item, Vector3.zero, Vector3.up);
        InteractionParticles.PlayPickup(null, Vector3.zero, Vector3.up);
        // Names are sorted with ordinal comparison, so neither scan order nor culture affects the
        // check.
        Assert.Equal(new[] { "Harvest Particles", "IceHit Particles", "None Particles", "Planting Particles", "Sparks Particles" },
            Systems().Select(p => p.gameObject.name).OrderBy(n => n, StringComparer.Ordinal));
    }

    [Fact]
    public void MissingMaterialLogsErrorAndGivesNull()
    {
        LoadScene(() => { });
        // The build ships the material beside the program; hide it and drop the cached copy.
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "InteractionParticles", "Particle.mat");
        Assert.True(File.Exists(file));
        // The reflected field is the class's cached material, which is cleared so the lookup must
        // reach the file again.
        var cache = typeof(InteractionParticles).GetField("material", BindingFlags.NonPublic | BindingFlags.Static);
        cache.SetValue(null, null);
        File.Move(file, file + ".hidden");
        try
        {
            // With the file gone, CreateLoop is expected to return null, log the error, and leave
            // no system behind.
            Assert.Null(InteractionParticles.CreateLoop(InteractionParticleEffect.Steam, new GameObject("Anchor").transform, Vector3.zero));
            Assert.Contains("Error: InteractionParticles: missing Resources/InteractionParticles/Particle material.", Host.Logs);
            Assert.Empty(Systems());
        }
        finally { File.Move(file + ".hidden", file); }
    }
}
