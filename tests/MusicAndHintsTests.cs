/*
 * Tests zone-based music and the player hint panel. Zone builds a 4 m trigger box with a MusicZone
 * carrying a clip, a priority, a fade time and hints. Manager builds a ZoneMusicManager tied to
 * the player's character controller. Music lists every playing AudioSource under the manager.
 * Hints adds PlayerHints with global tips. Hint reads the text of the panel that PlayerHints is
 * expected to create on the player's canvas. The tests cover crossfades, priority, pausing, hint
 * cycling and fallback, hiding while gameplay is blocked, and the ice hint that shows once.
 */
using KinematicCharacterController.Examples;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class MusicAndHintsTests : GameTest
{
    /// <summary>
    /// Each clip is 60 s of stereo at 44100 Hz, long enough that no clip ends during a test.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100 * 60, 2, 44100, false);

    /// <summary>A 4 m trigger box with a music zone.</summary>
    static MusicZone Zone(Vector3 position, AudioClip clip, int priority = 0, float fade = 0f, params string[] hints)
    {
        var go = new GameObject("Zone " + priority);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = Vector3.one * 4f;
        go.GetComponent<BoxCollider>().isTrigger = true;
        var zone = go.AddComponent<MusicZone>();
        Host.Set(zone, "musicClip", clip);
        Host.Set(zone, "priority", priority);
        Host.Set(zone, "fadeDuration", fade);
        // The zone comes back from Host.Set, which returns the component it is given.
        return Host.Set(zone, "hints", hints);
    }

    static ZoneMusicManager Manager(Player player, AudioClip defaultClip, float fadeSeconds = 0f)
    {
        var manager = new GameObject("Music").AddComponent<ZoneMusicManager>();
        Host.Set(manager, "defaultClip", defaultClip);
        Host.Set(manager, "fadeSeconds", fadeSeconds);
        // The manager is handed the character's controller component rather than the player root.
        return Host.Set(manager, "character", player.Character.GetComponent<ExampleCharacterController>());
    }

    /// <summary>What plays, e.g. "Cave 1.00"; louder first.</summary>
    static string Music(ZoneMusicManager manager) => string.Join(", ", manager.GetComponentsInChildren<AudioSource>(true)
        .Where(s => s.isPlaying).OrderByDescending(s => s.volume).Select(s => $"{s.clip.name} {s.volume:0.00}"));

    static PlayerHints Hints(Player player, params string[] globalTips)
    {
        var hints = player.Root.AddComponent<PlayerHints>();
        Host.Set(hints, "player", player.Example);
        Host.Set(hints, "gameplayCanvas", player.Canvas.GetComponent<Canvas>());
        return Host.Set(hints, "globalTips", globalTips);
    }

    /// <summary>The hint the player sees on the generated panel, or null when hidden.</summary>
    static string Hint(Player player)
    {
        var panel = player.Canvas.transform.Find("Player Hint");
        // activeInHierarchy counts the panel as hidden when a parent is inactive too.
        return panel != null && panel.gameObject.activeInHierarchy ? panel.Find("Hint Text").GetComponent<TMP_Text>().text : null;
    }

    [Fact]
    public void WalkingIntoZoneCrossfadesToItsClip()
    {
        Player player = null;
        ZoneMusicManager manager = null;
        LoadScene(() =>
        {
            player = MakePlayer(Vector3.zero);
            manager = Manager(player, Clip("Default"));
            // The Cave zone has a 1 s fade.
            Zone(new Vector3(10f, 0f, 0f), Clip("Cave"), fade: 1f);
        });
        Host.Run(0.5f);
        Assert.Equal("Default 1.00", Music(manager));

        player.Root.transform.position = new Vector3(10f, 0f, 0f);
        // About 0.6 s into the 1 s fade, both clips play at partial volumes within the ranges
        // below.
        Host.Run(0.15f);
        Host.Run(0.45f);
        var playing = manager.GetComponentsInChildren<AudioSource>(true).Where(s => s.isPlaying).ToArray();
        Assert.Equal(2, playing.Length);
        Assert.InRange(playing.Single(s => s.clip.name == "Cave").volume, 0.3f, 0.8f);
        Assert.InRange(playing.Single(s => s.clip.name == "Default").volume, 0.2f, 0.7f);

        // By 1.2 s the fade is over, and only Cave plays at full volume.
        Host.Run(0.6f);
        Assert.Equal("Cave 1.00", Music(manager));
        // The playing Cave source uses the same clip instance as the current zone.
        Assert.Same(manager.CurrentZone.Clip, playing.Single(s => s.clip.name == "Cave").clip);
    }

    [Fact]
    public void HigherPriorityWinsAndLeavingFadesBackUnlessPaused()
    {
        Player player = null;
        ZoneMusicManager manager = null;
        LoadScene(() =>
        {
            player = MakePlayer(Vector3.zero);
            // The manager fades over 2 s, while both zones fade over 0 s.
            manager = Manager(player, Clip("Default"), fadeSeconds: 2f);
            // The winner is registered last, so neither list order nor instance ID can pick it.
            Zone(Vector3.zero, Clip("Low"), priority: 1);
            Zone(Vector3.zero, Clip("High"), priority: 2);
        });
        Host.Run(0.2f);
        // Both zones cover the player, and priority 2 wins.
        Assert.Equal("High 1.00", Music(manager));
        Assert.Equal(2, manager.CurrentZone.Priority);

        // Leaving fades back over the manager's fadeSeconds (2 s).
        player.Root.transform.position = new Vector3(20f, 0f, 0f);
        Host.Run(0.2f);
        Host.Run(0.8f);
        string midway = Music(manager);
        // About 1 s into the 2 s fade, High is expected between 0.50 and 0.99 and Default between
        // 0.10 and 0.59.
        Assert.Matches(@"^High 0\.[5-9]\d, Default 0\.[1-5]\d$", midway);

        // Time scale 0 or a paused listener hold the fade where it is.
        Time.timeScale = 0f;
        Host.Run(1f);
        // The string must match exactly, so no fade progress happened while time was stopped.
        Assert.Equal(midway, Music(manager));
        Time.timeScale = 1f;
        AudioListener.pause = true;
        Host.Run(1f);
        AudioListener.pause = false;
        Host.Step();
        // After unpausing, the fade is still in the same band, so the paused second did not
        // advance it.
        Assert.Matches(@"^High 0\.[5-9]\d, Default 0\.[1-5]\d$", Music(manager));

        // A disabled manager pauses its music; enabling it again resumes the same track.
        Host.Run(1.5f);
        Assert.Equal("Default 1.00", Music(manager));
        var source = manager.GetComponentsInChildren<AudioSource>(true).Single(s => s.isPlaying);
        float position = source.time;
        manager.enabled = false;
        Host.Run(1f);
        // An empty string means no source plays while the manager is disabled.
        Assert.Equal("", Music(manager));
        manager.enabled = true;
        Host.Step();
        Assert.Equal("Default 1.00", Music(manager));
        // The source's time stays within 0.1 s of where it stopped, so it resumed rather than
        // restarted.
        Assert.InRange(source.time, position, position + 0.1f);
    }

    [Fact]
    public void HCyclesThatZonesTips()
    {
        Player player = null;
        LoadScene(() =>
        {
            player = MakePlayer(new Vector3(10f, 0f, 0f));
            Manager(player, Clip("Default"));
            // Blank hints are skipped, so H cycles Первый, Второй, and then wraps to Первый.
            Zone(new Vector3(10f, 0f, 0f), Clip("Cave"), 0, 0f, "Первый", "  ", "Второй");
            Zone(new Vector3(-10f, 0f, 0f), Clip("Empty"), 0, 0f, " ");
            // The empty first global tip is skipped, so the fallback starts at Общий.
            Hints(player, "", "Общий", "Другой");
        });
        Host.Run(0.2f);
        // No hint shows until H is pressed.
        Assert.Null(Hint(player));
        Press(KeyCode.H);
        Assert.Equal("Первый", Hint(player));
        Press(KeyCode.H);
        Assert.Equal("Второй", Hint(player));
        Press(KeyCode.H);
        Assert.Equal("Первый", Hint(player));
        // Shown for displayDuration (4.5 s), then hidden.
        Host.Run(4.4f);
        Assert.Equal("Первый", Hint(player));
        Host.Run(0.2f);
        Assert.Null(Hint(player));

        // A zone with only blank hints falls back to the global tips, from the first non-blank one.
        player.Root.transform.position = new Vector3(-10f, 0f, 0f);
        Host.Run(0.2f);
        Press(KeyCode.H);
        Assert.Equal("Общий", Hint(player));
        // Back in the first zone the list changed, so it starts over.
        player.Root.transform.position = new Vector3(10f, 0f, 0f);
        Host.Run(0.2f);
        Press(KeyCode.H);
        Assert.Equal("Первый", Hint(player));
    }

    [Fact]
    public void HintsHideWhileGameplayIsBlocked()
    {
        Player player = null;
        GameObject settings = null;
        TutorialDialogue dialogue = null;
        LoadScene(() =>
        {
            player = MakePlayer(Vector3.zero);
            Hints(player, "Совет");
            var menu = new GameObject("Menu").AddComponent<Menu>();
            settings = Child(menu.gameObject, "Settings");
            Host.Set(menu, "settingsPanel", settings);
            Host.Set(menu, "pausePanel", Child(menu.gameObject, "Pause"));
            dialogue = new GameObject("Dialogue").AddComponent<TutorialDialogue>();
            Host.Set(dialogue, "showOnStart", false);
            Host.Set(dialogue, "dialoguePanel", Child(dialogue.gameObject, "Panel"));
            Host.Set(dialogue, "dialogueText", Child(dialogue.gameObject, "Text").AddComponent<TextMeshProUGUI>());
        });
        Host.Step();

        // Each case shows the hint, blocks gameplay, expects the hint hidden and H ignored, and
        // then unblocks; the next case's first H proves the unblock worked.
        void Blocked(System.Action block, System.Action unblock)
        {
            Press(KeyCode.H);
            Assert.Equal("Совет", Hint(player));
            block();
            Host.Step();
            Assert.Null(Hint(player));
            Press(KeyCode.H);
            Assert.Null(Hint(player));
            unblock();
        }

        Blocked(() => player.Example.SetMenuOpen(true), () => player.Example.SetMenuOpen(false));
        Blocked(() => settings.SetActive(true), () => settings.SetActive(false));
        // The dialogue is closed by waiting, pressing Return, and waiting again.
        Blocked(() => dialogue.QueueDialogue(new[] { "Привет" }), () => { Host.Run(3f); Press(KeyCode.Return); Host.Run(3f); });
        Blocked(() => Time.timeScale = 0f, () => Time.timeScale = 1f);
        Blocked(() => Cursor.lockState = CursorLockMode.None, () => Cursor.lockState = CursorLockMode.Locked);
        Press(KeyCode.H);
        Assert.Equal("Совет", Hint(player));
    }

    [Fact]
    public void IceHintShowsOncePerSession()
    {
        Player player = null;
        // Built as a local function so the same setup can be loaded a second time.
        void Build()
        {
            player = MakePlayer(Vector3.zero);
            Hints(player, "Совет");
            var ice = new GameObject("Ice");
            ice.transform.position = new Vector3(20f, 0f, 0f);
            ice.AddComponent<BoxCollider>();
            // The deposit has no items set, because it only serves as something to detect.
            ice.AddComponent<IceDeposit>();
        }
        LoadScene(Build);
        Host.Run(1f);
        Assert.Null(Hint(player));

        // Within iceDetectionRadius (6 m) of the character.
        player.Root.transform.position = new Vector3(15f, 0f, 0f);
        Host.Run(0.3f);
        Assert.Equal("Чтобы добыть лёд, выберите кирку в инвентаре и нажмите ЛКМ.", Hint(player));
        // 5 s is past the display time, so the hint is gone.
        Host.Run(5f);
        Assert.Null(Hint(player));

        // Not again: neither by walking back nor in a newly loaded scene.
        player.Root.transform.position = Vector3.zero;
        Host.Run(0.5f);
        player.Root.transform.position = new Vector3(15f, 0f, 0f);
        Host.Run(1f);
        Assert.Null(Hint(player));
        // A new scene brings a new player and a new PlayerHints, yet the hint stays hidden, so the
        // shown state survives scene loads.
        LoadScene(Build);
        player.Root.transform.position = new Vector3(15f, 0f, 0f);
        Host.Run(1f);
        Assert.Null(Hint(player));
    }
}
