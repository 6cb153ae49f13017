/*
 * Crossfades background music between two AudioSource slots, following the highest-priority
 * MusicZone that contains the player, with a default clip outside all zones. targetSource marks
 * the slot that should be audible, and weights hold each slot's share of sourceVolume. LateUpdate
 * polls the player at pollInterval. RequestClip starts a fade toward the chosen clip, which
 * advances each frame on unscaled time until CompleteTransition snaps the weights and stops the
 * other slot. RestorePlayback restarts a stopped target at most twice a second. Nothing advances
 * while timeScale is 0 or AudioListener is paused.
 */
using UnityEngine;
using KinematicCharacterController.Examples;

[DisallowMultipleComponent]
public class ZoneMusicManager : MonoBehaviour
{
    [Header("Music")]
    [SerializeField] private AudioClip defaultClip;
    [Tooltip("Existing background music, adopted without starting another copy.")]
    [SerializeField] private AudioSource existingMusicSource;
    [SerializeField, Min(0f)] private float fadeSeconds = 3f;

    [Header("Player")]
    [SerializeField] private Transform player;
    [SerializeField] private ExampleCharacterController character;
    [SerializeField, Min(0f)] private float playerHeight = 1f;
    [SerializeField, Min(0.02f)] private float pollInterval = 0.15f;

    private readonly AudioSource[] sources = new AudioSource[2];
    /// <summary>
    /// True for a slot whose source sits on a child this component created or found by name; only
    /// those children are destroyed in OnDestroy.
    /// </summary>
    private readonly bool[] ownedSources = new bool[2];
    private readonly float[] weights = new float[2];
    /// <summary>
    /// Weights captured when a fade starts, interpolated toward 1 for the target slot and 0 for the
    /// other.
    /// </summary>
    private readonly float[] fadeStartWeights = new float[2];
    /// <summary>
    /// Serialized, with -1 meaning not yet captured. The first initialization stores the adopted
    /// source's volume (or 1), and every later fade scales to that level.
    /// </summary>
    [SerializeField, HideInInspector] private float sourceVolume = -1f;
    private float nextPollTime;
    /// <summary>
    /// -1 means no clip is requested and neither slot should be audible.
    /// </summary>
    private int targetSource = -1;
    private float fadeElapsed;
    private float transitionSeconds;
    private AudioClip requestedClip;
    private bool transitioning;
    private bool initialized;
    private bool suspended;
    private float nextPlaybackAttempt;
    public MusicZone CurrentZone { get; private set; }

    private void Awake()
    {
        EnsureInitialized();
    }

    private void EnsureInitialized()
    {
        // Does full work only until both slots exist. LateUpdate calls it every frame, so a
        // destroyed slot is rebuilt.
        if (initialized && sources[0] != null && sources[1] != null)
        {
            return;
        }

        if (existingMusicSource == null)
        {
            existingMusicSource = GetComponent<AudioSource>();
        }

        if (sourceVolume < 0f)
        {
            sourceVolume = existingMusicSource != null ? existingMusicSource.volume : 1f;
        }

        if (defaultClip == null)
        {
            defaultClip = existingMusicSource != null ? existingMusicSource.clip : null;
        }

        // Slot 0 prefers a child named for it from an earlier run, then the existing music source,
        // then a new child. Only found or created children are marked owned.
        if (sources[0] == null)
        {
            sources[0] = FindOwnedSource(0);
            ownedSources[0] = sources[0] != null;

            if (sources[0] == null)
            {
                sources[0] = existingMusicSource != null ? existingMusicSource : CreateSource(0);
            }
        }

        if (sources[1] == null)
        {
            sources[1] = CreateSource(1);
        }

        if (defaultClip == null)
        {
            defaultClip = sources[0].clip;
        }

        for (int i = 0; i < sources.Length; i++)
        {
            ConfigureSource(sources[i]);
            EnsureAvailableSource(i);
        }

        sources[1].outputAudioMixerGroup = sources[0].outputAudioMixerGroup;

        if (requestedClip == null)
        {
            requestedClip = defaultClip;
        }

        targetSource = -1;
        // Among slots already holding the requested clip, the louder one becomes the target, so an
        // adopted track that is already playing is kept rather than restarted.
        for (int i = 0; i < sources.Length; i++)
        {
            if (requestedClip != null && sources[i].clip == requestedClip &&
                (targetSource < 0 || sources[i].volume > sources[targetSource].volume))
            {
                targetSource = i;
            }
        }

        if (requestedClip != null && targetSource < 0)
        {
            targetSource = 0;
            sources[0].Stop();
            sources[0].clip = requestedClip;
        }

        transitioning = false;
        CompleteTransition();
        initialized = true;
        nextPlaybackAttempt = 0f;
        RestorePlayback();
    }

    private void OnEnable()
    {
        nextPollTime = 0f;
        EnsureInitialized();
        ResumeSuspendedSources();
        nextPlaybackAttempt = 0f;
        RestorePlayback();
    }

    private void OnDisable()
    {
        if (!initialized)
        {
            return;
        }

        foreach (AudioSource source in sources)
        {
            if (source != null)
            {
                source.Pause();
            }
        }

        suspended = true;
        CurrentZone = null;
    }

    private void OnDestroy()
    {
        for (int i = 0; i < sources.Length; i++)
        {
            if (ownedSources[i] && sources[i] != null)
            {
                Destroy(sources[i].gameObject);
            }
        }
    }

    private void LateUpdate()
    {
        EnsureInitialized();
        // While paused by timeScale 0 or AudioListener.pause, polling, restart attempts and fades
        // all wait.
        if (Time.timeScale <= 0f || AudioListener.pause)
        {
            return;
        }

        ResumeSuspendedSources();

        // Zone checks run on unscaled time at most once per pollInterval, with a floor of 0.02
        // seconds, not every frame.
        if (Time.unscaledTime >= nextPollTime)
        {
            nextPollTime = Time.unscaledTime + Mathf.Max(0.02f, pollInterval);
            UpdateZone();
        }

        RestorePlayback();

        if (!transitioning)
        {
            return;
        }

        fadeElapsed += Time.unscaledDeltaTime;
        // Fade progress is linear in unscaled time. With a 3-second fade and 1.5 seconds elapsed,
        // a slot fading from 0.2 toward 1 sits at 0.6.
        float progress = transitionSeconds <= 0f ? 1f : Mathf.Clamp01(fadeElapsed / transitionSeconds);

        for (int i = 0; i < sources.Length; i++)
        {
            weights[i] = Mathf.Lerp(fadeStartWeights[i], i == targetSource ? 1f : 0f, progress);
            if (sources[i] != null)
            {
                sources[i].volume = sourceVolume * weights[i];
            }
        }

        if (progress >= 1f)
        {
            CompleteTransition();
        }
    }

    private AudioSource CreateSource(int index)
    {
        // A child named "Zone Music 1" or "Zone Music 2" left from earlier is reactivated and
        // reused instead of being duplicated.
        AudioSource existing = FindOwnedSource(index);
        if (existing != null)
        {
            existing.gameObject.SetActive(true);
            existing.enabled = true;
            ConfigureSource(existing);
            ownedSources[index] = true;
            return existing;
        }

        GameObject child = new GameObject("Zone Music " + (index + 1));
        child.transform.SetParent(transform, false);

        AudioSource source = child.AddComponent<AudioSource>();
        ConfigureSource(source);
        source.volume = 0f;
        ownedSources[index] = true;
        return source;
    }

    private static void ConfigureSource(AudioSource source)
    {
        source.playOnAwake = false;
        source.loop = true;
        source.spatialBlend = 0f;
        source.dopplerLevel = 0f;
    }

    private AudioSource FindOwnedSource(int index)
    {
        Transform existing = transform.Find("Zone Music " + (index + 1));
        return existing != null ? existing.GetComponent<AudioSource>() : null;
    }

    private void EnsureAvailableSource(int index)
    {
        AudioSource source = sources[index];
        // A slot whose source is disabled or inactive in the hierarchy cannot play, so it is
        // silenced and replaced by an owned child at weight 0.
        if (source != null && source.enabled && source.gameObject.activeInHierarchy)
        {
            return;
        }

        if (source != null)
        {
            source.Stop();
            source.volume = 0f;
        }

        sources[index] = CreateSource(index);
        weights[index] = 0f;
    }

    private void RestorePlayback()
    {
        if (!isActiveAndEnabled || Time.timeScale <= 0f || AudioListener.pause ||
            requestedClip == null || targetSource < 0)
        {
            return;
        }

        EnsureAvailableSource(targetSource);
        AudioSource target = sources[targetSource];
        if (target.clip != requestedClip)
        {
            target.Stop();
            target.clip = requestedClip;
        }

        if (!transitioning)
        {
            weights[targetSource] = 1f;
            target.volume = sourceVolume;
        }

        // An existing source that is neither slot is stopped and muted so it never plays alongside
        // the managed music.
        if (existingMusicSource != null && existingMusicSource != sources[0] &&
            existingMusicSource != sources[1])
        {
            if (existingMusicSource.isPlaying)
            {
                existingMusicSource.Stop();
            }

            existingMusicSource.volume = 0f;
        }

        // Restarts are skipped while the target is playing, within 0.5 seconds of the previous
        // attempt, or when the clip data failed to load, which avoids a Play call every frame.
        if (target.isPlaying || Time.unscaledTime < nextPlaybackAttempt ||
            target.clip.loadState == AudioDataLoadState.Failed)
        {
            return;
        }

        nextPlaybackAttempt = Time.unscaledTime + 0.5f;
        target.UnPause();
        if (!target.isPlaying)
        {
            target.Play();
        }
    }

    private void ResumeSuspendedSources()
    {
        if (!suspended || Time.timeScale <= 0f || AudioListener.pause)
        {
            return;
        }

        foreach (AudioSource source in sources)
        {
            if (source != null && source.gameObject.activeInHierarchy && source.enabled)
            {
                source.UnPause();
            }
        }

        suspended = false;
    }

    private bool TryGetPlayerPosition(out Vector3 position)
    {
        // The character is looked up once and cached in the field. The search starts near the
        // player transform if one is assigned, otherwise it takes the first ExamplePlayer or
        // character in the scene.
        if (character == null)
        {
            if (player != null)
            {
                character = player.GetComponentInParent<ExampleCharacterController>();
                if (character == null)
                {
                    character = player.GetComponentInChildren<ExampleCharacterController>();
                }
            }
            else
            {
                ExamplePlayer examplePlayer = Object.FindFirstObjectByType<ExamplePlayer>();
                character = examplePlayer != null ? examplePlayer.Character : Object.FindFirstObjectByType<ExampleCharacterController>();
            }
        }

        if (character != null)
        {
            // The probe point is raised playerHeight along the character's up direction, using the
            // motor's TransientPosition when a motor exists. With feet at y 0, up +Y and a height
            // of 1, the point is at y 1.
            position = character.Motor != null
                ? character.Motor.TransientPosition + character.Motor.CharacterUp * playerHeight
                : character.transform.position + character.transform.up * playerHeight;
            return character.gameObject.activeInHierarchy;
        }

        if (player != null && player.gameObject.activeInHierarchy)
        {
            position = player.position + player.up * playerHeight;
            return true;
        }

        position = default;
        return false;
    }

    private void UpdateZone()
    {
        MusicZone best = null;
        if (TryGetPlayerPosition(out Vector3 playerPosition))
        {
            foreach (MusicZone zone in MusicZone.ActiveZones)
            {
                if (zone == null || !zone.Contains(playerPosition))
                {
                    continue;
                }

                // The highest priority wins. Ties go to the lower instance ID, so the choice does
                // not depend on the order of the zone list.
                if (best == null || zone.Priority > best.Priority ||
                    (zone.Priority == best.Priority && zone.GetInstanceID() < best.GetInstanceID()))
                {
                    best = zone;
                }
            }
        }

        CurrentZone = best;
        // A zone without a clip gets the default clip with the zone's own fade time. Outside all
        // zones, the manager's fadeSeconds applies.
        AudioClip clip = best != null && best.Clip != null ? best.Clip : defaultClip;
        RequestClip(clip, best != null ? best.FadeDuration : fadeSeconds);
    }

    private void RequestClip(AudioClip clip, float duration)
    {
        // If the same clip is already on the target slot, or no clip is requested again, no new
        // fade starts and playback is only kept alive.
        if (clip == requestedClip && (clip == null || targetSource >= 0 &&
            sources[targetSource] != null && sources[targetSource].clip == clip))
        {
            RestorePlayback();
            return;
        }

        for (int i = 0; i < sources.Length; i++)
        {
            EnsureAvailableSource(i);
        }

        requestedClip = clip;
        targetSource = -1;

        // With a null clip, targetSource stays -1, so the fade takes both slots to silence.
        if (clip != null)
        {
            // A slot already holding the clip is reused, so a fade back to the previous clip picks
            // up the source that was fading out without restarting it.
            for (int i = 0; i < sources.Length; i++)
            {
                if (sources[i] != null && sources[i].clip == clip)
                {
                    targetSource = i;
                    break;
                }
            }

            if (targetSource < 0)
            {
                // Otherwise the quieter slot is reloaded. With weights 0.3 and 0.7, slot 0 is
                // picked, stopped, muted and given the new clip.
                targetSource = weights[0] <= weights[1] ? 0 : 1;
                sources[targetSource].Stop();
                sources[targetSource].clip = clip;
                sources[targetSource].volume = 0f;
                weights[targetSource] = 0f;
            }

            if (!sources[targetSource].isPlaying && Time.timeScale > 0f && !AudioListener.pause)
            {
                sources[targetSource].Play();
            }
        }

        // Starting weights are snapshotted so a request mid-fade blends from the current mix
        // instead of jumping.
        for (int i = 0; i < sources.Length; i++)
        {
            fadeStartWeights[i] = weights[i];
        }

        fadeElapsed = 0f;
        transitionSeconds = Mathf.Max(0f, duration);
        nextPlaybackAttempt = 0f;
        transitioning = true;

        if (transitionSeconds <= 0f)
        {
            CompleteTransition();
        }
    }

    private void CompleteTransition()
    {
        transitioning = false;

        for (int i = 0; i < sources.Length; i++)
        {
            weights[i] = i == targetSource ? 1f : 0f;
            if (sources[i] == null)
            {
                continue;
            }

            sources[i].volume = sourceVolume * weights[i];
            // Non-target slots are stopped once silent, so a later return to their clip starts
            // from the beginning.
            if (i != targetSource)
            {
                sources[i].Stop();
            }
        }
    }
}
