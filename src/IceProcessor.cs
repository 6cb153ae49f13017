/*
 * Turns ice and empty cartridges that the player loads into full cartridges after a timed run.
 * Each Interact call does one thing, in this order: it hands out one ready cartridge if any are
 * waiting, otherwise it loads the selected ice or empty cartridge from the inventory, otherwise it
 * tries to start a batch. Starting a batch takes the ice and empty cartridges up front, sets
 * readyCartridges and a countdown, and turns on the animator bool, looping sound and steam. Update
 * counts down to zero and then turns them off. The prompt reads the same counters in the same
 * order as Interact.
 */
using UnityEngine;

/// <summary>
/// Переработка льда в промёрзшую воду нескольких пустых капсул одновременно.
/// </summary>
[DisallowMultipleComponent]
public class IceProcessor : MonoBehaviour, IInteractable
{
    [Header("Items")]
    [SerializeField] private ItemData smallIce;
    [SerializeField] private ItemData largeIce;
    [SerializeField] private ItemData emptyCartridge;
    [SerializeField] private ItemData fullCartridge;

    [Header("Processing")]
    [SerializeField, Min(1)] private int smallIceUnits = 1;
    [SerializeField, Min(1)] private int largeIceUnits = 4;
    /// <summary>
    /// Ice units spent on each cartridge. BatchSize and the start check both divide or compare by
    /// this.
    /// </summary>
    [SerializeField, Min(1)] private int iceUnitsPerCartridge = 2;
    /// <summary>
    /// Most empty cartridges the machine holds at once. CanLoadSelected refuses more.
    /// </summary>
    [SerializeField, Min(1)] private int maxEmptyCartridges = 2;
    /// <summary>
    /// Run time is this base for the first cartridge plus additionalCartridgeSeconds for each
    /// further one.
    /// </summary>
    [SerializeField, Min(0.1f)] private float singleCartridgeSeconds = 5f;
    [SerializeField, Min(0f)] private float additionalCartridgeSeconds = 3f;
    /// <summary>
    /// Name of the Animator Bool parameter that SetWorking looks up and sets.
    /// </summary>
    [SerializeField] private string workingBool = "IsWorking";

    [Header("Animation")]
    [SerializeField] private Animator animator;

    [Header("Audio")]
    [SerializeField] private AudioClip processingSound;
    [SerializeField, Range(0f, 1f)] private float processingVolume = 1f;
    [Header("Particles")]
    [SerializeField] private Transform particlePoint;
    [SerializeField, Min(0.1f)] private float particleScale = 1f;

    private PlayerInventory inventory;
    private AudioSource processingAudioSource;
    private ParticleSystem processingParticles;
    /// <summary>
    /// Local-space point computed once in Awake. Used for effects when particlePoint is not
    /// assigned.
    /// </summary>
    private Vector3 fallbackParticleLocalPosition;
    [SerializeField] private int iceUnits;
    private int emptyCartridges;
    /// <summary>
    /// Full cartridges waiting to be collected. Set only when a batch starts, and lowered one per
    /// collecting interaction.
    /// </summary>
    private int readyCartridges;
    /// <summary>
    /// Countdown of the current run. A value above zero means the machine is running.
    /// </summary>
    private float remainingSeconds;

    /// <summary>
    /// The Max(1) keeps the divisor in BatchSize nonzero even if the serialized value is zero or
    /// negative.
    /// </summary>
    private int IcePerCartridge => Mathf.Max(1, iceUnitsPerCartridge);
    private int CartridgeCapacity => Mathf.Max(1, maxEmptyCartridges);
    /// <summary>
    /// Cartridges one run can fill, limited by both loaded cartridges and whole cartridges' worth
    /// of ice. With 5 ice, 2 per cartridge and 2 empties, this is min(2, 5/2=2) = 2. With 3 ice it
    /// is min(2, 1) = 1, and the leftover unit stays.
    /// </summary>
    private int BatchSize => Mathf.Min(Mathf.Max(0, emptyCartridges), Mathf.Max(0, iceUnits) / IcePerCartridge);
    public bool IsProcessing => remainingSeconds > 0f;

    public string InteractionPrompt
    {
        get
        {
            // Running and waiting-pickup states take precedence, matching the early returns in
            // Interact.
            if (remainingSeconds > 0f)
                return $"Переработка: {Mathf.CeilToInt(remainingSeconds)} с";
            if (readyCartridges > 0)
                return $"Забрать воду ({readyCartridges})";

            // The inventory can be null if Awake found no PlayerInventory and no player has
            // interacted yet.
            ItemData selected = inventory != null ? inventory.SelectedItem : null;
            string projection = $"Лёд: {iceUnits}; капсулы: {emptyCartridges}/{CartridgeCapacity}";
            if (CanLoadSelected(selected))
                return (selected == smallIce || selected == largeIce ? "Загрузить лёд — " : "Загрузить капсулу — ") + projection;
            if (BatchSize > 0)
                return $"Запустить переработку ({BatchSize}) — {projection}";
            // Hint when nothing can be loaded or started: with enough ice for one cartridge the
            // missing part must be a cartridge, otherwise ice.
            return (iceUnits >= IcePerCartridge ? "Загрузить капсулу — " : "Загрузить лёд — ") + projection;
        }
    }

    private void Awake()
    {
        // The scene's first PlayerInventory is used for prompts until Interact replaces it with
        // the interacting player's inventory.
        inventory = FindFirstObjectByType<PlayerInventory>();
        CacheParticlePosition();
        // Child object holding a looping, non-positional source (spatialBlend 0) for the run
        // sound.
        GameObject audioObject = new GameObject("Processing Audio");
        audioObject.transform.SetParent(transform, false);
        processingAudioSource = audioObject.AddComponent<AudioSource>();
        processingAudioSource.playOnAwake = false;
        processingAudioSource.loop = true;
        processingAudioSource.spatialBlend = 0f;
    }

    private void OnEnable()
    {
        // Update does not run while disabled, so a countdown pauses. Here the visuals and sound
        // are restored to match whatever time remains.
        bool working = remainingSeconds > 0f;
        SetWorking(working);
        SetProcessingAudio(working);
        SetProcessingParticles(working);
    }

    private void OnDisable()
    {
        SetWorking(false);
        SetProcessingAudio(false);
        SetProcessingParticles(false);
    }

    private void Update()
    {
        if (remainingSeconds <= 0f) return;
        // Clamping to exactly zero makes the equality check below fire once, on the frame the run
        // ends.
        remainingSeconds = Mathf.Max(0f, remainingSeconds - Time.deltaTime);
        if (remainingSeconds == 0f)
        {
            SetWorking(false);
            SetProcessingAudio(false);
            SetProcessingParticles(false);
        }
    }

    public void Interact(PlayerInteractor player)
    {
        // Interaction is ignored while running, so ready cartridges cannot be collected until the
        // run ends.
        if (player == null || player.Inventory == null || remainingSeconds > 0f) return;
        inventory = player.Inventory;

        if (smallIce == null || largeIce == null || emptyCartridge == null || fullCartridge == null)
        {
            Debug.LogError("IceProcessor: Назначь четыре ItemData в Inspector.", this);
            return;
        }

        // Ready cartridges are given out one per interaction. Loading and starting stay blocked
        // until all are taken.
        if (readyCartridges > 0)
        {
            // If the inventory has no room, the counter is left unchanged so the cartridge can be
            // collected later.
            if (inventory.TryAdd(fullCartridge, 1))
            {
                readyCartridges--;
                PlayParticles(InteractionParticleEffect.WaterSplash);
            }
            else Debug.Log("Недостаточно места в инвентаре!", this);
            return;
        }

        ItemData selected = inventory.SelectedItem;
        // The item is consumed only if CanLoadSelected passes. If consuming fails, control falls
        // through to starting a run.
        if (CanLoadSelected(selected) && inventory.TryConsumeSelected(1))
        {
            if (selected == smallIce || selected == largeIce)
            {
                // With defaults a large ice item adds 4 units, enough for two cartridges at 2
                // units each.
                int amount = Mathf.Max(1, selected == smallIce ? smallIceUnits : largeIceUnits);
                iceUnits += amount;
                PlayParticles(InteractionParticleEffect.IcePickup);
            }
            else
            {
                emptyCartridges++;
                PlayParticles(InteractionParticleEffect.Sparks);
            }
            return;
        }

        // Reached when the selected item cannot be loaded, for example a full cartridge or nothing
        // selected.
        TryStartProcessing();
    }

    private bool CanLoadSelected(ItemData selected)
    {
        // Needs a selected stack with at least one item.
        if (selected == null || inventory == null || inventory.GetSelectedAmount() <= 0) return false;
        if (selected == smallIce || selected == largeIce)
        {
            // Computed as long so the comparison below cannot overflow. Loading is refused once
            // adding would pass int.MaxValue.
            long amount = Mathf.Max(1, selected == smallIce ? smallIceUnits : largeIceUnits);
            return iceUnits <= int.MaxValue - amount;
        }
        // Any other item, including a full cartridge, cannot be loaded. Empty cartridges are
        // capped at CartridgeCapacity.
        return selected == emptyCartridge && emptyCartridges < CartridgeCapacity;
    }

    public bool TryStartProcessing()
    {
        // Refuses while disabled, running, holding uncollected cartridges, or while the game is
        // paused with timeScale at zero.
        if (!isActiveAndEnabled || remainingSeconds > 0f || readyCartridges > 0 || Time.timeScale <= 0f) return false;
        if (emptyCartridges <= 0 || iceUnits < IcePerCartridge)
        {
            Debug.Log($"Нужны минимум {IcePerCartridge} единицы льда и одна пустая капсула в машине.", this);
            return false;
        }

        int batch = BatchSize;
        if (batch <= 0) return false;
        if (smallIce == null || largeIce == null || emptyCartridge == null || fullCartridge == null)
        {
            Debug.LogError("IceProcessor: Назначь четыре ItemData в Inspector.", this);
            return false;
        }
        // SetWorking(true) both checks that the Bool parameter exists and sets it. Failure returns
        // before any counters change.
        if (animator == null || !animator.isActiveAndEnabled || !SetWorking(true))
        {
            Debug.LogError($"IceProcessor: Назначь активный Animator с Bool '{workingBool}'.", this);
            return false;
        }

        // Resources are taken at start. For example, with 5 ice, 2 empties and 2 per cartridge,
        // ice drops to 1, empties to 0, and 2 cartridges become ready.
        iceUnits -= batch * IcePerCartridge;
        emptyCartridges -= batch;
        readyCartridges = batch;
        // With defaults, a batch of 2 runs 5 + 3 × 1 = 8 seconds, and a batch of 1 runs 5 seconds.
        remainingSeconds = Mathf.Max(0.1f, singleCartridgeSeconds)
            + Mathf.Max(0f, additionalCartridgeSeconds) * (batch - 1);
        SetProcessingAudio(true);
        SetProcessingParticles(true);
        return true;
    }

    private void CacheParticlePosition()
    {
        bool hasMesh = false;
        Bounds bounds = new Bounds();
        // Merges world bounds of all child renderers, including inactive ones, to find the top of
        // the model.
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
        {
            // Particle renderers are skipped so effects do not inflate the model bounds.
            if (renderer is ParticleSystemRenderer) continue;
            if (hasMesh) bounds.Encapsulate(renderer.bounds);
            else
            {
                bounds = renderer.bounds;
                hasMesh = true;
            }
        }

        // Чуть выше верхней грани модели и немного вперёд.
        Vector3 up = transform.up;
        // Dotting the absolute up components with the box extents gives the half-size of the
        // bounds along transform.up. With no renderers, 1 is used.
        float extent = hasMesh ? Vector3.Dot(new Vector3(Mathf.Abs(up.x), Mathf.Abs(up.y), Mathf.Abs(up.z)), bounds.extents) : 1f;
        Vector3 worldPosition = (hasMesh ? bounds.center : transform.position) + up * (extent + 0.1f) + transform.forward * 0.15f;
        // Stored in local space so the point follows the machine if it moves or rotates later.
        fallbackParticleLocalPosition = transform.InverseTransformPoint(worldPosition);
    }

    private void PlayParticles(InteractionParticleEffect effect)
    {
        Vector3 position = particlePoint != null ? particlePoint.position : transform.TransformPoint(fallbackParticleLocalPosition);
        InteractionParticles.Play(effect, position, transform.up, particleScale);
    }

    private void SetProcessingParticles(bool working)
    {
        // Stopping and clearing the reference makes repeated calls harmless, and at most one steam
        // loop exists at a time.
        if (!working)
        {
            if (processingParticles != null) InteractionParticles.StopLoop(processingParticles);
            processingParticles = null;
            return;
        }
        if (processingParticles != null) return;
        Transform parent = particlePoint != null ? particlePoint : transform;
        // Under particlePoint the steam sits at its origin. Otherwise it sits at the cached
        // fallback point under this transform.
        Vector3 localPosition = particlePoint != null ? Vector3.zero : fallbackParticleLocalPosition;
        processingParticles = InteractionParticles.CreateLoop(InteractionParticleEffect.Steam, parent, localPosition, particleScale);
    }

    private void SetProcessingAudio(bool working)
    {
        if (processingAudioSource == null) return;
        // A missing clip is treated like stopping, so the run still proceeds silently.
        if (!working || processingSound == null)
        {
            processingAudioSource.Stop();
            return;
        }
        processingAudioSource.clip = processingSound;
        processingAudioSource.volume = processingVolume;
        // Play is skipped if already playing, so repeated calls do not restart the loop.
        if (!processingAudioSource.isPlaying) processingAudioSource.Play();
    }

    private bool SetWorking(bool working)
    {
        // Returns false unless the controller has a Bool parameter with the configured name.
        // TryStartProcessing uses this to refuse a run.
        if (animator == null || animator.runtimeAnimatorController == null) return false;
        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            if (parameter.type != AnimatorControllerParameterType.Bool || parameter.name != workingBool) continue;
            // AlwaysAnimate keeps the working animation running even when the renderer is off
            // screen.
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            animator.SetBool(workingBool, working);
            return true;
        }
        return false;
    }
}
