using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

// The device model groups of a .hmprotocol.json file (and of a profile or model file that
// carries them), as ModelJsonContext reads them. The context sets no naming policy, so every
// key is named here; a key the model does not know fails the read.

/// <summary>
/// The state block the report programs read: its size, and the fields that lower onto it.
/// </summary>
internal sealed class StateBlockSpec
{
    [JsonPropertyName("size")] public int Size { get; set; }
    /// <summary>
    /// Kept as JSON: <see cref="Programs.StateLowering"/> reads the fields against the size.
    /// </summary>
    [JsonPropertyName("fields")] public JsonElement? Fields { get; set; }
}

/// <summary>
/// A device protocol: where its input goes, the commands it takes, the replies it queues, the
/// memory images its rules read and write, and how it answers the control requests.
/// </summary>
internal sealed class ProtocolSpec
{
    [JsonPropertyName("state")] public List<RegisterSpec>? State { get; set; }
    [JsonPropertyName("input")] public ProtocolInputSpec? Input { get; set; }
    [JsonPropertyName("commands")] public ProtocolCommandsSpec? Commands { get; set; }
    [JsonPropertyName("replies")] public ProtocolRepliesSpec? Replies { get; set; }
    [JsonPropertyName("memory")] public List<MemorySpec>? Memory { get; set; }
    /// <summary>Log capacity in entries; absent means no log.</summary>
    [JsonPropertyName("log")] public int? Log { get; set; }
    /// <summary>input, reportId or deviceReport.</summary>
    [JsonPropertyName("getReport")] public string? GetReport { get; set; }
    /// <summary>descriptor, or absent.</summary>
    [JsonPropertyName("getStatus")] public string? GetStatus { get; set; }
    [JsonPropertyName("halt")] public ProtocolHaltSpec? Halt { get; set; }
    /// <summary>ack or stall.</summary>
    [JsonPropertyName("setProtocol")] public string? SetProtocol { get; set; }
}

internal sealed class ProtocolInputSpec
{
    [JsonPropertyName("endpoint")] public string? Endpoint { get; set; }
    [JsonPropertyName("while")] public ConditionText While { get; set; } = null!;
    [JsonPropertyName("clock")] public ProtocolClockSpec? Clock { get; set; }
}

internal sealed class ProtocolClockSpec
{
    [JsonPropertyName("sourcePollMs")] public double? SourcePollMs { get; set; }
    [JsonPropertyName("sourcePollRules")] public List<ProtocolPollRuleSpec>? SourcePollRules { get; set; }
    [JsonPropertyName("periodMs")] public double? PeriodMs { get; set; }
    /// <summary>attach or inputOpened.</summary>
    [JsonPropertyName("origin")] public string? Origin { get; set; }
    /// <summary>owe or nextPoll.</summary>
    [JsonPropertyName("missedTick")] public string? MissedTick { get; set; }
}

internal sealed class ProtocolPollRuleSpec
{
    [JsonPropertyName("portsConnected")] public List<int>? PortsConnected { get; set; }
    [JsonPropertyName("periodMs")] public double PeriodMs { get; set; }
}

internal sealed class ProtocolRepliesSpec
{
    /// <summary>input or bulkIn.</summary>
    [JsonPropertyName("channel")] public string? Channel { get; set; }
    [JsonPropertyName("endpoint")] public string? Endpoint { get; set; }
    [JsonPropertyName("pending")] public int? Pending { get; set; }
    /// <summary>dropNewest, dropOldest or dropOldestUnstarted.</summary>
    [JsonPropertyName("overflow")] public string? Overflow { get; set; }
}

internal sealed class ProtocolHaltSpec
{
    [JsonPropertyName("while")] public ConditionText? While { get; set; }
    /// <summary>EPROTO or EPIPE.</summary>
    [JsonPropertyName("status")] public string? Status { get; set; }
}

internal sealed class ProtocolCommandsSpec
{
    [JsonPropertyName("endpoint")] public string? Endpoint { get; set; }
    /// <summary>interruptOut, bulkOut, setReport or outputReport.</summary>
    [JsonPropertyName("source")] public string? Source { get; set; }
    [JsonPropertyName("setReport")] public bool SetReport { get; set; }
    [JsonPropertyName("setReportStripsId")] public bool SetReportStripsId { get; set; }
    [JsonPropertyName("minLength")] public int? MinLength { get; set; }
    [JsonPropertyName("consume")] public bool Consume { get; set; }
    [JsonPropertyName("status")] public string? Status { get; set; }
    [JsonPropertyName("replyPrefix")] public List<ReplyPartSpec>? ReplyPrefix { get; set; }
    [JsonPropertyName("rules")] public List<ProtocolRuleSpec>? Rules { get; set; }
}

/// <summary>One command rule: what it matches and what it does.</summary>
internal sealed class ProtocolRuleSpec
{
    [JsonPropertyName("at")] public int? At { get; set; }
    /// <summary>Hex bytes, ".." for a byte that matches anything.</summary>
    [JsonPropertyName("match")] public string Match { get; set; } = null!;
    [JsonPropertyName("minLength")] public int? MinLength { get; set; }
    [JsonPropertyName("maxLength")] public int? MaxLength { get; set; }
    [JsonPropertyName("set")] public Dictionary<string, HexNumber>? Set { get; set; }
    [JsonPropertyName("store")] public Dictionary<string, StoreSpec>? Store { get; set; }
    [JsonPropertyName("storeRecord")] public StoreRecordSpec? StoreRecord { get; set; }
    [JsonPropertyName("or")] public Dictionary<string, MaskedStoreSpec>? Or { get; set; }
    [JsonPropertyName("andNot")] public Dictionary<string, MaskedStoreSpec>? AndNot { get; set; }
    [JsonPropertyName("write")] public List<MemoryWriteSpec>? Write { get; set; }
    [JsonPropertyName("consume")] public bool? Consume { get; set; }
    [JsonPropertyName("decode")] public string? Decode { get; set; }
    [JsonPropertyName("prefix")] public bool? Prefix { get; set; }
    [JsonPropertyName("status")] public string? Status { get; set; }
    [JsonPropertyName("reply")] public List<ReplyPartSpec>? Reply { get; set; }
    [JsonPropertyName("replyLength")] public int? ReplyLength { get; set; }
    [JsonPropertyName("emitOutput")] public EmitOutputSpec? EmitOutput { get; set; }
}

/// <summary>An output report a rule emits from a memory image.</summary>
internal sealed class EmitOutputSpec
{
    [JsonPropertyName("memory")] public string? Memory { get; set; }
    [JsonPropertyName("reportId")] public string ReportId { get; set; } = null!;
    [JsonPropertyName("size")] public int Size { get; set; }
}

/// <summary>A register stored from command bytes.</summary>
internal sealed class StoreSpec
{
    [JsonPropertyName("byte")] public int Byte { get; set; }
    [JsonPropertyName("bytes")] public int? Bytes { get; set; }
    /// <summary>The hex values accepted; any other leaves the register.</summary>
    [JsonPropertyName("in")] public List<string>? In { get; set; }
    [JsonPropertyName("nonzero")] public bool? Nonzero { get; set; }
    [JsonPropertyName("order")] public string? Order { get; set; }
}

/// <summary>A register or-ed with (or cleared by) a command byte under a mask register.</summary>
internal sealed class MaskedStoreSpec
{
    [JsonPropertyName("byte")] public int Byte { get; set; }
    [JsonPropertyName("mask")] public string Mask { get; set; } = null!;
}

/// <summary>Registers stored from the one record of a list whose key byte matches.</summary>
internal sealed class StoreRecordSpec
{
    [JsonPropertyName("at")] public int At { get; set; }
    [JsonPropertyName("size")] public int Size { get; set; }
    [JsonPropertyName("count")] public RecordCountSpec Count { get; set; } = null!;
    [JsonPropertyName("key")] public RecordKeySpec Key { get; set; } = null!;
    [JsonPropertyName("store")] public Dictionary<string, RecordFieldSpec> Store { get; set; } = null!;
}

internal sealed class RecordCountSpec
{
    [JsonPropertyName("byte")] public int Byte { get; set; }
    [JsonPropertyName("divideBy")] public int? DivideBy { get; set; }
}

internal sealed class RecordFieldSpec
{
    [JsonPropertyName("offset")] public int Offset { get; set; }
    [JsonPropertyName("bytes")] public int? Bytes { get; set; }
    [JsonPropertyName("order")] public string? Order { get; set; }
}

/// <summary>
/// One part of a reply. Exactly one kind key is given (hex, state, snapshot, echo, register,
/// counter, memory, bitmap, input, value, status); the others shape it.
/// </summary>
internal sealed class ReplyPartSpec
{
    [JsonPropertyName("hex")] public string? Hex { get; set; }
    [JsonPropertyName("state")] public string? State { get; set; }
    [JsonPropertyName("snapshot")] public string? Snapshot { get; set; }
    [JsonPropertyName("bytes")] public string? Bytes { get; set; }
    [JsonPropertyName("echo")] public string? Echo { get; set; }
    [JsonPropertyName("max")] public int? Max { get; set; }
    [JsonPropertyName("register")] public string? Register { get; set; }
    [JsonPropertyName("width")] public int? Width { get; set; }
    [JsonPropertyName("order")] public string? Order { get; set; }
    [JsonPropertyName("counter")] public string? Counter { get; set; }
    [JsonPropertyName("memory")] public string? Memory { get; set; }
    [JsonPropertyName("address")] public ByteSourceSpec? Address { get; set; }
    [JsonPropertyName("length")] public ByteSourceSpec? Length { get; set; }
    [JsonPropertyName("bitmap")] public BitmapSpec? Bitmap { get; set; }
    [JsonPropertyName("input")] public string? Input { get; set; }
    [JsonPropertyName("value")] public string? Value { get; set; }
    [JsonPropertyName("encoding")] public string? Encoding { get; set; }
    [JsonPropertyName("add")] public int? Add { get; set; }
    [JsonPropertyName("status")] public bool? Status { get; set; }
    [JsonPropertyName("while")] public ConditionText? While { get; set; }
}

/// <summary>A number read from command bytes (byte, le16, le32) or given (value).</summary>
public sealed class ByteSourceSpec
{
    [JsonPropertyName("byte")] public int? Byte { get; set; }
    [JsonPropertyName("le16")] public int? Le16 { get; set; }
    [JsonPropertyName("le32")] public int? Le32 { get; set; }
    [JsonPropertyName("value")] public HexNumber? Value { get; set; }
    [JsonPropertyName("max")] public int? Max { get; set; }
}

/// <summary>A bitmap reply part: bytes set where a command byte's bits are set.</summary>
internal sealed class BitmapSpec
{
    [JsonPropertyName("byte")] public int Byte { get; set; }
    [JsonPropertyName("size")] public int Size { get; set; }
    [JsonPropertyName("set")] public List<BitmapEntrySpec>? Set { get; set; }
}

internal sealed class BitmapEntrySpec
{
    [JsonPropertyName("bit")] public int Bit { get; set; }
    [JsonPropertyName("at")] public int At { get; set; }
    [JsonPropertyName("hex")] public string Hex { get; set; } = null!;
}

/// <summary>A memory image: its size, fill byte and the segments laid on it.</summary>
internal sealed class MemorySpec
{
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("size")] public HexSize Size { get; set; }
    [JsonPropertyName("fill")] public string? Fill { get; set; }
    [JsonPropertyName("segments")] public List<MemorySegmentSpec>? Segments { get; set; }
}

internal sealed class MemorySegmentSpec
{
    [JsonPropertyName("at")] public HexNumber At { get; set; }
    [JsonPropertyName("hex")] public string? Hex { get; set; }
    [JsonPropertyName("value")] public string? Value { get; set; }
    [JsonPropertyName("length")] public int? Length { get; set; }
    [JsonPropertyName("encoding")] public string? Encoding { get; set; }
    [JsonPropertyName("add")] public int? Add { get; set; }
}
