/*
 * Drives the pause, settings and about panels and loads scenes. A scene with no pause panel is
 * treated as a menu: Escape does nothing there and the cursor stays free. Pausing sets
 * Time.timeScale to 0 and shows the cursor, and resuming restores both. Every scene load or quit
 * first resets the time scale to 1. Cursor changes go through the player controller when one is
 * assigned, otherwise straight to Cursor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using KinematicCharacterController.Examples;

public class Menu : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private GameObject pausePanel;
    [SerializeField] private GameObject aboutPanel;

    [Header("Player (only in game)")]
    [SerializeField] private ExamplePlayer playerController;

    [Header("Scenes")]
    [SerializeField] private string gameName;
    [SerializeField] private string menuName;

    private bool isPaused;

    /// <summary>
    /// True while paused, or while the settings or pause panel is active in the hierarchy.
    /// </summary>
    public bool IsUIOpen =>
        isPaused ||
        (settingsPanel != null && settingsPanel.activeInHierarchy) ||
        (pausePanel != null && pausePanel.activeInHierarchy);

    private void Start()
    {
        if (settingsPanel != null)
        {
            settingsPanel.SetActive(false);
        }

        if (aboutPanel != null)
        {
            aboutPanel.SetActive(false);
        }

        if (pausePanel != null)
        {
            pausePanel.SetActive(false);
        }

        // With no pause panel the scene is a menu, so the cursor is unlocked and shown for
        // clicking buttons.
        if (pausePanel == null)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

        }
    }

    private void Update()
    {
        if (pausePanel == null)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape closes an open settings panel first, which also brings the pause panel back
            // when paused. Only otherwise does it toggle pause.
            if (settingsPanel != null && settingsPanel.activeSelf)
            {
                ToggleSettings();
            }
            else
            {
                TogglePause();
            }
        }
    }

    public void TogglePause()
    {
        if (pausePanel == null)
        {
            return;
        }

        if (isPaused)
        {
            ResumeGame();
        }
        else
        {
            PauseGame();
        }
    }

    private void PauseGame()
    {
        isPaused = true;
        Time.timeScale = 0f;

        pausePanel.SetActive(true);

        if (settingsPanel != null)
        {
            settingsPanel.SetActive(false);
        }

        SetCursor(true);
    }

    public void ResumeGame()
    {
        isPaused = false;
        Time.timeScale = 1f;

        if (pausePanel != null)
        {
            pausePanel.SetActive(false);
        }

        if (settingsPanel != null)
        {
            settingsPanel.SetActive(false);
        }

        if (aboutPanel != null)
        {
            aboutPanel.SetActive(false);
        }

        // Resuming always closes settings and about as well, so no panel stays over gameplay.
        SetCursor(false);
    }

    public void ToggleSettings()
    {
        if (settingsPanel == null)
        {
            return;
        }

        // While paused, opening settings hides the pause panel and closing it shows the pause
        // panel again. Outside pause, only the settings panel changes.
        bool openSettings = !settingsPanel.activeSelf;

        settingsPanel.SetActive(openSettings);

        if (pausePanel != null && isPaused)
        {
            pausePanel.SetActive(!openSettings);
        }

    }
    public void ToggleAbout()
    {
        if (aboutPanel == null)
        {
            return;
        }

        // Same swap as settings: while paused, the about panel takes the pause panel's place.
        bool openAbout = !aboutPanel.activeSelf;

        aboutPanel.SetActive(openAbout);

        if (pausePanel != null && isPaused)
        {
            pausePanel.SetActive(!openAbout);
        }

    }

    private void SetCursor(bool show)
    {
        if (playerController != null)
        {
            playerController.SetMenuOpen(show);
        }
        else
        {
            Cursor.lockState = show ? CursorLockMode.None : CursorLockMode.Locked;

            Cursor.visible = show;
        }
    }

    public void PlayGame()
    {
        // Time.timeScale persists across scene loads, so a 0 left by pausing would freeze the
        // loaded scene without this reset.
        Time.timeScale = 1f;
        isPaused = false;

        SceneManager.LoadScene(gameName);
    }

    public void PlayMenu()
    {
        Time.timeScale = 1f;
        isPaused = false;

        SceneManager.LoadScene(menuName);
    }

    public void ExitGame()
    {
        Time.timeScale = 1f;

        Application.Quit();
    }
}
