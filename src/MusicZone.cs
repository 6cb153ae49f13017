/*
 * Marks a collider-bounded area with a music clip, a fade time and a priority. Every enabled zone
 * is kept in one shared static list that a music manager can poll with a point test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Collider))]
public class MusicZone : MonoBehaviour
{
    [SerializeField] private AudioClip musicClip;
    [SerializeField, Min(0f)] private float fadeDuration = 3f;
    [SerializeField] private int priority;
    [SerializeField, TextArea(2, 4)] private string[] hints = Array.Empty<string>();

    private static readonly List<MusicZone> activeZones = new List<MusicZone>();
    private Collider zoneCollider;

    public AudioClip Clip => musicClip;
    public int Priority => priority;
    public float FadeDuration => Mathf.Max(0f, fadeDuration);
    public string[] Hints => hints ?? Array.Empty<string>();
    internal static IReadOnlyList<MusicZone> ActiveZones => activeZones;

    private void Reset()
    {
        zoneCollider = GetComponent<Collider>();
        // Reset runs when the component is added or reset in the editor. The collider is made a
        // trigger so the zone does not block movement.
        if (zoneCollider != null)
        {
            zoneCollider.isTrigger = true;
        }
    }

    private void OnEnable()
    {
        zoneCollider = GetComponent<Collider>();
        if (!activeZones.Contains(this))
        {
            activeZones.Add(this);
        }
    }

    private void OnDisable()
    {
        activeZones.Remove(this);
    }

    public bool Contains(Vector3 point)
    {
        if (!isActiveAndEnabled || zoneCollider == null || !zoneCollider.enabled || !zoneCollider.gameObject.activeInHierarchy)
        {
            return false;
        }

        // The cheap bounds test filters first. ClosestPoint returns the point itself when it lies
        // inside, so a squared distance within 0.0001 (0.01 units) counts as inside.
        return zoneCollider.bounds.Contains(point) &&
               (zoneCollider.ClosestPoint(point) - point).sqrMagnitude <= 0.0001f;
    }
}
