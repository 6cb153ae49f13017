/*
 * Drives the ice processor from the player's side: loading ice and empty cartridges one press at a
 * time, starting a batch, waiting it out and taking full cartridges back. Machine builds it 1.5
 * units in front of the player with a collider, an animator whose IsWorking parameter has the
 * given type, the four item assets and a hum clip. The prompt strings carry the machine's ice
 * units and loaded cartridges, so the tests read its state from them. By these numbers a large ice
 * adds 4 units, a small one adds 1, and each cartridge uses 2.
 */
using UnityEngine;
using Xunit;

public class IceProcessorTests : GameTest
{
    readonly ItemData small = Item("Малый лёд"), large = Item("Большой лёд"), empty = Item("Пустая капсула"), full = Item("Полная капсула");

    /// <summary>
    /// The controller has only IsWorking, as a Bool or as whatever type the test passes, so a test
    /// can build one that the machine rejects.
    /// </summary>
    static RuntimeAnimatorController Controller(AnimatorControllerParameterType type) =>
        new RuntimeAnimatorController().AddParameter("IsWorking", type);

    // The machine in front of the player: collider, animator, four items and a processing sound.
    IceProcessor Machine(AnimatorControllerParameterType working)
    {
        var go = new GameObject("Ice Processor");
        go.transform.position = new Vector3(0f, 0.5f, 1.5f);
        go.AddComponent<BoxCollider>();
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = Controller(working);
        var machine = go.AddComponent<IceProcessor>();
        Host.Set(machine, "smallIce", small); Host.Set(machine, "largeIce", large);
        Host.Set(machine, "emptyCartridge", empty); Host.Set(machine, "fullCartridge", full);
        Host.Set(machine, "animator", animator);
        // 44100 samples on one channel at 44100 Hz make a one-second hum clip.
        return Host.Set(machine, "processingSound", AudioClip.Create("Hum", 44100, 1, 44100, false));
    }

    [Fact]
    public void TwoLargeIceAndTwoCapsulesMakeTwoFullCartridges()
    {
        Player player = null; IceProcessor machine = null;
        LoadScene(() => { player = MakePlayer(Vector3.zero); machine = Machine(AnimatorControllerParameterType.Bool); });
        player.Inventory.TryAdd(large, 2);
        player.Inventory.TryAdd(empty, 2);
        Host.Step();
        Assert.Equal("[E] Загрузить лёд — Лёд: 0; капсулы: 0/2", player.Prompt.text);
        // Two large ice give 8 units; Alpha2 then selects the empty capsules in slot 2, because
        // slot 1 is now empty.
        Press(KeyCode.E); Press(KeyCode.E); Press(KeyCode.Alpha2);
        Assert.Equal("[E] Загрузить капсулу — Лёд: 8; капсулы: 0/2", player.Prompt.text);
        Press(KeyCode.E); Press(KeyCode.E);
        Assert.Equal("[E] Запустить переработку (2) — Лёд: 8; капсулы: 2/2", player.Prompt.text);
        // All the ice and capsules are now in the machine.
        Assert.Equal("- | - | - | - | -", player.Slots);

        // Starting sets IsWorking, plays the hum from a child AudioSource and adds a Steam
        // Particles child.
        Press(KeyCode.E);
        var animator = machine.GetComponent<Animator>();
        var hum = machine.GetComponentInChildren<AudioSource>();
        Assert.True(animator.GetBool("IsWorking"));
        Assert.True(hum.isPlaying);
        Assert.NotNull(machine.transform.Find("Steam Particles"));
        Host.Run(7.8f);
        // At 7.8 seconds the batch of two is still running and shows 1 second left; by 8.1 it is
        // done and all three effects are off.
        Assert.Equal("[E] Переработка: 1 с", player.Prompt.text);
        Host.Run(0.3f);
        Assert.False(animator.GetBool("IsWorking"));
        Assert.False(hum.isPlaying);
        Assert.Null(machine.transform.Find("Steam Particles"));
        Assert.Equal("[E] Забрать воду (2)", player.Prompt.text);

        Press(KeyCode.E);
        // Each press takes one full cartridge.
        Assert.Equal("[E] Забрать воду (1)", player.Prompt.text);
        Press(KeyCode.E);
        Assert.Equal("Полная капсула x2 | - | - | - | -", player.Slots);
        // Half the ice is left over for the next batch.
        Assert.Equal("[E] Загрузить капсулу — Лёд: 4; капсулы: 0/2", player.Prompt.text);
    }

    [Fact]
    public void StartNeedsIceAndBoolAnimator_LeftoversStay_FullInventoryKeepsWater()
    {
        Player player = null; IceProcessor machine = null;
        LoadScene(() =>
        {
            player = MakePlayer(Vector3.zero, 1);
            // maxEmptyCartridges 3 shows as the /3 in the prompts; the Trigger-typed IsWorking
            // makes the first start fail.
            machine = Host.Set(Machine(AnimatorControllerParameterType.Trigger), "maxEmptyCartridges", 3);
        });
        player.Inventory.TryAdd(empty, 2);
        // Both empty capsules go in while the ice store is empty, which leaves the one-slot
        // inventory empty.
        Press(KeyCode.E); Press(KeyCode.E);
        player.Inventory.TryAdd(small, 1);
        // The small ice adds 1 unit.
        Press(KeyCode.E);
        // One ice unit is not enough for a cartridge: E with nothing selected only explains.
        Press(KeyCode.E);
        Assert.Contains("Нужны минимум 2 единицы льда и одна пустая капсула в машине.", Host.Logs);

        player.Inventory.TryAdd(small, 2);
        // Two more small ice make 3 units, enough for one cartridge, which the start prompt counts
        // as (1).
        Press(KeyCode.E); Press(KeyCode.E);
        // An animator without the Bool refuses the start and uses nothing.
        Press(KeyCode.E);
        Assert.Contains("Error: IceProcessor: Назначь активный Animator с Bool 'IsWorking'.", Host.Logs);
        Assert.Equal("[E] Запустить переработку (1) — Лёд: 3; капсулы: 2/3", player.Prompt.text);
        Assert.Null(machine.transform.Find("Steam Particles"));

        // With a Bool controller the start goes through; the rock fills the only slot beforehand.
        machine.GetComponent<Animator>().runtimeAnimatorController = Controller(AnimatorControllerParameterType.Bool);
        player.Inventory.TryAdd(Item("Камень"), 1);
        Press(KeyCode.E);
        // 5.1 seconds is enough for a one-cartridge batch.
        Host.Run(5.1f);
        // The only slot holds a rock: the water stays in the machine.
        Press(KeyCode.E);
        Assert.Contains("Недостаточно места в инвентаре!", Host.Logs);
        Assert.Equal("[E] Забрать воду (1)", player.Prompt.text);
        // Using up the rock frees the slot, so the water can come out.
        player.Inventory.TryConsumeSelected(1);
        Press(KeyCode.E);
        Assert.Equal("Полная капсула", player.Slots);
        // 3 units minus 2 leaves 1, and one of the two loaded capsules was filled.
        Assert.Equal("[E] Загрузить лёд — Лёд: 1; капсулы: 1/3", player.Prompt.text);
    }
}
