/*
 * Checks the hunger meter and its food counter through their HUD slider and text, and checks the
 * dropdown sample's button message. The hunger test sets a drain of 10 per second and 2 food, runs
 * whole seconds, calls Eat and AddFood directly and reads the slider and text back.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HungerTests : GameTest
{
    [Fact]
    public void HungerDrainsAndEatingRestoresUpToFull()
    {
        PlayerHunger hunger = null;
        Slider bar = null;
        TMP_Text food = null;
        LoadScene(() =>
        {
            var hud = new GameObject("HUD");
            bar = Child(hud, "Hunger").AddComponent<Slider>();
            food = Child(hud, "Food").AddComponent<TextMeshProUGUI>();
            hunger = new GameObject("Player").AddComponent<PlayerHunger>();
            Host.Set(hunger, "hungerBar", bar);
            Host.Set(hunger, "foodText", food);
            Host.Set(hunger, "decreasePerSecond", 10f);
            Host.Set(hunger, "foodCount", 2);
        });
        // Three one-second steps at 10 per second take the full 100 down to 70.
        Host.Run(3f, 1f);
        Assert.Equal(100f, bar.maxValue);
        Assert.Equal(70f, bar.value);

        hunger.Eat(); // 70 + 35 stops at 100
        hunger.Eat(); // refused at full
        Assert.Equal(100f, bar.value);
        Assert.Equal("Еда: 1", food.text);

        Host.Run(1f, 1f);
        Assert.Equal(90f, bar.value); // the bar drains from the cap, not from 105
        Host.Run(11f, 1f);
        Assert.Equal(0f, bar.value); // never below 0
        hunger.Eat();
        hunger.Eat(); // refused with no food
        // One meal from 0 gives 35; the second Eat finds no food left and changes nothing.
        Assert.Equal(35f, bar.value);
        Assert.Equal("Еда: 0", food.text);

        // A negative amount does not leave the count below zero, so adding 2 afterwards gives
        // exactly 2.
        hunger.AddFood(-1);
        hunger.AddFood(2);
        Assert.Equal("Еда: 2", food.text);
    }

    [Fact]
    public void DropdownSampleShowsSelectionOrAsksForOne()
    {
        DropdownSample sample = null;
        TextMeshProUGUI text = null;
        TMP_Dropdown plain = null, withPlaceholder = null;
        LoadScene(() =>
        {
            var canvas = new GameObject("Canvas");
            text = Child(canvas, "Text").AddComponent<TextMeshProUGUI>();
            plain = Child(canvas, "Dropdown").AddComponent<TMP_Dropdown>();
            withPlaceholder = Child(canvas, "Dropdown Placeholder").AddComponent<TMP_Dropdown>();
            sample = canvas.AddComponent<DropdownSample>();
            Host.Set(sample, "text", text);
            Host.Set(sample, "dropdownWithoutPlaceholder", plain);
            Host.Set(sample, "dropdownWithPlaceholder", withPlaceholder);
        });
        // value is an option index; the sample prints both indices joined by " - ".
        plain.value = 2;
        withPlaceholder.value = 0; // the first option is a selection
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n2 - 0", text.text);

        // -1 means nothing is chosen in the placeholder dropdown, and the sample reports that as
        // an error.
        withPlaceholder.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }
}
