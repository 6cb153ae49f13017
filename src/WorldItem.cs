/*
 * An item lying in the world that adds itemData × amount to the interacting player's inventory,
 * then destroys the pickup. Pickup is all-or-nothing through TryAdd. If it fails, the object stays
 * and a message is logged. Initialize can set the data, the count, and a root object to destroy
 * instead of just this one.
 */
using UnityEngine;

public class WorldItem : MonoBehaviour, IInteractable
{
    [Min(1)]
    [SerializeField] private int amount = 1;
    [SerializeField] private ItemData itemData;

    private GameObject pickupRoot;

    public void Initialize(ItemData data, int count, GameObject root = null)
    {
        itemData = data;
        // Counts below one are raised to one.
        amount = Mathf.Max(1, count);
        // A root is accepted only if this object is inside it. Otherwise this object itself is
        // destroyed.
        pickupRoot = root != null && transform.IsChildOf(root.transform) ? root : gameObject;
    }

    public string InteractionPrompt
    {
        get
        {
            if (itemData == null)
                return "Неизвестный предмет";

            return $"Подобрать {itemData.itemName} x{amount}";
        }
    }

    public void Interact(PlayerInteractor player)
    {
        if (itemData == null || player == null || player.Inventory == null)
            return;

        if (player.Inventory.TryAdd(itemData, amount))
        {
            // The effect is placed at the first child collider's bounds center, or at the
            // transform position if there is none.
            Collider itemCollider = GetComponentInChildren<Collider>();
            Vector3 effectPosition = itemCollider != null
                ? itemCollider.bounds.center : transform.position;
            InteractionParticles.PlayPickup(itemData, effectPosition, player.transform.up);
            Debug.Log($"Подобрано: {itemData.itemName}");
            // pickupRoot is null when Initialize was never called, such as for items placed in the
            // scene, so this object is destroyed instead.
            Destroy(pickupRoot != null ? pickupRoot : gameObject);
        }
        else
        {
            Debug.Log("Недостаточно места в инвентаре!");
        }
    }
}
