using PadForge.Common;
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

/// <summary>Whether a controller is on Bluetooth: known IDs first, then the path's markers, then the Switch 2 IDs.</summary>
public sealed class DeviceTransportTests
{
    private const string UsbPath = @"\\?\HID#VID_057E&PID_2069#7&1&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";

    [Fact]
    public void Ids_decide_before_the_path_and_a_path_decides_before_the_Switch_2_ids()
    {
        Assert.True(DeviceTransport.IsBluetooth(UsbPath, 0x045E, 0x0B13));        // Xbox in Bluetooth mode
        Assert.True(DeviceTransport.IsBluetooth(UsbPath, 0x057E, 0x2007));        // a Joy-Con
        Assert.True(DeviceTransport.IsBluetooth(@"\\?\BTHENUM#{00001124-0000}", 0x054C, 0x09CC));
        Assert.False(DeviceTransport.IsBluetooth(UsbPath, 0x057E, 0x2069));       // Pro Controller 2 on USB
        Assert.True(DeviceTransport.IsBluetooth("", 0x057E, 0x2069));             // the same with no path
        Assert.False(DeviceTransport.IsBluetooth("", 0x054C, 0x09CC));
    }
}
