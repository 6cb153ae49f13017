/*
 * A puzzle monument the player interacts with. Interact records the player's up and raised
 * position, then lets the puzzle decide whether to call SetActivated. SetActivated shows the
 * active visual, disables the look-at script while active, sets the animator bool, and plays
 * particles only on an inactive-to-active change.
 */
using UnityEngine;

/// <summary>
/// Монумент, который игрок активирует в рамках головоломки.
/// </summary>
[DisallowMultipleComponent]
public class MonumentActivator : MonoBehaviour, IInteractable {
    [Header("Puzzle")]
    [SerializeField] private MonumentPuzzle puzzle;

    [Header("Visuals")]
    [SerializeField] private GameObject activatedVisual;
    [SerializeField] private MonoBehaviour lookAtScript;

    [Header("Animation (optional)")]
    [SerializeField] private Animator animator;
    [SerializeField] private string activatedBool = "IsActivated";
    [Header("Particles")]
    [SerializeField] private Transform particlePoint;
    private Vector3 particleUp = Vector3.up;
    private Vector3? particleObserverPosition;

    public bool IsActivated { get; private set; }
    public Vector3 ParticleUp => particlePoint != null ? particlePoint.up : particleUp;
    /// <summary>
    /// Uses particlePoint when set. Otherwise the point sits 0.1 past the collider bounds along up;
    /// for example, with world up and extents (1,2,1) it is 2.1 above the bounds center. When an
    /// observer was recorded, the point is 0.1 out from the bounds toward them, falling back to the
    /// top point if they stand on the bounds.
    /// </summary>
    public Vector3 ParticlePosition {
        get {
            if (particlePoint != null) return particlePoint.position;
            var targetCollider = GetComponent<Collider>() ?? GetComponentInChildren<Collider>();
            if (targetCollider == null) return transform.position + ParticleUp;
            var bounds = targetCollider.bounds;
            Vector3 up = ParticleUp, abs = new Vector3(Mathf.Abs(up.x), Mathf.Abs(up.y), Mathf.Abs(up.z));
            float projectedExtent = Vector3.Dot(abs, bounds.extents);
            Vector3 center = bounds.center + up * (projectedExtent + 0.1f);
            if (!particleObserverPosition.HasValue) return center;
            Vector3 closest = bounds.ClosestPoint(particleObserverPosition.Value);
            Vector3 outward = particleObserverPosition.Value - closest;
            return outward.sqrMagnitude > 0.001f ? closest + outward.normalized * 0.1f : center;
        }
    }

    public string InteractionPrompt {
        get {
            if (puzzle != null && puzzle.IsSolved)
                return "Доступ открыт";

            return IsActivated
                ? "Монумент активирован"
                : "Активировать монумент";
        }
    }

    public void Interact(PlayerInteractor player) {
        if (puzzle == null || IsActivated)
            return;

        particleUp = player != null ? player.transform.up : Vector3.up;
        // The observer point is one unit along the player's up from their position.
        particleObserverPosition = player != null ? player.transform.position + particleUp : default(Vector3?);
        puzzle.TryActivate(this);
    }

    public void SetActivated(bool value) {
        // Computed before assignment so repeated true calls do not replay particles.
        bool becameActive = value && !IsActivated; IsActivated = value;

        if (activatedVisual != null)
            activatedVisual.SetActive(value);

        if (lookAtScript != null)
            lookAtScript.enabled = !value;

        if (animator != null)
            animator.SetBool(activatedBool, value);
        if (becameActive) InteractionParticles.Play(InteractionParticleEffect.Monument, ParticlePosition, ParticleUp);
    }
}
