using UnityEngine;
using Xunit;

public class SmokeTests : GameTest
{
    [Fact]
    public void PickUp()
    {
        Player player = null;
        var rock = Item("Камень");
        LoadScene(() =>
        {
            player = MakePlayer(Vector3.zero);
            WorldItemAt(rock, 3, new Vector3(0f, 0.5f, 1f));
        });
        Host.Step();
        Assert.Equal("[E] Подобрать Камень x3", player.Prompt.text);
        Press(KeyCode.E);
        Assert.Contains("Подобрано: Камень", Host.Logs);
        Assert.Equal("Камень x3 | - | - | - | -", player.Slots);
        Host.Step();
        Assert.False(player.Prompt.gameObject.activeSelf);
    }
}
