/*
 * Tests a puzzle in which three monuments must be activated in order to open a door. Build lines
 * four monuments along x, 10 m apart. Each has a Glow child as its activated visual, a
 * MonumentLookAt turning its Statue child toward the player, and a MonumentActivator tied to one
 * MonumentPuzzle that owns the door Animator. Use moves the player 1.5 m in front of a monument
 * and presses E. The tests check that a wrong pick resets progress, that the correct order opens
 * the door, that repeats and the outside monument change nothing, and how fast and how far the
 * statue turns.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MonumentTests : GameTest
{
    Player player;
    Animator door, statueAnimator;
    readonly MonumentLookAt[] looks = new MonumentLookAt[4];
    readonly GameObject[] glows = new GameObject[4];
    Transform statue;

    // 0..2 in order, 10 apart, left active in the scene; 3 is outside the order.
    void Build() => LoadScene(() =>
    {
        player = MakePlayer(Vector3.zero);
        var go = new GameObject("Puzzle");
        var puzzle = go.AddComponent<MonumentPuzzle>();
        door = go.AddComponent<Animator>();
        door.runtimeAnimatorController = new RuntimeAnimatorController()
            .AddParameter("Open", AnimatorControllerParameterType.Trigger).AddState("Closed").AddState("Open", 1f, false, "Open");
        Host.Set(puzzle, "doorAnimator", door);
        for (int i = 0; i < 4; i++)
        {
            var m = new GameObject("Monument " + i);
            m.transform.position = new Vector3(10f * i, 0f, 1.5f);
            m.AddComponent<BoxCollider>().center = Vector3.up;
            var monument = Host.Set(m.AddComponent<MonumentActivator>(), "puzzle", puzzle);
            glows[i] = Child(m, "Glow");
            // The initial glow and look states are the reverse of what the tests expect after
            // startup: every glow is off, and monument 0's statue turns.
            glows[i].SetActive(i < 3);
            looks[i] = m.AddComponent<MonumentLookAt>();
            looks[i].enabled = i == 3;
            // Host.Set returns the component it is given, so the two assignments chain.
            Host.Set(Host.Set(looks[i], "player", player.Root.transform), "rotatingPart", Child(m, "Statue").transform);
            Host.Set(Host.Set(monument, "activatedVisual", glows[i]), "lookAtScript", looks[i]);
            // Only monuments 0 to 2 fill the puzzle's correctOrder array, by index; monument 3 is
            // left out.
            if (i < 3) Host.Set(puzzle, $"correctOrder[{i}]", monument);
            // Only monument 0 gets the statue Animator, and statue and statueAnimator refer to it.
            if (i > 0) continue;
            statue = m.transform.Find("Statue");
            statueAnimator = m.AddComponent<Animator>();
            statueAnimator.runtimeAnimatorController = new RuntimeAnimatorController().AddParameter("IsActivated", AnimatorControllerParameterType.Bool).AddState("Idle");
            Host.Set(monument, "animator", statueAnimator);
        }
    });

    // Walks up to a monument and presses E.
    void Use(int i)
    {
        player.Root.transform.position = new Vector3(10f * i, 0f, 0f);
        Host.Step();
        Press(KeyCode.E);
    }

    /// <summary>
    /// Effects are told apart by the " Particles" suffix on their system names.
    /// </summary>
    static int Count(string effect) => Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None).Count(p => p.name == effect + " Particles");

    [Fact]
    public void WrongPickResetsThenRightOrderOpensDoor()
    {
        (bool, bool, bool, int) State(string fx) => (glows[0].activeSelf, looks[0].enabled, statueAnimator.GetBool("IsActivated"), Count(fx));
        Build();
        Host.Step();
        Assert.All(glows, g => Assert.False(g.activeSelf));
        Use(0);
        Assert.Equal("[E] Монумент активирован", player.Prompt.text);
        // After activation the glow is on, the statue stops tracking, IsActivated is set, and one
        // Monument effect plays.
        Assert.Equal((true, false, true, 1), State("Monument"));

        Use(2);
        Assert.Contains("Неверный порядок монументов!", Host.Logs);
        // The wrong pick undoes monument 0: glow off, tracking back on, flag cleared, and one
        // Error effect spawned.
        Assert.Equal((false, true, false, 1), State("Error"));

        Use(0); Use(1); Use(2);
        Assert.Contains("Головоломка решена! Дверь открывается.", Host.Logs);
        // One step lets the door animator move into its Open state after the trigger.
        Host.Step();
        Assert.True(door.GetCurrentAnimatorStateInfo(0).IsName("Open"));
        Assert.Equal("[E] Доступ открыт", player.Prompt.text);
    }

    [Fact]
    public void RepeatedOrOutsidePicksChangeNothing()
    {
        Build();
        // A repeat of 0 and a pick of 3, which is outside the order, must leave 0 lit and 3 dark.
        Use(0); Use(0); Use(3);
        Assert.Equal((true, false), (glows[0].activeSelf, glows[3].activeSelf));
        Use(1);
        Assert.True(glows[1].activeSelf);

        // Once solved, every monument shows the open prompt, even one outside the order.
        Use(2); Use(3);
        Assert.Equal("[E] Доступ открыт", player.Prompt.text);
    }

    [Fact]
    public void StatueTurnsAboutYWithinSpeedAndRange()
    {
        // This allows half a degree of tolerance around a pure yaw.
        void Faces(float yaw) => Assert.True(Quaternion.Angle(statue.rotation, Quaternion.Euler(0f, yaw, 0f)) < 0.5f);
        Build();
        // 90 degrees off (and 5 above), at 60 a second.
        player.Root.transform.position = new Vector3(3f, 5f, 1.5f);
        Host.Run(0.5f);
        Faces(30f);
        Host.Run(2f);
        Faces(90f);
        // Beyond detectionDistance (8) it stays put.
        player.Root.transform.position = new Vector3(0f, 0f, -7f);
        Host.Run(1f);
        Faces(90f);
    }
}
