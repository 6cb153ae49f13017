/*
 * Drives the player's pickaxe swing in three stages linked by the pendingHit flag. Update shows
 * the held or stowed model from inventory state and starts a swing on a left click while the
 * cursor is locked. TrySwing arms a delayed impact and a cooldown and fires the animator trigger.
 * Once the impact time arrives, LateUpdate runs FindTarget, which scores undepleted ice deposits
 * in a forward cone, and CanReach, which checks the line from origin to deposit is clear, then
 * calls Hit on the winner. Unequipping, disabling or a resolved impact clears the flag and resets
 * the trigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
[DefaultExecutionOrder(10)]
public class PickaxeMining : MonoBehaviour
{
    [Header("Equipment")]
    [SerializeField] private PlayerInventory inventory;
    [SerializeField] private ItemData pickaxeItem;
    [SerializeField] private GameObject equippedVisual;
    /// <summary>
    /// Shown only while the pickaxe is owned but another item is selected.
    /// </summary>
    [SerializeField] private GameObject BehaviorVisual;
    [SerializeField] private Transform characterRoot;
    [Tooltip("Optional. If empty, uses the current Camera.main at impact time.")]
    [SerializeField] private Camera aimCamera;
    [SerializeField] private Animator animator;

    [Header("Swing")]
    [Min(0.05f)][SerializeField] private float swingCooldown = 0.7f;
    [Min(0f)][SerializeField] private float impactDelay = 0.25f;
    [SerializeField] private string hitTrigger = "PickaxeHit";

    [Header("Hit area")]
    [SerializeField] private Transform hitOrigin;
    [Min(0f)][SerializeField] private float originHeight = 1f;
    [Min(0.1f)][SerializeField] private float reach = 2.2f;
    /// <summary>
    /// Half-width of the horizontal cone around Root.forward; at 60 a deposit direction must have a
    /// dot product of at least cos 60° = 0.5 with forward.
    /// </summary>
    [Range(5f, 85f)][SerializeField] private float halfAngle = 60f;
    [SerializeField] private LayerMask depositLayers = ~0;

    /// <summary>
    /// Reused buffers for the non-allocating physics queries; hits beyond their capacity are
    /// dropped by the query.
    /// </summary>
    private readonly Collider[] candidates = new Collider[64];
    private readonly Collider[] originOverlaps = new Collider[16];
    private readonly RaycastHit[] rayHits = new RaycastHit[64];
    private bool pendingHit;
    private float impactTime;
    private float nextSwingTime;

    public bool IsEquipped => inventory != null && pickaxeItem != null && inventory.SelectedItem == pickaxeItem;

    private Transform Root => characterRoot != null ? characterRoot : transform;

    /// <summary>
    /// Without an explicit origin, uses a point originHeight along the root's up axis: root at
    /// (0,0,0), up = Y and a height of 1 give (0,1,0).
    /// </summary>
    private Vector3 Origin => hitOrigin != null ? hitOrigin.position : Root.position + Root.up * originHeight;

    private void Awake()
    {
        if (inventory == null)
        {
            inventory = GetComponentInParent<PlayerInventory>();
        }

        if (animator == null)
        {
            // Searched under Root, not under this object, so the animator can sit on the character
            // model.
            animator = Root.GetComponentInChildren<Animator>();
        }
    }

    private void Update()
    {
        bool owned = inventory != null && inventory.HasItem(pickaxeItem);
        bool holding = IsEquipped;

        if (equippedVisual != null)
        {
            equippedVisual.SetActive(holding);
        }

        if (BehaviorVisual != null)
        {
            BehaviorVisual.SetActive(owned && !holding);
        }

        // Unequipping mid-swing drops the pending impact so it cannot land with another item
        // selected.
        if (!holding)
        {
            CancelSwing();
        }

        if (Cursor.lockState == CursorLockMode.Locked && Input.GetMouseButtonDown(0))
        {
            TrySwing();
        }
    }

    private void LateUpdate()
    {
        // Runs after Update, so a swing started this frame with zero impactDelay resolves in the
        // same frame, because impactTime equals Time.time.
        if (!pendingHit || Time.time < impactTime)
        {
            return;
        }

        // The flag is cleared before targeting so a swing that finds nothing still ends.
        pendingHit = false;
        SetAnimationTrigger(false);

        // Equipment is checked again because the selection may have changed since the swing began.
        if (IsEquipped && FindTarget(out IceDeposit target, out Vector3 point))
        {
            target.Hit(point);
        }
    }

    public bool TrySwing()
    {
        // Returns false, with no state change, when paused, not equipped, mid-swing or still
        // cooling down.
        if (!isActiveAndEnabled || !IsEquipped || pendingHit || Time.timeScale <= 0f || Time.time < nextSwingTime)
        {
            return false;
        }

        pendingHit = true;
        impactTime = Time.time + Mathf.Max(0f, impactDelay);
        nextSwingTime = Time.time + Mathf.Max(swingCooldown, impactDelay + 0.01f);
        SetAnimationTrigger(true);
        return true;
    }

    private void OnDisable()
    {
        CancelSwing();

        // When this object sits under the held model, both visuals are left as they are.
        if (equippedVisual != null && !transform.IsChildOf(equippedVisual.transform))
        {
            equippedVisual.SetActive(false);
            if (BehaviorVisual != null)
            {
                BehaviorVisual.SetActive(inventory != null && inventory.HasItem(pickaxeItem));
            }
        }
    }

    private void CancelSwing()
    {
        if (!pendingHit)
        {
            return;
        }

        pendingHit = false;
        SetAnimationTrigger(false);
    }

    private void SetAnimationTrigger(bool set)
    {
        if (animator == null || !animator.isActiveAndEnabled || animator.runtimeAnimatorController == null
            || string.IsNullOrEmpty(hitTrigger))
        {
            return;
        }

        // The trigger is touched only if the controller declares a Trigger parameter with this
        // name; it is always reset first so a stale trigger does not replay.
        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            if (parameter.name != hitTrigger || parameter.type != AnimatorControllerParameterType.Trigger)
            {
                continue;
            }

            animator.ResetTrigger(hitTrigger);
            if (set)
            {
                animator.SetTrigger(hitTrigger);
            }
            break;
        }
    }

    private bool FindTarget(out IceDeposit target, out Vector3 point)
    {
        target = null;
        point = default;
        Vector3 origin = Origin;
        Camera cam = aimCamera != null ? aimCamera : Camera.main;
        Vector3 aim = cam != null ? cam.transform.forward : Root.forward;

        // Ignores trigger colliders; each candidate is scored and the lowest score that also
        // passes CanReach wins.
        int count = Physics.OverlapSphereNonAlloc(origin, reach, candidates, depositLayers, QueryTriggerInteraction.Ignore);
        float best = float.MaxValue;

        for (int i = 0; i < count; i++)
        {
            Collider candidate = candidates[i];
            // Skips the character's own colliders.
            if (candidate.transform.IsChildOf(Root))
            {
                continue;
            }

            IceDeposit deposit = candidate.GetComponentInParent<IceDeposit>();
            if (deposit == null || !deposit.isActiveAndEnabled || deposit.IsDepleted)
            {
                continue;
            }

            Vector3 delta = candidate.ClosestPoint(origin) - origin;
            float distance = delta.magnitude;
            // A distance near zero means the origin lies inside the collider and gives no usable
            // direction, so that candidate is skipped.
            if (distance > reach || distance < 0.001f)
            {
                continue;
            }

            // The cone test uses only the horizontal direction, so deposits above or below the
            // character still qualify.
            Vector3 flatDirection = Vector3.ProjectOnPlane(delta, Root.up).normalized;
            if (Vector3.Dot(Root.forward, flatDirection) < Mathf.Cos(halfAngle * Mathf.Deg2Rad))
            {
                continue;
            }

            // Adds up to 1.5 for aim error: a deposit 1.5 m away dead ahead of the camera scores
            // 1.5, while one 1.0 m away at 90° to the aim scores 1.0 + 0.75 = 1.75, so the first
            // wins.
            float score = distance + (1f - Vector3.Dot(aim, delta / distance)) * 0.75f;
            // Rejects worse candidates before the costlier reach test.
            if (score >= best)
            {
                continue;
            }

            if (!CanReach(deposit, origin, delta, out Vector3 hitPoint))
            {
                continue;
            }

            target = deposit;
            point = hitPoint;
            best = score;
        }

        return target != null;
    }

    /// <summary>
    /// Fails if the origin sits inside a collider that belongs neither to the character nor to this
    /// deposit. Otherwise casts toward the closest point, 0.02 past it, and succeeds only if the
    /// nearest non-character hit belongs to this deposit; point is that hit.
    /// </summary>
    private bool CanReach(IceDeposit deposit, Vector3 origin, Vector3 delta, out Vector3 point)
    {
        point = default;
        int overlapCount = Physics.OverlapSphereNonAlloc(origin, 0.02f, originOverlaps, ~0,
                                                         QueryTriggerInteraction.Ignore);
        // A full buffer may hide overlaps, so it is treated as blocked.
        if (overlapCount == originOverlaps.Length)
        {
            return false;
        }

        for (int i = 0; i < overlapCount; i++)
        {
            if (!originOverlaps[i].transform.IsChildOf(Root)
                && originOverlaps[i].GetComponentInParent<IceDeposit>() != deposit)
            {
                return false;
            }
        }

        int count = Physics.RaycastNonAlloc(origin, delta.normalized, rayHits, delta.magnitude + 0.02f, ~0,
                                            QueryTriggerInteraction.Ignore);
        if (count == rayHits.Length)
        {
            return false;
        }

        float firstDistance = float.MaxValue;
        Collider firstCollider = null;

        // The hits are not ordered, so the nearest one is picked by its distance.
        for (int i = 0; i < count; i++)
        {
            if (rayHits[i].collider.transform.IsChildOf(Root) || rayHits[i].distance >= firstDistance)
            {
                continue;
            }

            firstDistance = rayHits[i].distance;
            firstCollider = rayHits[i].collider;
            point = rayHits[i].point;
        }

        return firstCollider != null
               && firstCollider.GetComponentInParent<IceDeposit>() == deposit;
    }
}
