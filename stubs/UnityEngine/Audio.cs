// Stand-in for Unity's audio types: keeps playback state plainly (no sound output) so the game's scripts can run.
using System;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        float clipLength;
        AudioDataLoadState loadStateValue = AudioDataLoadState.Loaded;

        AudioClip() { }

        public float length => clipLength;
        public AudioDataLoadState loadState => loadStateValue;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, clipLength = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    /// <summary>Global listener settings; the host resets them between tests.</summary>
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        internal static void ResetState() { volume = 1f; pause = false; }
    }

    /// <summary>Tracks play, pause and position in real time; nothing is heard.</summary>
    public class AudioSource : Behaviour, IEngineTick
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        [NonSerialized] bool playing, paused, touched;
        [NonSerialized] float position;
        [NonSerialized] internal int oneShotCount;

        public bool isPlaying => playing && !paused;
        public float time
        {
            get => position;
            set => position = Math.Clamp(value, 0f, clip != null ? clip.length : 0f);
        }

        /// <summary>Starts from the beginning; a disabled source or one without a playable clip does not start.</summary>
        public void Play()
        {
            touched = true;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            paused = false; position = 0f;
            playing = clip != null && clip.loadState != AudioDataLoadState.Failed;
        }

        public void Stop() { touched = true; playing = paused = false; position = 0f; }
        public void Pause() { touched = true; if (playing) paused = true; }
        public void UnPause() { touched = true; paused = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { if (clip != null) oneShotCount++; }

        /// <summary>Plays on a temporary "One shot audio" object that is destroyed once the clip has ended.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.Play();
            Destroy(go, clip.length);
        }

        void IEngineTick.EngineTick()
        {
            // Play on awake: starts on the first frame unless a script already controlled the source.
            if (!touched) { touched = true; if (playOnAwake && clip != null) Play(); }
            if (!isPlaying || AudioListener.pause) return;
            position += Time.unscaledDeltaTime;
            float length = clip != null ? clip.length : 0f;
            if (position < length) return;
            if (loop && length > 0f) position %= length;
            else Stop();
        }
    }
}
