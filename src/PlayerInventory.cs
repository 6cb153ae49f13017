/*
 * Keeps a fixed number of item slots, each holding one item type and a count, plus a selected slot
 * chosen with number keys. TryAdd tops up matching stacks before using empty slots and refuses the
 * whole amount when it does not fit. TryConsume and TryConsumeSelected remove items and clear a
 * slot whose count reaches zero. CountItem and HasItem report totals for other scripts. Every
 * change redraws the slot views, and successful pickups play a sound through a child audio source
 * created in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerInventory : MonoBehaviour
{
    /// <summary>
    /// An empty slot has a null item and an amount of zero.
    /// </summary>
    [System.Serializable]
    private class InventorySlot
    {
        public ItemData item;
        public int amount;
    }

    [Header("Inventory")]
    [SerializeField, Range(1,9)] private int slotCount = 5;
    [Header("Inventory UI")]
    [SerializeField] private InventorySlotUI[] slotViews;
    [Header("Audio")]
    [SerializeField] private AudioClip pickupSound;
    [SerializeField, Range(0f, 1f)] private float pickupVolume = 0.2f;

    private readonly List<InventorySlot> slots = new List<InventorySlot>();
    private int selectedSlot;
    private AudioSource pickupAudioSource;

    /// <summary>
    /// Returns null when there are no slots. selectedSlot stays in range because Update only
    /// assigns indices below slots.Count.
    /// </summary>
    public ItemData SelectedItem => slots.Count > 0 ? slots[selectedSlot].item : null;

    private void Awake()
    {
        // The sound plays from its own child object with spatialBlend 0, so pickups sound the same
        // wherever the player stands.
        var audioObject = new GameObject("Pickup Audio");
        audioObject.transform.SetParent(transform, false);
        pickupAudioSource = audioObject.AddComponent<AudioSource>();
        pickupAudioSource.playOnAwake = false;
        pickupAudioSource.loop = false;
        pickupAudioSource.spatialBlend = 0f;

        // The slot list is built only here, so its length stays fixed afterwards.
        for (var i = 0; i < slotCount; i++)
            slots.Add(new InventorySlot());

        RefreshUI();
    }

    private void Update()
    {
        // Цифры 1-9 выбирают ячейки инвентаря.
        for (var i = 0; i < slots.Count; i++)
        {
            // Alpha1 + i maps slot 0 to key 1, slot 4 to key 5, and so on.
            if (!Input.GetKeyDown(KeyCode.Alpha1 + i)) continue;
            selectedSlot = i;
            RefreshUI();
        }
    }

    public bool TryAdd(ItemData item, int amount)
    {
        if (item == null || amount <= 0) return false;

        // Сначала полностью добавляем в уже существующие стаки, затем заполняем пустые ячейки.
        var maxStack = Mathf.Max(1, item.maxStack);
        var availableSpace = 0;

        foreach (var slot in slots)
        {
            if (slot.item == item)
                availableSpace += Mathf.Max(0, maxStack - slot.amount);
            else if (slot.item == null)
                availableSpace += maxStack;
        }

        // Space is counted before anything moves, so an add is all or nothing. With maxStack 10,
        // one slot holding 7 and one empty slot, 13 fits (3 + 10) but 14 is rejected and no slot
        // changes.
        if (availableSpace < amount) return false;

        var remaining = amount;
        foreach (var slot in slots)
        {
            if (slot.item != item) continue;
            var space = maxStack - slot.amount;
            var transferred = Mathf.Min(space, remaining);
            slot.amount += transferred;
            remaining -= transferred;
            if (remaining == 0) break;
        }

        // Whatever is left after topping up existing stacks fills empty slots in order, up to
        // maxStack each. In the example above, 3 go onto the stack of 7 and 10 go into the empty
        // slot.
        foreach (var slot in slots)
        {
            if (remaining == 0) break;
            if (slot.item != null) continue;

            var transferred = Mathf.Min(maxStack, remaining);
            slot.item = item;
            slot.amount = transferred;
            remaining -= transferred;
        }

        RefreshUI();
        if (pickupSound != null)
            pickupAudioSource.PlayOneShot(pickupSound, pickupVolume);
        return true;
    }

    public bool TryConsumeSelected(int amount)
    {
        if (amount <= 0 || slots.Count == 0) return false;

        var slot = slots[selectedSlot];
        // The whole amount must come from the selected slot; other slots holding the same item are
        // not used.
        if (slot.item == null || slot.amount < amount) return false;

        slot.amount -= amount;
        if (slot.amount == 0) slot.item = null;

        RefreshUI();
        return true;
    }

    public bool TryConsume(ItemData item, int amount)
    {
        if (item == null || amount <= 0) return false;

        var found = 0;
        foreach (var slot in slots)
        {
            if (slot.item == item) found += slot.amount;
        }
        // As in TryAdd, the total across all slots is checked first, so a failed call removes
        // nothing. The slots are then drained in list order.
        if (found < amount) return false;

        var remaining = amount;
        foreach (var slot in slots)
        {
            if (slot.item != item) continue;
            var taken = Mathf.Min(slot.amount, remaining);
            slot.amount -= taken;
            remaining -= taken;
            if (slot.amount == 0) slot.item = null;
            if (remaining == 0) break;
        }

        RefreshUI();
        return true;
    }

    public int GetSelectedAmount()
    {
        return slots.Count > 0 ? slots[selectedSlot].amount : 0;
    }

    public int CountItem(ItemData item)
    {
        if (item == null) return 0;

        var total = 0;
        foreach (var slot in slots)
        {
            if (slot.item == item) total += slot.amount;
        }

        return total;
    }

    // Подходит, когда нужно проверить наличие предмета без разделения по ячейкам или стакам.
    public bool HasItem(ItemData item)
    {
        if (item == null) return false;

        foreach (var slot in slots)
        {
            if (slot.item == item && slot.amount > 0)
                return true;
        }

        return false;
    }

    private void RefreshUI()
    {
        if (slotViews == null) return;

        for (var i = 0; i < slotViews.Length; i++)
        {
            if (slotViews[i] == null) continue;

            // Views past the slot count are drawn as empty and unselected.
            if (i < slots.Count)
                slotViews[i].SetSlot(slots[i].item, slots[i].amount, i == selectedSlot);
            else
                slotViews[i].SetSlot(null, 0, false);
        }
    }
}
