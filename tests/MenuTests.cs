/*
 * Drives the menu flow through two registered scenes, both built by Build: the main menu, which
 * has no pause panel or player, and the level, which has both. Build reassigns the test's fields
 * each time a scene is built. After a Host.Step that changes scene, the fields therefore point at
 * the new scene's objects. The tests cover panel toggling, the Escape pause cycle with its time
 * scale and cursor lock, returning to the menu, quitting, and the volume surviving a scene change.
 */
using KinematicCharacterController.Examples;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// These hold whichever scene Build ran for last and are replaced on every scene change.
    /// </summary>
    Menu menu;
    GameObject settings, pause, about;
    Slider slider;
    ExamplePlayer player;
    SceneTransition transition;

    /// <summary>Registers the main menu and the game level under the names the menus hold, and opens the main menu.</summary>
    public MenuTests()
    {
        // These names must match gameName and menuName set in Build, because the test expects
        // PlayGame and PlayMenu to reach the scenes by those names.
        Host.Scene("MainMenu", () => Build(false));
        Host.Scene("Level", () => Build(true));
        Host.Load("MainMenu");
    }

    void Build(bool game)
    {
        var canvas = new GameObject("Canvas");
        settings = Child(canvas, "Settings");
        about = Child(canvas, "About");
        // Only the level gets a pause panel; in the main menu pausePanel is set to null.
        pause = game ? Child(canvas, "Pause") : null;
        slider = Child(settings, "Volume").AddComponent<Slider>();
        // Each scene gets a fresh slider, so VolumeCarriesToNextScene reads the new scene's slider
        // after loading.
        Host.Set(canvas.AddComponent<GameVolume>(), "volumeSlider", slider);
        menu = canvas.AddComponent<Menu>();
        Host.Set(menu, "settingsPanel", settings);
        Host.Set(menu, "aboutPanel", about);
        Host.Set(menu, "pausePanel", pause);
        Host.Set(menu, "gameName", "Level");
        Host.Set(menu, "menuName", "MainMenu");
        // The player exists only in the level; the main menu passes a null playerController.
        player = game ? new GameObject("Player").AddComponent<ExamplePlayer>() : null;
        Host.Set(menu, "playerController", player);
        // Each scene's transition names the other scene, so LoadNextScene from the main menu goes
        // to Level.
        transition = Host.Set(canvas.AddComponent<SceneTransition>(), "nextScene", game ? "MainMenu" : "Level");
    }

    static string Scene => SceneManager.GetActiveScene().name;

    [Fact]
    public void MenuToGameAndBack()
    {
        Host.Step();
        Assert.False(settings.activeSelf || about.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        menu.ToggleSettings();
        Assert.True(settings.activeSelf);
        menu.ToggleSettings();
        Assert.False(settings.activeSelf);
        menu.ToggleAbout();
        Assert.True(about.activeSelf);

        // The scene name still reads MainMenu right after PlayGame; the switch shows only after
        // the next step.
        menu.PlayGame();
        Assert.Equal("MainMenu", Scene);
        Host.Step();
        Assert.Equal("Level", Scene);
        Host.Step();
        // These fields now belong to the freshly built level.
        Assert.False(pause.activeSelf || settings.activeSelf || about.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        // The test expects Escape to pause: time scale 0, unlocked cursor, and the pause panel and
        // menu flags set.
        Press(KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(pause.activeSelf && player.IsMenuOpen && menu.IsUIOpen);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // The settings panel replaces the pause panel, and closing settings brings the pause panel
        // back.
        menu.ToggleSettings();
        Assert.True(settings.activeSelf && !pause.activeSelf);
        menu.ToggleSettings();
        Assert.True(!settings.activeSelf && pause.activeSelf);

        Press(KeyCode.Escape);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(pause.activeSelf || settings.activeSelf || menu.IsUIOpen || player.IsMenuOpen);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        // The game is paused again, so PlayMenu runs from a paused state; the main menu is then
        // expected at time scale 1.
        Press(KeyCode.Escape);
        menu.PlayMenu();
        Host.Step();
        Assert.Equal("MainMenu", Scene);
        Assert.Equal(1f, Time.timeScale);
        menu.ExitGame();
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void EscapeClosesSettingsBeforeResuming()
    {
        // The constructor already opened the main menu, so this switches straight to the level.
        Host.Load("Level");
        Host.Step();
        Press(KeyCode.Escape);
        menu.ToggleSettings();
        // With settings open, Escape steps back to the pause panel and the game stays paused.
        Press(KeyCode.Escape);
        Assert.True(pause.activeSelf && !settings.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Press(KeyCode.Escape);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(pause.activeSelf);

        // Resuming from the about panel closes it too.
        Press(KeyCode.Escape);
        menu.ToggleAbout();
        Press(KeyCode.Escape);
        Assert.False(about.activeSelf || pause.activeSelf || player.IsMenuOpen);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void VolumeCarriesToNextScene()
    {
        // One step lets the volume setup run before the slider is read.
        Host.Step();
        // First launch: 0.4 shown and heard, not written back.
        Assert.Equal(0.4f, slider.value);
        Assert.Equal(0.4f, AudioListener.volume);
        // The fallback of -1 comes back, which shows that no volume was stored.
        Assert.Equal(-1f, PlayerPrefs.GetFloat("GameVolume", -1f));

        slider.value = 0.7f;
        Assert.Equal(0.7f, AudioListener.volume);
        // Time scale is zeroed first, so the next check shows the transition resetting it to 1.
        Time.timeScale = 0f;
        transition.LoadNextScene();
        Host.Step();
        Assert.Equal("Level", Scene);
        Assert.Equal(1f, Time.timeScale);
        // This slider belongs to the Level scene, so 0.7 must have carried across the load.
        Assert.Equal(0.7f, slider.value);
        Assert.Equal(0.7f, AudioListener.volume);
    }
}
