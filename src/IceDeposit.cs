/*
 * Ice deposit that breaks after a set number of hits. Each hit plays the animator trigger, sound
 * and particles. The last hit spawns a random batch of either small or large ice drops, then
 * removes the deposit.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class IceDeposit : MonoBehaviour
{
    [Header("Durability")]
    [Min(1), SerializeField] private int hitsToBreak = 2;
    [SerializeField] private string attackTrigger = "Attack";
    [Header("Animation")]
    [SerializeField] private Animator animator;

    [Header("Ice item")]
    [SerializeField] private ItemData smallIceItem;
    [SerializeField] private ItemData largeIceItem;

    [Header("Small ice drops")]
    [Min(0), SerializeField] private int minSmallDrops = 2;
    [Min(0), SerializeField] private int maxSmallDrops = 5;
    [SerializeField] private GameObject smallDropPrefab;

    [Header("Large ice drops")]
    [Min(0), SerializeField] private int minLargeDrops = 1;
    [Min(0), SerializeField] private int maxLargeDrops = 2;
    [SerializeField] private GameObject largeDropPrefab;

    [Header("Drop settings")]
    [Range(0f, 100f), SerializeField] private float largeDropChance = 30f;
    [Min(0f), SerializeField] private float spawnRadius = 0.7f;
    [SerializeField] private Transform dropPoint;

    [Header("Optional effects")]
    [SerializeField] private AudioClip hitSound;
    [SerializeField] private ParticleSystem hitParticles;
    [SerializeField] private ParticleSystem breakParticles;

    public int RemainingHits { get; private set; }
    public bool IsDepleted => RemainingHits <= 0;

    private void Awake()
    {
        // The deposit always needs at least one hit, even if the serialized value is lower.
        RemainingHits = Mathf.Max(1, hitsToBreak);
        if (!animator) animator = GetComponentInChildren<Animator>();
    }

    public bool Hit(Vector3 point)
    {
        if (!isActiveAndEnabled || IsDepleted) return false;
        // The final hit is refused while drop setup is incomplete. Both kinds must be ready
        // because which kind drops is chosen at random.
        if (RemainingHits == 1 && !CanSpawnDrops())
        {
            Debug.LogError("IceDeposit: настройте Ice Item и префабы WorldItem.", this);
            return false;
        }
        RemainingHits--;
        if (animator && !string.IsNullOrEmpty(attackTrigger)) animator.SetTrigger(attackTrigger);
        if (hitSound) AudioSource.PlayClipAtPoint(hitSound, point);
        if (hitParticles) SpawnParticles(hitParticles, point);
        else if (!IsDepleted) InteractionParticles.Play(InteractionParticleEffect.IceHit, point, transform.up);
        if (!IsDepleted) return true;

        SpawnDrops(point);
        if (breakParticles) SpawnParticles(breakParticles, point);
        else InteractionParticles.Play(InteractionParticleEffect.IceBreak, point, transform.up);
        // Deactivating first hides the deposit at once, since Destroy only takes effect at the end
        // of the frame.
        gameObject.SetActive(false);
        Destroy(gameObject);

        return true;
    }

    private bool CanSpawnDrops()
    {
        bool smallReady = smallIceItem && smallDropPrefab && smallDropPrefab.GetComponentInChildren<WorldItem>(true);
        bool largeReady = largeIceItem && largeDropPrefab && largeDropPrefab.GetComponentInChildren<WorldItem>(true);
        return smallReady && largeReady;
    }

    private void SpawnDrops(Vector3 hitPoint)
    {
        // With largeDropChance 30, about 30 percent of breaks produce large drops.
        bool useLargeDrop = Random.value * 100f < largeDropChance;
        GameObject prefab = useLargeDrop ? largeDropPrefab : smallDropPrefab;
        ItemData item = useLargeDrop ? largeIceItem : smallIceItem;
        int minimum = useLargeDrop ? minLargeDrops : minSmallDrops;
        int maximum = useLargeDrop ? maxLargeDrops : maxSmallDrops;
        // The integer Random.Range excludes its upper bound, hence the +1. The upper bound is
        // raised to the minimum: min 2 and max 5 gives 2 to 5 drops, while min 3 and max 1 always
        // gives 3.
        int amount = Random.Range(Mathf.Max(0, minimum), Mathf.Max(Mathf.Max(0, maximum), minimum) + 1);
        Vector3 origin = dropPoint ? dropPoint.position : hitPoint + Vector3.up * 0.2f;
        for (int i = 0; i < amount; i++)
        {
            // The offset is horizontal, within spawnRadius of the origin.
            Vector2 offset = Random.insideUnitCircle * spawnRadius;
            Vector3 position = origin + new Vector3(offset.x, 0f, offset.y);
            GameObject drop = Instantiate(prefab, position, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
            drop.GetComponentInChildren<WorldItem>(true).Initialize(item, 1, drop);
        }
    }

    private static void SpawnParticles(ParticleSystem prefab, Vector3 point)
    {
        if (!prefab) return;
        ParticleSystem effect = Instantiate(prefab, point, Quaternion.identity);
        effect.Play(true);
        // The effect lives for its duration plus the longest start lifetime plus 0.1 s, so the
        // last particles can fade before destruction.
        Destroy(effect.gameObject, effect.main.duration + effect.main.startLifetime.constantMax + 0.1f);
    }
}
