/*
 * Tests pickaxe mining against an ice deposit that the tests expect to break on the second hit.
 * Build seeds Random, builds a player with in-hand and on-back pickaxe visuals and a model
 * Animator, and places a deposit in front of the player, optionally with a wall between them. It
 * adds the pickaxe to the inventory after the first step. Swing clicks and runs 0.8 s, which
 * covers the hit and the 0.7 s cooldown the tests rely on. The tests cover breaking the deposit
 * and collecting its drops, line of sight and facing, refused and cancelled swings, and missing
 * drop prefabs.
 */
using UnityEngine;
using Xunit;

public class MiningTests : GameTest
{
    Player player;
    /// <summary>
    /// These item names appear in the pickup prompts and slot strings asserted below.
    /// </summary>
    ItemData pickaxe = Item("Кирка"), ice = Item("Лёд"), bigIce = Item("Глыба");
    GameObject equipped, carried, wall;
    Animator animator;
    IceDeposit deposit;

    /// <summary>A player holding the pickaxe in slot 1, facing a deposit 1 m ahead; optionally a wall between.</summary>
    void Build(bool withWall = false, bool dropsSet = true)
    {
        // A fixed seed keeps the random drop count and the large-drop roll the same on every run.
        Random.InitState(9);
        LoadScene(() =>
        {
            player = MakePlayer(Vector3.zero);
            equipped = Child(player.Character, "Pickaxe In Hand");
            carried = Child(player.Character, "Pickaxe On Back");
            animator = Child(player.Character, "Model").AddComponent<Animator>();
            // The animator is expected to enter Swing when PickaxeHit fires; the first test checks
            // this one step after a click.
            animator.runtimeAnimatorController = new RuntimeAnimatorController()
                .AddParameter("PickaxeHit", AnimatorControllerParameterType.Trigger).AddState("Idle").AddState("Swing", 0.5f, false, "PickaxeHit");
            var mining = player.Root.AddComponent<PickaxeMining>();
            Host.Set(mining, "pickaxeItem", pickaxe);
            Host.Set(mining, "equippedVisual", equipped);
            // The carried visual is the one the tests expect to be shown when the pickaxe is not
            // the selected slot.
            Host.Set(mining, "BehaviorVisual", carried);
            new GameObject("Main Camera").AddComponent<Camera>();
            var go = new GameObject("Ice Deposit");
            // The deposit sits 1.5 m ahead of the player at origin and 1 m up.
            go.transform.position = new Vector3(0f, 1f, 1.5f);
            go.AddComponent<BoxCollider>();
            deposit = go.AddComponent<IceDeposit>();
            Host.Set(deposit, "smallIceItem", ice);
            Host.Set(deposit, "largeIceItem", bigIce);
            Host.Set(deposit, "smallDropPrefab", Drop("Small Ice"));
            // When dropsSet is false the large prefab stays unset, and the last test expects the
            // breaking hit to be refused.
            if (dropsSet) Host.Set(deposit, "largeDropPrefab", Drop("Large Ice"));
            if (withWall)
            {
                wall = new GameObject("Wall");
                // The wall is 3 m wide and tall at z 0.6, between the player at 0 and the deposit
                // at 1.5.
                wall.transform.position = new Vector3(0f, 1f, 0.6f);
                wall.AddComponent<BoxCollider>().size = new Vector3(3f, 3f, 0.1f);
            }
        });
        Host.Step();
        // The pickaxe is added after the scene's first step and is expected in slot 1, as the slot
        // string shows.
        player.Inventory.TryAdd(pickaxe, 1);
    }

    /// <summary>
    /// A drop prefab is a small box collider with a WorldItem, so pickups can find it.
    /// </summary>
    static GameObject Drop(string name) => Host.Prefab(name, go =>
    {
        go.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        go.AddComponent<WorldItem>();
    });

    /// <summary>Clicks and lets the swing play out past the impact and the cooldown.</summary>
    static void Swing()
    {
        Host.Click();
        Host.Run(0.8f);
    }

    [Fact]
    public void TwoSwingsBreakTheDepositAndItsDropsArePickedUp()
    {
        Build();
        Host.Step();
        Assert.True(equipped.activeSelf);
        Assert.False(carried.activeSelf);
        Host.Click();
        // One step after the click the swing has started but the hit has not landed yet; it lands
        // within the next 0.8 s.
        Host.Step();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Swing"));
        Assert.Equal(2, deposit.RemainingHits);
        Host.Run(0.8f);
        Assert.Equal(1, deposit.RemainingHits);
        Swing();
        Assert.True(deposit == null);
        var drops = Object.FindObjectsByType<WorldItem>(FindObjectsSortMode.None);
        // The count is random, and the test accepts anything from 2 to 5.
        Assert.InRange(drops.Length, 2, 5);
        foreach (var drop in drops)
        {
            // Each pass targets one remaining drop; the prompt shows small ice every time, so
            // every drop here is small ice.
            Host.Step();
            Assert.Equal("[E] Подобрать Лёд x1", player.Prompt.text);
            Press(KeyCode.E);
        }
        // All the collected ice stacks into slot 2, one unit per drop.
        Assert.Equal($"Кирка | Лёд x{drops.Length} | - | - | -", player.Slots);
    }

    [Fact]
    public void AWallBetweenOrFacingAwayMissesTheDeposit()
    {
        Build(withWall: true);
        // The wall blocks the first swing; turning 180 degrees without the wall also misses, and
        // facing forward again hits.
        Swing();
        Assert.Equal(2, deposit.RemainingHits);
        wall.SetActive(false);
        player.Root.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Swing();
        Assert.Equal(2, deposit.RemainingHits);
        player.Root.transform.rotation = Quaternion.identity;
        Swing();
        Assert.Equal(1, deposit.RemainingHits);
    }

    [Fact]
    public void SwingIsRefusedWhenPausedUnlockedOrCoolingDownAndCancelledByDeselecting()
    {
        Build();
        Host.Step();
        // The first click comes while time is stopped and the second with the cursor unlocked;
        // both must leave the deposit untouched.
        Time.timeScale = 0f;
        Host.Click();
        Host.Step();
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Swing();
        Cursor.lockState = CursorLockMode.Locked;
        Assert.Equal(2, deposit.RemainingHits);

        // Switching to slot 2 mid-swing drops the pending hit, even if the pickaxe is reselected before impact.
        Host.Click();
        Host.Step();
        Press(KeyCode.Alpha2);
        Assert.False(equipped.activeSelf);
        Assert.True(carried.activeSelf);
        Press(KeyCode.Alpha1);
        Host.Run(0.8f);
        Assert.Equal(2, deposit.RemainingHits);

        // A click after the impact but within the 0.7 s cooldown does nothing.
        Host.Click();
        // Within 0.3 s this click's hit has landed, so the next Swing clicks inside the 0.7 s
        // cooldown.
        Host.Run(0.3f);
        Assert.Equal(1, deposit.RemainingHits);
        Swing();
        Assert.Equal(1, deposit.RemainingHits);
    }

    [Fact]
    public void LastHitNeedsTheDropsSetUpAndLargeDropsFollowTheChance()
    {
        // Both swings land, but with largeDropPrefab unset the breaking hit is expected to log an
        // error and leave one hit remaining.
        Build(dropsSet: false);
        Swing();
        Swing();
        Assert.Contains("Error: IceDeposit: настройте Ice Item и префабы WorldItem.", Host.Logs);
        Assert.True(deposit.gameObject.activeSelf);
        Assert.Equal(1, deposit.RemainingHits);

        Host.Set(deposit, "largeDropPrefab", Drop("Large Ice"));
        // A chance of 100 makes every drop large, which fits the smaller count of 1 to 2 and the
        // Глыба prompt on each drop.
        Host.Set(deposit, "largeDropChance", 100f);
        Swing();
        var drops = Object.FindObjectsByType<WorldItem>(FindObjectsSortMode.None);
        Assert.InRange(drops.Length, 1, 2);
        // This prompt is read from the WorldItem itself, so it lacks the [E] key prefix that the
        // player prompt shows.
        Assert.All(drops, d => Assert.Equal("Подобрать Глыба x1", d.InteractionPrompt));
    }
}
