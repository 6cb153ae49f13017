/*
 * Drives a garden bed through its whole cycle from the player's side: planting seeds in two slots,
 * inserting a water cartridge, growing, ejecting the empty cartridge and harvesting, plus the
 * cases where the bed refuses. Build assembles the bed, a plant prefab whose blend shapes show
 * growth, an animator with insert and eject states, and a glass renderer, then fills the player's
 * inventory. Each test then acts only through key presses and Host steps, and checks prompts,
 * inventory slots and blend-shape weights. Growth reads the plant under a spawn point, so a plant
 * must already be planted there.
 */
using UnityEngine;
using Xunit;

public class GardenTests : GameTest
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own item assets; these
    /// names are what the slot and prompt strings show.
    /// </summary>
    readonly ItemData seeds = Item("Семена"), tomato = Item("Томат"), full = Item("Капсула"), empty = Item("Пустая капсула");
    /// <summary>
    /// Filled by Build so that Growth and the asserts can find what was planted at each slot.
    /// </summary>
    readonly Transform[] spawns = new Transform[2];
    Player player;
    SkinnedMeshRenderer glass;
    GameObject cartridge;

    /// <summary>
    /// Gives a mesh one blend shape per name, in order, each with a single frame at weight 100 and
    /// no vertex deltas; on the plant, shape 0 is Small and shape 1 is Medium.
    /// </summary>
    static Mesh Shapes(params string[] names)
    {
        var mesh = new Mesh();
        foreach (var n in names) mesh.AddBlendShapeFrame(n, 100f, null, null, null);
        return mesh;
    }

    /// <summary>
    /// The insert and eject states each take 1 second. ejectState lets a test name the eject state
    /// apart from its trigger, and insertLoops makes the insert state loop so it never ends on its
    /// own.
    /// </summary>
    static RuntimeAnimatorController Controller(string ejectState = "EjectCartridge", bool insertLoops = false) =>
        new RuntimeAnimatorController()
            .AddParameter("InsertCartridge", AnimatorControllerParameterType.Trigger)
            .AddParameter("EjectCartridge", AnimatorControllerParameterType.Trigger)
            .AddState("Idle").AddState("InsertCartridge", 1f, insertLoops, "InsertCartridge").AddState(ejectState, 1f, false, "EjectCartridge");

    /// <summary>
    /// Bed at z=1: panel (0,1,1), slot 0 (-1,1,1.3), slot 1 (1.2,1,1.3). From the player at the origin the
    /// panel is nearest, then slot 0. The player holds seeds x3 (selected) and one full cartridge.
    /// </summary>
    void Build(Vector3 playerAt, RuntimeAnimatorController controller)
    {
        LoadScene(() =>
        {
            player = MakePlayer(playerAt);
            var plant = ScriptableObject.CreateInstance<PlantData>();
            // A harvest of 2 and 20 seconds of growth are the numbers the first test checks
            // against.
            plant.seedItem = seeds; plant.harvestItem = tomato; plant.harvestAmount = 2; plant.growthSeconds = 20f;
            plant.plantPrefab = Host.Prefab("Plant", go =>
            {
                go.AddComponent<SkinnedMeshRenderer>().sharedMesh = Shapes("Small", "Medium");
                go.AddComponent<PlantGrowthVisual>();
            });
            var root = new GameObject("Bed");
            root.transform.position = new Vector3(0f, 0f, 1f);
            var bed = root.AddComponent<GardenBed>();
            var panel = Child(root, "Laptop", new Vector3(0f, 1f, 0f));
            panel.AddComponent<BoxCollider>().size = Vector3.one * 0.4f;
            for (int i = 0; i < 2; i++)
            {
                var slot = Child(root, "Slot " + i, new Vector3(i == 0 ? -1f : 1.2f, 1f, 0.3f));
                slot.AddComponent<BoxCollider>().size = Vector3.one * 0.4f;
                // slotIndex ties each slot collider to the bed's slot entry of the same index,
                // whose spawn point is set just below.
                Host.Set(slot.AddComponent<GardenBedSlot>(), "slotIndex", i);
                spawns[i] = Child(slot, "Spawn").transform;
                Host.Set(bed, $"slots[{i}].spawnPoint", spawns[i]);
            }
            cartridge = Child(root, "Cartridge");
            var animator = cartridge.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            glass = Child(root, "Glass").AddComponent<SkinnedMeshRenderer>();
            glass.sharedMesh = Shapes("Close");
            Host.Set(bed, "catalog", Host.Set(ScriptableObject.CreateInstance<PlantCatalog>(), "plants", new[] { plant }));
            Host.Set(bed, "controlPanel", panel.transform);
            Host.Set(bed, "fullCartridge", full);
            Host.Set(bed, "emptyCartridge", empty);
            Host.Set(bed, "cartridgeVisual", cartridge);
            Host.Set(bed, "cartridgeAnimator", animator);
            Host.Set(bed, "glassRenderer", glass);
        });
        // Seeds go in first, so they take slot 1, the selected one; the Step lets the interactor
        // pick a target and fill the prompt before any test reads it.
        player.Inventory.TryAdd(seeds, 3);
        player.Inventory.TryAdd(full, 1);
        Host.Step();
    }

    /// <summary>Small/Medium weights of the plant grown at a spawn point.</summary>
    string Growth(int slot)
    {
        var r = spawns[slot].GetComponentInChildren<SkinnedMeshRenderer>();
        return r.GetBlendShapeWeight(0) + "/" + r.GetBlendShapeWeight(1);
    }

    [Fact]
    public void PlantWaterGrowCollectHarvest()
    {
        Build(Vector3.zero, Controller());
        // A second full cartridge makes a stack of 2, so after one insert a single Капсула is left
        // and stays distinct from the empty one.
        player.Inventory.TryAdd(full, 1);
        // Seeds: an empty slot outranks the nearer panel, both times.
        Assert.Equal("[E] Посадить семена", player.Prompt.text);
        Press(KeyCode.E);
        // 100/0 is the just-planted look: Small fully on, Medium off.
        Assert.Equal("100/0", Growth(0));
        // This Step refreshes the target after planting, so the prompt now points at the still
        // empty slot 1.
        Host.Step();
        Assert.Equal("[E] Посадить семена", player.Prompt.text);
        Press(KeyCode.E);
        Assert.NotNull(spawns[1].GetComponentInChildren<PlantGrowthVisual>());
        // Two of the three seeds are planted, leaving one.
        Assert.Equal("Семена | Капсула x2 | - | - | -", player.Slots);

        Press(KeyCode.Alpha2);
        Assert.Equal("[E] Вставить капсулу с водой", player.Prompt.text);
        Press(KeyCode.E);
        Assert.Equal("Семена | Капсула | - | - | -", player.Slots);
        Assert.True(cartridge.activeSelf);
        Host.Step(1f);   // insert clip runs to its end
        Host.Step(0.1f); // seen as finished: slots grow, glass starts closing
        Host.Step(1f);
        Host.Step(1f);
        // The Close shape reads 0 once the glass has shut and 100 when it is open again.
        Assert.Equal(0f, glass.GetBlendShapeWeight(0));
        Host.Step(3f);   // 5 of 20 seconds
        // Both planted slots grow on the one cartridge and stay in step; a quarter of the way
        // through, each sits halfway between Small and Medium.
        Assert.Equal("50/50", Growth(0));
        Assert.Equal("50/50", Growth(1));
        Host.Step(15f);
        // At the end of growth both shapes are off, which is the fully grown look.
        Assert.Equal("0/0", Growth(0));
        Host.Run(3f, 0.1f); // glass opens, eject clip plays
        Assert.Equal(100f, glass.GetBlendShapeWeight(0));
        // After the eject clip the bed offers the empty cartridge before anything else.
        Assert.Equal("[E] Забрать пустую капсулу", player.Prompt.text);
        Press(KeyCode.E);
        // Taking it hides the cartridge object again and puts Пустая капсула in the first free
        // slot.
        Assert.False(cartridge.activeSelf);
        Assert.Equal("Семена | Капсула | Пустая капсула | - | -", player.Slots);

        // This Step moves the target to the ripe plant now that the cartridge is gone.
        Host.Step();
        Assert.Equal("[E] Собрать урожай", player.Prompt.text);
        Press(KeyCode.E);
        // Harvesting adds harvestAmount tomatoes and removes the plant from its spawn point.
        Assert.Equal("Семена | Капсула | Пустая капсула | Томат x2 | -", player.Slots);
        Assert.Null(spawns[0].GetComponentInChildren<PlantGrowthVisual>());

        // Replant slot 0, then beside the ready slot 1 a full cartridge still outranks harvesting.
        Press(KeyCode.Alpha1);
        Press(KeyCode.E);
        Assert.Equal("100/0", Growth(0));
        // Standing at slot 1's x and z makes slot 1, still ripe, the nearest target.
        player.Root.transform.position = new Vector3(1.2f, 0f, 0.3f);
        Press(KeyCode.Alpha2);
        Assert.Equal("[E] Вставить капсулу с водой", player.Prompt.text);
    }

    [Fact]
    public void BusyOrClosedBedRefusesSlots()
    {
        Build(new Vector3(-1f, 0f, 0.3f), Controller()); // slot 0 nearer than the panel
        // Plants slot 0, the nearest target.
        Press(KeyCode.E);
        Press(KeyCode.Alpha2);
        Assert.Equal("[E] Вставить капсулу с водой", player.Prompt.text);
        // Inserting starts the bed while slot 1 is still empty.
        Press(KeyCode.E);
        Press(KeyCode.Alpha1);
        player.Root.transform.position = new Vector3(1.2f, 0f, 0.3f); // beside the empty slot 1
        Host.Step();
        // While the insert runs, the empty slot only reports that the bed is working.
        Assert.Equal("[E] Грядка работает", player.Prompt.text);
        Press(KeyCode.E);
        Host.Run(2f, 0.1f);
        // Once the glass is shut the slot reports the bed as closed, and pressing E still plants
        // nothing.
        Assert.Equal("[E] Грядка закрыта", player.Prompt.text);
        Press(KeyCode.E);
        Assert.Null(spawns[1].GetComponentInChildren<PlantGrowthVisual>());
        // Only the one seed planted before the start was used, and the single cartridge has left
        // the inventory.
        Assert.Equal("Семена x2 | - | - | - | -", player.Slots);
    }

    [Fact]
    public void MisconfiguredAnimatorKeepsCartridge()
    {
        // With the eject state named Eject, the controller lacks a state the bed needs.
        Build(Vector3.zero, Controller(ejectState: "Eject"));
        Press(KeyCode.E);
        Press(KeyCode.Alpha2);
        Press(KeyCode.E);
        Assert.Contains(Host.Logs, l => l.StartsWith("Error: GardenBed: Назначь"));
        // The check fails at insert time, before anything is taken: the cartridge stays hidden,
        // the capsule stays in slot 2 and the bed still offers an insert.
        Assert.False(cartridge.activeSelf);
        Assert.Equal("Семена x2 | Капсула | - | - | -", player.Slots);
        Assert.Equal("[E] Вставить капсулу с водой", player.Prompt.text);
    }

    [Fact]
    public void FailedInsertGivesFullCartridgeBack()
    {
        // The insert state loops, so it never finishes, and the bed gives up within the 4 seconds
        // run.
        Build(Vector3.zero, Controller(insertLoops: true));
        Press(KeyCode.E);
        Press(KeyCode.Alpha2);
        Press(KeyCode.E);
        Host.Run(4f, 0.1f); // a looping clip ends by timeout
        Assert.Contains("Error: GardenBed: Не завершилась анимация 'InsertCartridge'. Проверь переходы и отключи Loop Time.", Host.Logs);
        // No growth happened: the plant still shows its just-planted weights.
        Assert.Equal("100/0", Growth(0));
        Assert.Equal("[E] Забрать капсулу с водой", player.Prompt.text);
        Press(KeyCode.E);
        // Taking the cartridge back returns it full, and the glass is left open.
        Assert.Equal("Семена x2 | Капсула | - | - | -", player.Slots);
        Assert.Equal(100f, glass.GetBlendShapeWeight(0));
    }
}
