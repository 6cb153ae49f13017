/*
 * Yaws rotatingPart about world vertical toward the player at up to rotationSpeed degrees per
 * second. It turns only while the player is within detectionDistance horizontally.
 */
using UnityEngine;

/// <summary>
/// Статуя плавно поворачивается за игроком.
/// </summary>
public class MonumentLookAt : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform player;
    [SerializeField] private Transform rotatingPart;

    [Header("Settings")]
    [SerializeField] private float rotationSpeed = 60f;
    [SerializeField] private float detectionDistance = 8f;

    private void Update()
    {
        if (player == null || rotatingPart == null)
            return;

        Vector3 direction = player.position - rotatingPart.position;
        // Flattening keeps the turn to yaw and measures distance on the horizontal plane.
        direction.y = 0f;

        // Skips when the player is straight above or below, where the direction has no length, or
        // when the player is out of range.
        if (direction.sqrMagnitude < 0.001f || direction.magnitude > detectionDistance)
            return;

        Quaternion targetRotation = Quaternion.LookRotation(direction, Vector3.up);

        rotatingPart.rotation = Quaternion.RotateTowards(
            rotatingPart.rotation,
            targetRotation,
            rotationSpeed * Time.deltaTime
        );
    }
}
