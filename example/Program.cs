// The start: plays Unity's part on the stand-in. It builds one small play scene in code, loads it and plays a
// fixed run of input, printing what the player would see after each step (Debug lines print as they happen).
using System;
using System.Linq;
using KinematicCharacterController;
using KinematicCharacterController.Examples;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets up and drives one scripted play session through Host. Main first resets the host and
/// creates the item assets and the drop prefabs outside any scene. It then registers a builder that
/// wires the HUD slots, the player's components and the world objects by writing their serialized
/// fields with Host.Set. The builder also fills the static fields prompt, icons, counts, player and
/// inventory, so Show, Slot and the loops in Main work only after Host.Load has run it. Each later
/// step feeds input through Press, Click or Run and then prints the HUD with Show.
/// </summary>
static class Program
{
    static TMP_Text prompt;
    static Image[] icons;
    static TMP_Text[] counts;
    static GameObject player;
    static PlayerInventory inventory;

    static void Main()
    {
        // Reset comes first so that no object, log line or registered scene from an earlier run
        // remains when the scene is registered and loaded.
        Host.Reset();
        ItemData pickaxe = Item("Кирка"), empty = Item("Пустая капсула"), full = Item("Капсула с водой");
        ItemData smallIce = Item("Лёд"), largeIce = Item("Большой лёд");
        // These are built as prefabs, which Host does not register as scene objects, so Load's
        // clearing of the scene leaves them alone.
        GameObject smallDrop = Drop("Small Ice"), largeDrop = Drop("Large Ice");
        Host.Scene("Moon", () =>
        {
            var canvas = new GameObject("HUD");
            canvas.AddComponent<Canvas>();
            prompt = Under(canvas, "Prompt").AddComponent<TextMeshProUGUI>();
            icons = new Image[5];
            counts = new TMP_Text[5];
            var views = new InventorySlotUI[5];
            for (int i = 0; i < views.Length; i++)
            {
                var slot = Under(canvas, "Slot " + (i + 1));
                views[i] = slot.AddComponent<InventorySlotUI>();
                // icons[i] and counts[i] are assigned inside the call, so Show and Slot read the
                // same Image and text component that the slot view was given.
                Host.Set(views[i], "itemIcon", icons[i] = Under(slot, "Icon").AddComponent<Image>());
                Host.Set(views[i], "amountText", counts[i] = Under(slot, "Count").AddComponent<TextMeshProUGUI>());
            }

            player = new GameObject("Player");
            var character = Under(player, "Character");
            character.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
            var controller = character.AddComponent<ExampleCharacterController>();
            controller.Motor = character.AddComponent<KinematicCharacterMotor>();
            player.AddComponent<ExamplePlayer>().Character = controller;
            // Set returns its target, so inventory holds the PlayerInventory component just added.
            inventory = Host.Set(player.AddComponent<PlayerInventory>(), "slotViews", views);
            Host.Set(player.AddComponent<PlayerInteractor>(), "interactionText", prompt);
            Host.Set(player.AddComponent<PickaxeMining>(), "pickaxeItem", pickaxe);
            // The path creates the first element of drops when it is missing; the next line fills
            // the prefab of that same element.
            Host.Set(player.AddComponent<InventoryDrop>(), "drops[0].item", smallIce);
            Host.Set(player.GetComponent<InventoryDrop>(), "drops[0].prefab", smallDrop);
            player.AddComponent<PlayerHints>();
            var camera = Under(player, "Main Camera");
            camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            camera.AddComponent<Camera>();

            Lying(pickaxe, new Vector3(-0.5f, 0.2f, 1f));
            Lying(empty, new Vector3(0.5f, 0.2f, 1f));

            var deposit = new GameObject("Ice Deposit");
            deposit.transform.position = new Vector3(0f, 1f, 2f);
            deposit.AddComponent<BoxCollider>();
            var ice = deposit.AddComponent<IceDeposit>();
            Host.Set(ice, "smallIceItem", smallIce);
            Host.Set(ice, "largeIceItem", largeIce);
            Host.Set(ice, "smallDropPrefab", smallDrop);
            Host.Set(ice, "largeDropPrefab", largeDrop);

            var machine = new GameObject("Ice Processor");
            machine.transform.position = new Vector3(4f, 0.5f, 0f);
            machine.AddComponent<BoxCollider>();
            var animator = machine.AddComponent<Animator>();
            // A controller with one Bool parameter and a single looping default state "Idle" that
            // is one second long.
            animator.runtimeAnimatorController = new RuntimeAnimatorController()
                .AddParameter("IsWorking", AnimatorControllerParameterType.Bool).AddState("Idle", 1f, true);
            var processor = machine.AddComponent<IceProcessor>();
            foreach (var (field, item) in new[] { ("smallIce", smallIce), ("largeIce", largeIce), ("emptyCartridge", empty), ("fullCartridge", full) })
                Host.Set(processor, field, item);
            Host.Set(processor, "animator", animator);
        });
        Host.Load("Moon");
        // Load runs only Awake and OnEnable; each script's Start runs in this first Step, before
        // anything is shown.
        Host.Step();
        Show("Scene loaded");

        Press(KeyCode.E, "E: pick up the nearest item");
        Press(KeyCode.E, "E: pick up the next item");
        // The digit key is chosen by slot index: index 0 gives Alpha1 and index 2 gives Alpha3.
        // When no slot shows the item, Slot gives -1, which gives Alpha0.
        Press(KeyCode.Alpha1 + Slot(pickaxe), "Select the pickaxe");
        // Swings until no IceDeposit is left in the scene. Run turns each 0.75 s wait into
        // ceil(0.75 × 60 − 0.001) = 45 frames of 1/60 s.
        while (UnityEngine.Object.FindFirstObjectByType<IceDeposit>() != null)
        {
            Host.Click(0);
            Host.Run(0.75f);
            Show("Left mouse: swing at the ice");
        }
        while (UnityEngine.Object.FindFirstObjectByType<WorldItem>() != null)
            Press(KeyCode.E, "E: pick up ice");

        player.transform.position = new Vector3(2.5f, 0f, 0f);
        Host.Step();
        Show("Walk to the ice processor");
        Press(KeyCode.Alpha1 + Slot(smallIce), "Select the ice");
        while (inventory.SelectedItem == smallIce) Press(KeyCode.E, "E: load ice");
        Press(KeyCode.Alpha1 + Slot(empty), "Select the empty cartridge");
        Press(KeyCode.E, "E: load the cartridge");
        Press(KeyCode.E, "E: start processing");
        // At 1/60 s per frame this is ceil(330 − 0.001) = 330 frames.
        Host.Run(5.5f);
        Show("Wait 5.5 s");
        Press(KeyCode.E, "E: collect the water");
    }

    static ItemData Item(string name)
    {
        var item = ScriptableObject.CreateInstance<ItemData>();
        item.itemName = name;
        item.icon = new Sprite { name = name };
        return item;
    }

    static GameObject Drop(string name) => Host.Prefab(name, root =>
    {
        root.AddComponent<SphereCollider>().radius = 0.15f;
        root.AddComponent<WorldItem>();
    });

    static void Lying(ItemData item, Vector3 position)
    {
        var go = new GameObject(item.itemName);
        go.transform.position = position;
        go.AddComponent<SphereCollider>().radius = 0.2f;
        Host.Set(go.AddComponent<WorldItem>(), "itemData", item);
    }

    static GameObject Under(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Item names each icon's sprite after its item, so the first enabled icon with a matching
    /// sprite name marks the slot; the result is -1 when none matches.
    /// </summary>
    static int Slot(ItemData item) => Array.FindIndex(icons, i => i.enabled && i.sprite.name == item.itemName);

    /// <summary>
    /// The key is down only during the first Step. The second Step runs a frame without it, so
    /// objects created in the first frame get their Start before Show reads the HUD.
    /// </summary>
    static void Press(KeyCode key, string step)
    {
        Host.Press(key);
        Host.Step();
        Host.Step();
        Show(step);
    }

    /// <summary>The prompt as PlayerInteractor's text shows it, and the slots as their views show them.</summary>
    static void Show(string step)
    {
        // An enabled icon named N with count text "3" prints as "N x3", and with empty count text
        // as N alone; a disabled icon prints "-".
        var slots = icons.Select((icon, i) => icon.enabled ? icon.sprite.name + (counts[i].text != "" ? " x" + counts[i].text : "") : "-");
        Console.WriteLine($"== {step}");
        Console.WriteLine($"   prompt: {(prompt.gameObject.activeSelf ? prompt.text : "-")}");
        Console.WriteLine($"   slots:  {string.Join(" | ", slots)}");
    }
}
