/*
 * Builds particle systems at runtime for interaction feedback. Each request goes through Create,
 * which loads the shared material once, takes a preset from GetStyle, configures a new inactive
 * GameObject's ParticleSystem modules and then plays it. PlayPickup chooses an effect for an item
 * and calls Play, which fires a one-shot burst that destroys itself when finished. CreateLoop
 * returns a continuously emitting system parented to an anchor, and the caller must later pass it
 * to StopLoop to remove it.
 */
using UnityEngine;

/// <summary>
/// Billboard particle effects, tinted and animated in code.
/// </summary>
public static class InteractionParticles {
	/// <summary>
	/// Shared across all calls once loaded. If the load fails it stays null, so every later call
	/// retries the load and returns null.
	/// </summary>
	private static Material material;
	/// <summary>
	/// Looked up once. Create writes each system's own _Shape value through a property block, so
	/// all systems can share one material.
	/// </summary>
	private static readonly int ShapeId = Shader.PropertyToID("_Shape");

	/// <summary>
	/// Per-effect preset. Create multiplies speed, size, radius and acceleration by the clamped
	/// scale. Color and highlight are the two ends of the random start color.
	/// </summary>
	private struct Style {
		public Color color, highlight;
		public int count;
		public float lifetime, speed, size, radius, angle, acceleration, shape;
		public bool stretch;
	}

	public static void PlayPickup(ItemData item, Vector3 position, Vector3 up) {
		if (item == null)
			return;
		var effect = item.pickupEffect;
		// The fallback applies only when the item has no effect of its own. Any other item type
		// with None still plays, using the default preset from GetStyle.
		if (effect == InteractionParticleEffect.None && item.itemType == ItemType.Wood)
			effect = InteractionParticleEffect.Planting;
		else if (effect == InteractionParticleEffect.None && item.itemType == ItemType.Food)
			effect = InteractionParticleEffect.Harvest;
		Play(effect, position, up);
	}

	public static void Play(InteractionParticleEffect effect, Vector3 position, Vector3 up, float scale = 1f)
		=> Create(effect, position, up, scale);

	/// <summary>
	/// Returns null if the anchor is null or the material is missing. The caller owns the result.
	/// </summary>
	public static ParticleSystem CreateLoop(InteractionParticleEffect effect, Transform anchor, Vector3 localPosition, float scale = 1f) {
		if (anchor == null)
			return null;
		var ps = Create(effect, anchor.TransformPoint(localPosition), anchor.up, scale, true);
		// worldPositionStays keeps the pose computed above. With the Local scaling mode set in
		// Create, only this transform's own scale affects the particles, so a local scale of one
		// leaves sizing to the scale argument.
		if (ps != null) { ps.transform.SetParent(anchor, true); ps.transform.localScale = Vector3.one; }
		return ps;
	}

	public static void StopLoop(ParticleSystem particles) {
		if (particles == null)
			return;
		// StopEmittingAndClear removes live particles at once instead of letting them fade before
		// the object is destroyed.
		particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		Object.Destroy(particles.gameObject);
	}

	private static ParticleSystem Create(InteractionParticleEffect effect, Vector3 position, Vector3 up, float scale, bool loop = false) {
		if (material == null) material = Resources.Load<Material>("InteractionParticles/Particle");
		if (material == null) { Debug.LogError("InteractionParticles: missing Resources/InteractionParticles/Particle material."); return null; }
		// Limits the multiplier, for example 5 becomes 3 and 0 becomes 0.1.
		scale = Mathf.Clamp(scale, 0.1f, 3f);
		// A near-zero up vector falls back to world up rather than being normalized.
		up = up.sqrMagnitude > 0.001f ? up.normalized : Vector3.up;
		var s = GetStyle(effect);
		bool isSteam = effect == InteractionParticleEffect.Steam;
		// Kept inactive while the modules are configured, and activated just before Play.
		var go = new GameObject(effect + " Particles"); go.SetActive(false);
		// Lifted 0.04 × scale off the surface. The rotation turns local forward, the cone's axis,
		// onto up, so particles leave along up.
		go.transform.SetPositionAndRotation(position + up * 0.04f * scale, Quaternion.FromToRotation(Vector3.forward, up));
		var ps = go.AddComponent<ParticleSystem>();
		// A one-shot system lasts 0.2 s with a single burst at time zero. The Destroy stop action
		// removes the object after its particles die, so Play callers never clean up.
		var m = ps.main; m.playOnAwake = false; m.loop = loop; m.duration = loop ? 1f : 0.2f;
		m.simulationSpace = ParticleSystemSimulationSpace.World; m.scalingMode = ParticleSystemScalingMode.Local;
		m.cullingMode = ParticleSystemCullingMode.AlwaysSimulate; m.stopAction = ParticleSystemStopAction.Destroy;
		// Lifetime is random between 70% and 100% of the preset, for example 0.525 to 0.75 s for
		// the default 0.75.
		m.maxParticles = loop ? 48 : 64; m.startLifetime = new ParticleSystem.MinMaxCurve(s.lifetime * 0.7f, s.lifetime);
		// With the default speed of 0.8 at scale 1, start speed ranges from 0.44 to 0.8.
		m.startSpeed = new ParticleSystem.MinMaxCurve(s.speed * 0.55f * scale, s.speed * scale);
		m.startSize = new ParticleSystem.MinMaxCurve(s.size * 0.6f * scale, s.size * scale);
		m.startRotation = new ParticleSystem.MinMaxCurve(-Mathf.PI, Mathf.PI);
		// Gravity is off. Rising or falling comes only from the force along up set below.
		m.startColor = new ParticleSystem.MinMaxGradient(s.color, s.highlight); m.gravityModifier = 0f;
		// Looping systems emit 9 per second with no burst. One-shot systems emit all count
		// particles at t = 0.
		var em = ps.emission; em.enabled = true; em.rateOverTime = loop ? 9f : 0f;
		if (!loop) em.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)s.count) });
		var sh = ps.shape; sh.enabled = true;
		// radiusThickness 1 spreads emission across the whole base of the cone.
		sh.shapeType = ParticleSystemShapeType.Cone; sh.angle = s.angle; sh.radius = s.radius * scale; sh.radiusThickness = 1f; sh.length = 0f;
		var force = ps.forceOverLifetime; force.enabled = true; force.space = ParticleSystemSimulationSpace.World;
		// Negative accelerations (ice −2.2, water −3) pull particles back down. Positive ones
		// (steam 0.16, default 0.2) make them drift up.
		var direction = up * s.acceleration * scale; force.x = direction.x; force.y = direction.y; force.z = direction.z;
		var col = ps.colorOverLifetime; col.enabled = true;
		// White color keys leave the start color unchanged, so only alpha is shaped. Steam fades
		// in from 0 over the first 20% of life. Other effects start opaque, reach 0.8 at 55% and
		// fade to 0.
		var gradient = new Gradient(); gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
			new[] { new GradientAlphaKey(isSteam ? 0f : 1f, 0f), new GradientAlphaKey(1f, isSteam ? 0.2f : 0.1f), new GradientAlphaKey(0.8f, 0.55f), new GradientAlphaKey(0f, 1f) });
		col.color = gradient;
		var ss = ps.sizeOverLifetime; ss.enabled = true;
		// Steam grows from 0.45 to 1.9 times its start size. Other effects swell to full size by
		// 12% of life and then shrink to 0.1.
		ss.size = new ParticleSystem.MinMaxCurve(1f, isSteam ? new AnimationCurve(new Keyframe(0f, 0.45f), new Keyframe(0.5f, 1.2f), new Keyframe(1f, 1.9f))
			: new AnimationCurve(new Keyframe(0f, 0.65f), new Keyframe(0.12f, 1f), new Keyframe(1f, 0.1f)));
		// Random spin of ±1.5 rad/s is disabled for stretched particles, which are aligned to
		// their velocity.
		var rot = ps.rotationOverLifetime; rot.enabled = !s.stretch; rot.z = new ParticleSystem.MinMaxCurve(-1.5f, 1.5f);
		var renderer = ps.GetComponent<ParticleSystemRenderer>(); renderer.sharedMaterial = material; renderer.renderMode = s.stretch ? ParticleSystemRenderMode.Stretch : ParticleSystemRenderMode.Billboard;
		renderer.velocityScale = s.stretch ? 0.12f : 0f; renderer.lengthScale = s.stretch ? 2f : 1f; renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		renderer.receiveShadows = false; renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off; renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off; renderer.maxParticleSize = 0.15f;
		// Sets _Shape per system without creating material instances.
		var block = new MaterialPropertyBlock(); block.SetFloat(ShapeId, s.shape); renderer.SetPropertyBlock(block);
		go.SetActive(true); ps.Play(true);
		return ps;
	}

	private static Style GetStyle(InteractionParticleEffect effect) {
		// The default warm preset is used as-is for None and for any effect without a case. Each
		// case overrides only the fields it sets.
		var s = new Style { color = new Color(1f, .73f, .25f), highlight = new Color(1f, .95f, .66f), count = 14, lifetime = .75f, speed = .8f, size = .085f, radius = .12f, angle = 55f, acceleration = .2f, shape = 3f };
		switch (effect) {
			// The three ice effects share colors, shape and a strong downward pull. IcePickup
			// keeps the default count of 14, while IceHit and IceBreak override count, radius,
			// lifetime and angle.
			case InteractionParticleEffect.IcePickup: case InteractionParticleEffect.IceHit: case InteractionParticleEffect.IceBreak:
				s.color = new Color(.3f, .76f, 1f); s.highlight = new Color(.85f, .97f, 1f); s.shape = 1f; s.acceleration = -2.2f; s.size = .09f; s.speed = 1.15f;
				if (effect == InteractionParticleEffect.IceHit) { s.count = 18; s.radius = .06f; s.lifetime = .6f; s.angle = 70f; }
				else if (effect == InteractionParticleEffect.IceBreak) { s.count = 40; s.size = .16f; s.speed = 2.4f; s.radius = .22f; s.lifetime = 1.05f; s.angle = 75f; }
				break;
			case InteractionParticleEffect.WaterSplash: s.color = new Color(.18f, .62f, 1f, .85f); s.highlight = new Color(.57f, .93f, 1f); s.count = 22; s.shape = 4f; s.size = .085f; s.speed = 1.25f; s.angle = 48f; s.acceleration = -3f; break;
			case InteractionParticleEffect.Planting: case InteractionParticleEffect.Harvest:
				s.color = new Color(.28f, .68f, .16f); s.highlight = new Color(.72f, .96f, .29f); s.count = effect == InteractionParticleEffect.Harvest ? 26 : 16; s.shape = 2f; s.size = .13f; s.speed = .75f; s.lifetime = 1f; s.radius = .15f; s.acceleration = -.4f; break;
			case InteractionParticleEffect.Steam: s.color = new Color(.68f, .84f, .94f, .28f); s.highlight = new Color(.95f, .99f, 1f, .4f); s.count = 12; s.shape = 0f; s.size = .32f; s.speed = .38f; s.lifetime = 1.5f; s.radius = .15f; s.angle = 18f; s.acceleration = .16f; break;
			// Sparks is the only preset that sets stretch.
			case InteractionParticleEffect.Sparks: s.color = new Color(1f, .4f, .06f); s.highlight = new Color(1f, .89f, .35f); s.count = 20; s.size = .045f; s.speed = 1.8f; s.lifetime = .55f; s.angle = 65f; s.acceleration = -2f; s.stretch = true; break;
			case InteractionParticleEffect.Monument: s.color = new Color(.59f, .29f, 1f); s.highlight = new Color(.87f, .68f, 1f); s.count = 32; s.size = .14f; s.speed = .8f; s.lifetime = 1.25f; s.radius = .26f; s.angle = 28f; s.acceleration = .6f; break;
			case InteractionParticleEffect.Error: s.color = new Color(1f, .12f, .12f); s.highlight = new Color(1f, .5f, .24f); s.count = 14; s.size = .09f; s.speed = 1.2f; s.lifetime = .55f; s.angle = 80f; s.acceleration = -1f; break;
		}
		return s;
	}
}
