/*
 * Exercises TutorialDialogue with a player whose interactor it switches off while text is shown.
 * Dialogue builds the panel, text, voice source and timing fields, Trigger adds trigger volumes
 * that hand further messages to that dialogue, and Beeps reads how many one-shot sounds the voice
 * played. The tests cover letter-by-letter typing and Enter to finish or advance a line, starting
 * only for the player and only once, queued dialogues playing back to back, and rich-text tags
 * that are neither counted nor voiced.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class TutorialTests : GameTest
{
    Player player;
    GameObject panel;
    TMP_Text text;
    AudioSource voice;

    /// <summary>The player, a dialogue panel with its text and voice, and the dialogue controlling the player's interactor.</summary>
    TutorialDialogue Dialogue(bool showOnStart, bool autoNext, params string[] messages)
    {
        player = MakePlayer(Vector3.zero);
        panel = new GameObject("Dialogue Panel");
        text = Child(panel, "Text").AddComponent<TextMeshProUGUI>();
        var go = new GameObject("Tutorial");
        voice = go.AddComponent<AudioSource>();
        var dialogue = go.AddComponent<TutorialDialogue>();
        Host.Set(dialogue, "dialoguePanel", panel);
        Host.Set(dialogue, "dialogueText", text);
        Host.Set(dialogue, "messages", messages);
        Host.Set(dialogue, "showOnStart", showOnStart);
        Host.Set(dialogue, "autoNext", autoNext);
        Host.Set(dialogue, "nextMessageDelay", 0.5f);
        // Letters appear one per 0.1 s, and autoNext waits 0.5 s before it moves on.
        Host.Set(dialogue, "letterDelay", 0.1f);
        Host.Set(dialogue, "audioSource", voice);
        Host.Set(dialogue, "letterSound", AudioClip.Create("beep", 100, 1, 1000, false));
        // A test may replace this list after the call, as the first test does to add a pickaxe.
        Host.Set(dialogue, "controlsToDisable", new MonoBehaviour[] { player.Interactor });
        return dialogue;
    }

    static void Trigger(TutorialDialogue dialogue, Vector3 at, params string[] messages)
    {
        var go = new GameObject("Trigger");
        go.transform.position = at;
        go.AddComponent<BoxCollider>().isTrigger = true;
        // Host.Set returns its target, so both fields are set on the same trigger component.
        Host.Set(Host.Set(go.AddComponent<TutorialTrigger>(), "dialogue", dialogue), "messages", messages);
    }

    static int Beeps(AudioSource source) =>
        (int)typeof(AudioSource).GetField("oneShotCount", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(source);

    [Fact]
    public void CharacterWalksIntoTrigger()
    {
        PickaxeMining pickaxe = null;
        LoadScene(() =>
        {
            var dialogue = Dialogue(false, false);
            pickaxe = player.Root.AddComponent<PickaxeMining>();
            // The pickaxe starts disabled, so restoring the controls at the end has to leave it
            // off rather than switch it on.
            pickaxe.enabled = false;
            Host.Set(dialogue, "controlsToDisable", new MonoBehaviour[] { player.Interactor, pickaxe });
            Trigger(dialogue, new Vector3(0f, 1f, 5f), "Hello", "Bye");
            // A crate in the trigger is no character.
            new GameObject("Crate").AddComponent<BoxCollider>().transform.position = new Vector3(0f, 1f, 5f);
        });
        // With the player away and only the crate inside the trigger, 0.2 s pass without the panel
        // opening.
        Host.Run(0.2f);
        Assert.False(panel.activeSelf);

        player.Root.transform.position = new Vector3(0f, 0f, 5f);
        Host.Step();
        Assert.True(panel.activeSelf);
        Assert.Equal("Hello", text.text);
        // Typing starts with the first letter already shown and adds one more letter every 0.1 s.
        Assert.Equal(1, text.maxVisibleCharacters);
        Assert.False(player.Interactor.enabled);
        Host.Step(0.1f);
        Assert.Equal(2, text.maxVisibleCharacters);

        Press(KeyCode.Return);
        // Enter during typing reveals the whole line instead of advancing to the next one.
        Assert.Equal(int.MaxValue, text.maxVisibleCharacters);
        Assert.Equal("Hello", text.text);
        Press(KeyCode.Return);
        Assert.Equal("Bye", text.text);
        Assert.Equal(1, text.maxVisibleCharacters);
        Press(KeyCode.Return);
        // The first press completes Bye, and the second ends the dialogue and restores the
        // controls.
        Press(KeyCode.Return);
        Assert.False(panel.activeSelf);
        Assert.True(player.Interactor.enabled);
        Assert.False(pickaxe.enabled);

        // onlyOnce: walking out and back in again starts nothing.
        player.Root.transform.position = Vector3.zero;
        Host.Step();
        player.Root.transform.position = new Vector3(0f, 0f, 5f);
        Host.Run(0.2f);
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void QueuedDialoguesPlayInOrder()
    {
        LoadScene(() =>
        {
            // One shows at start, each trigger queues a further message, and autoNext advances
            // without any input.
            var dialogue = Dialogue(true, true, "One");
            Trigger(dialogue, new Vector3(0f, 1f, 5f), "Two");
            Trigger(dialogue, new Vector3(0f, 1f, 10f), "Three");
        });
        Host.Step();
        player.Root.transform.position = new Vector3(0f, 0f, 5f);
        Host.Step();
        player.Root.transform.position = new Vector3(0f, 0f, 10f);
        Host.Step();

        var shown = new List<string>();
        // Steps until the panel closes, capped at 300 steps so a stuck dialogue fails instead of
        // hanging, and records each change of text once.
        for (int i = 0; i < 300 && panel.activeSelf; i++)
        {
            if (shown.Count == 0 || shown[^1] != text.text) shown.Add(text.text);
            // Controls stay off across the hand-over from one dialogue to the next.
            Assert.False(player.Interactor.enabled);
            Host.Step();
        }
        Assert.Equal(new[] { "One", "Two", "Three" }, shown);
        Assert.False(panel.activeSelf);
        Assert.True(player.Interactor.enabled);
    }

    [Fact]
    public void RichTextTagsAreNotTyped()
    {
        LoadScene(() => Host.Set(Dialogue(true, false, "<b>Hi</b>, you"), "soundEveryLetters", 2));
        // The first step shows the first visible character.
        Host.Step();
        // "Hi, you": 7 shown characters, one per 0.1 s; 5 letters give a sound on the 2nd and 4th.
        for (int i = 0; i < 6; i++) Host.Step(0.1f);
        Assert.Equal(7, text.maxVisibleCharacters);
        Assert.Equal(2, Beeps(voice));
        Host.Step(0.1f);
        // Typing is over, so Enter closes rather than completing the line.
        Press(KeyCode.Return);
        Assert.False(panel.activeSelf);
    }
}
