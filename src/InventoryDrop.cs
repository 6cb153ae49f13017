/*
 * Drops the selected inventory item into the world when Q is pressed, or the whole selected stack
 * when Shift is held. TryDropSelected re-resolves missing references, finds the prefab configured
 * for the item and checks that it has exactly one WorldItem with a collider. It then spawns the
 * prefab in front of the character and initializes it. Items are consumed from the inventory only
 * after the spawn succeeds, and the spawn is destroyed if consumption fails. A non-kinematic
 * Rigidbody is then thrown forward and up.
 */
using System.Collections.Generic;
using UnityEngine;
using KinematicCharacterController.Examples;

/// <summary>
/// Лежит на префабе игрока.
/// При нажатии Q перед персонажем создаётся Drop Prefab выбранного предмета.
/// </summary>
public class InventoryDrop : MonoBehaviour {
    /// <summary>
    /// Lookup uses the first entry whose item matches and whose prefab is set. Later duplicates are
    /// ignored.
    /// </summary>
    [System.Serializable]
    private class DropEntry {
        public ItemData item;
        public GameObject prefab;
    }

    [Header("Droppable items")]
    [SerializeField] private List<DropEntry> drops = new List<DropEntry>();

    [Header("Throw settings")]
    [SerializeField, Min(0f)] private float forwardDistance = 1.2f;
    [SerializeField, Min(0f)] private float dropHeight = 0.8f;
    [SerializeField, Min(0f)] private float throwForce = 2.5f;
    [SerializeField, Min(0f)] private float upwardForce = 1.5f;

    [Header("References")]
    [SerializeField] private PlayerInventory inventory;
    [SerializeField] private Transform dropOrigin;
    [SerializeField] private ExamplePlayer playerController;
    [SerializeField] private Transform characterRoot;

    private void Awake() {
        ResolveReferences();
    }

    private void Update() {
        if (!Input.GetKeyDown(KeyCode.Q))
            return;
        bool dropAll = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        TryDropSelected(dropAll);
    }

    /// <summary>
    /// Runs from Awake and again on every drop, and fills only fields that are still null. The
    /// inventory is searched near this object first, then near the player controller's Character.
    /// The character root comes from that Character, or else from an ExampleCharacterController
    /// near the inventory.
    /// </summary>
    private void ResolveReferences() {
        if (inventory == null)
            inventory = GetComponentInParent<PlayerInventory>() ?? GetComponentInChildren<PlayerInventory>();

        if (playerController == null)
            playerController = GetComponentInParent<ExamplePlayer>() ?? FindFirstObjectByType<ExamplePlayer>();

        if (inventory == null && playerController != null && playerController.Character != null)
            inventory = playerController.Character.GetComponentInParent<PlayerInventory>() ?? playerController.Character.GetComponentInChildren<PlayerInventory>();

        // An assigned characterRoot is never replaced.
        if (characterRoot != null)
            return;

        if (playerController != null && playerController.Character != null) {
            characterRoot = playerController.Character.transform;
            return;
        }

        if (inventory != null) {
            var controller = inventory.GetComponentInParent<ExampleCharacterController>()
                ?? inventory.GetComponentInChildren<ExampleCharacterController>();
            if (controller != null)
                characterRoot = controller.transform;
        }
    }

    public bool TryDropSelected(bool dropAll) {
        ResolveReferences();
        // Fails without side effects while any needed reference is missing or gameplay is blocked.
        if (!isActiveAndEnabled || inventory == null || characterRoot == null || PlayerHints.IsGameplayBlocked(playerController))
            return false;

        ItemData item = inventory.SelectedItem;
        if (item == null)
            return false;

        // Никогда не роняем квестовые предметы.
        if (item.itemType == ItemType.Quest)
            return false;

        // Without Shift exactly one item is dropped.
        int dropAmount = dropAll ? inventory.GetSelectedAmount() : 1;
        if (dropAmount <= 0)
            return false;

        GameObject prefab = null;
        if (drops != null) {
            foreach (DropEntry entry in drops) {
                if (entry != null && entry.item == item && entry.prefab != null) {
                    prefab = entry.prefab;
                    break;
                }
            }
        }
        if (prefab == null) {
            Debug.LogWarning($"Для предмета {item.itemName} не назначен Drop Prefab.");
            return false;
        }

        // The include-inactive search also counts WorldItems on disabled children, and this check
        // runs before anything is spawned.
        var worldItems = prefab.GetComponentsInChildren<WorldItem>(true);
        if (worldItems.Length != 1 || worldItems[0].GetComponentInChildren<Collider>(true) == null) {
            Debug.LogWarning("Drop Prefab должен содержать один WorldItem с Collider на нём или дочернем объекте.", this);
            return false;
        }

        Vector3 characterUp = characterRoot.up;
        Vector3 characterForward = characterRoot.forward;
        // With defaults and no dropOrigin, the spawn point is 0.8 up and 1.2 forward from the
        // character root.
        Vector3 origin = dropOrigin != null
            ? dropOrigin.position
            : characterRoot.position + characterUp * Mathf.Max(0f, dropHeight);
        Vector3 dropPosition = origin + characterForward * Mathf.Max(0f, forwardDistance);
        // Faces the character's forward while keeping the prefab's own rotation offset.
        GameObject spawned = Instantiate(prefab, dropPosition, Quaternion.LookRotation(characterForward, characterUp) * prefab.transform.rotation);
        if (spawned == null)
            return false;

        var spawnedItem = spawned.GetComponentInChildren<WorldItem>(true);
        if (spawnedItem == null) {
            Destroy(spawned);
            return false;
        }

        spawnedItem.Initialize(item, dropAmount, spawned);
        spawnedItem.enabled = true;
        // Activates the WorldItem's object and every ancestor, in case the prefab stored them
        // inactive.
        for (Transform t = spawnedItem.transform; t != null; t = t.parent)
            t.gameObject.SetActive(true);
        bool colliderEnabled = false;
        // True if any active collider under the item is enabled.
        foreach (var col in spawnedItem.GetComponentsInChildren<Collider>()) colliderEnabled |= col.enabled;
        // The selection and amount are re-checked after spawning. The spawn stays in the world
        // only if TryConsumeSelected returns true.
        if (!spawnedItem.isActiveAndEnabled || !colliderEnabled || inventory.SelectedItem != item || inventory.GetSelectedAmount() < dropAmount ||
            !inventory.TryConsumeSelected(dropAmount)) {
            // Hidden at once because Destroy only takes effect at the end of the frame.
            spawned.SetActive(false);
            Destroy(spawned);
            return false;
        }

        var rb = spawned.GetComponentInChildren<Rigidbody>();
        if (rb != null && !rb.isKinematic) {
            // With defaults the impulse is 2.5 forward plus 1.5 up.
            Vector3 force = characterForward * Mathf.Max(0f, throwForce) + characterUp * Mathf.Max(0f, upwardForce);
            rb.AddForce(force, ForceMode.Impulse);
        }
        return true;
    }
}
