// Stand-in for Unity's particle system: keeps module settings and a simple particle count (no simulation,
// no drawing) so the game's scripts can run.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public enum ParticleSystemShapeType { Sphere, Hemisphere, Cone, Box }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemRenderMode { Billboard, Stretch }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component, IEngineTick
    {
        [Serializable]
        public struct Burst { public float time; public short count; public Burst(float time, short count) { this.time = time; this.count = count; } }

        [Serializable]
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this() { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);

            public Color colorMin, colorMax;
            public Gradient gradient;
        }

        // Modules are shared objects, so a local copy (var m = ps.main) writes through.
        [Serializable]
        public class MainModule
        {
            public bool playOnAwake { get; set; } = true;
            public bool loop { get; set; } = true;
            public float duration { get; set; } = 5f;
            public int maxParticles { get; set; } = 1000;
            public MinMaxCurve gravityModifier { get; set; }
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxCurve startRotation { get; set; }
            public MinMaxGradient startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public ParticleSystemScalingMode scalingMode { get; set; } = ParticleSystemScalingMode.Local;
            public ParticleSystemCullingMode cullingMode { get; set; }
            public ParticleSystemStopAction stopAction { get; set; }
        }

        [Serializable]
        public class EmissionModule
        {
            Burst[] bursts = new Burst[0];
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
            public int burstCount => bursts.Length;
            public void SetBursts(Burst[] value) => bursts = value != null ? (Burst[])value.Clone() : new Burst[0];
            public Burst GetBurst(int index) => bursts[index];
        }

        [Serializable]
        public class ShapeModule
        {
            public bool enabled { get; set; } = true;
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public float angle { get; set; } = 25f;
            public float radius { get; set; } = 1f;
            public float radiusThickness { get; set; } = 1f;
            public float length { get; set; } = 5f;
        }

        [Serializable]
        public class ForceOverLifetimeModule
        {
            public bool enabled { get; set; }
            public ParticleSystemSimulationSpace space { get; set; }
            public MinMaxCurve x { get; set; }
            public MinMaxCurve y { get; set; }
            public MinMaxCurve z { get; set; }
        }

        [Serializable] public class ColorOverLifetimeModule { public bool enabled { get; set; } public MinMaxGradient color { get; set; } }
        [Serializable] public class SizeOverLifetimeModule { public bool enabled { get; set; } public MinMaxCurve size { get; set; } = 1f; }
        [Serializable] public class RotationOverLifetimeModule { public bool enabled { get; set; } public MinMaxCurve z { get; set; } }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public ForceOverLifetimeModule forceOverLifetime { get; } = new ForceOverLifetimeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();
        public RotationOverLifetimeModule rotationOverLifetime { get; } = new RotationOverLifetimeModule();

        // Runtime state: emitting, particles alive (live), playback time and the time emission stopped.
        [NonSerialized] bool playing, live, touched;
        [NonSerialized] float playTime, stopAt;
        [NonSerialized] int count;

        public bool isPlaying => playing;
        public int particleCount => count;
        public float time => playTime;

        /// <summary>Starts emitting from time 0; the bursts at time 0 are emitted at once.</summary>
        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.touched = true;
                if (ps.playing) continue;
                ps.playing = ps.live = true;
                ps.playTime = 0f; ps.stopAt = float.PositiveInfinity;
                ps.count = ps.Alive();
            }
        }

        /// <summary>Stops emitting; live particles fade out over their lifetime unless cleared.</summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.touched = true;
                if (ps.playing) { ps.playing = false; ps.stopAt = ps.playTime; }
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.count = 0;
            }
        }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        void IEngineTick.EngineTick()
        {
            if (!touched) { touched = true; if (main.playOnAwake) Play(false); }
            if (!live) return;
            playTime += Time.deltaTime;
            if (playing && !main.loop && playTime >= main.duration + main.startLifetime.constantMax)
            {
                playing = false; stopAt = main.duration; count = 0;
            }
            else if (playing || count > 0) count = Alive();
            if (playing || count > 0) return;
            // Fully stopped: no emission and no particles left, so the stop action runs once.
            live = false;
            // The Callback stop action does nothing in this stub, while Unity sends
            // OnParticleSystemStopped to the object's scripts; Destroy and Disable act as Unity's
            // do.
            if (main.stopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject);
            else if (main.stopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
        }

        /// <summary>Particles emitted within the last lifetime: rate emission plus bursts (repeating each cycle when looping).</summary>
        int Alive()
        {
            // Only constantMax of the lifetime and of the emission rate is read, so curves and
            // random ranges count as their maximum, unlike Unity, which samples them per particle;
            // particles here are only counted, never simulated.
            float life = Math.Max(0f, main.startLifetime.constantMax), duration = main.duration;
            float from = Math.Max(0f, playTime - life);
            float end = Math.Min(stopAt, main.loop ? playTime : Math.Min(playTime, duration));
            if (!emission.enabled || end < from) return 0;
            float n = emission.rateOverTime.constantMax * (end - from);
            for (int i = 0; i < emission.burstCount; i++)
            {
                var b = emission.GetBurst(i);
                if (!main.loop || duration <= 0f) { if (b.time >= from && b.time <= end) n += b.count; continue; }
                int first = Math.Max(0, (int)MathF.Ceiling((from - b.time) / duration));
                int last = (int)MathF.Floor((end - b.time) / duration);
                if (last >= first) n += b.count * (last - first + 1);
            }
            return Math.Min(main.maxParticles, (int)n);
        }
    }
}
