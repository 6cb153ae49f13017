/*
 * Covers picking world items up, selecting slots, dropping and picking up again, topping up stacks
 * and refusing a pickup, and the cases where dropping does nothing. The player targets the nearest
 * world item and E picks it up into the inventory. Number keys select a slot, and Q drops from the
 * selected slot through InventoryDrop, which spawns the prefab listed for that item. Slots and
 * prompts are read back as strings after each frame.
 */
using UnityEngine;
using Xunit;

public class InventoryTests : GameTest
{
    /// <summary>
    /// Finds every WorldItem in the scene, in no set order.
    /// </summary>
    static WorldItem[] WorldItems() => UnityEngine.Object.FindObjectsByType<WorldItem>(FindObjectsSortMode.None);

    /// <summary>The player with an InventoryDrop that drops the given items as a thrown body holding a WorldItem.</summary>
    static Player MakeDroppingPlayer(params ItemData[] droppable)
    {
        // The WorldItem sits on a child of the Rigidbody body, so a dropped item's parent is the
        // thrown object.
        var prefab = Host.Prefab("Drop", go =>
        {
            go.AddComponent<Rigidbody>();
            var model = Child(go, "Model");
            model.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            model.AddComponent<WorldItem>();
        });
        var player = MakePlayer(Vector3.zero);
        var drop = player.Root.AddComponent<InventoryDrop>();
        // Each droppable item gets an entry pairing it with the shared prefab; an item with no
        // entry has no drop prefab.
        for (int i = 0; i < droppable.Length; i++)
        {
            Host.Set(drop, $"drops[{i}].item", droppable[i]);
            Host.Set(drop, $"drops[{i}].prefab", prefab);
        }
        return player;
    }

    [Fact]
    public void PickUpSelectDropAndPickUpAgain()
    {
        Player player = null;
        var rock = Item("Камень");
        var ice = Item("Лёд");
        LoadScene(() =>
        {
            player = MakeDroppingPlayer(ice);
            WorldItemAt(ice, 2, new Vector3(0f, 0.5f, 1.6f));
            WorldItemAt(rock, 3, new Vector3(0f, 0.5f, 1f));
        });
        Host.Step();
        Assert.Equal("[E] Подобрать Камень x3", player.Prompt.text); // the nearer one
        Press(KeyCode.E);
        Host.Step();
        Assert.Equal("[E] Подобрать Лёд x2", player.Prompt.text);
        Press(KeyCode.E);
        // A pickup logs the item and leaves a particle system in the scene.
        Assert.Contains("Подобрано: Лёд", Host.Logs);
        Assert.NotNull(UnityEngine.Object.FindFirstObjectByType<ParticleSystem>());
        Assert.Equal("Камень x3 | Лёд x2 | - | - | -", player.Slots);

        Press(KeyCode.Alpha2);
        // The selected slot's background is white and the other slots get another colour.
        Assert.Equal(Color.white, player.Backgrounds[1].color);
        Assert.NotEqual(Color.white, player.Backgrounds[0].color);

        // Q drops one item from the selected Лёд x2 stack.
        Press(KeyCode.Q);
        Assert.Equal("Камень x3 | Лёд | - | - | -", player.Slots);
        // The only WorldItem is the dropped one, and its parent is the prefab's body.
        var dropped = Assert.Single(WorldItems()).transform.parent.gameObject;
        Assert.True(dropped.transform.position.z > 1f); // in front of the character
        Assert.True(dropped.GetComponent<Rigidbody>().velocity.z > 0f); // thrown forward
        Host.Step();
        // The dropped object carries an amount of 1.
        Assert.Equal("[E] Подобрать Лёд x1", player.Prompt.text);
        Press(KeyCode.E);
        Host.Step();
        // Picking it up tops the Лёд stack back up to 2 rather than using a new slot.
        Assert.Equal("Камень x3 | Лёд x2 | - | - | -", player.Slots);
        // Unity's overloaded == makes a destroyed object compare equal to null.
        Assert.True(dropped == null); // the whole dropped object is gone
        // With nothing left to target, the prompt object is hidden.
        Assert.False(player.Prompt.gameObject.activeSelf);
    }

    [Fact]
    public void PickupTopsUpStacksAndIsRefusedWholeWhenItDoesNotFit()
    {
        Player player = null;
        var rock = Item("Камень", maxStack: 5);
        WorldItem last = null;
        LoadScene(() =>
        {
            player = MakePlayer(Vector3.zero, slotCount: 3);
            // Something the player carries is never a target.
            WorldItemAt(Item("Фонарь"), 1, new Vector3(0f, 1f, 0f)).transform.SetParent(player.Character.transform, true);
            WorldItemAt(rock, 3, new Vector3(0f, 0.5f, 1f));
            WorldItemAt(rock, 11, new Vector3(0f, 0.5f, 1.4f));
            last = WorldItemAt(rock, 2, new Vector3(0f, 0.5f, 1.8f));
        });
        // The first E takes the 3 nearest rocks. The second takes 11: 2 top slot 1 up to 5, then 5
        // and 4 fill the other slots, since 2 + 5 + 4 = 11.
        Press(KeyCode.E);
        Press(KeyCode.E);
        Assert.Equal("Камень x5 | Камень x5 | Камень x4", player.Slots);

        Press(KeyCode.E);
        // The last 2 rocks need two free places but only 1 is left in slot 3, so none are taken.
        Assert.Equal("Недостаточно места в инвентаре!", Host.Logs[^1]);
        Host.Step();
        Assert.Equal("Камень x5 | Камень x5 | Камень x4", player.Slots);
        // The refused item stays in the world with its amount unchanged.
        Assert.True(last != null);
        Assert.Equal("[E] Подобрать Камень x2", player.Prompt.text);
    }

    [Fact]
    public void DropKeepsQuestItemsAndWarnsWithoutPrefabAndWaitsWhileBlocked()
    {
        Player player = null;
        var ice = Item("Лёд");
        var key = Item("Ключ", ItemType.Quest);
        LoadScene(() => player = MakeDroppingPlayer(ice, key));
        Host.Step();
        player.Inventory.TryAdd(key, 1);
        player.Inventory.TryAdd(ice, 3);
        player.Inventory.TryAdd(Item("Камень"), 1);
        const string all = "Ключ | Лёд x3 | Камень | - | -";

        Press(KeyCode.Q); // the quest item is selected
        Press(KeyCode.Alpha3);
        Press(KeyCode.Q);
        // Камень has no drop entry, so Q only warns and keeps it.
        Assert.Contains("Warning: Для предмета Камень не назначен Drop Prefab.", Host.Logs);

        Press(KeyCode.Alpha2);
        // A paused game (timeScale 0) and an open menu each block dropping.
        Time.timeScale = 0f;
        Press(KeyCode.Q);
        Time.timeScale = 1f;
        player.Example.SetMenuOpen(true);
        Press(KeyCode.Q);
        Assert.Equal(all, player.Slots);
        // The inventory is unchanged and nothing was spawned.
        Assert.Empty(WorldItems());

        player.Example.SetMenuOpen(false);
        // Holding Shift drops the whole selected stack as one object carrying all 3.
        Host.Hold(KeyCode.LeftShift, true);
        Press(KeyCode.Q);
        Assert.Equal("Ключ | - | Камень | - | -", player.Slots);
        Assert.Equal("Подобрать Лёд x3", Assert.Single(WorldItems()).InteractionPrompt);
    }
}
