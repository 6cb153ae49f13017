using System;
using KinematicCharacterController;
using KinematicCharacterController.Examples;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The stand-in is one world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Base of every test: a fresh world, and no script exception left in the log at the end.</summary>
public abstract class GameTest : IDisposable
{
    protected GameTest() => Host.Reset();

    public virtual void Dispose() => Assert.DoesNotContain(Host.Logs, line => line.StartsWith("Exception"));

    protected static ItemData Item(string name, ItemType type = ItemType.Default, int maxStack = 99)
    {
        var item = ScriptableObject.CreateInstance<ItemData>();
        item.itemName = name;
        item.itemType = type;
        item.maxStack = maxStack;
        item.icon = new Sprite { name = name };
        return item;
    }

    /// <summary>The player as the game joins it: the player object with its scripts, the character under it and the HUD.</summary>
    protected sealed class Player
    {
        public GameObject Root, Character, Canvas;
        public ExamplePlayer Example;
        public PlayerInventory Inventory;
        public PlayerInteractor Interactor;
        public TMP_Text Prompt;
        public Image[] Icons;
        public TMP_Text[] Counts;
        public Image[] Backgrounds;

        /// <summary>The inventory as the slot views show it, e.g. "Кирка | Лёд x3 | - ".</summary>
        public string Slots => string.Join(" | ", Array.ConvertAll(Icons, i => i.enabled ? i.sprite.name + (Counts[Array.IndexOf(Icons, i)].text is var n && n != "" ? " x" + n : "") : "-"));
    }

    protected static Player MakePlayer(Vector3 position, int slotCount = 5)
    {
        var p = new Player { Root = new GameObject("Player"), Character = new GameObject("Character"), Canvas = new GameObject("Canvas") };
        p.Root.transform.position = position;
        p.Character.transform.SetParent(p.Root.transform, false);
        p.Character.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
        var controller = p.Character.AddComponent<ExampleCharacterController>();
        controller.Motor = p.Character.AddComponent<KinematicCharacterMotor>();
        p.Example = p.Root.AddComponent<ExamplePlayer>();
        p.Example.Character = controller;
        p.Canvas.AddComponent<Canvas>();
        p.Icons = new Image[slotCount];
        p.Counts = new TMP_Text[slotCount];
        p.Backgrounds = new Image[slotCount];
        var views = new InventorySlotUI[slotCount];
        for (int i = 0; i < slotCount; i++)
        {
            var slot = Child(p.Canvas, "Slot " + (i + 1));
            p.Backgrounds[i] = slot.AddComponent<Image>();
            p.Icons[i] = Child(slot, "Icon").AddComponent<Image>();
            p.Counts[i] = Child(slot, "Count").AddComponent<TextMeshProUGUI>();
            views[i] = slot.AddComponent<InventorySlotUI>();
            Host.Set(views[i], "slotBackground", p.Backgrounds[i]);
            Host.Set(views[i], "itemIcon", p.Icons[i]);
            Host.Set(views[i], "amountText", p.Counts[i]);
        }
        p.Inventory = p.Root.AddComponent<PlayerInventory>();
        Host.Set(p.Inventory, "slotCount", slotCount);
        Host.Set(p.Inventory, "slotViews", views);
        p.Prompt = Child(p.Canvas, "Prompt").AddComponent<TextMeshProUGUI>();
        p.Interactor = Host.Set(p.Root.AddComponent<PlayerInteractor>(), "interactionText", p.Prompt);
        return p;
    }

    /// <summary>A new object under a parent, at the parent's origin unless placed.</summary>
    protected static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>An item lying in the world: a WorldItem with a small box collider.</summary>
    protected static WorldItem WorldItemAt(ItemData item, int amount, Vector3 position)
    {
        var go = new GameObject(item.itemName);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        return Host.Set(Host.Set(go.AddComponent<WorldItem>(), "itemData", item), "amount", amount);
    }

    /// <summary>Builds a scene in code and loads it, as the player loads a scene file.</summary>
    protected static void LoadScene(Action build)
    {
        Host.Scene("Test", build);
        Host.Load("Test");
    }

    /// <summary>Presses a key for one frame.</summary>
    protected static void Press(KeyCode key)
    {
        Host.Press(key);
        Host.Step();
    }
}
