using PadForge.Common.Input;
using PadForge.Common.Input.Twitch;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

[Collection(SettingsCollectionDefinition.Name)]
public sealed class FreedButtonCleanupTests : IDisposable
{
    private readonly SettingsTestFolder _tmp = new();
    private readonly MainViewModel _viewModel = new();
    private readonly InputService _input;

    private static readonly Guid Other = Guid.Parse("bbbbbbbb-0000-0000-0000-000000000001");

    public FreedButtonCleanupTests() => _input = new InputService(_viewModel) { SweepsCommonRows = false };

    public void Dispose()
    {
        _input.Dispose();
        ChatCommandRegistry.LoadRegistry(null!);
        _tmp.Dispose();
    }

    private static MappingSource Source(Guid device, string descriptor)
        => new() { DeviceGuid = device.ToString(), Descriptor = descriptor };

    [Fact]
    public void RemovingAChatWord_FreesItsButtonFromEveryStoredAndLiveBinding()
    {
        string chat = TwitchChatDevice.Identity.ToString();
        int button = ChatCommandRegistry.Add("jump");
        string named = $"Button {button}";
        SettingsManager.SlotMappingSets[0] = new MappingSet
        {
            Rows = { new MappingRow { Target = "ButtonA", Sources = { Source(TwitchChatDevice.Identity, named), Source(TwitchChatDevice.Identity, "Button 1") } },
                     new MappingRow { Target = "ButtonB", Sources = { Source(Other, named) } } },
        };
        var setting = new UserSetting { InstanceGuid = TwitchChatDevice.Identity, MapTo = 0 };
        setting.SetPadSetting(new PadSetting { ButtonX = named, ButtonY = "Button 1" });
        SettingsManager.UserSettings.Items.Add(setting);
        SettingsManager.Macros.Add(new MacroData { TriggerInputs = $"{chat}:0:{named}|{chat}:0:Button 1", TriggerRawButtons = $"{button}|1" });
        var pad = _viewModel.Pads[0];
        pad.SelectedMappedDevice = new DeviceRowViewModel { InstanceGuid = Other };
        pad.GyroAimEngageButton = named;
        pad.GyroAimEngageDeviceGuid = chat;
        pad.DeviceConfig!.AudioMirrorEngageButton = named;
        pad.DeviceConfig.AudioMirrorEngageDeviceGuid = chat;

        _input.Start();
        ChatCommandRegistry.Remove("jump");

        var rows = SettingsManager.SlotMappingSets[0].Rows;
        Assert.Equal(new[] { "Button 1" }, rows[0].Sources.Select(s => s.Descriptor));
        // The same button on another device is left alone.
        Assert.Equal(named, rows[1].Sources.Single().Descriptor);
        var cleaned = setting.GetPadSetting();
        Assert.Equal(("", "Button 1"), (cleaned.ButtonX, cleaned.ButtonY));
        Assert.Equal(cleaned.PadSettingChecksum, setting.PadSettingChecksum);
        var macro = SettingsManager.Macros.Single();
        Assert.Equal(($"{chat}:0:Button 1", "1"), (macro.TriggerInputs, macro.TriggerRawButtons));
        Assert.Equal("", pad.GyroAimEngageButton);
        Assert.Equal("", pad.PerDeviceSlotConfigs[Other].AudioMirrorEngageButton);

        // Once the engine is stopped a removed word frees nothing.
        _input.Stop();
        int again = ChatCommandRegistry.Add("hop");
        rows[0].Sources.Add(Source(TwitchChatDevice.Identity, $"Button {again}"));
        ChatCommandRegistry.Remove("hop");
        Assert.Equal(2, SettingsManager.SlotMappingSets[0].Rows[0].Sources.Count);
    }

    [Fact]
    public void AVoicePhrase_IsFreedOnItsRowOnThePadsPulseButtonAndNowhereElse()
    {
        Guid voiceRow = Guid.NewGuid(), gamepad = Guid.NewGuid(), stick = Guid.NewGuid();
        SettingsManager.UserDevices.Items.Add(new UserDevice { InstanceGuid = voiceRow, CapType = 31 });
        SettingsManager.UserDevices.Items.Add(new UserDevice { InstanceGuid = gamepad, CapType = 21 });
        SettingsManager.UserDevices.Items.Add(new UserDevice { InstanceGuid = stick, CapType = 20 });
        var row = new MappingRow
        {
            Target = "ButtonA",
            Sources =
            {
                Source(voiceRow, "Button 5"), Source(gamepad, "Button 205"), Source(stick, "Button 205"),
                Source(gamepad, "Button 5"), Source(voiceRow, "Button 6"),
            },
        };
        SettingsManager.SlotMappingSets[1] = new MappingSet { Rows = { row } };

        FreedButtonCleanup.ForVoicePhrase(5, _viewModel.Pads);

        Assert.Equal(new[] { (gamepad, "Button 5"), (voiceRow, "Button 6") },
            row.Sources.Select(s => (Guid.Parse(s.DeviceGuid), s.Descriptor)));
    }

    [Fact]
    public void ParameterRows_AreBlankedAndASourceLeavesOnlyWhenItsRowsAreSpent()
    {
        var ms = new MappingSet
        {
            Rows =
            {
                new MappingRow
                {
                    Target = "LeftThumbAxisX",
                    Sources =
                    {
                        // Up named on the source's own device, down still bound: blanked, kept.
                        new() { DeviceGuid = Other.ToString(), Descriptor = "Axis 0", Kind = "Incremental", ParamUp = "Button 3", ParamDown = "Button 4" },
                        // Down named on its own device with up empty: both rows spent, removed.
                        new() { DeviceGuid = Guid.NewGuid().ToString(), Descriptor = "Axis 1", Kind = "Ramped", ParamDown = "Button 3", ParamDownDeviceGuid = Other.ToString() },
                        // The modifier of an invert-on-hold source named: removed.
                        new() { DeviceGuid = Other.ToString(), Descriptor = "Axis 2", Kind = "InvertOnHold", ParamModifier = "Button 3" },
                        // Its own row device differs from the named one: untouched.
                        new() { DeviceGuid = Other.ToString(), Descriptor = "Axis 3", Kind = "Incremental", ParamUp = "Button 3", ParamUpDeviceGuid = Guid.NewGuid().ToString(), ParamDown = "Button 4" },
                    },
                },
            },
        };
        string other = Other.ToString();

        Assert.True(FreedButtonCleanup.ClearSet(ms, (d, x) => d == other && x == "Button 3"));

        var left = ms.Rows.Single().Sources;
        Assert.Equal(new[] { ("Axis 0", "", "Button 4"), ("Axis 3", "Button 3", "Button 4") },
            left.Select(s => (s.Descriptor, s.ParamUp, s.ParamDown)));
        Assert.False(FreedButtonCleanup.ClearSet(ms, (d, x) => d == other && x == "Button 3"));
    }
}
