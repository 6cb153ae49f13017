/*
 * Shows lists of messages in a panel with a typewriter effect, optional letter sounds and
 * auto-advance, and disables chosen behaviours while a list is open. ShowTutorial plays the
 * inspector messages. QueueDialogue copies other lists into a first-in, first-out queue, which is
 * started whenever no dialogue is open, including right after Close. Typing and auto-advance are
 * coroutines with realtime waits, so they continue while Time.timeScale is 0. CancelCoroutines
 * stops both before each new message. Return or Next first finishes the current line, then
 * advances.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TutorialDialogue : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private GameObject dialoguePanel;
    [SerializeField] private TMP_Text dialogueText;

    [Header("Dialogue")]
    [SerializeField, TextArea(2, 5)] private string[] messages;
    [SerializeField] private bool showOnStart = true;

    [Header("Typing")]
    [SerializeField, Min(0.005f)] private float letterDelay = 0.035f;

    [Header("Auto Next")]
    [SerializeField] private bool autoNext = true;
    [SerializeField, Min(0f)] private float nextMessageDelay = 2f;

    [Header("Voice")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip letterSound;
    [SerializeField, Min(1)] private int soundEveryLetters = 2;
    [SerializeField] private Vector2 pitchRange = new Vector2(0.85f, 1.15f);

    [Header("Disable while talking")]
    [SerializeField] private MonoBehaviour[] controlsToDisable;

    /// <summary>
    /// Lists waiting until the current dialogue closes; each entry is a copy made in QueueDialogue.
    /// </summary>
    private readonly Queue<string[]> dialogueQueue = new Queue<string[]>();
    /// <summary>
    /// Index-aligned with controlsToDisable: each control's enabled state before the dialogue
    /// opened, restored by Close.
    /// </summary>
    private bool[] previousControlStates;

    private Coroutine typingCoroutine;
    private Coroutine autoAdvanceCoroutine;

    private string[] currentMessages;

    private bool isOpen;
    private bool isTyping;

    private int messageIndex;
    private int visibleLetterCount;

    public bool IsOpen => isOpen;

    private void Start()
    {
        if (dialoguePanel != null)
        {
            dialoguePanel.SetActive(false);
        }

        if (showOnStart)
        {
            ShowTutorial();
        }
    }
    private void Update()
    {
        if (!isOpen)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Return))
        {
            Next();
        }
    }

    public void ShowTutorial()
    {
        if (isOpen || messages == null || messages.Length == 0)
        {
            return;
        }

        StartDialogue(messages);
    }

    public void QueueDialogue(string[] newMessages)
    {
        if (newMessages == null || newMessages.Length == 0)
        {
            return;
        }

        // Cloning keeps later changes to the caller's array from altering a queued dialogue.
        dialogueQueue.Enqueue((string[])newMessages.Clone());

        if (!isOpen)
        {
            StartQueuedDialogue();
        }
    }

    private void StartQueuedDialogue()
    {
        if (isOpen || dialogueQueue.Count == 0)
        {
            return;
        }

        StartDialogue(dialogueQueue.Dequeue());
    }

    private void StartDialogue(string[] newMessages)
    {
        if (dialoguePanel == null || dialogueText == null)
        {
            Debug.LogWarning("TutorialDialogue: не назначены UI-элементы.", this);
            return;
        }

        currentMessages = newMessages;
        messageIndex = 0;
        isOpen = true;

        // Entries that are null or this component are skipped, leaving their saved state false;
        // Close skips them the same way.
        int controlCount = controlsToDisable != null ? controlsToDisable.Length : 0;
        previousControlStates = new bool[controlCount];

        for (int i = 0; i < controlCount; i++)
        {
            MonoBehaviour control = controlsToDisable[i];

            if (control == null || control == this)
            {
                continue;
            }

            previousControlStates[i] = control.enabled;
            control.enabled = false;
        }

        dialoguePanel.SetActive(true);
        ShowMessage();
    }

    private void ShowMessage()
    {
        CancelCoroutines();

        // A null entry is shown as an empty line rather than failing.
        string message = currentMessages[messageIndex] ?? "";
        typingCoroutine = StartCoroutine(TypeText(message));
    }

    private IEnumerator TypeText(string message)
    {
        isTyping = true;

        // The full text is set and meshed once so textInfo.characterCount counts rendered
        // characters, not rich-text tags. Visibility is then reset to 0 and raised one character
        // per step.
        dialogueText.text = message;
        dialogueText.maxVisibleCharacters = int.MaxValue;
        dialogueText.ForceMeshUpdate();

        int total = dialogueText.textInfo.characterCount;

        dialogueText.maxVisibleCharacters = 0;
        visibleLetterCount = 0;

        for (int i = 0; i < total; i++)
        {
            dialogueText.maxVisibleCharacters = i + 1;

            char currentChar = dialogueText.textInfo.characterInfo[i].character;

            // Only letters and digits count toward sounds. With soundEveryLetters at 2, the 2nd,
            // 4th and 6th letters play a sound, while spaces and punctuation appear silently.
            if (char.IsLetterOrDigit(currentChar))
            {
                visibleLetterCount++;

                if (audioSource != null &&
                    letterSound != null &&
                    visibleLetterCount % Mathf.Max(1, soundEveryLetters) == 0)
                {
                    audioSource.pitch = Random.Range(pitchRange.x, pitchRange.y);
                    audioSource.PlayOneShot(letterSound);
                }
            }

            // A realtime wait keeps typing going while the game is paused with timeScale 0.
            yield return new WaitForSecondsRealtime(letterDelay);
        }

        isTyping = false;
        typingCoroutine = null;

        if (autoNext)
        {
            StartAutoAdvance();
        }
    }

    private void StartAutoAdvance()
    {
        if (autoAdvanceCoroutine != null)
        {
            StopCoroutine(autoAdvanceCoroutine);
        }

        autoAdvanceCoroutine = StartCoroutine(AutoAdvance());
    }

    private IEnumerator AutoAdvance()
    {
        yield return new WaitForSecondsRealtime(nextMessageDelay);

        autoAdvanceCoroutine = null;

        if (isOpen && !isTyping)
        {
            AdvanceMessage();
        }
    }

    public void Next()
    {
        if (!isOpen)
        {
            return;
        }

        // A press while typing reveals the rest of the line at once and restarts the auto-advance
        // timer. A press after typing has finished advances.
        if (isTyping)
        {
            if (typingCoroutine != null)
            {
                StopCoroutine(typingCoroutine);
            }

            typingCoroutine = null;
            dialogueText.maxVisibleCharacters = int.MaxValue;
            isTyping = false;

            if (autoNext)
            {
                StartAutoAdvance();
            }

            return;
        }

        // A pending auto-advance is stopped so it cannot also skip the next message right after
        // this manual advance.
        if (autoAdvanceCoroutine != null)
        {
            StopCoroutine(autoAdvanceCoroutine);
            autoAdvanceCoroutine = null;
        }

        AdvanceMessage();
    }

    private void AdvanceMessage()
    {
        if (!isOpen)
        {
            return;
        }

        // Moving past the last message closes the dialogue; with 3 messages, the advance from
        // index 2 to 3 calls Close.
        messageIndex++;

        if (messageIndex >= currentMessages.Length)
        {
            Close();
        }
        else
        {
            ShowMessage();
        }
    }

    private void CancelCoroutines()
    {
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
            typingCoroutine = null;
        }

        if (autoAdvanceCoroutine != null)
        {
            StopCoroutine(autoAdvanceCoroutine);
            autoAdvanceCoroutine = null;
        }
    }

    public void Close()
    {
        if (!isOpen)
        {
            return;
        }

        // Stopping the coroutines first keeps a running type or auto-advance from touching the
        // text after the panel hides.
        CancelCoroutines();

        isOpen = false;
        isTyping = false;

        if (dialoguePanel != null)
        {
            dialoguePanel.SetActive(false);
        }

        // previousControlStates was sized from controlsToDisable when the dialogue opened, so that
        // array must keep its length while a dialogue is open.
        if (controlsToDisable != null && previousControlStates != null)
        {
            for (int i = 0; i < controlsToDisable.Length; i++)
            {
                MonoBehaviour control = controlsToDisable[i];

                if (control == null || control == this)
                {
                    continue;
                }

                control.enabled = previousControlStates[i];
            }
        }

        // The next queued list can start only now, after isOpen is cleared, because
        // StartQueuedDialogue returns early while a dialogue is open.
        if (dialogueQueue.Count > 0)
        {
            StartQueuedDialogue();
        }
    }
}
