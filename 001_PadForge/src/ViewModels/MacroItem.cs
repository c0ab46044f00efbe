using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using PadForge.Engine;
using PadForge.Engine.Common.Mapping;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>
/// One macro of a slot in the macro editor: its trigger, how it repeats and its actions. Its
/// saved form is <see cref="PadForge.Services.MacroData"/> (SettingsService.BuildMacroDataForMacro
/// and LoadMacroFromData).
/// </summary>
public partial class MacroItem : ObservableObject
{
    [ObservableProperty] private string _name = "";
    [ObservableProperty] private bool _isEnabled = true;

    /// <summary>The slot the macro belongs to.</summary>
    [ObservableProperty] private int _padIndex;

    /// <summary>The layer the macro works on; empty for every layer.</summary>
    [ObservableProperty] private string _layerMask = "";

    /// <summary>Ties a press macro to its release macro; 0 for none.</summary>
    [ObservableProperty] private int _pairId;

    // Trigger.
    [ObservableProperty] private MacroTriggerSource _triggerSource;
    [ObservableProperty] private MacroTriggerMode _triggerMode;

    /// <summary>Output-controller buttons that trigger the macro.</summary>
    [ObservableProperty] private ushort _triggerButtons;

    /// <summary>Pipe-separated axis targets the trigger reads, kept as stored.</summary>
    [ObservableProperty] private string? _triggerAxisTargets;

    /// <summary>
    /// The trigger expression's variables in their stored form (pipe-separated specs), kept as
    /// stored so a save writes back what was loaded.
    /// </summary>
    [ObservableProperty] private string? _triggerExpressionSpecs;

    [ObservableProperty] private bool _consumeTriggerButtons;
    [ObservableProperty] private int _triggerHoldMs = 500;
    [ObservableProperty] private int _triggerDoublePressMs = 300;

    // Repeat.
    [ObservableProperty] private MacroRepeatMode _repeatMode;
    [ObservableProperty] private int _repeatDelayMs;

    public MacroItem()
    {
        Actions.CollectionChanged += (_, e) =>
        {
            if (e.OldItems != null)
                foreach (MacroAction old in e.OldItems) old.PropertyChanged -= OnPartChanged;
            if (e.NewItems != null)
                foreach (MacroAction added in e.NewItems) added.PropertyChanged += OnPartChanged;
            OnPropertyChanged(nameof(Actions));
        };
    }

    /// <summary>The actions the macro runs, in order. An edit of an action is announced as a change of Actions.</summary>
    public ObservableCollection<MacroAction> Actions { get; } = new();

    private readonly List<TriggerInputEntry> _triggerInputs = new();

    /// <summary>
    /// The inputs that trigger the macro (held together, they fire it), in order. An edit of an
    /// entry is announced as a change of this list.
    /// </summary>
    public IReadOnlyList<TriggerInputEntry> TriggerInputs => _triggerInputs;

    /// <summary>A copy of the inputs that trigger the macro.</summary>
    public List<TriggerInputEntry> GetTriggerInputEntries() => new(_triggerInputs);

    /// <summary>Replaces the inputs that trigger the macro; null entries are left out.</summary>
    public void SetTriggerInputEntries(IEnumerable<TriggerInputEntry>? entries)
    {
        foreach (var old in _triggerInputs) old.PropertyChanged -= OnPartChanged;
        _triggerInputs.Clear();
        if (entries != null)
            _triggerInputs.AddRange(entries.Where(e => e != null));
        foreach (var entry in _triggerInputs) entry.PropertyChanged += OnPartChanged;
        OnPropertyChanged(nameof(TriggerInputs));
    }

    private void OnPartChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        => OnPropertyChanged(sender is MacroAction ? nameof(Actions) : nameof(TriggerInputs));

    /// <summary>
    /// The trigger expression's variables, one per spec of <see cref="TriggerExpressionSpecs"/>, in
    /// order. Setting the specs rebuilds them; adding, removing or editing a variable writes the
    /// specs back, an unbound variable as an empty spec so the others keep their positions.
    /// </summary>
    public ObservableCollection<MacroExpressionVariable> TriggerExpressionVariables
        => _triggerExpressionVariables ??= NewExpressionVariables();

    private ObservableCollection<MacroExpressionVariable>? _triggerExpressionVariables;
    private bool _syncingExpressionSpecs;

    private ObservableCollection<MacroExpressionVariable> NewExpressionVariables()
    {
        var variables = new ObservableCollection<MacroExpressionVariable>();
        variables.CollectionChanged += (_, e) =>
        {
            if (e.OldItems != null)
                foreach (MacroExpressionVariable old in e.OldItems) old.PropertyChanged -= OnExpressionVariableChanged;
            if (e.NewItems != null)
                foreach (MacroExpressionVariable added in e.NewItems) added.PropertyChanged += OnExpressionVariableChanged;
            WriteExpressionSpecs();
        };
        _triggerExpressionVariables = variables;
        ReadExpressionSpecs(TriggerExpressionSpecs);
        return variables;
    }

    partial void OnTriggerExpressionSpecsChanged(string? value)
    {
        if (_triggerExpressionVariables != null) ReadExpressionSpecs(value);
    }

    private void ReadExpressionSpecs(string? specs)
    {
        if (_syncingExpressionSpecs) return;
        _syncingExpressionSpecs = true;
        try
        {
            _triggerExpressionVariables!.Clear();
            if (string.IsNullOrEmpty(specs)) return;
            foreach (var spec in specs.Split('|'))
            {
                var variable = new MacroExpressionVariable();
                if (spec.Length > 0) variable.Spec = spec;
                _triggerExpressionVariables.Add(variable);
            }
        }
        finally { _syncingExpressionSpecs = false; }
    }

    private void OnExpressionVariableChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        => WriteExpressionSpecs();

    private void WriteExpressionSpecs()
    {
        if (_syncingExpressionSpecs) return;
        _syncingExpressionSpecs = true;
        try
        {
            var variables = _triggerExpressionVariables!;
            TriggerExpressionSpecs = variables.Count == 0 ? null : string.Join("|", variables.Select(v => v.Spec));
        }
        finally { _syncingExpressionSpecs = false; }
    }

    /// <summary>
    /// The shown name of a device's raw button: the device's own name for it, else
    /// "Button N".
    /// </summary>
    public static string ButtonLabel(DeviceObjectItem? item, int rawButton)
        => !string.IsNullOrEmpty(item?.Name)
            ? item!.Name
            : string.Format(Strings.Instance.Macro_Button_Format, rawButton);

    /// <summary>
    /// The shown name of a hat trigger stored as "&lt;direction&gt;:&lt;pressed 0/1&gt;": "POV"
    /// and its direction.
    /// </summary>
    public static string FormatPovTrigger(string? pov)
    {
        string dir = (pov ?? "").Split(':')[0];
        return string.Format(Strings.Instance.Macro_POV_Format, dir);
    }

    /// <summary>
    /// The raw button and hat reading a recorded input names: "Button N" gives N, "POV N Dir" the
    /// direction in hundredths of a degree, pressed ("9000:1"); any other input neither.
    /// </summary>
    public static (int RawButton, string? Pov) RecordedButton(string? descriptor)
    {
        var parts = SourceCoercion.StripLegacyPrefix(descriptor ?? "", out _, out _).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2 || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
            return (-1, null);
        if (parts[0] == "Button" && parts.Length == 2) return (index, null);
        int direction = parts[0] == "POV" && parts.Length == 3 ? Array.IndexOf(PadForge.Common.Input.InputManager.PovDirections, parts[2]) : -1;
        return direction < 0 ? (-1, null) : (-1, (direction * 9000).ToString(CultureInfo.InvariantCulture) + ":1");
    }

    /// <summary>
    /// One input that triggers a macro: a reading (descriptor) on a device (empty for the
    /// slot's own devices), with the raw button or hat it came from where one did, and the
    /// press threshold of an analog reading.
    /// </summary>
    public sealed partial class TriggerInputEntry : ObservableObject
    {
        /// <summary>The reading, e.g. "Button 3", "POV 0 Up", "HAxis 1".</summary>
        [ObservableProperty] private string _sourceDescriptor = "";

        /// <summary>The device's instance guid as text; empty for the slot's own devices.</summary>
        [ObservableProperty] private string _deviceGuid = "";

        /// <summary>The device's raw button index; -1 for none.</summary>
        [ObservableProperty] private int _rawButton = -1;

        /// <summary>The hat reading as "&lt;direction&gt;:&lt;pressed 0/1&gt;", or null.</summary>
        [ObservableProperty] private string? _pov;

        /// <summary>
        /// The press threshold of an analog reading in percent, 1..99; 0 keeps the default
        /// (half travel).
        /// </summary>
        [ObservableProperty] private int _threshold;

        /// <summary>Whether the reading is a position (an axis) rather than a button.</summary>
        public bool IsAxis => MenuEditorItem.IsPositionDescriptor(SourceDescriptor);

        /// <summary>The threshold in effect: <see cref="Threshold"/>, or 50 when unset.</summary>
        public int ThresholdPercent => Threshold > 0 ? Threshold : 50;

        partial void OnSourceDescriptorChanged(string value) => OnPropertyChanged(nameof(IsAxis));
        partial void OnThresholdChanged(int value) => OnPropertyChanged(nameof(ThresholdPercent));

        /// <summary>
        /// The stored form: "&lt;device guid&gt;:&lt;threshold&gt;:&lt;descriptor&gt;" (the guid
        /// empty for the slot's own devices, the threshold 0 for the default). Empty when there
        /// is no reading.
        /// </summary>
        public string Spec => string.IsNullOrEmpty(SourceDescriptor)
            ? ""
            : $"{DeviceGuid ?? ""}:{Threshold}:{SourceDescriptor}";

        /// <summary>
        /// The entry a <see cref="Spec"/> stores, or null when the text is not one: fewer than
        /// three parts, a device part that is not a guid, a threshold that is not a number or an
        /// empty reading. The descriptor is everything after the second colon.
        /// </summary>
        public static TriggerInputEntry? Parse(string? spec)
        {
            if (string.IsNullOrEmpty(spec)) return null;
            var parts = spec.Split(':', 3);
            if (parts.Length < 3 || parts[2].Length == 0) return null;
            if (parts[0].Length > 0 && !Guid.TryParse(parts[0], out _)) return null;
            if (!int.TryParse(parts[1], out int threshold)) return null;
            return new TriggerInputEntry
            {
                DeviceGuid = parts[0],
                Threshold = threshold,
                SourceDescriptor = parts[2],
            };
        }
    }
}
