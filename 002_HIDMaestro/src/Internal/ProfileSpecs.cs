using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

// The parts of a profile file that HMJsonContext reads besides the device model groups: the
// vendor report blocks, ports, the stream clock, feature answers and the USB configuration.

/// <summary>
/// A vendor report (<c>extendedReport</c> / <c>extendedOutputReport</c>): its id, size, the
/// fields the codec packs and the ports it carries.
/// </summary>
internal sealed class ExtendedReportSpec
{
    [JsonPropertyName("reportId")] public string ReportId { get; set; } = null!;
    [JsonPropertyName("size")] public int Size { get; set; }
    [JsonPropertyName("armOn")] public List<ArmTrigger> ArmOn { get; set; } = null!;
    [JsonPropertyName("alwaysArmed")] public bool AlwaysArmed { get; set; }
    [JsonPropertyName("idleFrameIntervalMs")] public int IdleFrameIntervalMs { get; set; }
    [JsonPropertyName("send")] public string Send { get; set; } = null!;
    [JsonPropertyName("fields")] public List<FieldSpec> Fields { get; set; } = null!;
    [JsonPropertyName("ports")] public PortsSpec Ports { get; set; } = null!;
    [JsonPropertyName("comment")] public string Comment { get; set; } = null!;

    /// <summary>The report id as a byte; 0 when the report carries none.</summary>
    [JsonIgnore]
    public byte ReportIdByte => ReportId is null ? (byte)0
        : ModelText.TryParseHex(ReportId, out uint id) && id <= 0xFF ? (byte)id
        : throw new InvalidOperationException($"reportId \"{ReportId}\" is not a hex byte.");

    /// <summary>The port layout built from <see cref="Ports"/>, kept once built.</summary>
    [JsonIgnore] internal PortLayout? PortLayoutCache { get; set; }
}

/// <summary>An output report that arms the vendor report.</summary>
internal sealed class ArmTrigger
{
    [JsonPropertyName("reportId")] public string ReportId { get; set; } = null!;
    /// <summary>Hex bytes the report starts with, ".." for any byte.</summary>
    [JsonPropertyName("match")] public string? Match { get; set; }
}

/// <summary>One field of a vendor report or of a port's block.</summary>
public sealed class FieldSpec
{
    [JsonPropertyName("byte")] public int? Byte { get; set; }
    [JsonPropertyName("bytes")] public string Bytes { get; set; } = null!;
    [JsonPropertyName("bits")] public string Bits { get; set; } = null!;
    [JsonPropertyName("type")] public string Type { get; set; } = null!;
    [JsonPropertyName("semantic")] public string Semantic { get; set; } = null!;
    [JsonPropertyName("buttons")] public List<string>? Buttons { get; set; }
    [JsonPropertyName("center")] public int? Center { get; set; }
    [JsonPropertyName("neutralValue")] public int? NeutralValue { get; set; }
    [JsonPropertyName("scope")] public CrcScope Scope { get; set; } = null!;
    [JsonPropertyName("initial")] public int? Initial { get; set; }
    [JsonPropertyName("stride")] public int? Stride { get; set; }
    [JsonPropertyName("divisor")] public int? Divisor { get; set; }
    [JsonPropertyName("fullValue")] public int? FullValue { get; set; }
    [JsonPropertyName("resolution")] public int? Resolution { get; set; }
    [JsonPropertyName("sourceResolution")] public int? SourceResolution { get; set; }
    [JsonPropertyName("invert")] public bool? Invert { get; set; }
    [JsonPropertyName("min")] public int? Min { get; set; }
    [JsonPropertyName("max")] public int? Max { get; set; }
    [JsonPropertyName("scale")] public ScaleSpec? Scale { get; set; }
    [JsonPropertyName("negate")] public bool? Negate { get; set; }
    [JsonPropertyName("repeat")] public List<int>? Repeat { get; set; }
    [JsonPropertyName("dpad")] public string Dpad { get; set; } = null!;
    [JsonPropertyName("levels")] public List<int>? Levels { get; set; }
    [JsonPropertyName("chargingValue")] public int? ChargingValue { get; set; }
    [JsonPropertyName("parts")] public List<PackedPartSpec>? Parts { get; set; }
    [JsonPropertyName("clock")] public string Clock { get; set; } = null!;
    [JsonPropertyName("holdWhile")] public string HoldWhile { get; set; } = null!;
    [JsonPropertyName("triggerThreshold")] public TriggerThresholdSpec? TriggerThreshold { get; set; }
}

/// <summary>What a CRC field covers: the <see cref="Prefix"/> bytes, then report bytes <see cref="From"/> to <see cref="To"/>.</summary>
public sealed class CrcScope
{
    [JsonPropertyName("prefix")] public List<byte>? Prefix { get; set; }
    [JsonPropertyName("from")] public int From { get; set; }
    [JsonPropertyName("to")] public int To { get; set; }
}

/// <summary>The count of a trigger's 0 to <see cref="Max"/> pull at which its digital bit sets.</summary>
public sealed class TriggerThresholdSpec
{
    [JsonPropertyName("max")] public int Max { get; set; }
    [JsonPropertyName("at")] public int At { get; set; }
}

/// <summary>
/// A rational scale, written as a number (2) or as [num, den] ([3, 4]).
/// </summary>
[JsonConverter(typeof(ScaleSpecJsonConverter))]
public readonly record struct ScaleSpec(int Num, int Den);

public sealed class ScaleSpecJsonConverter : JsonConverter<ScaleSpec>
{
    public override ScaleSpec Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out int whole))
            return new ScaleSpec(whole, 1);
        if (reader.TokenType == JsonTokenType.StartArray
            && reader.Read() && reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out int num)
            && reader.Read() && reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out int den) && den > 0
            && reader.Read() && reader.TokenType == JsonTokenType.EndArray)
            return new ScaleSpec(num, den);
        throw new JsonException("A scale is a whole number or [num, den] with a positive den.");
    }

    public override void Write(Utf8JsonWriter writer, ScaleSpec value, JsonSerializerOptions options)
    {
        if (value.Den == 1) writer.WriteNumberValue(value.Num);
        else
        {
            writer.WriteStartArray();
            writer.WriteNumberValue(value.Num);
            writer.WriteNumberValue(value.Den);
            writer.WriteEndArray();
        }
    }
}

/// <summary>One field a decoder reads out of a host report.</summary>
internal sealed class DecodeFieldSpec
{
    [JsonPropertyName("name")] public string Name { get; set; } = null!;
    [JsonPropertyName("read")] public ReadSpec Read { get; set; } = null!;
}

/// <summary>Where a value sits in a report: a bit, a bit run, a byte or a 16-bit word.</summary>
internal sealed class ReadSpec
{
    [JsonPropertyName("bit")] public int? Bit { get; set; }
    [JsonPropertyName("bits")] public int? Bits { get; set; }
    [JsonPropertyName("byte")] public int? Byte { get; set; }
    [JsonPropertyName("word")] public int? Word { get; set; }
    [JsonPropertyName("order")] public string? Order { get; set; }
}

/// <summary>The per-port blocks of a hub device's vendor report.</summary>
internal sealed class PortsSpec
{
    [JsonPropertyName("count")] public int Count { get; set; }
    [JsonPropertyName("offset")] public int Offset { get; set; }
    [JsonPropertyName("stride")] public int Stride { get; set; }
    [JsonPropertyName("status")] public PortStatusSpec Status { get; set; } = null!;
    [JsonPropertyName("data")] public string Data { get; set; } = null!;
    [JsonPropertyName("snapshots")] public List<PortSnapshotSpec> Snapshots { get; set; } = null!;
    [JsonPropertyName("fields")] public List<FieldSpec> Fields { get; set; } = null!;
}

internal sealed class PortStatusSpec
{
    [JsonPropertyName("byte")] public int Byte { get; set; }
    [JsonPropertyName("connections")] public List<PortConnectionSpec> Connections { get; set; } = null!;
    [JsonPropertyName("flags")] public List<PortFlagSpec> Flags { get; set; } = null!;
}

internal sealed class PortConnectionSpec
{
    [JsonPropertyName("name")] public string Name { get; set; } = null!;
    [JsonPropertyName("value")] public string Value { get; set; } = null!;
}

internal sealed class PortFlagSpec
{
    [JsonPropertyName("name")] public string Name { get; set; } = null!;
    [JsonPropertyName("value")] public string Value { get; set; } = null!;
    [JsonPropertyName("default")] public bool Default { get; set; }
}

internal sealed class PortSnapshotSpec
{
    [JsonPropertyName("name")] public string Name { get; set; } = null!;
    [JsonPropertyName("on")] public string On { get; set; } = null!;
}

/// <summary>The heartbeat of a device that streams its report on its own clock.</summary>
internal sealed class StreamSpec
{
    [JsonPropertyName("periodMs")] public double? PeriodMs { get; set; }
    [JsonPropertyName("periodRegister")] public StreamPeriodRegisterSpec? PeriodRegister { get; set; }
    [JsonPropertyName("while")] public ConditionText While { get; set; } = null!;
    [JsonPropertyName("timestamps")] public string? Timestamps { get; set; }
}

internal sealed class StreamPeriodRegisterSpec
{
    [JsonPropertyName("name")] public string Name { get; set; } = null!;
    [JsonPropertyName("unitMs")] public double UnitMs { get; set; }
}

/// <summary>A patch laid on an answer: a value from a source, at a byte, in an encoding.</summary>
internal sealed class AnswerPatchSpec
{
    [JsonPropertyName("at")] public int At { get; set; }
    /// <summary>serial, index, or the name of a value source.</summary>
    [JsonPropertyName("source")] public string Source { get; set; } = null!;
    [JsonPropertyName("key")] public string? Key { get; set; }
    [JsonPropertyName("length")] public int Length { get; set; }
    [JsonPropertyName("encoding")] public string? Encoding { get; set; }
    [JsonPropertyName("add")] public int Add { get; set; }
}

/// <summary>Where a named value comes from: a file under one of a list of roots.</summary>
internal sealed class ValueSourceSpec
{
    /// <summary>keyedHexFile, or another file kind.</summary>
    [JsonPropertyName("kind")] public string Kind { get; set; } = null!;
    [JsonPropertyName("path")] public string Path { get; set; } = null!;
    [JsonPropertyName("roots")] public List<ValueRootSpec>? Roots { get; set; }
}

/// <summary>
/// A folder a value source's file is looked for under: a registry value that holds a path, or a
/// known folder with a path below it.
/// </summary>
internal sealed class ValueRootSpec
{
    [JsonPropertyName("registry")] public string? Registry { get; set; }
    [JsonPropertyName("value")] public string? Value { get; set; }
    [JsonPropertyName("knownFolder")] public string? KnownFolder { get; set; }
    [JsonPropertyName("path")] public string? Path { get; set; }
}

/// <summary>
/// The feature reports a device answers from a table: how a SET picks the answer the next GET
/// reads, and the answers.
/// </summary>
internal sealed class FeatureStubSpec
{
    /// <summary>lastMessage or reportId; absent: each answer by its own message.</summary>
    [JsonPropertyName("match")] public string? Match { get; set; }
    [JsonPropertyName("messageByte")] public int MessageByte { get; set; }
    [JsonPropertyName("reports")] public List<FeatureStubReport> Reports { get; set; } = null!;
}

/// <summary>One feature answer.</summary>
internal sealed class FeatureStubReport
{
    [JsonPropertyName("id")] public string Id { get; set; } = null!;
    [JsonPropertyName("data")] public string? Data { get; set; }
    [JsonPropertyName("size")] public int Size { get; set; }
    [JsonPropertyName("sizes")] public List<int>? Sizes { get; set; }
    [JsonPropertyName("pages")] public List<string>? Pages { get; set; }
    [JsonPropertyName("echo")] public bool Echo { get; set; }
    [JsonPropertyName("minLength")] public int? MinLength { get; set; }
    /// <summary>requestReportId, or absent.</summary>
    [JsonPropertyName("replyHead")] public string? ReplyHead { get; set; }
    [JsonPropertyName("message")] public FeatureStubMessage? Message { get; set; }
    [JsonPropertyName("param")] public FeatureStubParam? Param { get; set; }
    [JsonPropertyName("crc32")] public FeatureStubCrc? Crc32 { get; set; }
    [JsonPropertyName("notify")] public bool? Notify { get; set; }
    [JsonPropertyName("patch")] public List<AnswerPatchSpec>? Patch { get; set; }
    /// <summary>Read only to refuse it: the key was removed in v2.0.0.</summary>
    [JsonPropertyName("steamFirmwareStamp")] public JsonElement? RemovedSteamFirmwareStamp { get; set; }
}

/// <summary>The SET that selects an answer: its report, its bytes and where they sit.</summary>
internal sealed class FeatureStubMessage
{
    [JsonPropertyName("onReport")] public string OnReport { get; set; } = null!;
    [JsonPropertyName("value")] public string Value { get; set; } = null!;
    [JsonPropertyName("at")] public int At { get; set; }
}

/// <summary>A parameter byte the selecting SET carries.</summary>
internal sealed class FeatureStubParam
{
    [JsonPropertyName("at")] public int? At { get; set; }
    [JsonPropertyName("value")] public int Value { get; set; }
}

/// <summary>A CRC-32 that ends the answer, over a seed and the answer's bytes.</summary>
internal sealed class FeatureStubCrc
{
    [JsonPropertyName("seed")] public string Seed { get; set; } = null!;
}

/// <summary>A byte the device's input report carries whatever the state says.</summary>
internal sealed class InputBytePatch
{
    [JsonPropertyName("byte")] public int Byte { get; set; }
    [JsonPropertyName("value")] public string Value { get; set; } = null!;
}

/// <summary>The USB configuration a USB/IP device presents beyond its HID interface.</summary>
internal sealed class UsbConfigurationSpec
{
    [JsonPropertyName("audioControl")] public UsbAudioControlSpec? AudioControl { get; set; }
    [JsonPropertyName("audioStreams")] public List<UsbAudioStreamSpec>? AudioStreams { get; set; }
}

internal sealed class UsbAudioControlSpec
{
    [JsonPropertyName("unitId")] public byte UnitId { get; set; }
    [JsonPropertyName("controlInterface")] public byte ControlInterface { get; set; }
    [JsonPropertyName("function")] public string Function { get; set; } = null!;
    [JsonPropertyName("muteCur")] public byte MuteCur { get; set; }
    [JsonPropertyName("volumeMinRaw")] public short VolumeMinRaw { get; set; }
    [JsonPropertyName("volumeMaxRaw")] public short VolumeMaxRaw { get; set; }
    [JsonPropertyName("volumeResRaw")] public short VolumeResRaw { get; set; }
    [JsonPropertyName("volumeCurRaw")] public short VolumeCurRaw { get; set; }
}

internal sealed class UsbAudioStreamSpec
{
    [JsonPropertyName("channels")] public int Channels { get; set; }
    [JsonPropertyName("bitsPerSample")] public int BitsPerSample { get; set; }
    [JsonPropertyName("sampleRateHz")] public int SampleRateHz { get; set; }
    [JsonPropertyName("channelConfig")] public int ChannelConfig { get; set; }
    [JsonPropertyName("channelRoles")] public List<string> ChannelRoles { get; set; } = null!;
}
