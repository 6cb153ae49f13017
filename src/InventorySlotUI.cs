/*
 * Draws one inventory slot: its icon, its stack count and a background tinted by selection. Each
 * UI reference is optional and skipped when unset.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventorySlotUI : MonoBehaviour {
    [Header("Selection Colors")]
    [SerializeField] private Color selectedColor = Color.white;
    [SerializeField] private Color normalColor = new Color(0.5f, 0.5f, 0.5f, 0.6f);

    [Header("UI")]
    [SerializeField] private Image slotBackground;
    [SerializeField] private Image itemIcon;
    [SerializeField] private TMP_Text amountText;

    public void SetSlot(ItemData item, int amount, bool selected) {
        bool hasItem = item != null;

        if (itemIcon != null) {
            itemIcon.sprite = hasItem ? item.icon : null;
            // The icon is hidden for an empty slot or for an item without a sprite.
            itemIcon.enabled = hasItem && item.icon != null;
        }

        if (amountText != null) {
            // A count appears only above 1, so single items and empty slots show blank text.
            amountText.text = hasItem && amount > 1 ? amount.ToString() : "";
        }

        if (slotBackground != null) {
            slotBackground.color = selected ? selectedColor : normalColor;
        }
    }
}
