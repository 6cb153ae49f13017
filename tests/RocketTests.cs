/*
 * Drives a rocket repair terminal through a scripted scene. Build connects a RocketRepair to a
 * player, two item requirements, the terminal UI and a launch animator by setting serialized
 * fields through Host.Set. Each test then works it with key presses and button clicks. The tests
 * check delivered counts and progress text, which parts become visible, how many spark effects
 * appear, the launch with its delayed return to a menu scene, and how opening and closing the
 * terminal toggles the cursor and the controls.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Tmp = TMPro.TextMeshProUGUI;

public class RocketTests : GameTest
{
    /// <summary>
    /// Metal stacks to at most two per slot, so six metal fill three slots, which lets the second
    /// test see which stack a delivery empties.
    /// </summary>
    readonly ItemData metal = Item("Металл", maxStack: 2), wire = Item("Провод");
    Player player;
    RocketRepair rocket;
    GameObject panel, metalPart, wirePart;
    Tmp metalCount, wireCount, total, greenText;
    Button green, red, idle;
    Animator animator;

    // Needs metal 4 and wire 3; of the controls to disable, "idle" is already off.
    void Build() => LoadScene(() =>
    {
        player = MakePlayer(Vector3.zero);
        var go = new GameObject("Rocket");
        // The rocket sits 1.5 units ahead of the player at the origin and has a collider, so after
        // one step the player's interactor finds it and shows the inspect prompt.
        go.transform.position = new Vector3(0f, 1f, 1.5f);
        go.AddComponent<BoxCollider>();
        animator = go.AddComponent<Animator>();
        // Launch is a three-second state entered through the Launch trigger, and the launch test
        // checks that the animator reaches it.
        animator.runtimeAnimatorController = new RuntimeAnimatorController()
            .AddParameter("Launch", AnimatorControllerParameterType.Trigger).AddState("Idle").AddState("Launch", 3f, false, "Launch");
        rocket = go.AddComponent<RocketRepair>();
        (metalPart, wirePart) = (Child(go, "Hull"), Child(go, "Wiring"));
        panel = Child(new GameObject("Terminal"), "Panel");
        T Ui<T>(string name) where T : Component => Child(panel, name).AddComponent<T>();
        (metalCount, wireCount, total, greenText) = (Ui<Tmp>("Metal"), Ui<Tmp>("Wire"), Ui<Tmp>("Total"), Ui<Tmp>("Label"));
        (green, red, idle) = (Ui<Button>("Green"), Ui<Button>("Red"), Ui<Button>("Map"));
        idle.enabled = false;
        // The prefixes address the two elements of the requirements array, so each tuple below
        // names one serialized field by path and the loop writes its value into the rocket.
        const string M = "requirements[0].", W = "requirements[1].";
        foreach (var (field, value) in new (string, object)[] {
            (M + "item", metal), (M + "requiredAmount", 4), (M + "installedVisual", metalPart), (M + "counterText", metalCount),
            (M + "iconImage", Ui<Image>("Icon")),
            (W + "item", wire), (W + "requiredAmount", 3), (W + "installedVisual", wirePart), (W + "counterText", wireCount),
            ("playerController", player.Example), ("terminalPanel", panel), ("totalProgressFill", Ui<Image>("Fill")),
            ("totalProgressText", total), ("greenButton", green), ("redButton", red), ("greenButtonText", greenText),
            ("rocketAnimator", animator), ("returnToMenuDelay", 2f),
            ("controlsToDisable", new MonoBehaviour[] { player.Interactor, idle, rocket, player.Inventory }) })
            Host.Set(rocket, field, value);
    });

    /// <summary>
    /// Counts the spark effects in the scene by their object name.
    /// </summary>
    static int Sparks => Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None).Count(p => p.name == "Sparks Particles");

    [Fact]
    public void DeliverInTwoVisitsThenLaunchToMenu()
    {
        Build();
        Host.Scene("Menu", () => { });
        player.Inventory.TryAdd(metal, 2);
        player.Inventory.TryAdd(wire, 3);
        // One step lets the interactor pick up the rocket before its prompt is read.
        Host.Step();
        Assert.Equal("[E] Осмотреть корабль", player.Prompt.text);
        Press(KeyCode.E);
        green.onClick.Invoke();
        // Progress averages the fractions of the two requirements: metal 2/4 is 0.5 and wire 3/3
        // is 1, so (0.5 + 1) / 2 gives 75%, not the 5/7 that summed items would give.
        Assert.Equal(("2/4", "3/3", "75%", "ПЕРЕДАТЬ"), (metalCount.text, wireCount.text, total.text, greenText.text));
        // A part shows only once its requirement is complete, so the wire part is visible and the
        // metal part is not.
        Assert.Equal((false, true, 1), (metalPart.activeSelf, wirePart.activeSelf, Sparks));
        Press(KeyCode.Escape);

        // Three more metal are added, of which only the missing two are taken.
        player.Inventory.TryAdd(metal, 3);
        Press(KeyCode.E);
        green.onClick.Invoke();
        Assert.Equal(("4/4", "100%", "ЗАПУСК"), (metalCount.text, total.text, greenText.text));
        green.onClick.Invoke();
        // Stopping game time shows that the launch and the menu switch run without it.
        Time.timeScale = 0f;
        Host.Step();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Launch"));
        Assert.Equal("[E] Корабль запущен", player.Prompt.text);
        Press(KeyCode.E);
        Assert.False(panel.activeSelf);
        // Real time: timeScale 0 does not hold it.
        Host.Run(1.8f);
        Assert.Equal("Test", SceneManager.GetActiveScene().name);
        Host.Run(0.2f);
        // The scene changes once the 2 s returnToMenuDelay has passed, and timeScale is set back
        // to 1.
        Assert.Equal(("Menu", 1f), (SceneManager.GetActiveScene().name, Time.timeScale));
    }

    [Fact]
    public void TakesOnlyTheShortfallWhereverItLies()
    {
        Build();
        Host.Set(rocket, "requirements[0].deliveredAmount", 2);
        Host.Step();
        Press(KeyCode.E);
        green.onClick.Invoke();
        // The preset 2 metal gives (0.5 + 0) / 2 = 25%, and with an empty inventory the click
        // delivers nothing and makes no sparks.
        Assert.Equal(("2/4", "0/3", "25%", 0), (metalCount.text, wireCount.text, total.text, Sparks));

        player.Inventory.TryAdd(Item("Камень"), 1);
        player.Inventory.TryAdd(metal, 6);
        green.onClick.Invoke();
        Assert.Equal(("4/4", "0/3", 1), (metalCount.text, wireCount.text, Sparks));
        // Six metal took three slots after the stone, and the two missing units came out of the
        // first metal stack while the other stacks stayed whole.
        Assert.Equal("Камень | - | Металл x2 | Металл x2 | -", player.Slots);
    }

    [Fact]
    public void ClosingRestoresEachControlAsItWas()
    {
        Build();
        Host.Step();
        Press(KeyCode.E);
        Assert.Equal((true, true, CursorLockMode.None, true), (panel.activeSelf, player.Example.IsMenuOpen, Cursor.lockState, Cursor.visible));
        // Opening switches off only the interactor, since idle was already off, and the rocket and
        // the inventory stay enabled even though they are in the list.
        Assert.Equal((false, false, true, true), (player.Interactor.enabled, idle.enabled, rocket.enabled, player.Inventory.enabled));
        red.onClick.Invoke();
        Assert.Equal((false, false, CursorLockMode.Locked, false), (panel.activeSelf, player.Example.IsMenuOpen, Cursor.lockState, Cursor.visible));
        // Closing re-enables only what opening disabled, so idle, which was off before, stays off.
        Assert.Equal((true, false, true), (player.Interactor.enabled, idle.enabled, rocket.enabled));

        // Escape closes too, as the terminal keeps itself enabled.
        Press(KeyCode.E);
        Press(KeyCode.Escape);
        Assert.Equal((false, true, false), (panel.activeSelf, player.Interactor.enabled, idle.enabled));
    }
}
