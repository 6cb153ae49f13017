/*
 * Runs a garden bed of plant slots. Seeds are planted and crops harvested through each slot, and
 * watering goes through the control panel. A full water cartridge starts a coroutine that plays
 * the insert animation and turns every NeedsWater slot into Growing. It then closes the glass and
 * waits until Update has brought all growing plants to Ready. After that it opens the glass, plays
 * the eject animation and leaves an empty cartridge for the player to take. The flags
 * isProcessing, glassClosed and glassMoving, plus a pending cartridge, block slot actions and new
 * watering while a cycle runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GardenBed : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Slot lifecycle: Empty, then NeedsWater after planting, Growing after a cartridge is used,
    /// Ready when the growth time has passed, and back to Empty after harvest.
    /// </summary>
    public enum BedState { Empty, NeedsWater, Growing, Ready }

    [Header("Plants")]
    [SerializeField] private PlantCatalog catalog;
    /// <summary>
    /// Two slots by default, matching the 0 to 1 range of GardenBedSlot.slotIndex.
    /// </summary>
    [SerializeField]
    private PlantSlot[] slots = new[] { new PlantSlot(), new PlantSlot() };
    [Header("Interaction")]
    [Tooltip("Объект Laptop. Общие действия грядки доступны только через его коллайдеры.")]
    [SerializeField] private Transform controlPanel;

    [Header("Water Cartridges")]
    [SerializeField] private ItemData fullCartridge;
    [SerializeField] private ItemData emptyCartridge;

    [Header("Cartridge Animation")]
    [SerializeField] private GameObject cartridgeVisual;
    [SerializeField] private Animator cartridgeAnimator;
    [SerializeField] private string insertTrigger = "InsertCartridge";
    [SerializeField] private string ejectTrigger = "EjectCartridge";
    [SerializeField] private string insertState = "InsertCartridge";
    [SerializeField] private string ejectState = "EjectCartridge";

    [Header("Glass Blend Shape")]
    [SerializeField] private SkinnedMeshRenderer glassRenderer;
    [SerializeField] private string glassBlendShapeName = "Close";
    [SerializeField, Range(0f, 100f)] private float glassOpenWeight = 100f;
    [SerializeField, Range(0f, 100f)] private float glassClosedWeight;
    [SerializeField, Min(0.01f)] private float glassAnimationDuration = 0.5f;
    /// <summary>
    /// Stays -1 when there is no renderer or the blend shape is missing; the glass then never
    /// animates, though glassClosed is still toggled.
    /// </summary>
    int glassBlendShapeIndex = -1;
    Coroutine glassCoroutine;
    bool glassClosed;
    bool glassMoving;

    [Header("Particles")]
    [SerializeField, Min(0.1f)] private float particleScale = 1f;

    /// <summary>
    /// isProcessing is true from the moment a cartridge is consumed until ProcessCartridge ends.
    /// animationCompleted is the result flag written by PlayCartridgeAnimation.
    /// </summary>
    bool isProcessing, animationCompleted;
    /// <summary>
    /// The cartridge waiting to be taken back: the full one if the insert animation failed, or the
    /// empty one after a finished cycle.
    /// </summary>
    ItemData cartridgeToCollect;

    /// <summary>
    /// Null when nothing is pending and no cycle runs, so InteractionPrompt falls through to its
    /// watering, harvest and seed messages.
    /// </summary>
    string CartridgePrompt => cartridgeToCollect ? cartridgeToCollect == emptyCartridge ? "Забрать пустую капсулу" : "Забрать капсулу с водой" : isProcessing ? HasPlants(BedState.Growing) ? "Растения растут" : "Грядка работает" : null;

    public string InteractionPrompt => CartridgePrompt ?? (CanWater() ? "Вставить капсулу с водой" : HasPlants(BedState.Ready) ? "Урожай готов" : "Нужны семена");

    void Awake()
    {
        if (cartridgeVisual) cartridgeVisual.SetActive(false);
        if (glassRenderer && glassRenderer.sharedMesh)
        {
            glassBlendShapeIndex = glassRenderer.sharedMesh.GetBlendShapeIndex(glassBlendShapeName);
            if (glassBlendShapeIndex >= 0) glassRenderer.SetBlendShapeWeight(glassBlendShapeIndex, glassOpenWeight);
            else Debug.LogWarning($"GardenBed: Blend Shape '{glassBlendShapeName}' не найден.", this);
        }
    }

    void Update()
    {
        if (slots == null) return;
        foreach (var slot in slots)
        {
            if (slot == null || slot.state != BedState.Growing || slot.plant == null) continue;
            slot.growthTimer += Time.deltaTime;
            // Duration is floored at one second. For example, growthSeconds 30 with a timer of 15
            // gives 0.5, and growthSeconds 0 still takes one second.
            float progress = Mathf.Clamp01(slot.growthTimer / Mathf.Max(1f, slot.plant.growthSeconds));
            if (slot.growthVisual) slot.growthVisual.SetGrowth(progress);
            // Reaching Ready is what lets ProcessCartridge stop waiting on HasPlants(Growing).
            if (progress >= 1f) slot.state = BedState.Ready;
        }
    }

    public void Interact(PlayerInteractor player)
    {
        // HandleCartridge returns true whenever it took the interaction (busy or a cartridge
        // pending), so watering is only tried when neither applies.
        if (player == null || player.Inventory == null || HandleCartridge(player.Inventory)) return;
        if (CanWater()) InsertWaterCartridge(player.Inventory);
    }

    public bool IsControlPanel(Collider col) => controlPanel && col.transform.IsChildOf(controlPanel);
    public Vector3 ControlPanelPosition => controlPanel ? controlPanel.position : transform.position;
    /// <summary>
    /// Returns 2 when the selected item is the full cartridge and watering is possible. Returns 1
    /// when a cartridge can be collected or watering is possible, otherwise 0.
    /// </summary>
    public int GetControlPanelPriority(ItemData selectedItem) => fullCartridge && selectedItem == fullCartridge && CanWater() ? 2 : cartridgeToCollect || CanWater() ? 1 : 0;

    public Vector3 GetSlotPosition(int index) => GetSlot(index)?.spawnPoint ? GetSlot(index).spawnPoint.position : transform.position;
    public int GetSlotPriority(int index, ItemData selectedItem)
    {
        PlantSlot slot = GetSlot(index);
        // Any lock gives 0. An empty slot scores 2 only if the catalog maps the selected item to a
        // plant, and a ready slot scores 1.
        return slot == null || isProcessing || glassClosed || glassMoving ? 0 :
            slot.state == BedState.Empty && catalog && catalog.FindBySeed(selectedItem) ? 2 :
            slot.state == BedState.Ready ? 1 : 0;
    }
    public string GetSlotPrompt(int index)
    {
        PlantSlot slot = GetSlot(index);
        if (slot == null) return "Место не настроено";
        if (glassClosed || glassMoving) return "Грядка закрыта";
        if (isProcessing) return "Грядка работает";
        return slot.state switch { BedState.Empty => "Посадить семена", BedState.NeedsWater => "Нужна вода — используйте Laptop", BedState.Growing => "Растение растёт", BedState.Ready => "Собрать урожай", _ => "Грядка" };
    }
    public void InteractSlot(int index, PlayerInteractor player)
    {
        PlantSlot slot = GetSlot(index);
        if (slot == null || player == null || player.Inventory == null) return;
        var inventory = player.Inventory;
        // Slots are frozen for the whole watering cycle, including glass movement.
        if (isProcessing || glassClosed || glassMoving) return;

        switch (slot.state)
        {
            case BedState.Empty:
                // The selected inventory item is treated as a seed and looked up in the catalog;
                // without a catalog nothing can be planted.
                PlantData selectedPlant = catalog ? catalog.FindBySeed(inventory.SelectedItem) : null;
                if (selectedPlant) PlantSeed(slot, selectedPlant, inventory);
                else Debug.Log("Выбери семена!", this);
                break;
            case BedState.Ready:
                Harvest(slot, inventory);
                break;
        }
    }
    PlantSlot GetSlot(int index) => slots != null && index >= 0 && index < slots.Length ? slots[index] : null;
    void PlantSeed(PlantSlot slot, PlantData plant, PlayerInventory inventory)
    {
        // Configuration is checked before the seed is consumed, so a misconfigured slot does not
        // take the item.
        if (!slot.spawnPoint || !plant.plantPrefab) { Debug.LogError("GardenBed: Не настроен SpawnPoint или Prefab растения.", this); return; }
        if (!inventory.TryConsumeSelected(1)) return;
        // The plant is parented to the spawn point and its local transform is reset so it sits
        // exactly on that point.
        slot.visual = Instantiate(plant.plantPrefab, slot.spawnPoint);
        slot.visual.transform.localPosition = Vector3.zero; slot.visual.transform.localRotation = Quaternion.identity;
        slot.growthVisual = slot.visual.GetComponentInChildren<PlantGrowthVisual>();
        // Growth does not start here; the timer only runs once a cartridge moves the slot to
        // Growing.
        slot.plant = plant; slot.growthTimer = 0f; slot.state = BedState.NeedsWater;
        if (slot.growthVisual) slot.growthVisual.SetGrowth(0f);
        PlaySlotParticles(InteractionParticleEffect.Planting, slot);
    }
    bool CanWater() => !isProcessing && !cartridgeToCollect && !glassClosed && !glassMoving && HasPlants(BedState.NeedsWater);
    void InsertWaterCartridge(PlayerInventory inventory)
    {
        if (!CanWater()) return;
        if (inventory.SelectedItem != fullCartridge) { Debug.Log("Выбери полную капсулу с водой в инвентаре!", this); return; }
        // Validation and showing the cartridge happen before the item is taken; on failure the
        // visual is hidden again and nothing is consumed.
        if (!PrepareCartridge()) { if (cartridgeVisual) cartridgeVisual.SetActive(false); Debug.LogError("GardenBed: Назначь WaterItem, Animator, предметы капсул, два Trigger и состояния анимаций.", this); return; }
        // PrepareCartridge has already shown the visual, so it is hidden again when the item
        // cannot be consumed.
        if (!inventory.TryConsumeSelected(1)) { cartridgeVisual.SetActive(false); Debug.Log("В выбранном слоте нет полной капсулы с водой!", this); return; }
        isProcessing = true; StartCoroutine(ProcessCartridge());
    }
    bool PrepareCartridge()
    {
        // Checks that both cartridge items, the visual and a usable, running Animator are
        // assigned.
        if (!fullCartridge || !emptyCartridge || !cartridgeVisual || !cartridgeAnimator || !cartridgeAnimator.enabled || !cartridgeAnimator.runtimeAnimatorController || cartridgeAnimator.speed <= 0f) return false;
        // The visual is activated before the isActiveAndEnabled check, since the Animator may only
        // become active with it.
        cartridgeVisual.SetActive(true);
        if (!cartridgeAnimator.isActiveAndEnabled) return false;
        // AlwaysAnimate keeps the state advancing while off-screen, so the completion wait is not
        // stalled by culling. Rebind and Update(0) restart the controller from its default state.
        cartridgeAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        cartridgeAnimator.Rebind(); cartridgeAnimator.Update(0f);
        if (cartridgeAnimator.layerCount == 0) return false;
        // Both trigger names must exist as Trigger parameters, and both states must exist on layer
        // 0.
        bool hasInsertTrigger = false, hasEjectTrigger = false;
        foreach (var parameter in cartridgeAnimator.parameters)
            if (parameter.type == AnimatorControllerParameterType.Trigger)
            {
                hasInsertTrigger |= parameter.name == insertTrigger;
                hasEjectTrigger |= parameter.name == ejectTrigger;
            }
        return hasInsertTrigger && hasEjectTrigger && HasAnimationState(insertState) && HasAnimationState(ejectState);
    }
    /// <summary>
    /// Accepts either the short state name or the layer-qualified path, such as "Base
    /// Layer.InsertCartridge".
    /// </summary>
    bool HasAnimationState(string stateName) =>
        cartridgeAnimator.HasState(0, Animator.StringToHash(stateName)) ||
        cartridgeAnimator.HasState(0, Animator.StringToHash(cartridgeAnimator.GetLayerName(0) + "." + stateName));
    IEnumerator ProcessCartridge()
    {
        yield return PlayCartridgeAnimation(insertTrigger, insertState);
        // If the insert animation did not finish, the full cartridge is handed back and no plant
        // is watered.
        if (!animationCompleted) { cartridgeToCollect = fullCartridge; isProcessing = false; yield break; }
        foreach (var slot in slots)
            if (slot != null && slot.state == BedState.NeedsWater && slot.plant != null)
            {
                // Each watered slot restarts its timer, so growth is counted from this moment.
                slot.growthTimer = 0f;
                slot.state = BedState.Growing;
                PlaySlotParticles(InteractionParticleEffect.WaterSplash, slot);
            }
        // The glass stays closed until Update has turned every Growing slot into Ready.
        SetGlassClosed(true);
        while (HasPlants(BedState.Growing)) yield return null;
        SetGlassClosed(false);
        while (glassMoving) yield return null;
        yield return PlayCartridgeAnimation(ejectTrigger, ejectState);
        cartridgeToCollect = emptyCartridge; isProcessing = false;
    }
    /// <summary>
    /// Waits frame by frame with a two-second timeout. Once the target state is reached, the
    /// timeout grows to the clip time plus two seconds. For example, a 1.5 s clip at speed 0.5
    /// allows 5 s. Completion needs a non-looping state, no transition and normalizedTime at least
    /// 1; otherwise an error is logged and animationCompleted stays false.
    /// </summary>
    IEnumerator PlayCartridgeAnimation(string trigger, string stateName)
    {
        animationCompleted = false;
        // Both triggers are cleared so a leftover one cannot fire the other transition.
        cartridgeAnimator.ResetTrigger(insertTrigger); cartridgeAnimator.ResetTrigger(ejectTrigger);
        cartridgeAnimator.SetTrigger(trigger);
        float elapsed = 0f, timeout = 2f;
        while (elapsed < timeout)
        {
            yield return null;
            elapsed += Time.deltaTime;
            // A destroyed or disabled Animator ends the wait early and falls through to the error
            // log.
            if (cartridgeAnimator == null || !cartridgeAnimator.isActiveAndEnabled) break;
            AnimatorStateInfo state = cartridgeAnimator.GetCurrentAnimatorStateInfo(0);
            // Until the animator enters the target state, only the initial timeout applies.
            if (!state.IsName(stateName) && !state.IsName(cartridgeAnimator.GetLayerName(0) + "." + stateName)) continue;
            float currentSpeed = Mathf.Abs(state.speed * state.speedMultiplier * cartridgeAnimator.speed);
            timeout = Mathf.Max(timeout, state.length / Mathf.Max(0.01f, currentSpeed) + 2f);
            if (!cartridgeAnimator.IsInTransition(0) && !state.loop && state.normalizedTime >= 1f)
            {
                animationCompleted = true;
                yield break;
            }
        }
        Debug.LogError($"GardenBed: Не завершилась анимация '{stateName}'. Проверь переходы и отключи Loop Time.", this);
    }
    bool HandleCartridge(PlayerInventory inventory)
    {
        // The interaction is swallowed while a cycle runs, so the caller does not try to water.
        if (isProcessing) return true;
        if (!cartridgeToCollect) return false;
        // With a full inventory the cartridge stays pending, but the interaction still counts as
        // handled.
        if (!inventory.TryAdd(cartridgeToCollect, 1)) { Debug.Log("Недостаточно места в инвентаре!", this); return true; }
        Vector3 particlePosition = cartridgeVisual ? cartridgeVisual.transform.position : ControlPanelPosition;
        InteractionParticles.Play(cartridgeToCollect == fullCartridge ?
            InteractionParticleEffect.FullCartridge : InteractionParticleEffect.EmptyCartridge,
            particlePosition + transform.up * 0.1f, transform.up, particleScale);
        cartridgeToCollect = null;
        if (cartridgeVisual)
        {
            // The Animator bool is set before the visual is hidden.
            cartridgeAnimator.SetBool("WaterInteract", true);
            cartridgeVisual.SetActive(false);
        }
        return true;
    }
    void Harvest(PlantSlot slot, PlayerInventory inventory)
    {
        // A plant without a harvest item stays Ready and cannot be harvested.
        if (slot.plant == null || slot.plant.harvestItem == null) return;
        // If the inventory rejects the harvest, the slot keeps its plant and stays Ready.
        if (!inventory.TryAdd(slot.plant.harvestItem, slot.plant.harvestAmount)) { Debug.Log("Инвентарь заполнен!", this); return; }
        PlaySlotParticles(InteractionParticleEffect.Harvest, slot);
        if (slot.visual) Destroy(slot.visual);
        // Clears every runtime field so the slot can be planted again.
        slot.visual = null; slot.growthVisual = null; slot.plant = null; slot.growthTimer = 0f; slot.state = BedState.Empty;
    }
    void PlaySlotParticles(InteractionParticleEffect effect, PlantSlot slot)
    {
        Vector3 position = slot.spawnPoint ? slot.spawnPoint.position : transform.position;
        InteractionParticles.Play(effect, position + transform.up * 0.15f, transform.up, particleScale);
    }
    void SetGlassClosed(bool closed)
    {
        // The flag is set even without a usable renderer, so slot locking still follows open and
        // closed.
        glassClosed = closed;
        if (!glassRenderer || glassBlendShapeIndex < 0) return;
        // Stopping the running animation lets the new one start from the current weight instead of
        // fighting it.
        if (glassCoroutine != null) StopCoroutine(glassCoroutine);
        glassCoroutine = StartCoroutine(AnimateGlass(closed ? glassClosedWeight : glassOpenWeight));
    }
    IEnumerator AnimateGlass(float target)
    {
        glassMoving = true;
        // Eases from the current weight with SmoothStep. For example, at elapsed 0.25 of 0.5 s, t
        // is 0.5 and the weight is halfway.
        float start = glassRenderer.GetBlendShapeWeight(glassBlendShapeIndex), duration = Mathf.Max(0.01f, glassAnimationDuration), elapsed = 0f;
        while (elapsed < duration)
        {
            float t = Mathf.SmoothStep(0f, 1f, elapsed / duration);
            glassRenderer.SetBlendShapeWeight(glassBlendShapeIndex, Mathf.Lerp(start, target, t));
            elapsed += Time.deltaTime;
            yield return null;
        }
        // The loop can exit before t reaches 1, so the final weight is set explicitly.
        glassRenderer.SetBlendShapeWeight(glassBlendShapeIndex, target);
        glassMoving = false;
        glassCoroutine = null;
    }
    bool HasPlants(BedState state)
    {
        if (slots == null) return false;
        foreach (var slot in slots) if (slot != null && slot.state == state) return true;
        return false;
    }

    /// <summary>
    /// Only the spawn point is serialized. Runtime state is NonSerialized, so every slot starts
    /// Empty.
    /// </summary>
    [Serializable]
    class PlantSlot
    {
        public Transform spawnPoint;
        [NonSerialized] public BedState state = BedState.Empty;
        [NonSerialized] public PlantData plant;
        [NonSerialized] public GameObject visual;
        [NonSerialized] public PlantGrowthVisual growthVisual;
        [NonSerialized] public float growthTimer;
    }
}

/// <summary>
/// Forwards prompt, priority, position and interaction for one slot index to its GardenBed, found
/// on a parent when not assigned.
/// </summary>
public class GardenBedSlot : MonoBehaviour, IInteractable
{
    [SerializeField] GardenBed gardenBed;
    [SerializeField, Range(0, 1)] int slotIndex;

    public GardenBed Bed => gardenBed;
    public Vector3 InteractionPosition => gardenBed ? gardenBed.GetSlotPosition(slotIndex) : transform.position;
    public int GetInteractionPriority(ItemData selectedItem) => gardenBed ? gardenBed.GetSlotPriority(slotIndex, selectedItem) : 0;
    void Awake() { if (!gardenBed) gardenBed = GetComponentInParent<GardenBed>(); }
    public string InteractionPrompt => gardenBed ? gardenBed.GetSlotPrompt(slotIndex) : "Место не настроено";
    public void Interact(PlayerInteractor player) { if (gardenBed) gardenBed.InteractSlot(slotIndex, player); }
}
