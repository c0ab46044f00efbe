using HIDMaestro;
using HIDMaestro.Device;

// Every controller this program creates gets a stand-in device.
StandInHost.Install();

var pad = HMProfile.FromCatalog("xbox-360-wired")!;
using (var controller = HMController.Create(pad))
{
    controller.SubmitState(new HMGamepadState());
    controller.SubmitState(new HMGamepadState { Buttons = HMButton.A, LeftStickX = 1 });
    controller.SubmitState(new HMGamepadState { Hat = HMHat.North, LeftTrigger = 1, RightStickY = -1 });
}
Print(StandInHost.Devices[^1]);

var keyboard = HMProfile.FromCatalog("keyboard")!;
using (var controller = HMController.Create(keyboard))
{
    controller.KeyboardLedsChanged += (_, leds) => Console.WriteLine($"  host set the LEDs: {leds}");
    controller.SubmitKeyboard(HMKeyModifiers.LeftShift, [HMKey.A]);
    controller.SubmitKeyboard(HMKeyModifiers.None, []);
    var device = StandInHost.Devices[^1];
    Print(device);
    // The host turns Caps Lock on: output report 1, LED bit 1.
    device.SendOutput(0x01, [0x02]);
    Console.WriteLine($"  KeyboardLeds now {controller.KeyboardLeds}");
}

static void Print(StandInDevice device)
{
    Console.WriteLine($"{device.Profile.Name} ({device.Profile.Id}) received:");
    foreach (byte[] report in device.InputReports)
        Console.WriteLine("  " + Convert.ToHexString(report));
}
