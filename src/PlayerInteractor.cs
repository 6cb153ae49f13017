/*
 * Each frame picks one interactable near the player, runs its Interact when E is pressed, and
 * shows its prompt in a text label. Candidates come from a sphere overlap and are ranked by
 * distance to each collider's closest point. If the winner belongs to a garden bed, a second pass
 * re-ranks all of that bed's slots and control panel by the priority each reports for the selected
 * item, then by distance, then by instance ID. The inventory on the same GameObject is fetched in
 * Awake and reaches targets through Interact(this).
 */
using UnityEngine;
using TMPro;

public class PlayerInteractor : MonoBehaviour
{
    [Header("Interaction")]
    [SerializeField] private Transform interactionPoint;
    [SerializeField] private float interactionRadius = 2f;
    [SerializeField] private LayerMask interactionLayers = ~0;

    [Header("UI")]
    [SerializeField] private TMP_Text interactionText;

    /// <summary>
    /// Reused buffer. The overlap fills at most 64 colliders, and any beyond that are not
    /// considered.
    /// </summary>
    private readonly Collider[] nearbyColliders = new Collider[64];
    private IInteractable currentTarget;

    public PlayerInventory Inventory { get; private set; }

    private void Awake()
    {
        Inventory = GetComponent<PlayerInventory>();
    }

    private void Update()
    {
        FindNearestInteractable();

        // Нажатие E обрабатывается только когда есть активный объект.
        if (currentTarget != null && Input.GetKeyDown(KeyCode.E))
            currentTarget.Interact(this);

        UpdateInteractionUI();
    }

    private void FindNearestInteractable()
    {
        // Cleared every frame so the target and prompt disappear once nothing is in range.
        currentTarget = null;

        Vector3 origin = GetInteractionPosition();
        int found = Physics.OverlapSphereNonAlloc(
            origin,
            interactionRadius,
            nearbyColliders,
            interactionLayers,
            QueryTriggerInteraction.Collide);

        float bestDistanceSqr = float.MaxValue;

        for (int i = 0; i < found; i++)
        {
            Collider col = nearbyColliders[i];
            if (col == null) continue;

            // Skips the player's own colliders.
            if (col.transform.IsChildOf(transform)) continue;

            IInteractable interactable = ResolveInteractable(col);
            if (interactable == null) continue;

            // Distance to the closest point on the collider, not its center, so a large object is
            // chosen when its edge is nearest.
            Vector3 closestPoint = col.ClosestPoint(origin);
            float distanceSqr = (origin - closestPoint).sqrMagnitude;

            if (distanceSqr < bestDistanceSqr)
            {
                bestDistanceSqr = distanceSqr;
                currentTarget = interactable;
            }
        }

        // A selected slot is mapped to its bed, so both cases lead into the bed-wide second pass.
        GardenBed bed = currentTarget is GardenBedSlot slot
            ? slot.Bed
            : currentTarget as GardenBed;
        if (bed == null) return;

        // После выбора грядки смотрим все найденные коллайдеры этой грядки:
        // сначала по приоритету действия, затем по дистанции.
        bestDistanceSqr = float.MaxValue;
        // Starting at int.MinValue lets the first matching candidate always win.
        int bestPriority = int.MinValue;
        int bestInstanceId = int.MaxValue;
        ItemData selected = Inventory != null ? Inventory.SelectedItem : null;

        for (int i = 0; i < found; i++)
        {
            Collider col = nearbyColliders[i];
            if (col == null || col.transform.IsChildOf(transform)) continue;

            IInteractable candidate = ResolveInteractable(col);
            Vector3 candidatePosition;
            int priority;
            int instanceId;

            // Only this bed's slots and panel are ranked. The first-pass winner is among them, so
            // the final target stays within this bed.
            if (candidate is GardenBedSlot candidateSlot && candidateSlot.Bed == bed)
            {
                // Slots are measured from their InteractionPosition rather than from the collider.
                candidatePosition = candidateSlot.InteractionPosition;
                priority = candidateSlot.GetInteractionPriority(selected);
                instanceId = candidateSlot.GetInstanceID();
            }
            else if (candidate is GardenBed candidateBed && candidateBed == bed)
            {
                candidatePosition = bed.ControlPanelPosition;
                priority = bed.GetControlPanelPriority(selected);
                instanceId = bed.GetInstanceID();
            }
            else continue;

            float distanceSqr = (origin - candidatePosition).sqrMagnitude;
            bool betterPriority = priority > bestPriority;
            bool equalPriority = priority == bestPriority;
            bool betterDistance = distanceSqr < bestDistanceSqr;
            bool sameDistance = distanceSqr == bestDistanceSqr;
            // Higher priority wins regardless of distance. For example, priority 2 at 3 m beats
            // priority 1 at 1 m. Ties fall to distance, then to the lower instance ID, which keeps
            // the choice stable between frames.
            if (betterPriority
                || (equalPriority && (betterDistance || (sameDistance && instanceId < bestInstanceId))))
            {
                bestPriority = priority;
                bestInstanceId = instanceId;
                bestDistanceSqr = distanceSqr;
                currentTarget = candidate;
            }
        }
    }

    /// <summary>
    /// Checks in order: slot, then bed, then any IInteractable in the parents. A bed collider that
    /// is not its control panel resolves to null, even if another interactable sits above it.
    /// </summary>
    private static IInteractable ResolveInteractable(Collider col)
    {
        // Слот помнит свою грядку и умеет всё сам. Только если коллайдер не
        // принадлежит слоту, пробуем панель грядки.
        IInteractable slot = col.GetComponentInParent<GardenBedSlot>();
        if (slot != null) return slot;

        GardenBed bed = col.GetComponentInParent<GardenBed>();
        if (bed != null) return bed.IsControlPanel(col) ? bed : null;

        return col.GetComponentInParent<IInteractable>();
    }

    private Vector3 GetInteractionPosition()
    {
        if (interactionPoint != null)
            return interactionPoint.position;

        // Иначе используем позицию, немного смещённую вверх от игрока.
        return transform.position + transform.up;
    }

    private void UpdateInteractionUI()
    {
        if (interactionText == null)
            return;

        bool hasTarget = currentTarget != null;
        // The label is hidden when there is no target and shown with the prompt otherwise.
        interactionText.gameObject.SetActive(hasTarget);

        if (hasTarget)
            interactionText.text = "[E] " + currentTarget.InteractionPrompt;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        // Draws the overlap sphere in the editor for the selected player.
        Gizmos.DrawWireSphere(GetInteractionPosition(), interactionRadius);
    }
}
