using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using PadForge.Engine.Common.Mapping;
using PadForge.Engine.Menus;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>The menu input a host recording writes.</summary>
public enum MenuRecordTarget
{
    Host,
    Click,
    CustomX,
    CustomY,
    HotbarShow,
    HotbarPrevious,
    HotbarNext,
    HotbarFire,
}

/// <summary>
/// One menu of a slot in the menu editor. Every edit is written straight into its
/// <see cref="Entry"/>, the engine's menu definition in the slot's mapping set, so a menu
/// reloaded from that entry shows the same values.
/// </summary>
public partial class MenuEditorItem : ObservableObject
{
    /// <summary>The glyph of a record button.</summary>
    public const string RecordGlyph = "\uE7C8";

    /// <summary>The glyph of a record button while it records.</summary>
    public const string StopGlyph = "\uE71A";

    public MenuEditorItem(MenuDefinitionEntry entry)
    {
        Entry = entry ?? new MenuDefinitionEntry();
        RebuildKeyboardRows();
    }

    /// <summary>The menu definition the editor writes into.</summary>
    public MenuDefinitionEntry Entry { get; }

    /// <summary>Raised after an edit reached <see cref="Entry"/>.</summary>
    public event EventHandler? Changed;

    private bool Write<T>(T current, T value, Action<T> write, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(current, value)) return false;
        write(value);
        OnPropertyChanged(name);
        Changed?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public int MenuId { get => Entry.MenuId; set => Write(Entry.MenuId, value, v => Entry.MenuId = v); }
    public string Name { get => Entry.Name; set => Write(Entry.Name, value ?? "", v => Entry.Name = v); }

    public MenuKind Kind
    {
        get => Entry.Kind;
        set
        {
            if (Write(Entry.Kind, value, v => Entry.Kind = v))
                OnPropertyChanged(nameof(IsKeyboard));
        }
    }

    /// <summary>Whether the menu is an on-screen keyboard.</summary>
    public bool IsKeyboard => Entry.Kind == MenuKind.Keyboard;

    public string DeviceGuid { get => Entry.DeviceGuid; set => Write(Entry.DeviceGuid, value ?? "", v => Entry.DeviceGuid = v); }
    public string LayerMask
    {
        get => Entry.LayerMask;
        set
        {
            if (Write(Entry.LayerMask, value ?? "", v => Entry.LayerMask = v)) RaiseLayerOptions();
        }
    }

    public bool LayerHoldsOpen { get => Entry.LayerHoldsOpen; set => Write(Entry.LayerHoldsOpen, value, v => Entry.LayerHoldsOpen = v); }

    public string HostDescriptor
    {
        get => Entry.HostDescriptor;
        set
        {
            if (!Write(Entry.HostDescriptor, value ?? "", v => Entry.HostDescriptor = v)) return;
            OnPropertyChanged(nameof(HostOptions));
            OnPropertyChanged(nameof(HostChoice));
        }
    }

    /// <summary>
    /// What the menu can be steered with: the pad's sticks and its touch surface, and a host
    /// recorded with the host input button, shown as custom.
    /// </summary>
    public IReadOnlyList<MenuHostOption> HostOptions
    {
        get
        {
            var options = new List<MenuHostOption>
            {
                new() { Label = Strings.Instance.Menu_Host_LeftStick, Descriptor = KeyboardMenuDefaults.LeftStickHost },
                new() { Label = Strings.Instance.Menu_Host_RightStick, Descriptor = KeyboardMenuDefaults.RightStickHost },
                new() { IsTouchpad = true, Label = string.Format(Strings.Instance.Menu_Host_Touchpad_Format, 1), Descriptor = KeyboardMenuDefaults.TouchpadHost },
            };
            if (HostDescriptor.Length > 0 && !options.Any(o => o.Descriptor == HostDescriptor))
                options.Add(new() { Label = Strings.Instance.Menu_Host_Custom + " (" + HostDescriptor + ")", Descriptor = HostDescriptor });
            return options;
        }
    }

    /// <summary>The host's entry among <see cref="HostOptions"/>; none set is the left stick.</summary>
    public MenuHostOption HostChoice
    {
        get => HostOptions.First(o => o.Descriptor == (HostDescriptor.Length > 0 ? HostDescriptor : KeyboardMenuDefaults.LeftStickHost));
        set
        {
            if (value != null) HostDescriptor = value.Descriptor;
        }
    }

    /// <summary>The slot's layers as the pad page's layer tabs show them; the pad page hands them in.</summary>
    public IEnumerable<ShiftLayerInfo> Layers { get; init; } = [];

    /// <summary>
    /// The layers the menu can belong to: none (every layer), the slot's layers, and the stored
    /// one when the slot no longer has it.
    /// </summary>
    public IReadOnlyList<MenuStringOption> LayerOptions
    {
        get
        {
            var options = new List<MenuStringOption> { new() { Value = "", Label = Strings.Instance.Common_None } };
            foreach (var layer in Layers)
                options.Add(new() { Value = layer.LayerMask, Label = layer.LayerName });
            if (!options.Any(o => o.Value == LayerMask))
                options.Add(new() { Value = LayerMask, Label = string.Format(Strings.Instance.Menu_Layer_Missing_Format, LayerMask) });
            return options;
        }
    }

    /// <summary>The layer's entry among <see cref="LayerOptions"/>.</summary>
    public MenuStringOption LayerChoice
    {
        get => LayerOptions.First(o => o.Value == LayerMask);
        set
        {
            if (value != null) LayerMask = value.Value;
        }
    }

    /// <summary>Raises the layer list again, after the slot's layers or the menu's layer changed.</summary>
    public void RaiseLayerOptions()
    {
        OnPropertyChanged(nameof(LayerOptions));
        OnPropertyChanged(nameof(LayerChoice));
    }
    public MenuFireType FireType { get => Entry.FireType; set => Write(Entry.FireType, value, v => Entry.FireType = v); }
    public int CellCount { get => Entry.CellCount; set => Write(Entry.CellCount, value, v => Entry.CellCount = v); }
    public bool HasCenter { get => Entry.HasCenter; set => Write(Entry.HasCenter, value, v => Entry.HasCenter = v); }
    public bool ShowLabels { get => Entry.ShowLabels; set => Write(Entry.ShowLabels, value, v => Entry.ShowLabels = v); }
    public string ClickDescriptor { get => Entry.ClickDescriptor; set => Write(Entry.ClickDescriptor, value ?? "", v => Entry.ClickDescriptor = v); }
    public string CustomXDescriptor { get => Entry.CustomXDescriptor; set => Write(Entry.CustomXDescriptor, value ?? "", v => Entry.CustomXDescriptor = v); }
    public string CustomYDescriptor { get => Entry.CustomYDescriptor; set => Write(Entry.CustomYDescriptor, value ?? "", v => Entry.CustomYDescriptor = v); }
    public string HotbarShowDescriptor { get => Entry.HotbarShowDescriptor; set => Write(Entry.HotbarShowDescriptor, value ?? "", v => Entry.HotbarShowDescriptor = v); }
    public string HotbarPreviousDescriptor { get => Entry.HotbarPreviousDescriptor; set => Write(Entry.HotbarPreviousDescriptor, value ?? "", v => Entry.HotbarPreviousDescriptor = v); }
    public string HotbarNextDescriptor { get => Entry.HotbarNextDescriptor; set => Write(Entry.HotbarNextDescriptor, value ?? "", v => Entry.HotbarNextDescriptor = v); }
    public string HotbarFireDescriptor { get => Entry.HotbarFireDescriptor; set => Write(Entry.HotbarFireDescriptor, value ?? "", v => Entry.HotbarFireDescriptor = v); }

    /// <summary>Where the menu shows, in percent of the screen; 0..100.</summary>
    public int PosXPercent { get => Entry.PosXPercent; set => Write(Entry.PosXPercent, Math.Clamp(value, 0, 100), v => Entry.PosXPercent = v); }
    public int PosYPercent { get => Entry.PosYPercent; set => Write(Entry.PosYPercent, Math.Clamp(value, 0, 100), v => Entry.PosYPercent = v); }
    public int ScalePercent { get => Entry.ScalePercent; set => Write(Entry.ScalePercent, value, v => Entry.ScalePercent = v); }
    public int OpacityPercent { get => Entry.OpacityPercent; set => Write(Entry.OpacityPercent, Math.Clamp(value, 0, 100), v => Entry.OpacityPercent = v); }

    /// <summary>Sets the label of item <paramref name="index"/> (1-based), adding the item when it is missing.</summary>
    public void SetItemLabel(int index, string label)
    {
        var item = Entry.Items.FirstOrDefault(i => i.Index == index);
        if (item == null)
        {
            item = new MenuItemDefinition { Index = index };
            Entry.Items.Add(item);
            Entry.Items.Sort((a, b) => a.Index.CompareTo(b.Index));
        }
        if (item.Label == (label ?? "")) return;
        item.Label = label ?? "";
        Changed?.Invoke(this, EventArgs.Empty);
    }

    // ----- Readings -----

    private static readonly string[] s_padPositions =
        { "LeftStickX", "LeftStickY", "RightStickX", "RightStickY", "LeftTrigger", "RightTrigger" };

    /// <summary>
    /// Whether a reading is a position (an axis) rather than a press: a device axis
    /// ("Axis N", with or without the legacy flags) or one of the virtual pad's stick axes and
    /// triggers ("Gamepad LeftStickX").
    /// </summary>
    public static bool IsPositionDescriptor(string? descriptor)
    {
        string bare = SourceCoercion.StripLegacyPrefix((descriptor ?? "").Trim(), out _, out _);
        if (bare.StartsWith("Axis ", StringComparison.Ordinal)) return true;
        return bare.StartsWith("Gamepad ", StringComparison.Ordinal)
               && s_padPositions.Contains(bare["Gamepad ".Length..], StringComparer.Ordinal);
    }

    /// <summary>
    /// Whether a reading is an event of the slot itself rather than an input: one that begins
    /// with "Slot ".
    /// </summary>
    public static bool IsSlotEvent(string? descriptor)
        => (descriptor ?? "").TrimStart().StartsWith("Slot ", StringComparison.Ordinal);

    // ----- Host recording -----

    /// <summary>Whether a menu input is being recorded.</summary>
    [ObservableProperty] private bool _hostRecording;

    /// <summary>The menu input the next host recording writes.</summary>
    [ObservableProperty] private MenuRecordTarget _pendingRecordTarget;

    /// <summary>
    /// Marks the host recording as running and starts it through <paramref name="start"/>; when
    /// the recorder did not start, the mark is taken off again.
    /// </summary>
    public void BeginRecordAfterStart(MenuRecordTarget target, Func<bool> start)
    {
        PendingRecordTarget = target;
        HostRecording = true;
        if (!start()) HostRecording = false;
    }

    /// <summary>
    /// Writes a recorded reading into the menu input <paramref name="target"/> names. The
    /// custom pointer axes take position readings only; an empty reading is refused.
    /// </summary>
    public bool TryApplyRecorded(MenuRecordTarget target, string? descriptor)
    {
        if (string.IsNullOrWhiteSpace(descriptor)) return false;
        switch (target)
        {
            case MenuRecordTarget.Host: HostDescriptor = descriptor; break;
            case MenuRecordTarget.Click: ClickDescriptor = descriptor; break;
            case MenuRecordTarget.CustomX when IsPositionDescriptor(descriptor): CustomXDescriptor = descriptor; break;
            case MenuRecordTarget.CustomY when IsPositionDescriptor(descriptor): CustomYDescriptor = descriptor; break;
            case MenuRecordTarget.HotbarShow: HotbarShowDescriptor = descriptor; break;
            case MenuRecordTarget.HotbarPrevious: HotbarPreviousDescriptor = descriptor; break;
            case MenuRecordTarget.HotbarNext: HotbarNextDescriptor = descriptor; break;
            case MenuRecordTarget.HotbarFire: HotbarFireDescriptor = descriptor; break;
            default: return false;
        }
        return true;
    }

    // ----- Keyboard menus -----

    /// <summary>The keyboard's layout, kept in the menu definition.</summary>
    public KeyboardLayout KeyboardLayout
    {
        get => Entry.KeyboardLayout;
        set
        {
            if (Write(Entry.KeyboardLayout, value, v => Entry.KeyboardLayout = v)) RebuildKeyboardRows();
        }
    }

    /// <summary>Whether the keyboard opens while a desktop text field has focus.</summary>
    public bool OpenOnTextFocus { get => Entry.OpenOnTextFocus; set => Write(Entry.OpenOnTextFocus, value, v => Entry.OpenOnTextFocus = v); }

    /// <summary>The keyboard layouts offered, with what each is.</summary>
    public static IReadOnlyList<MenuIntOption> KeyboardLayoutOptions { get; } =
    [
        new() { Value = (int)KeyboardLayout.Grid, Label = Strings.Instance.Osk_Style_Grid, Description = Strings.Instance.Menu_KeyboardLayout_Grid_Desc },
        new() { Value = (int)KeyboardLayout.Split, Label = Strings.Instance.Osk_Style_Split, Description = Strings.Instance.Menu_KeyboardLayout_Split_Desc },
        new() { Value = (int)KeyboardLayout.Wheel, Label = Strings.Instance.Osk_Style_Wheel, Description = Strings.Instance.Menu_KeyboardLayout_Wheel_Desc },
    ];

    /// <summary>The layout's entry among <see cref="KeyboardLayoutOptions"/>.</summary>
    public MenuIntOption KeyboardLayoutChoice
    {
        get => KeyboardLayoutOptions.First(o => o.Value == (int)KeyboardLayout);
        set
        {
            if (value == null) return;
            KeyboardLayout = (KeyboardLayout)value.Value;
            OnPropertyChanged();
        }
    }

    /// <summary>The row of the input that opens the keyboard.</summary>
    public KeyboardInputRow KeyboardOpensWithRow { get; private set; } = null!;

    /// <summary>One row for each control of the keyboard's layout.</summary>
    public ObservableCollection<KeyboardInputRow> KeyboardControlRows { get; } = new();

    private void RebuildKeyboardRows()
    {
        KeyboardOpensWithRow = new KeyboardInputRow(this, null, KeyboardLayout, Strings.Instance.Menu_Keyboard_OpensWith);
        KeyboardControlRows.Clear();
        foreach (var action in KeyboardMenuDefaults.Actions(KeyboardLayout))
            KeyboardControlRows.Add(new KeyboardInputRow(this, action, KeyboardLayout, ControlLabel(action)));
        OnPropertyChanged(nameof(KeyboardOpensWithRow));
    }

    private static string ControlLabel(KeyboardControlAction action)
    {
        string key = "Osk_Control_" + action;
        string label = Strings.Get(key);
        return label == key ? action.ToString() : label;
    }

    /// <summary>Whether "map all" walks the keyboard's rows.</summary>
    [ObservableProperty] private bool _keyboardMapAllActive;

    /// <summary>Set while a row raises its key list, so the list's write-back is ignored.</summary>
    internal bool RaisingKeyboardChoices { get; set; }

    private KeyboardInputRow? _recordingKeyboardRow;

    /// <summary>The row being recorded; null when none is.</summary>
    public KeyboardInputRow? RecordingKeyboardRow
    {
        get => _recordingKeyboardRow;
        set
        {
            var old = _recordingKeyboardRow;
            if (!SetProperty(ref _recordingKeyboardRow, value)) return;
            old?.RaiseRecording();
            value?.RaiseRecording();
        }
    }

    /// <summary>
    /// The key a binding is picked by: its device and reading, and those of its second input
    /// when it has one. Empty for nothing.
    /// </summary>
    public static string KeyOf(KeyboardInput input)
    {
        if (input.IsEmpty) return "";
        string key = $"{input.DeviceGuid ?? ""}:{input.Descriptor}";
        return input.HasAnd ? $"{key}+{input.AndDeviceGuid ?? ""}:{input.AndDescriptor}" : key;
    }

    /// <summary>What a binding reads, shown: its reading, and the second joined by " + ".</summary>
    public string KeyboardInputText(KeyboardInput input)
    {
        if (input.IsEmpty) return Strings.Instance.Menu_NotRecorded;
        return input.HasAnd ? input.Descriptor + " + " + input.AndDescriptor : input.Descriptor;
    }

    /// <summary>The row's line under its name: what is bound.</summary>
    public string KeyboardSubtitle(KeyboardInput input) => KeyboardInputText(input);

    /// <summary>
    /// The picks of a row's key list: nothing, the row's default and what is bound now, each
    /// once.
    /// </summary>
    public ICollectionView KeyboardChoicesView(KeyboardInputRow row)
    {
        var choices = new List<KeyboardChoice> { new() { Key = "", DisplayName = Strings.Instance.Menu_NotRecorded, Input = KeyboardInput.None } };
        foreach (var input in new[] { row.Default, row.Input })
        {
            string key = KeyOf(input);
            if (key.Length == 0 || choices.Any(c => c.Key == key)) continue;
            choices.Add(new KeyboardChoice { Key = key, DisplayName = KeyboardInputText(input), Input = input });
        }
        return new System.Windows.Data.ListCollectionView(choices);
    }

    /// <summary>Binds <paramref name="input"/> to the row's control (or as the opening input) in the menu definition.</summary>
    public void SetKeyboardInput(KeyboardInputRow row, KeyboardInput input)
    {
        if (row.Action is { } action)
            KeyboardMenuDefaults.Set(Entry, row.Layout, action, input);
        else
            KeyboardMenuDefaults.SetOpenInput(Entry, input);
        row.Refresh();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Binds a recorded press to the row when the row takes it; keeps the row's threshold.</summary>
    public bool TryApplyKeyboardPress(KeyboardInputRow row, KeyboardInput press)
    {
        if (!row.Accepts(press.Descriptor)) return false;
        press.Threshold = row.Input.Threshold;
        SetKeyboardInput(row, press);
        return true;
    }

    /// <summary>Binds a recorded axis reading on device <paramref name="deviceGuid"/> to the row when the row takes it.</summary>
    public bool TryApplyKeyboardAxis(KeyboardInputRow row, string descriptor, string deviceGuid)
    {
        if (!row.Accepts(descriptor)) return false;
        var input = new KeyboardInput(descriptor, deviceGuid ?? "") { Threshold = row.Input.Threshold };
        SetKeyboardInput(row, input);
        return true;
    }

    /// <summary>Raises every keyboard row again, after the menu definition changed under them.</summary>
    public void RefreshKeyboardRows()
    {
        KeyboardOpensWithRow.Refresh();
        foreach (var row in KeyboardControlRows) row.Refresh();
    }
}
