using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

/// <summary>
/// One controller profile as its JSON file gives it: the identity the device presents, its HID
/// report descriptor, the layout, and the device model groups it carries itself. Read through
/// <see cref="HMJsonContext"/> (camelCase keys, any case, unknown keys refused).
/// </summary>
internal sealed class ControllerProfile
{
    public string Id { get; set; } = null!;
    public string? Name { get; set; }
    /// <summary>What the device is: gamepad, joystick, wheel, keyboard, mouse…</summary>
    public string? Type { get; set; }
    public string? Comment { get; set; }
    [JsonConverter(typeof(HexWordConverter))] public ushort VendorId { get; set; }
    [JsonConverter(typeof(HexWordConverter))] public ushort ProductId { get; set; }
    /// <summary>bcdDevice; absent presents 0x0100.</summary>
    [JsonConverter(typeof(HexWordNullableConverter))] public ushort? VersionNumber { get; set; }
    public string? ManufacturerString { get; set; }
    public string? ProductString { get; set; }
    public string? SerialString { get; set; }
    /// <summary>usb or bluetooth.</summary>
    public string? Connection { get; set; }
    /// <summary>classic or le, for a bluetooth profile.</summary>
    public string? BluetoothTransport { get; set; }
    /// <summary>usb or bluetooth: which vendor id source the bluetooth ids name.</summary>
    public string? BluetoothVendorIdSource { get; set; }
    /// <summary>The older spelling of the xinput presentation (xinputhid, xusb22).</summary>
    public string? DriverMode { get; set; }
    /// <summary>Whether the device is one the system's input stack knows by its own code.</summary>
    public bool BuiltInCode { get; set; }
    /// <summary>The HID report descriptor, as hex bytes.</summary>
    public string? Descriptor { get; set; }
    public HMLayout? Layout { get; set; }
    public XInputSpec? XInput { get; set; }
    /// <summary>The product id the driver presents on the xinputhid path, as hex.</summary>
    public string? DriverPid { get; set; }
    /// <summary>"none", for a profile that takes no device model.</summary>
    public string? DeviceModel { get; set; }
    /// <summary>A model file's id, or a catalog profile's id, whose model fills the groups this profile leaves empty.</summary>
    public string? DeviceModelFrom { get; set; }
    public ExtendedReportSpec? ExtendedReport { get; set; }
    public ExtendedReportSpec? ExtendedOutputReport { get; set; }
    public StreamSpec? Stream { get; set; }
    public FeatureStubSpec? FeatureStubs { get; set; }
    public Dictionary<string, ValueSourceSpec>? ValueSources { get; set; }
    public List<InputBytePatch>? InputBytePatches { get; set; }
    public UsbConfigurationSpec? UsbConfiguration { get; set; }

    // The device model groups. ProfileDatabase reads them again through ProfilePrograms, whose
    // form checks are the strict ones (ReadModelGroups).
    public ProtocolSpec? Protocol { get; set; }
    public StateBlockSpec? StateBlock { get; set; }
    public List<InputReportSpec>? InputReports { get; set; }
    public List<LiveFeatureReportSpec>? LiveFeatureReports { get; set; }

    /// <summary>The file the profile was read from; a catalog profile's is "catalog:&lt;name&gt;".</summary>
    [JsonIgnore] public string? SourceFile { get; set; }
    /// <summary>The registry the profile resolves its models against.</summary>
    [JsonIgnore] public ModelRegistry? Registry { get; set; }
    /// <summary>True for a profile loaded from outside the SDK's own catalog.</summary>
    [JsonIgnore] public bool OutsideCatalog { get; set; }
    [JsonIgnore] public ResolvedModel? ResolvedCache { get; set; }

    /// <summary>The profile's models, resolved once against its registry.</summary>
    [JsonIgnore]
    public ResolvedModel Resolved => ResolvedCache ??=
        ModelRegistry.Resolve(this, Registry ?? ModelRegistry.Catalog, OutsideCatalog);

    /// <summary>The driver's product id, from the resolved presentation group.</summary>
    [JsonIgnore] public string? ResolvedDriverPid => Resolved.Model.DriverPid;

    /// <summary>
    /// A profile whose device has a USB configuration of its own, or protocol endpoints, is served
    /// by the USB/IP backend; any other by the UMDF2 driver.
    /// </summary>
    [JsonIgnore]
    public bool RequiresUsbipBackend => UsbConfiguration is not null
        || Protocol?.Input?.Endpoint is not null || Protocol?.Commands?.Endpoint is not null
        || Protocol?.Replies?.Channel == "bulkIn";

    private byte[]? _descriptor;
    private HidReportMap? _reportMap;
    private ReportBuilder? _reportBuilder;

    /// <summary>The HID report descriptor's bytes.</summary>
    public byte[] GetDescriptorBytes()
    {
        if (_descriptor is not null) return (byte[])_descriptor.Clone();
        if (Descriptor is null)
            throw new ProfileDefectException("$.descriptor", "the profile has no HID report descriptor.");
        if (!ModelText.TryParseBytes(Descriptor, out byte[] bytes))
            throw new ProfileDefectException("$.descriptor", "the descriptor is not hex bytes.");
        _descriptor = bytes;
        return (byte[])bytes.Clone();
    }

    /// <summary>The descriptor parsed, built once.</summary>
    public HidReportMap GetOrBuildReportMap() => _reportMap ??= HidReportMap.Parse(GetDescriptorBytes());

    /// <summary>The gamepad input report builder over the descriptor and layout, built once.</summary>
    public ReportBuilder GetOrBuildReportBuilder() => _reportBuilder ??= new ReportBuilder(GetOrBuildReportMap(), Layout);

    /// <summary>
    /// Reads the device model groups of the file's root through their strict form; a form error
    /// becomes a defect at its path.
    /// </summary>
    public void ReadModelGroups(JsonElement root)
    {
        DeviceModelGroups groups;
        try { groups = ProfilePrograms.Read(root); }
        catch (FormException e) { throw new ProfileDefectException(e.Path, e.Reason); }
        Protocol = groups.Protocol;
        StateBlock = groups.StateBlock;
        InputReports = groups.InputReports;
        LiveFeatureReports = groups.LiveFeatureReports;
    }

    /// <summary>
    /// The checks a profile passes before it is loaded: its descriptor parses, its layout and own
    /// presentation hold, and (unless <paramref name="checkModelPrograms"/> is false, for the
    /// SDK's own catalog) its own programs fit its descriptor.
    /// </summary>
    public void ValidateAtLoad(bool checkModelPrograms)
    {
        if (Descriptor is null)
            throw new ProfileDefectException("$.descriptor", "the profile has no HID report descriptor.");
        HidReportMap map = GetOrBuildReportMap();
        if (map.Reports.Count == 0)
            throw new ProfileDefectException("$.descriptor", "the descriptor declares no report.");
        if (Layout is not null)
            HMLayoutValidator.Validate(Layout);
        XInputPresentation.ValidateOwn(this);
        if (DriverPid is not null && !ushort.TryParse(DriverPid.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? DriverPid[2..] : DriverPid, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _))
            throw new ProfileDefectException("$.driverPid", $"\"{DriverPid}\" is not a hex product id.");
        if (checkModelPrograms)
            Internal.DeviceModel.OwnOf(this).Programs?.CheckFits(this);
    }

    /// <summary>
    /// The checks a profile's hub ports pass before a controller uses them: each port that takes
    /// host output is also a port of the input report, so output ports need the input ports and
    /// as many of them.
    /// </summary>
    public void ValidatePorts()
    {
        PortsSpec? output = ExtendedOutputReport?.Ports;
        if (output is null) return;
        PortsSpec? input = ExtendedReport?.Ports;
        if (input is null)
            throw new ProfileDefectException("$.extendedOutputReport.ports", "output ports need the input ports of extendedReport.ports.");
        if (output.Count != input.Count)
            throw new ProfileDefectException("$.extendedOutputReport.ports.count",
                $"{output.Count} output ports for {input.Count} input ports: every port has one of each.");
    }

    private CompiledModel? _model;

    /// <summary>
    /// The resolved protocol group compiled, built once: registers, state block and report
    /// programs. Throws <see cref="FormException"/> at the key a form error names.
    /// </summary>
    public CompiledModel GetOrCompileModel() => _model ??= ModelCompiler.Compile(
        Resolved.Model.Programs ?? Internal.DeviceModel.OwnOf(this).Programs ?? new DeviceModelGroups());

    /// <summary>
    /// The state block of a controller at rest: what the model's state program writes for a
    /// neutral state (sticks centred, triggers released), or zeros when it has none.
    /// </summary>
    public unsafe byte[] StateBlockAtRest()
    {
        CompiledModel model = GetOrCompileModel();
        if (model.StateProgram is not { } program) return new byte[model.StateSize];
        var block = new byte[model.StateSize + Programs.ProgramForm.Slack + 1];
        float* slots = stackalloc float[] { 0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f };
        uint* counters = stackalloc uint[Programs.ProgramForm.MaxCounters];
        HMGamepadState rest = default;
        fixed (byte* d = block)
            new StateRunner(program).Run(in rest, slots, d, counters);
        return block.AsSpan(0, model.StateSize).ToArray();
    }

    /// <summary>Drops what was built from the profile, so the next use builds it from its resolved models.</summary>
    public void ForgetCompiled()
    {
        _reportMap = null;
        _reportBuilder = null;
        _descriptor = null;
        _model = null;
    }
}

/// <summary>A 16-bit id written as a number or as hex text ("0x045E" or "045E").</summary>
internal sealed class HexWordConverter : JsonConverter<ushort>
{
    public override ushort Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number && reader.TryGetUInt16(out ushort n)) return n;
        if (reader.TokenType == JsonTokenType.String && ModelText.TryParseHex(reader.GetString()!, out uint v) && v <= 0xFFFF)
            return (ushort)v;
        throw new JsonException("An id is a number from 0 to 65535 or hex text such as \"0x045E\".");
    }

    public override void Write(Utf8JsonWriter writer, ushort value, JsonSerializerOptions options)
        => writer.WriteStringValue("0x" + value.ToString("X4", CultureInfo.InvariantCulture));
}

/// <summary><see cref="HexWordConverter"/> for an id that may be absent.</summary>
internal sealed class HexWordNullableConverter : JsonConverter<ushort?>
{
    private static readonly HexWordConverter s_word = new();

    public override bool HandleNull => false;

    public override ushort? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => s_word.Read(ref reader, typeof(ushort), options);

    public override void Write(Utf8JsonWriter writer, ushort? value, JsonSerializerOptions options)
    {
        if (value is { } v) s_word.Write(writer, v, options);
        else writer.WriteNullValue();
    }
}
