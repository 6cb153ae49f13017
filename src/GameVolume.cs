/*
 * Applies a saved master volume to AudioListener on Awake and shows it on an optional slider. Each
 * slider change is written back to PlayerPrefs under one key.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameVolume : MonoBehaviour
{
    [SerializeField] private Slider volumeSlider;

    private const string VolumeKey = "GameVolume";

    private void Awake()
    {
        float savedVolume = PlayerPrefs.GetFloat(VolumeKey, 0.4f);
        AudioListener.volume = savedVolume;

        if (volumeSlider != null)
        {
            // SetValueWithoutNotify keeps this initial sync from firing SetVolume and re-saving
            // the value just read.
            volumeSlider.SetValueWithoutNotify(savedVolume);
            volumeSlider.onValueChanged.AddListener(SetVolume);
        }
    }

    private void SetVolume(float value)
    {
        AudioListener.volume = value;

        PlayerPrefs.SetFloat(VolumeKey, value);
        PlayerPrefs.Save();
    }

    private void OnDestroy()
    {
        if (volumeSlider != null)
        {
            volumeSlider.onValueChanged.RemoveListener(SetVolume);
        }
    }
}
