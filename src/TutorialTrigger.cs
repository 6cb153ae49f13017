/*
 * Queues a set of tutorial messages on a dialogue component when a character controller enters
 * this trigger, by default only the first time.
 */
using KinematicCharacterController.Examples;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class TutorialTrigger : MonoBehaviour
{
    [Header("Dialogue")]
    [SerializeField] private TutorialDialogue dialogue;
    [SerializeField, TextArea(2, 5)] private string[] messages;

    [Header("Settings")]
    [SerializeField] private bool onlyOnce = true;

    private bool activated;

    private void Reset()
    {
        // Unity calls Reset when the component is added or reset in the editor, which makes the
        // required collider a trigger.
        GetComponent<Collider>().isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (onlyOnce && activated) return;
        // GetComponentInParent lets a collider on a child of the character count as well.
        if (other.GetComponentInParent<ExampleCharacterController>() == null) return;
        if (dialogue == null || messages == null || messages.Length == 0) return;

        activated = true;
        dialogue.QueueDialogue(messages);
    }
}
