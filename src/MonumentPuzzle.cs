/*
 * Enforces the order in which monuments must be activated. A wrong monument resets all of them and
 * plays the error effect. A correct one is activated and advances the step, and the last one marks
 * the puzzle solved and fires the door trigger. Start begins with all monuments inactive.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Контроллер головоломки.
/// Отвечает за порядок активации и состояние двери.
/// </summary>
[DisallowMultipleComponent]
public class MonumentPuzzle : MonoBehaviour {
    [Header("Correct activation order")]
    [SerializeField] private List<MonumentActivator> correctOrder = new List<MonumentActivator>();
    [SerializeField] private string openTrigger = "Open";

    [Header("Door")]
    [SerializeField] private Animator doorAnimator;

    [Header("Sounds (optional)")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip correctSound;
    [SerializeField] private AudioClip wrongSound;
    [SerializeField] private AudioClip completedSound;

    /// <summary>
    /// Index into correctOrder of the next expected monument, equal to the number activated so far.
    /// </summary>
    private int currentStep;

    public bool IsSolved { get; private set; }

    private void Start() {
        ResetMonuments();
    }

    public void TryActivate(MonumentActivator monument) {
        if (IsSolved || monument == null || monument.IsActivated || correctOrder.Count == 0)
            return;

        // Monuments not in the list are ignored.
        if (!correctOrder.Contains(monument))
            return;

        // For order A, B, C, choosing C after A deactivates A and returns to step 0.
        if (correctOrder[currentStep] != monument) {
            ResetMonuments();
            PlaySound(wrongSound);
            InteractionParticles.Play(InteractionParticleEffect.Error, monument.ParticlePosition, monument.ParticleUp);

            Debug.Log("Неверный порядок монументов!");
            return;
        }

        monument.SetActivated(true);
        currentStep++;

        if (currentStep < correctOrder.Count) {
            PlaySound(correctSound);

            Debug.Log($"Монументы: {currentStep}/{correctOrder.Count}");
            return;
        }

        // Solving is permanent, so later calls return at the first check.
        IsSolved = true;
        PlaySound(completedSound);

        if (doorAnimator != null)
            doorAnimator.SetTrigger(openTrigger);

        Debug.Log("Головоломка решена! Дверь открывается.");
    }

    private void ResetMonuments() {
        currentStep = 0;

        foreach (var monument in correctOrder) {
            if (monument != null)
                monument.SetActivated(false);
        }
    }

    private void PlaySound(AudioClip clip) {
        if (audioSource != null && clip != null)
            audioSource.PlayOneShot(clip);
    }
}
