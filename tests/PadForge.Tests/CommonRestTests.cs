using PadForge.Common.Input.Twitch;

namespace PadForge.Tests;

/// <summary>The default chat words placed on the gamepad picture by the buttons they press.</summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class ChatGamepadPlacementTests
{
    [Fact]
    public void Each_usual_word_lands_on_its_control_and_a_removed_word_leaves_its_slot_empty()
    {
        ChatCommandRegistry.LoadRegistry(null);
        try
        {
            var placement = ChatGamepadPlacement.For();
            Assert.Equal("Button 1", placement.Buttons[0]);   // a
            Assert.Equal("Button 10", placement.Buttons[7]);  // start
            Assert.Equal("Button 12", placement.Buttons[9]);  // rs
            Assert.Null(placement.Buttons[10]);
            Assert.Equal("Button 7", placement.Triggers[2]);  // lt
            Assert.Equal("Button 8", placement.Triggers[5]);  // rt
            Assert.Null(placement.Triggers[0]);
            Assert.Equal(["Button 13", "Button 14", "Button 15", "Button 16"], placement.Dpad);
            Assert.False(placement.DpadIsHat);

            ChatCommandRegistry.Remove("x");
            Assert.Null(ChatGamepadPlacement.For().Buttons[2]);
        }
        finally
        {
            ChatCommandRegistry.LoadRegistry(null);
        }
    }
}
