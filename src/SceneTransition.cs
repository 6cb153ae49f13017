/*
 * Loads the configured next scene after resetting Time.timeScale to 1, so a paused state does not
 * carry over.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTransition : MonoBehaviour
{
    [Header("Next Scene")]
    [SerializeField] private string nextScene;

    public void LoadNextScene()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene(nextScene);
    }
}
