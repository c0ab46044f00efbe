/*
 * Checks a profile's protocol declaration against the device's USB descriptors and compiled model,
 * and builds from it the read-only values a running device consults. Compile gets the model, and
 * the constructor then works in a fixed order: ports, memory images, the input endpoint and clock,
 * the reply channel, then commands and their rules, followed by checks that span rules, backend
 * checks and the control-request options. Later steps read what earlier ones set. CompileRule
 * reads Source, CommandPacketSize, DefaultStatus, ReplyPrefix and Memories, and Umdf2Reports reads
 * the finished Rules. A null descriptor set marks the UMDF2 backend, and each check branches on
 * it. Every rejection is an InvalidOperationException built by Fail, which prefixes the profile's
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal.Usbip;

/// <summary>
/// A profile's declaration of a device protocol, checked against the device's descriptors and turned into values
/// the device reads while it runs: its input endpoint and clock, where commands arrive from, the rules that match
/// them, the replies they answer with and the memory images they read and write.
/// </summary>
internal sealed class CompiledProtocol
{
    /// <summary>
    /// Capped at 32 because a source poll rule packs the connected ports into a uint, one bit per
    /// port.
    /// </summary>
    public const int MaxPorts = 32;
    /// <summary>
    /// The most a memory image a rule writes may hold. A rule's write holds the whole image.
    /// </summary>
    public const int MaxMemory = 16 * 1024 * 1024;
    /// <summary>
    /// The most a device may declare for its log, and the most bytes a reply's memory part may read.
    /// </summary>
    public const int MaxLog = 4096;
    /// <summary>
    /// Output reports that another codec decodes before any rule runs, with what decodes them. A rule's own decode
    /// may not match one of them.
    /// </summary>
    private readonly (byte Arg, string Assembly)[] _decodedFirst;
    /// <summary>
    /// Every failure message is prefixed with this through Fail.
    /// </summary>
    public string ProfileId { get; }
    /// <summary>
    /// Supplies the register table, the layouts, decoders, counter names and rule emits that rules
    /// and reply parts are resolved against.
    /// </summary>
    public CompiledModel Model { get; }
    public RegisterTable Registers => Model.Registers;
    public string[] StateNames => Model.Registers.Names;

    /// <summary>The endpoint the device clock fires on, already checked against the configuration descriptor.</summary>
    public byte InputEndpoint { get; }
    /// <summary>The endpoint's wMaxPacketSize.</summary>
    public int InputPacketSize { get; }
    /// <summary>
    /// Compiled against the register table whenever the input block gives a while, on either
    /// backend. It is null otherwise.
    /// </summary>
    public Condition? InputWhile { get; }

    /// <summary>The interval between the device's own polls of the input endpoint, in microseconds, from its bInterval.</summary>
    public int DescriptorPollMicros { get; }
    /// <summary>The device's speed in the USB/IP encoding.</summary>
    public uint Speed { get; }
    /// <summary>
    /// The interval between polls of the report source, in milliseconds. 0 reports on the device clock only.
    /// </summary>
    public double SourcePollMs { get; }
    /// <summary>
    /// Source poll intervals by the ports connected, as a port mask and a period.
    /// </summary>
    public (uint PortMask, double PeriodMs)[] SourcePollRules { get; }
    /// <summary>Whether the device's reports are built. False when <c>inputReports</c> is absent.</summary>
    public bool BuildsReports => Model.Layouts.Length != 0;
    /// <summary>The device clock's period in milliseconds.</summary>
    public double ClockPeriodMs { get; }
    /// <summary>Where the clock starts.</summary>
    public ClockOrigin ClockOrigin { get; }
    /// <summary>What the clock does with a tick its input endpoint is not ready for.</summary>
    public MissedTick MissedTick { get; }

    /// <summary>Where commands arrive from, already checked against the configuration descriptor.</summary>
    public CommandSource Source { get; }
    /// <summary>The command endpoint, or 0 for a device without one.</summary>
    public byte CommandEndpoint { get; }
    /// <summary>The command endpoint's wMaxPacketSize.</summary>
    public int CommandPacketSize { get; }
    /// <summary>Whether commands also arrive on the control pipe, as HID SET_REPORT OUT.</summary>
    public bool CommandsFromSetReport { get; }
    /// <summary>
    /// Whether a SET_REPORT command is given without its leading report ID byte.
    /// </summary>
    public bool SetReportStripsId { get; }
    /// <summary>The least a command must be to run any rule.</summary>
    public int CommandMinLength { get; }
    /// <summary>
    /// Copied from commands.consume, and false when the protocol has no commands block.
    /// </summary>
    public bool ConsumesCommands { get; }
    /// <summary>
    /// In declaration order, and empty when the protocol has no commands block. Umdf2Reports and
    /// the reply checks in the constructor read it after it is filled.
    /// </summary>
    public Rule[] Rules { get; }
    /// <summary>
    /// Parts a reply starts with when its rule uses the prefix.
    /// </summary>
    public Part[]? ReplyPrefix { get; }
    /// <summary>The status a matching command's reply starts with unless the rule gives one.</summary>
    public byte DefaultStatus { get; }

    /// <summary>Where replies are queued, with their lengths already checked against the channel's reports.</summary>
    public ReplyChannel Channel { get; }
    /// <summary>The bulk IN endpoint when <c>channel</c> is <c>bulkIn</c>, already checked against the configuration descriptor.</summary>
    public byte ReplyEndpoint { get; }
    /// <summary>
    /// The depth of the reply queue, 1 to 1024, with 1 when replies.pending is absent.
    /// </summary>
    public int PendingReplies { get; }
    /// <summary>
    /// What a full reply queue does with a new reply. When replies.overflow is absent it is
    /// DropNewest.
    /// </summary>
    public ReplyOverflow Overflow { get; }
    /// <summary>
    /// The largest Largest over rules that have a reply. It stays 0 when no rule replies.
    /// </summary>
    public int MaxReplyLength { get; }
    /// <summary>
    /// In declaration order. Rule writes, emits and memory parts keep an index into this array
    /// rather than the name.
    /// </summary>
    public MemoryImage[] Memories { get; }
    /// <summary>
    /// The sections run in dependency order, and moving one can make a later check read an unset
    /// value. Memories must exist before rules resolve memory names, and DefaultStatus and
    /// ReplyPrefix before CompileRule. Rules must exist before the reply and UMDF2 checks run.
    /// </summary>
    private CompiledProtocol(ControllerProfile profile, UsbDescriptorSet descriptors, CompiledModel model)
    {
        PendingReplies = 1;
        // Compile returns null for a profile without a protocol, so this is non-null here.
        ProtocolSpec spec = profile.Protocol!;
        ProfileId = profile.Id;
        Model = model;
        // The constructor branches on a null descriptor set throughout to tell UMDF2 from USB/IP.
        Umdf2 = descriptors is null;
        _ = model.Registers;
        // Each entry holds an output report ID byte that extendedOutputReport's codec handles.
        // CompileRule later rejects a rule decode that could match one of them.
        List<(byte, string)> decoded = new();
        if (profile.ExtendedOutputReport is not null)
            decoded.Add((profile.ExtendedOutputReport.ReportIdByte, "extendedOutputReport's codec"));
        _decodedFirst = decoded.ToArray();
        Ports = PortLayout.Of(profile.ExtendedReport,
            $"Profile '{profile.Id}': extendedReport", false);
        // A port index past 32 could not get its own bit in a source poll mask.
        if (Ports is not null && Ports.Count > MaxPorts)
            throw Fail(
                $"extendedReport.ports.count {Ports.Count}: a device with a protocol has at most {MaxPorts} ports.");
        // Snapshot parts look their name up by position in this array. Without ports it is empty,
        // and such parts are rejected.
        SnapshotNames = Ports is not null ? [.. Ports.Snapshots] : [];
        ReportId = profile.ExtendedReport?.ReportIdByte ?? 0;
        // Without extendedReport, the size falls back to the input report the profile's report
        // builder produces. ReplyLimit reads this size.
        ReportSize = profile.ExtendedReport?.Size ?? profile.GetOrBuildReportBuilder().InputReportByteSize;

        // 0 under UMDF2, which has no USB speed.
        Speed = descriptors?.Speed ?? 0;
        List<MemoryImage> memories = new();
        // Images compile in order, and each is checked against the earlier ones so that two images
        // cannot share a name.
        if (spec.Memory is not null)
            for (int i = 0; i < spec.Memory.Count; i++)
                memories.Add(Memory(spec.Memory[i], $"$.protocol.memory[{i}]", memories));
        Memories = [.. memories];

        if (spec.Input is not null)
        {
            const string p = "$.protocol.input";
            // On UMDF2 the input block may carry a while and a clock, but no endpoint.
            if (descriptors is null)
            {
                if (spec.Input.Endpoint is not null)
                    throw Fail(
                        $"{p}.endpoint goes with the usbip backend. A UMDF2 device's reports go through its " +
                        "HID driver, which has no endpoint to name.");
            }
            else
            {
                if (spec.Input.Endpoint is null)
                    throw Fail($"{p}.endpoint is missing: a USB/IP device reports on an interrupt IN endpoint.");
                // Endpoint requires transfer type 3, interrupt, in the IN direction.
                InputEndpoint = Endpoint(descriptors, spec.Input.Endpoint, $"{p}.endpoint", true,
                    3 /*Interrupt*/);
                var info = descriptors.Endpoints[InputEndpoint];
                // Keeps the low 11 bits of wMaxPacketSize, the packet size. The bits above those
                // carry extra transactions per microframe in the USB descriptor format.
                InputPacketSize = info.MaxPacketSize & 0x7FF;
                if (InputPacketSize == 0)
                    throw Fail($"{p}.endpoint 0x{InputEndpoint:X2} has a wMaxPacketSize of 0.");
                // Converts bInterval with the USB/IP speed, so bInterval 4 at high speed gives
                // 1000 µs.
                DescriptorPollMicros = DescriptorPeriodMicros(info.Interval, Speed);
            }
            InputWhile = Cond(spec.Input.While, $"{p}.while");

            ProtocolClockSpec? clock = spec.Input.Clock;
            SourcePollRules = [];
            if (BuildsReports)
            {
                double period;
                // The negated comparison rejects a missing period, anything under 0.125 and NaN,
                // and the second test rejects infinity. For example, 0.1 fails and 1.0 passes.
                if (clock?.PeriodMs is not { } p0 || !(p0 >= 0.125) || double.IsInfinity(p0))
                    throw Fail(
                        $"{p}.clock.periodMs: a device that builds its reports sends them on its own clock, so it " +
                        "needs a period of at least 0.125 ms.");
                period = p0;
                // A device that builds its own reports runs only on its clock period, so source
                // polling has no meaning for it.
                if (clock.SourcePollMs is not null || clock.SourcePollRules is not null)
                    throw Fail($"{p}.clock: a source poll goes with a device that sends the SDK's report, " +
                               "and this one builds its own.");
                ClockPeriodMs = period;
                // When origin is absent the clock starts at attach.
                ClockOrigin = clock.Origin switch
                {
                    null or "attach" => ClockOrigin.Attach,
                    "inputOpened" => ClockOrigin.InputOpened,
                    _ => throw Fail(
                        $"{p}.clock.origin \"{clock.Origin}\" is not one of attach, inputOpened."),
                };
                // When missedTick is absent a tick the endpoint is not ready for is owed.
                MissedTick = clock.MissedTick switch
                {
                    null or "owe" => MissedTick.Owe,
                    "nextPoll" => MissedTick.NextPoll,
                    _ => throw Fail(
                        $"{p}.clock.missedTick \"{clock.MissedTick}\" is not one of owe, nextPoll."),
                };
            }
            else if (clock is not null)
            {
                if (clock.PeriodMs is not null || clock.Origin is not null || clock.MissedTick is not null)
                    throw Fail($"{p}.clock: a period, origin and missedTick go with inputReports, " +
                               "which this device does not declare.");
                // 0 means the source is polled on the device clock only.
                SourcePollMs = clock.SourcePollMs ?? 0;
                // The negated test also rejects NaN.
                if (clock.SourcePollMs is { } s && !(s > 0))
                    throw Fail($"{p}.clock.sourcePollMs must be above 0.");
                List<ProtocolPollRuleSpec> rules = clock.SourcePollRules ?? [];
                // Each rule covers a set of connected ports, and the plain sourcePollMs is the
                // period used when no rule applies. Rules with no fallback are rejected.
                if (rules.Count > 0 && SourcePollMs == 0)
                    throw Fail($"{p}.clock.sourcePollRules need a sourcePollMs to fall back on.");
                SourcePollRules = new (uint, double)[rules.Count];
                for (int i = 0; i < rules.Count; i++)
                {
                    string at = $"{p}.clock.sourcePollRules[{i}]";
                    if (rules[i] is null) throw Fail($"{at} is null.");
                    if (rules[i].PortsConnected is null)
                        throw Fail($"{at}.portsConnected is null.");
                    if (Ports is null)
                        throw Fail($"{at}.portsConnected needs extendedReport.ports.");
                    if (!(rules[i].PeriodMs > 0))
                        throw Fail($"{at}.periodMs must be above 0.");
                    uint mask = 0;
                    foreach (int port in rules[i].PortsConnected!)
                    {
                        // Ports are numbered from 1, so port 1 takes bit 0 of the mask.
                        if (port < 1 || port > Ports.Count)
                            throw Fail($"{at}.portsConnected names port {port}. The device has ports " +
                                       $"1 to {Ports.Count}.");
                        mask |= 1u << (port - 1);
                    }
                    // portsConnected [1, 3] gives the mask 0b101, or 5, paired with that rule's
                    // period.
                    SourcePollRules[i] = (mask, rules[i].PeriodMs);
                }
            }
        }
        else
        {
            SourcePollRules = [];
            // On UMDF2 the clock is needed only when some layout is sent other than by Submit.
            if (descriptors is null && BuildsReports &&
                System.Array.Exists(model.Layouts, l => l.Send != SendRule.Submit))
                throw Fail("$.protocol.input.clock is missing: a layout sent on the clock or on change needs " +
                           "the device clock's period.");
            // On USB/IP, built reports travel on an interrupt IN endpoint, so the input block is
            // required.
            if (descriptors is not null && BuildsReports)
                throw Fail("$.protocol.input is missing: a device that builds its reports sends them on an " +
                           "input endpoint.");
        }
        ProtocolRepliesSpec? choice = spec.Replies;
        // When channel is absent, replies go out as input reports.
        ReplyChannel ch = choice?.Channel switch
        {
            null or "input" => ReplyChannel.Input,
            "bulkIn" => ReplyChannel.BulkIn,
            _ => throw Fail($"$.protocol.replies.channel \"{choice!.Channel}\" is not one of input, bulkIn."),
        };
        Channel = ch;
        // UMDF2 has no bulk endpoints, so its replies can only be input reports.
        if (Channel == ReplyChannel.BulkIn && descriptors is null)
            throw Fail(
                "$.protocol.replies.channel \"bulkIn\" goes with the usbip backend. A UMDF2 device's replies " +
                "are input reports.");
        if (Channel == ReplyChannel.BulkIn)
        {
            if (choice!.Endpoint is null)
                throw Fail("$.protocol.replies.endpoint is missing: bulk replies need a bulk IN endpoint.");
            // Endpoint requires transfer type 2, bulk, in the IN direction.
            ReplyEndpoint = Endpoint(descriptors!, choice.Endpoint, "$.protocol.replies.endpoint", true,
                2 /*Bulk*/);
        }
        else if (choice?.Endpoint is not null)
            throw Fail("$.protocol.replies.endpoint goes with the bulkIn channel.");
        PendingReplies = choice?.Pending ?? 1;
        if (PendingReplies < 1 || PendingReplies > 1024)
            throw Fail($"{$"$.protocol"}.replies.pending {PendingReplies} is outside 1 to 1024.");
        // When overflow is absent the newest reply is dropped.
        Overflow = choice?.Overflow switch
        {
            null or "dropNewest" => ReplyOverflow.DropNewest,
            "dropOldest" => ReplyOverflow.DropOldest,
            "dropOldestUnstarted" => ReplyOverflow.DropOldestUnstarted,
            _ => throw Fail(
                $"$.protocol.replies.overflow \"{choice!.Overflow}\" is not one of dropNewest, dropOldest, " +
                "dropOldestUnstarted."),
        };

        ProtocolCommandsSpec? cmds = spec.Commands;
        if (cmds is not null)
        {
            const string cp = "$.protocol.commands";
            // UMDF2 commands come as output reports from the HID driver, which has no endpoint to
            // name.
            if (descriptors is null && cmds.Endpoint is not null)
                throw Fail(
                    $"{cp}.endpoint goes with the usbip backend. A UMDF2 device's commands are the output " +
                    "reports its HID driver hands on.");
            if (cmds.Endpoint is not null)
            {
                byte ep = PortLayout.ParseByte(cmds.Endpoint,
                    FormException.ProfileText(ProfileId, $"{cp}.endpoint"));
                // An endpoint is accepted only if it is in the descriptor, points OUT and is bulk
                // (2) or interrupt (3).
                bool ok = descriptors!.Endpoints.TryGetValue(ep, out var info) && !info.IsIn &&
                          info.TransferType is 2 or 3;
                if (!ok)
                    throw Fail(
                        $"{cp}.endpoint 0x{ep:X2} is not an interrupt or bulk OUT endpoint of the configuration descriptor.");
                CommandEndpoint = ep;
                CommandPacketSize = info.MaxPacketSize & 0x7FF;
                if (CommandPacketSize == 0)
                    throw Fail($"{cp}.endpoint 0x{ep:X2} has a wMaxPacketSize of 0.");
                // The endpoint's transfer type fixes Source, and any source the profile states is
                // checked against it below.
                Source = info.TransferType == 3 ? CommandSource.InterruptOut : CommandSource.BulkOut;
            }
            // An absent source falls back to whatever the endpoint set.
            CommandSource src = cmds.Source switch
            {
                null => Source,
                "interruptOut" => CommandSource.InterruptOut,
                "bulkOut" => CommandSource.BulkOut,
                "setReport" => CommandSource.SetReport,
                "outputReport" => CommandSource.OutputReport,
                _ => throw Fail(
                    $"{cp}.source \"{cmds.Source}\" is not one of interruptOut, bulkOut, setReport, outputReport."),
            };
            if (descriptors is null)
            {
                // On UMDF2 only outputReport, or no source at all, is accepted, and Source is then
                // forced to OutputReport.
                if (src != CommandSource.Unstated && src != CommandSource.OutputReport)
                    throw Fail(
                        $"{cp}.source \"{cmds.Source}\" goes with the usbip backend. A UMDF2 device's commands " +
                        "are its output reports, source \"outputReport\".");
                if (cmds.SetReport || cmds.SetReportStripsId)
                    throw Fail($"{cp}: setReport and setReportStripsId go with the usbip backend.");
                Source = CommandSource.OutputReport;
            }
            else
            {
                if (src == CommandSource.OutputReport)
                    throw Fail($"{cp}.source \"outputReport\" is a UMDF2 device's, and this profile runs on USB/IP.");
                if (src == CommandSource.SetReport)
                {
                    // A setReport source means commands arrive only on the control pipe, so an
                    // endpoint here is a conflict. The message points to setReport: true for
                    // taking both.
                    if (CommandEndpoint != 0)
                        throw Fail($"{cp}.source \"setReport\" takes no endpoint: give the endpoint's source " +
                                   "and \"setReport\": true for both.");
                    Source = CommandSource.SetReport;
                    CommandsFromSetReport = true;
                }
                else
                {
                    // A named source must agree with the endpoint's type. With neither an endpoint
                    // nor a source, the following check rejects the block.
                    if (src != Source)
                        throw Fail($"{cp}.source \"{cmds.Source}\" does not match endpoint {cmds.Endpoint}, " +
                                   $"which is {(Source == CommandSource.BulkOut ? "bulk" :
                                               Source == CommandSource.InterruptOut ? "interrupt" : "absent")}.");
                    if (Source == CommandSource.Unstated)
                        throw Fail($"{cp} names no endpoint and no source.");
                    // Commands on an endpoint may also arrive as SET_REPORT when setReport is
                    // true.
                    CommandsFromSetReport = cmds.SetReport;
                }
            }
            SetReportStripsId = cmds.SetReportStripsId;
            if (SetReportStripsId && !CommandsFromSetReport)
                throw Fail($"{cp}.setReportStripsId applies only to commands from SET_REPORT.");
            // Every rule's minLength is raised to at least this value in CompileRule.
            CommandMinLength = cmds.MinLength ?? 0;
            ConsumesCommands = cmds.Consume;
            if (CommandMinLength < 0)
                throw Fail($"{cp}.minLength must be 0 or more.");
            // Set before the rules compile, since a rule without its own status takes this one.
            DefaultStatus = cmds.Status is null ? (byte)0 : HexByte(cmds.Status, $"{cp}.status");
            // The prefix is compiled with the commands' own minLength and may hold a status part.
            // It is set before the rules because each rule's status check and Largest depend on
            // it.
            if (cmds.ReplyPrefix is not null)
                ReplyPrefix = Parts(cmds.ReplyPrefix, $"{cp}.replyPrefix", CommandMinLength, true);
            if (cmds.Rules is null)
                throw Fail($"{cp}.rules is null. Give an empty list for a device that ignores every command.");
            Rules = new Rule[cmds.Rules.Count];
            for (int i = 0; i < Rules.Length; i++)
            {
                string at = $"{cp}.rules[{i}]";
                // Rules and the model's RuleEmits are paired by position, and a rule past the end
                // of RuleEmits gets no emit.
                Rules[i] = CompileRule(cmds.Rules[i] ?? throw Fail($"{at} is null."), at,
                    model.RuleEmits.Length > i ? model.RuleEmits[i] : null);
                var eo = cmds.Rules[i].EmitOutput;
                if (eo?.Memory is { } name)
                {
                    var r = Rules[i];
                    r.EmitMemory = MemoryIndex(name, $"{at}.emitOutput.memory");
                    r.EmitReportId = HexByte(eo.ReportId, $"{at}.emitOutput.reportId");
                    r.EmitSize = eo.Size;
                    // The size counts the report ID byte, so size 64 needs an image of at least 63
                    // bytes.
                    if (r.EmitSize < 2 || r.EmitSize > 64)
                        throw Fail($"{at}.emitOutput.size {r.EmitSize} is outside 2 to 64.");
                    if (r.EmitSize - 1 > Memories[r.EmitMemory].Size)
                        throw Fail($"{at}.emitOutput.size {r.EmitSize} is the report ID and {r.EmitSize - 1} " +
                                   $"bytes, past the {Memories[r.EmitMemory].Size}-byte image '{name}'.");
                    // The rule's own index replaces any emit index that CompileRule set.
                    r.Emit = i;
                }
            }
            // Only interrupt OUT packets are bounded by wMaxPacketSize. The checks below apply
            // only when setReportStripsId is on and the command endpoint is on the HID interface.
            if (Source == CommandSource.InterruptOut)
            {
                PortLayout? outPorts = PortLayout.Of(profile.ExtendedOutputReport,
                    $"Profile '{profile.Id}': extendedOutputReport", true);
                // BlockAt(Count) is the byte where the port blocks end, and it must fit one
                // packet.
                if (SetReportStripsId &&
                    descriptors.Endpoints[CommandEndpoint].InterfaceNumber == descriptors.HidInterfaceNumber &&
                    outPorts is not null && outPorts.BlockAt(outPorts.Count) > CommandPacketSize)
                    throw Fail(
                        $"extendedOutputReport.ports end at byte {outPorts.BlockAt(outPorts.Count)}, past the " +
                        $"{CommandPacketSize}-byte packets {cp}.endpoint 0x{CommandEndpoint:X2} delivers, " +
                        "and setReportStripsId drops a SET_REPORT's report ID.");
                if (SetReportStripsId &&
                    descriptors.Endpoints[CommandEndpoint].InterfaceNumber == descriptors.HidInterfaceNumber &&
                    profile.ExtendedOutputReport is { } xord)
                {
                    var emuVendor = VendorBlobProgram.Get(xord);
                    for (int i = 0; i < emuVendor.Fields.Length; i++)
                    {
                        ref var field = ref emuVendor.Fields[i];
                        // A CRC32 field with a negative CrcDst is skipped.
                        if (field.Op == VendorBlobProgram.FieldOp.Crc32 && field.CrcDst < 0) continue;
                        // Extent's second item is the last byte the field touches, so adding 1
                        // gives its end. A field on bytes 30 to 33 ends at 34 and fails with
                        // 32-byte packets.
                        int end = VendorBlobProgram.Extent(in field, xord.Size).Item2 + 1;
                        if (end > CommandPacketSize)
                            throw Fail(
                                $"extendedOutputReport.fields[{i}] ('{field.Src.Type}') ends at byte {end}, past the " +
                                $"{CommandPacketSize}-byte packets {cp}.endpoint 0x{CommandEndpoint:X2} delivers, " +
                                "and setReportStripsId drops a SET_REPORT's report ID.");
                    }
                }
            }
        }
        else
            Rules = [];
        // A rule that writes an image needs the whole image held, so any image a rule writes is
        // limited to MaxMemory.
        foreach (Rule emu in Rules)
        {
            foreach (var w in emu.Writes)
                if (Memories[w.Memory].Size > MaxMemory)
                    throw Fail($"{"$.protocol"}.memory[{w.Memory}].size 0x{Memories[w.Memory].Size:X}: a rule " +
                               $"writes this image, so it is held whole, at most 0x{MaxMemory:X} bytes.");
        }
        foreach (Rule emu in Rules)
            if (emu.Reply is not null)
            {
                // On USB/IP a reply on the input channel needs the input endpoint. UMDF2 sends it
                // as an input report instead.
                if (Channel == ReplyChannel.Input && InputEndpoint == 0 && descriptors is not null)
                    throw Fail($"$.protocol.commands has a rule with a reply, and the protocol declares no input " +
                               "endpoint to send it on.");
                MaxReplyLength = Math.Max(MaxReplyLength, Largest(emu));
            }
        // UMDF2 rejects the control-request options and then checks layouts and replies against
        // the HID descriptor. This step runs after Rules is filled.
        if (descriptors is null)
        {
            if (spec.Halt is not null)
                throw Fail("$.protocol.halt goes with the usbip backend. On UMDF2 the HID class owns the " +
                           "transfers.");
            if (spec.SetProtocol is not null)
                throw Fail("$.protocol.setProtocol goes with the usbip backend.");
            if (spec.GetStatus is not null)
                throw Fail("$.protocol.getStatus goes with the usbip backend.");
            if (spec.GetReport is not null)
                throw Fail("$.protocol.getReport goes with the usbip backend. On UMDF2 the driver answers " +
                           "GET_INPUT_REPORT from the frames it sent.");
            Umdf2Reports(profile);
        }
        if (spec.Halt is not null)
        {
            // Without a while condition the device would halt on every request, so one is
            // required.
            if (spec.Halt.While is null)
                throw Fail("$.protocol.halt.while names no register, so the device would never answer.");
            HaltWhile = Cond(spec.Halt.While, "$.protocol.halt.while");
            // Negated errno values.
            HaltStatus = spec.Halt.Status switch
            {
                "EPROTO" => -71,
                "EPIPE" => -32,
                _ => throw Fail($"$.protocol.halt.status \"{spec.Halt.Status}\" is not one of EPROTO, EPIPE."),
            };
        }
        // When setProtocol is absent, SET_PROTOCOL is stalled.
        AckSetProtocol = spec.SetProtocol switch
        {
            null or "stall" => false,
            "ack" => true,
            _ => throw Fail(
                $"$.protocol.setProtocol \"{spec.SetProtocol}\" is not one of ack, stall."),
        };
        // When getStatus is absent, GET_STATUS does not take the descriptor's bits.
        GetStatusFromDescriptor = spec.GetStatus switch
        {
            null => false,
            "descriptor" => true,
            _ => throw Fail($"$.protocol.getStatus \"{spec.GetStatus}\" is not \"descriptor\"."),
        };
        // When getReport is absent it answers with the input mode.
        GetReport = spec.GetReport switch
        {
            null or "input" => GetReportMode.Input,
            "reportId" => GetReportMode.ReportId,
            "deviceReport" => GetReportMode.DeviceReport,
            _ => throw Fail(
                $"$.protocol.getReport \"{spec.GetReport}\" is not one of input, reportId, deviceReport."),
        };
        // deviceReport builds a layout, so it needs inputReports.
        if (GetReport == GetReportMode.DeviceReport && !BuildsReports)
            throw Fail($"$.protocol.getReport \"deviceReport\" builds a layout, and the profile declares no " +
                       "inputReports.");
        // 0 when log is absent. Values from 0 to MaxLog are accepted.
        LogCapacity = spec.Log ?? 0;
        if (LogCapacity is < 0 or > MaxLog)
            throw Fail($"{"$.protocol"}.log {LogCapacity} is outside 0 to {MaxLog}.");
        // Byte 7 of a configuration descriptor is bmAttributes, and bit 6 (0x40) marks a
        // self-powered device. This is false on UMDF2.
        SelfPowered = descriptors is not null && (descriptors.ConfigurationDescriptor[7] & 0x40) != 0;
    }

    /// <summary>
    /// Requires every layout and every reply to match the HID descriptor's input reports exactly in
    /// ID and length, since the UMDF2 driver sends a report only at its declared length. It also
    /// requires rules matching an output report ID to name a declared one.
    /// </summary>
    private void Umdf2Reports(ControllerProfile profile)
    {
        HidReportMap map = profile.GetOrBuildReportMap();
        // The length the HID descriptor declares for an input report, or -1 for one it does not declare.
        int InputLength(int id)
        {
            // Without report IDs every input report is looked up as ID 0, so the id argument is
            // ignored.
            foreach (var l in map.Reports)
                if (l.Kind == HidReportKind.Input && l.ReportId == (map.UsesReportIds ? id : 0))
                    return l.FrameBytes;
            return -1;
        }
        for (int i = 0; i < Model.Layouts.Length; i++)
        {
            var layout = Model.Layouts[i];
            string p = $"$.inputReports[{i}]";
            // A layout has an ID exactly when its ReportId is 0 or more, and that must agree with
            // whether the descriptor numbers its reports.
            if (map.UsesReportIds != layout.ReportId >= 0)
                throw Fail(map.UsesReportIds
                    ? p + ".reportId is missing: the HID descriptor numbers its reports."
                    : $"{p}.reportId 0x{layout.ReportId:X2}: the HID descriptor declares no report IDs.");
            int d = InputLength(layout.ReportId);
            if (d < 0)
                throw Fail($"{p}.reportId 0x{layout.ReportId:X2} is no input report the HID descriptor declares.");
            if (d != layout.Size)
                throw Fail($"{p}.size {layout.Size}: the HID descriptor declares this input report " +
                           $"at {d} bytes, and the driver sends a report only at that length.");
        }
        for (int i = 0; i < Rules.Length; i++)
        {
            var rule = Rules[i];
            string r = $"$.protocol.commands.rules[{i}]";
            // A match at offset 0 whose first byte is fully masked names an output report ID. With
            // IDs in use, for example 0x05, it must be one the descriptor declares.
            if (map.UsesReportIds && rule.At == 0 && rule.MatchMask.Length > 0 && rule.MatchMask[0] == 0xFF &&
                map.Find(HidReportKind.Output, rule.Match[0]) is null)
                throw Fail($"{r}.match: output report 0x{rule.Match[0]:X2} is not one the HID descriptor " +
                           "declares, and HID class refuses a write of it.");
            // A reply must be as long as the input report its first byte names.
            if (rule.Reply is not null)
            {
                // The first byte comes from the prefix's first part when the rule uses a non-empty
                // prefix, and otherwise from the rule's own first part.
                Part first = rule.UsePrefix && ReplyPrefix is { Length: > 0 }
                    ? ReplyPrefix[0] : rule.Reply[0];
                int id = 0;
                if (map.UsesReportIds)
                {
                    if (first.Kind != PartKind.Hex)
                        throw Fail($"{r}.reply: a reply's first byte is its report ID, so its first part is hex.");
                    id = first.Bytes![0];
                }
                int declared = InputLength(id);
                if (declared < 0)
                    throw Fail($"{r}.reply: input report 0x{id:X2} is no input report the HID descriptor declares.");
                // A reply's length is known only with a replyLength or with own parts that all
                // have fixed lengths, and it must equal the declared length. Parts totalling 10
                // bytes against a 64-byte report are rejected with a suggestion of replyLength 64.
                bool fixedEnds = rule.ReplyLength >= 0 || Array.TrueForAll(rule.Reply, p => p.FixedLength >= 0);
                int reaches = Largest(rule);
                if (!fixedEnds || reaches != declared)
                    throw Fail($"{r}.replyLength: the reply runs " +
                               (fixedEnds ? $"{reaches} bytes" : "to a length the command sets") +
                               $", and the HID descriptor declares input report 0x{id:X2} at " +
                               $"{declared}. Give a replyLength of {declared}.");
            }
        }
    }
    /// <summary>
    /// True only when halt was declared, since HaltWhile is required then.
    /// </summary>
    public bool HasHalt => HaltWhile is not null;
    public Condition? HaltWhile { get; }
    /// <summary>
    /// Holds -71 or -32 when halt is declared, and 0 otherwise.
    /// </summary>
    public int HaltStatus { get; }
    public bool AckSetProtocol { get; }
    public bool GetStatusFromDescriptor { get; }
    public GetReportMode GetReport { get; }
    /// <summary>
    /// True only for the reportId mode.
    /// </summary>
    public bool GetReportIdOnly => GetReport == GetReportMode.ReportId;
    public bool SelfPowered { get; }
    public int LogCapacity { get; }

    /// <summary>The ports a dispatch addresses by index, or null for a device without <c>extendedReport.ports</c>.</summary>
    public PortLayout? Ports { get; }
    /// <summary>
    /// Empty when the device has no extendedReport.ports.
    /// </summary>
    public string[] SnapshotNames { get; }
    /// <summary>
    /// 0 without extendedReport.
    /// </summary>
    public byte ReportId { get; }
    public int ReportSize { get; }
    /// <summary>
    /// The device runs on the UMDF2 driver rather than the USB/IP backend, so it has no USB descriptors.
    /// </summary>
    public bool Umdf2 { get; }

    /// <summary>The longest reply the input channel carries.</summary>
    private int ReplyLimit => Math.Max(Math.Max(ReportSize, 80), 257);

    // === Compile =============================================================
    /// <summary>Compiles a profile's protocol, or returns null for a profile that declares none.</summary>
    public static CompiledProtocol? Compile(ControllerProfile profile, UsbDescriptorSet descriptors)
    {
        if (profile.Protocol is null) return null;
        CompiledModel model;
        // A model that fails to compile is rethrown as InvalidOperationException, carrying the
        // profile's text and the original exception.
        try { model = profile.GetOrCompileModel(); }
        catch (FormException exception)
        {
            throw new InvalidOperationException(exception.ForProfile(profile.Id), exception);
        }
        return new CompiledProtocol(profile, descriptors, model);
    }

    /// <summary>The polling interval an endpoint's bInterval gives at a USB/IP speed, in microseconds.</summary>
    internal static int DescriptorPeriodMicros(byte bInterval, uint speed)
    {
        if (speed >= 3)
            return 125 << (Math.Clamp((int)bInterval, 1, 6) - 1);
        if (speed == 1)
            return (bInterval <= 15 ? 8 : bInterval <= 35 ? 16 : 32) * 1000;
        int interval = Math.Max(1, (int)bInterval);
        int period = 1;
        while (period * 2 <= interval && period < 32)
            period *= 2;
        return period * 1000;
    }

    /// <summary>Compiles a memory image and checks its segments fit it and do not overlap.</summary>
    private MemoryImage Memory(MemorySpec m, string at, List<MemoryImage> earlier)
    {
        if (m is null) throw Fail(at + " is null.");
        if (string.IsNullOrWhiteSpace(m.Name)) throw Fail(at + ".name: a memory image needs a name.");
        foreach (MemoryImage image in earlier)
            if (image.Name == m.Name)
                throw Fail($"{at}.name '{m.Name}' names two memory images.");
        if (m.Size.Value < 1 || m.Size.Value > 0x1_0000_0000UL)
            throw Fail($"{at}.size 0x{m.Size.Value:X} is outside 1 to 0x{0x1_0000_0000UL:X}.");
        long size = (long)m.Size.Value;
        byte fill = m.Fill is null ? (byte)0 : HexByte(m.Fill, at + ".fill");
        var segments = new List<(uint At, byte[]? Hex, string? Value, string? Encoding, int Length, int Add)>();
        if (m.Segments is not null)
            for (int i = 0; i < m.Segments.Count; i++)
            {
                string sat = $"{at}.segments[{i}]";
                MemorySegmentSpec s = m.Segments[i] ?? throw Fail(sat + " is null.");
                uint start = s.At.Value;
                // A segment carries either literal hex or a serial/index value, never both and
                // never neither.
                if ((s.Hex is null) == (s.Value is null))
                    throw Fail(sat + " gives exactly one of hex and value.");
                if (s.Hex is not null)
                {
                    // Length, encoding and add describe a value, so they are rejected on a hex
                    // segment.
                    if (s.Length is not null || s.Encoding is not null || s.Add is not null)
                        throw Fail(sat + ": length, encoding and add go with a value segment.");
                    byte[] bytes = Bytes(s.Hex, sat + ".hex");
                    if ((long)start + bytes.Length > size)
                        throw Fail($"{sat} at 0x{start:X} runs past the {size}-byte image.");
                    segments.Add((start, bytes, null, null, bytes.Length, 0));
                }
                else
                {
                    // ValueSourceLength validates the value's source and encoding and returns its
                    // byte length.
                    int length = ValueSourceLength(s.Value!, s.Encoding, s.Length, sat);
                    if ((long)start + length > size)
                        throw Fail($"{sat} at 0x{start:X} runs past the {size}-byte image.");
                    segments.Add((start, null, s.Value, s.Encoding, length, s.Add ?? 0));
                }
            }
        // Segments are sorted by start so that overlap needs only checking neighbours. Bytes 0x10
        // to 0x17 followed by one at 0x14 fails, because 0x18 is past 0x14.
        segments.Sort((a, b) => a.At.CompareTo(b.At));
        for (int i = 1; i < segments.Count; i++)
            if ((long)segments[i - 1].At + segments[i - 1].Length > segments[i].At)
                throw Fail($"{at}.segments: the segment at 0x{segments[i - 1].At:X} overlaps the one at " +
                           $"0x{segments[i].At:X}.");
        return new MemoryImage(m.Name, size, fill, [.. segments]);
    }

    /// <summary>The byte length of a value a reply or a memory image carries.</summary>
    private int ValueSourceLength(string source, string? encoding, int? length, string at)
    {
        if (source is not ("serial" or "index"))
            throw Fail($"{at}.value \"{source}\" is not one of serial, index.");
        int width = encoding switch
        {
            null or "ascii" => -1,
            "uint8" => 1,
            "uint16-le" => 2,
            "uint32-le" => 4,
            _ => throw Fail($"{at}.encoding \"{encoding}\" is not one of ascii, uint8, uint16-le, uint32-le."),
        };
        if (width < 0)
        {
            if (length is not (>= 1 and <= 256))
                throw Fail(at + ".length: an ascii value needs a length of 1 to 256 bytes.");
            return length.Value;
        }
        if (length is not null && length != width)
            throw Fail($"{at}.length {length} does not match the {width}-byte {encoding}.");
        return width;
    }

    /// <summary>The bytes of a value: the device's serial or index, in its encoding.</summary>
    internal static byte[] ValueBytes(string source, string? encoding, int length, int add, string? serial, int index)
    {
        var bytes = new byte[length];
        if (encoding is null or "ascii")
        {
            string text = source == "serial"
                ? serial ?? ""
                : (index + add).ToString(CultureInfo.InvariantCulture);
            byte[] ascii = System.Text.Encoding.ASCII.GetBytes(text);
            Array.Copy(ascii, bytes, Math.Min(ascii.Length, bytes.Length));
            return bytes;
        }
        long value = source == "index" ? index :
            long.TryParse(serial, NumberStyles.None, CultureInfo.InvariantCulture, out long parsed) ? parsed : 0;
        value += add;
        for (int i = 0; i < length; i++)
            bytes[i] = (byte)(value >> 8 * i);
        return bytes;
    }

    /// <summary>Compiles one command rule and checks every command byte it reads exists.</summary>
    private Rule CompileRule(ProtocolRuleSpec r, string at, EmitForm? emit)
    {
        var rule = new Rule
        {
            At = r.At ?? 0,
            MinLength = Math.Max(r.MinLength ?? 0, CommandMinLength),
            MaxLength = r.MaxLength ?? int.MaxValue,
        };
        if (rule.At < 0) throw Fail(at + ".at must be 0 or more.");
        ParseMatch(r.Match, at + ".match", out rule.Match, out rule.MatchMask);
        if (rule.Match.Length == 0)
            throw Fail(at + ".match is empty. A rule matches the bytes a command holds.");
        if (rule.MaxLength < rule.MinLength)
            throw Fail($"{at}: minLength {rule.MinLength} and maxLength {r.MaxLength} admit no command.");
        // The match starts at At, so At 2 with a 3-byte match needs a maxLength of at least 5.
        if (rule.MaxLength < rule.At + rule.Match.Length)
            throw Fail($"{at}.maxLength {rule.MaxLength} is shorter than its match, which ends at byte " +
                       $"{rule.At + rule.Match.Length}.");
        // An interrupt OUT command is at most one packet, so a match or minLength that passes the
        // packet size could never match.
        if (Source == CommandSource.InterruptOut)
        {
            if (rule.At + rule.Match.Length > CommandPacketSize)
                throw Fail($"{at}.match ends at byte {rule.At + rule.Match.Length}, past the {CommandPacketSize}-byte packets " +
                           $"endpoint 0x{CommandEndpoint:X2} delivers, so it never matches.");
            if (rule.MinLength > CommandPacketSize)
                throw Fail($"{at}.minLength {rule.MinLength} is longer than the {CommandPacketSize}-byte packets " +
                           $"endpoint 0x{CommandEndpoint:X2} delivers, so it never matches.");
        }
        RegisterTable regs = Model.Registers;

        // Resolves a register name to its index in the table, and rejects one the state does not
        // declare.
        int Register(string name, string where)
        {
            int index = regs.IndexOf(name);
            if (index < 0)
                throw Fail($"{where} names '{name}', which protocol.state does not declare.");
            return index;
        }

        (int Reg, int Byte, int Mask)[] Masked(Dictionary<string, MaskedStoreSpec>? specs, string kind)
        {
            if (specs is null) return [];
            var list = new List<(int, int, int)>();
            foreach ((string name, MaskedStoreSpec? spec) in specs)
            {
                string mat = $"{at}.{kind}.{name}";
                if (spec is null) throw Fail(mat + " is null.");
                if (spec.Byte < 0 || spec.Byte >= rule.MinLength)
                    throw Fail($"{mat}.byte {spec.Byte} is past the rule's minLength {rule.MinLength}.");
                list.Add((Register(name, $"{at}.{kind}"), spec.Byte, Register(spec.Mask, mat + ".mask")));
            }
            return [.. list];
        }

        if (r.Set is not null)
        {
            var sets = new List<(int, uint)>();
            foreach ((string name, HexNumber value) in r.Set)
            {
                int reg = Register(name, at + ".set");
                // The value must fit the register's width, so a 4-bit register takes 0 to 0xF.
                if ((value.Value & ~regs.WidthMask(reg)) != 0)
                    throw Fail($"{at}.set.{name} 0x{value.Value:X} does not fit {regs.Bits[reg]} bits.");
                sets.Add((reg, value.Value));
            }
            rule.Sets = [.. sets];
        }
        if (r.Store is not null)
        {
            var stores = new List<Store>();
            foreach ((string name, StoreSpec? s) in r.Store)
            {
                string sat = $"{at}.store.{name}";
                int reg = Register(name, at + ".store");
                if (s is null) throw Fail(sat + " is null.");
                // A store reads 1 to 4 command bytes, all below minLength, so 2 bytes at byte 5
                // needs minLength 7 or more.
                int bytes = s.Bytes ?? 1;
                if (bytes is < 1 or > 4) throw Fail(sat + ".bytes is 1 to 4.");
                if (s.Byte < 0) throw Fail(sat + ".byte must be 0 or more.");
                if (s.Byte + bytes > rule.MinLength)
                    throw Fail($"{sat}: bytes {s.Byte} to {s.Byte + bytes - 1} are past the rule's minLength " +
                               $"{rule.MinLength}, so a shorter command would store nothing it holds.");
                bool nonzero = s.Nonzero ?? false;
                // The width check is skipped for nonzero stores and 32-bit registers. Otherwise 2
                // bytes into an 8-bit register is rejected.
                if (!nonzero && bytes * 8 > regs.Bits[reg] && regs.Bits[reg] < 32)
                    throw Fail($"{sat}: {bytes} bytes is wider than the {regs.Bits[reg]}-bit register.");
                uint[]? values = null;
                // in lists the hex values the store accepts, and each must fit the register. It
                // cannot be combined with nonzero.
                if (s.In is not null)
                {
                    if (nonzero) throw Fail(sat + ": in and nonzero do not go together.");
                    values = new uint[s.In.Count];
                    for (int j = 0; j < values.Length; j++)
                        if (!ModelText.TryParseHex(s.In[j], out values[j]) || (values[j] & ~regs.WidthMask(reg)) != 0)
                            throw Fail($"{sat}.in[{j}] \"{s.In[j]}\" is not a hex value the register holds.");
                }
                stores.Add(new Store(reg, s.Byte, bytes, Order(s.Order, sat + ".order"), values, nonzero));
            }
            rule.Stores = [.. stores];
        }
        StoreRecordSpec? storeRecord = r.StoreRecord;
        if (storeRecord is not null)
        {
            string rat = at + ".storeRecord";
            if (storeRecord.Size < 1 || storeRecord.At < 0)
                throw Fail(rat + ": records start at 0 or later and are 1 byte or more.");
            // The record count is read from count.byte and divided by divideBy, which defaults to
            // 1.
            int divideBy = storeRecord.Count?.DivideBy ?? 1;
            if (divideBy < 1) throw Fail(rat + ".count.divideBy must be 1 or more.");
            if (storeRecord.Count is null || storeRecord.Count.Byte < 0)
                throw Fail(rat + ".count.byte must be 0 or more.");
            if (storeRecord.Count.Byte >= rule.MinLength)
                throw Fail($"{rat}.count.byte {storeRecord.Count.Byte} is past the rule's minLength {rule.MinLength}.");
            // The key byte that marks each record must fall inside the record.
            if (storeRecord.Key is null || storeRecord.Key.Offset < 0 || storeRecord.Key.Offset >= storeRecord.Size)
                throw Fail($"{rat}.key.offset must be inside the {storeRecord.Size}-byte record.");
            byte keyValue = HexByte(storeRecord.Key.Value, rat + ".key.value");
            if (storeRecord.Store is null || storeRecord.Store.Count == 0)
                throw Fail(rat + ".store names no register.");
            var fields = new List<(int, int, int, bool)>();
            foreach ((string name, RecordFieldSpec? f) in storeRecord.Store)
            {
                string fat = $"{rat}.store.{name}";
                int reg = Register(name, rat + ".store");
                int bytes = f?.Bytes ?? 1;
                // Each field is 1 to 4 bytes at an offset within one record, so 2 bytes at offset
                // 3 need a record of 5 bytes or more.
                if (f is null || f.Offset < 0 || bytes < 1 || bytes > 4 || f.Offset + bytes > storeRecord.Size)
                    throw Fail($"{fat}: 1 to 4 bytes inside the {storeRecord.Size}-byte record.");
                if (bytes * 8 > regs.Bits[reg] && regs.Bits[reg] < 32)
                    throw Fail($"{fat}: {bytes} bytes is wider than the {regs.Bits[reg]}-bit register.");
                fields.Add((reg, f.Offset, bytes, Order(f.Order, fat + ".order")));
            }
            rule.StoreRecord = new Record(storeRecord.At, storeRecord.Size, storeRecord.Count.Byte, divideBy,
                storeRecord.Key.Offset, keyValue, [.. fields]);
        }
        rule.Ors = Masked(r.Or, "or");
        rule.AndNots = Masked(r.AndNot, "andNot");
        if (r.Write is not null)
        {
            var writes = new List<MemoryWrite>();
            for (int i = 0; i < r.Write.Count; i++)
            {
                string wat = $"{at}.write[{i}]";
                MemoryWriteSpec w = r.Write[i] ?? throw Fail(wat + " is null.");
                int memory = MemoryIndex(w.Memory, wat + ".memory");
                // A write copies either a command byte range (from) or a set of flag bits
                // (nonzero), never both and never neither.
                if ((w.From is null) == (w.Nonzero is null))
                    throw Fail(wat + " gives exactly one of from and nonzero.");
                // The address is a number source whose command bytes must lie within minLength.
                NumberSource address = Number(w.Address ?? throw Fail(wat + ".address is null."),
                    wat + ".address", rule.MinLength);
                if (w.Nonzero is not null)
                {
                    if (w.Nonzero.Count == 0) throw Fail(wat + ".nonzero is empty.");
                    var flags = new (int Byte, int Bit)[w.Nonzero.Count];
                    for (int j = 0; j < flags.Length; j++)
                    {
                        List<int>? pair = w.Nonzero[j];
                        // Each flag is a [command byte, bit] pair, with the byte under minLength
                        // and the bit from 0 to 7.
                        if (pair is null || pair.Count != 2 || pair[1] < 0 || pair[1] > 7)
                            throw Fail($"{wat}.nonzero[{j}] is a [command byte, bit] pair with a bit of 0 to 7.");
                        if (pair[0] < 0 || pair[0] >= rule.MinLength)
                            throw Fail($"{wat}.nonzero[{j}] reads command byte {pair[0]}, past the rule's " +
                                       $"minLength {rule.MinLength}.");
                        flags[j] = (pair[0], pair[1]);
                    }
                    writes.Add(new MemoryWrite(memory, address, 0, 0, flags));
                }
                else
                {
                    // from is a byte range whose top byte must be under minLength.
                    if (!ModelText.TryParseRange(w.From!, out int lo, out int hi) || hi >= rule.MinLength)
                        throw Fail($"{wat}.from \"{w.From}\" is not a range inside the rule's minLength " +
                                   $"{rule.MinLength}.");
                    writes.Add(new MemoryWrite(memory, address, lo, hi));
                }
            }
            rule.Writes = [.. writes];
        }
        rule.Consume = r.Consume ?? false;
        if (emit is not null)
            rule.Emit = Array.IndexOf(Model.RuleEmits, emit);
        if (r.Decode is not null)
        {
            // The decoder is found by name among the model's decoders.
            rule.Decode = Array.FindIndex(Model.Decoders, d => d.Name == r.Decode);
            if (rule.Decode < 0)
                throw Fail($"{at}.decode '{r.Decode}' is not one of protocol.decoders.");
            // A rule at an offset above 0 always conflicts. One at offset 0 conflicts if its
            // masked first byte matches the codec's report ID, so a ".." first byte (mask 0)
            // matches every ID.
            foreach ((byte arg, string assembly) in _decodedFirst)
                if (rule.At > 0 || (arg & rule.MatchMask[0]) == (rule.Match[0] & rule.MatchMask[0]))
                    throw Fail($"{at}.decode '{r.Decode}': the rule matches output report 0x{arg:X2}, which " +
                               $"{assembly} decodes first. A report has one decode.");
            // A decoder that reads more than minLength is rejected only when the rule states its
            // own minLength.
            if (Model.Decoders[rule.Decode].MinLength > rule.MinLength && r.MinLength is not null)
                throw Fail($"{at}.decode '{r.Decode}' reads {Model.Decoders[rule.Decode].MinLength} bytes, " +
                           $"past the rule's minLength {rule.MinLength}.");
        }
        // When prefix is absent the rule takes the protocol's prefix.
        rule.UsePrefix = r.Prefix ?? true;
        rule.Status = r.Status is null ? DefaultStatus : HexByte(r.Status, at + ".status");
        if (r.Reply is not null)
        {
            // A status part is allowed in the rule's own reply only when the rule does not take a
            // prefix or none exists, since the prefix holds the status otherwise.
            rule.Reply = Parts(r.Reply, at + ".reply", rule.MinLength, !rule.UsePrefix || ReplyPrefix is null);
            int own = 0;
            foreach (Part part in rule.Reply) own += part.LargestLength;
            // A reply of zero length is rejected unless the prefix supplies bytes.
            if (own == 0 && (ReplyPrefix is null || !rule.UsePrefix))
                throw Fail(at + ".reply is empty. Leave reply out for a command with no answer.");
            if (r.ReplyLength is { } length)
            {
                if (length < Largest(rule))
                    throw Fail($"{at}.replyLength {length} is shorter than the reply's parts, {Largest(rule)} bytes.");
                rule.ReplyLength = length;
            }
            // Only the input channel is bounded, by ReplyLimit.
            if (Channel == ReplyChannel.Input && Largest(rule) > ReplyLimit)
                throw Fail($"{at}.reply is {Largest(rule)} bytes, longer than the {ReplyLimit}-byte reports " +
                           "its channel carries.");
        }
        else if (r.ReplyLength is not null || r.Status is not null || r.Prefix is not null)
            throw Fail(at + ": replyLength, status and prefix go with a reply.");
        return rule;
    }

    /// <summary>The longest reply a command can produce, so the device reserves enough report buffers.</summary>
    internal int Largest(Rule r)
    {
        if (r.Reply is null) return 0;
        int n = 0;
        if (r.UsePrefix && ReplyPrefix is not null)
            foreach (Part p in ReplyPrefix)
                n += p.LargestLength;
        foreach (Part p in r.Reply) n += p.LargestLength;
        return Math.Max(n, r.ReplyLength);
    }

    /// <summary>Validates that only the keys that part's kind reads are set.</summary>
    private void KeysOnly(ReplyPartSpec p, string at, params string[] keys)
    {
        foreach ((string name, object? value) in new (string, object?)[]
        {
            ("bytes", p.Bytes), ("max", p.Max),
            ("width", p.Width), ("order", p.Order),
            ("address", p.Address), ("length", p.Length),
            ("encoding", p.Encoding), ("add", p.Add),
        })
            if (value is not null && Array.IndexOf(keys, name) < 0)
                throw Fail($"{at}.{name} does not go with this part.");
    }

    /// <summary>
    /// Compiles reply parts, each of exactly one kind, with an optional while condition. Every part
    /// gets a FixedLength (-1 when the command sets a memory part's length) and a LargestLength for
    /// sizing buffers. Command bytes read by echo, address or length must be under minLength.
    /// </summary>
    private Part[] Parts(List<ReplyPartSpec> specs, string at, int minLength, bool allowStatus)
    {
        var parts = new Part[specs.Count];
        RegisterTable t = Model.Registers;
        for (int i = 0; i < parts.Length; i++)
        {
            string pat = $"{at}[{i}]";
            var p = specs[i] ?? throw Fail($"{pat} is null.");
            // status counts as a kind only when it is true, so status: false alone gives 0 kinds
            // and is rejected.
            int kinds = (p.Hex is null ? 0 : 1) + (p.State is null ? 0 : 1) + (p.Snapshot is null ? 0 : 1) +
                        (p.Echo is null ? 0 : 1) + (p.Register is null ? 0 : 1) + (p.Counter is null ? 0 : 1) +
                        (p.Memory is null ? 0 : 1) + (p.Bitmap is null ? 0 : 1) + (p.Input is null ? 0 : 1) +
                        (p.Value is null ? 0 : 1) + (p.Status == true ? 1 : 0);
            if (kinds != 1)
                throw Fail(
                    $"{pat} must give exactly one of hex, state, snapshot, echo, register, counter, memory, " +
                    "bitmap, input, value and status.");
            var part = new Part { While = Cond(p.While, pat + ".while") };
            if (p.Hex is not null)
            {
                KeysOnly(p, pat);
                part.Kind = PartKind.Hex;
                part.Bytes = Bytes(p.Hex, pat + ".hex");
                part.FixedLength = part.Bytes.Length;
            }
            else if (p.State is not null)
            {
                KeysOnly(p, pat);
                part.Kind = PartKind.State;
                part.Index = t.IndexOf(p.State);
                if (part.Index < 0)
                    throw Fail($"{pat}.state names '{p.State}', which protocol.state does not declare.");
                part.FixedLength = 1;
            }
            else if (p.Snapshot is not null)
            {
                KeysOnly(p, pat, "bytes");
                if (Ports is null)
                    throw Fail($"{pat}.snapshot needs extendedReport.ports.");
                part.Kind = PartKind.Snapshot;
                part.Index = Array.IndexOf(SnapshotNames, p.Snapshot);
                if (part.Index < 0)
                    throw Fail($"{pat}.snapshot '{p.Snapshot}' is not one of extendedReport.ports.snapshots.");
                // By default the whole port block is taken. 4 ports with bytes 2-5 give 4 × 4 = 16
                // bytes.
                int qlo = 0, qhi = Ports.Stride - 1;
                if (p.Bytes is not null && (!PortLayout.TryParseRange(p.Bytes, out qlo, out qhi) ||
                                            qlo < 0 || qhi >= Ports.Stride || qlo > qhi))
                    throw Fail($"{pat}.bytes \"{p.Bytes}\" must be a range inside the {Ports.Stride}-byte port block.");
                part.Lo = qlo; part.Hi = qhi;
                part.FixedLength = Ports.Count * (qhi - qlo + 1);
            }
            else if (p.Echo is not null)
            {
                KeysOnly(p, pat, "max");
                part.Kind = PartKind.Echo;
                if (!ModelText.TryParseRange(p.Echo, out part.Lo, out part.Hi))
                    throw Fail($"{pat}.echo \"{p.Echo}\" is not a byte range such as \"10-15\".");
                // Echo "10-15" needs a minLength of 16 or more.
                if (part.Hi >= minLength)
                    throw Fail($"{pat}.echo \"{p.Echo}\" reaches byte {part.Hi}, past the minLength " +
                               $"{minLength} every command it answers has.");
                // max applies only to a single echoed byte and must be 0 to 255.
                if (p.Max is not null)
                {
                    if (part.Lo != part.Hi) throw Fail($"{pat}.max goes with a one-byte echo.");
                    if (p.Max is < 0 or > 0xFF) throw Fail($"{pat}.max is 0 to 255.");
                    part.Max = p.Max.Value;
                }
                part.FixedLength = part.Hi - part.Lo + 1;
            }
            else if (p.Register is not null)
            {
                KeysOnly(p, pat, "width", "order");
                part.Kind = PartKind.Register;
                part.Index = t.IndexOf(p.Register);
                if (part.Index < 0)
                    throw Fail($"{pat}.register names '{p.Register}', which protocol.state does not declare.");
                // The width defaults to 1 byte and the order to little-endian.
                part.Width = p.Width ?? 1;
                if (part.Width is < 1 or > 4) throw Fail($"{pat}.width is 1 to 4 bytes.");
                part.BigEndian = Order(p.Order, $"{pat}.order");
                part.FixedLength = part.Width;
            }
            else if (p.Counter is not null)
            {
                KeysOnly(p, pat, "width", "order");
                part.Kind = PartKind.Counter;
                part.Index = Array.IndexOf(Model.CounterNames, p.Counter);
                if (part.Index < 0)
                    throw Fail($"{pat}.counter names '{p.Counter}', which protocol.counters does not declare.");
                part.Width = p.Width ?? 1;
                if (part.Width is < 1 or > 4) throw Fail($"{pat}.width is 1 to 4 bytes.");
                part.BigEndian = Order(p.Order, $"{pat}.order");
                part.FixedLength = part.Width;
            }
            else if (p.Memory is not null)
            {
                KeysOnly(p, pat, "address", "length");
                part.Kind = PartKind.Memory;
                part.Index = MemoryIndex(p.Memory, pat + ".memory");
                part.Address = Number(p.Address ?? throw Fail($"{pat}.address is missing."),
                    pat + ".address", minLength);
                part.Length = Number(p.Length ?? throw Fail($"{pat}.length is missing."),
                    pat + ".length", minLength);
                // A length read from the command gives -1 here, and its Largest is used instead.
                // Byte lengths reach at most 255, so they pass without a max, while an le16 or
                // le32 length passes only with a max of 4096 or less.
                part.FixedLength = part.Length.Kind == NumberSource.Fixed ? part.Length.Largest : -1;
                if (part.Length.Largest > MaxLog)
                    throw Fail($"{pat}.length can reach {part.Length.Largest} bytes: give it a max of " +
                               $"{MaxLog} or less.");
            }
            else if (p.Bitmap is not null)
            {
                KeysOnly(p, pat);
                BitmapSpec b = p.Bitmap;
                part.Kind = PartKind.Bitmap;
                if (b.Byte < 0) throw Fail($"{pat}.bitmap.byte must be 0 or more.");
                if (b.Size is < 1 or > 256) throw Fail($"{pat}.bitmap.size is 1 to 256.");
                part.BitmapByte = b.Byte;
                part.BitmapSize = b.Size;
                var set = new List<(int Bit, int At, byte[] Value)>();
                for (int j = 0; j < (b.Set?.Count ?? 0); j++)
                {
                    BitmapEntrySpec e = b.Set![j] ?? throw Fail($"{pat}.bitmap.set[{j}] is null.");
                    byte[] value = Bytes(e.Hex, $"{pat}.bitmap.set[{j}].hex");
                    if (e.Bit is < 0 or > 7) throw Fail($"{pat}.bitmap.set[{j}].bit is 0 to 7.");
                    // An entry's bytes must fit in the bitmap, so 2 bytes at 255 pass the bitmap's
                    // size 256 and are rejected.
                    if (e.At < 0 || e.At + value.Length > b.Size)
                        throw Fail($"{pat}.bitmap.set[{j}] runs past the {b.Size}-byte bitmap.");
                    set.Add((e.Bit, e.At, value));
                }
                part.BitmapSet = [.. set];
                part.FixedLength = b.Size;
            }
            else if (p.Input is not null)
            {
                KeysOnly(p, pat, "bytes");
                part.Kind = PartKind.Input;
                // The layout is found by name, and the range defaults to the whole layout.
                part.Index = Array.FindIndex(Model.Layouts, l => l.Name == p.Input);
                if (part.Index < 0)
                    throw Fail($"{pat}.input '{p.Input}' is not one of inputReports.");
                int size = Model.Layouts[part.Index].Size;
                int lo = 0, hi = size - 1;
                if (p.Bytes is not null && (!ModelText.TryParseRange(p.Bytes, out lo, out hi) || hi >= size))
                    throw Fail($"{pat}.bytes \"{p.Bytes}\" must be a range inside the {size}-byte layout.");
                part.Lo = lo; part.Hi = hi;
                part.FixedLength = hi - lo + 1;
            }
            else if (p.Value is not null)
            {
                KeysOnly(p, pat, "length", "encoding", "add");
                part.Kind = PartKind.Value;
                part.ValueSource = p.Value;
                part.Encoding = p.Encoding;
                part.Add = p.Add ?? 0;
                // A value's length cannot come from command bytes, only from a fixed number.
                if (p.Length is not null && (p.Length.Value is null || p.Length.Byte is not null ||
                                             p.Length.Le16 is not null || p.Length.Le32 is not null))
                    throw Fail($"{pat}.length of a value is a fixed number.");
                part.Width = ValueSourceLength(p.Value, p.Encoding, p.Length?.Value is { } v
                    ? (int)v.Value : null, pat);
                part.FixedLength = part.Width;
            }
            else
            {
                KeysOnly(p, pat);
                // A status part is rejected where allowStatus is false, that is, in a rule that
                // takes a prefix.
                if (!allowStatus)
                    throw Fail($"{pat}.status: the prefix writes the status, so a rule's own reply does not.");
                part.Kind = PartKind.Status;
                part.FixedLength = 1;
            }
            // A part the command can size takes its length source's Largest.
            part.LargestLength = part.FixedLength >= 0 ? part.FixedLength : part.Length.Largest;
            parts[i] = part;
        }
        return parts;
    }

    /// <summary>Compiles a number source and checks the command bytes it reads exist.</summary>
    private NumberSource Number(ByteSourceSpec s, string at, int minLength)
    {
        int sources = (s.Le32 is null ? 0 : 1) + (s.Le16 is null ? 0 : 1) + (s.Byte is null ? 0 : 1) + (s.Value is null ? 0 : 1);
        if (sources != 1) throw Fail($"{at} gives exactly one of le32, le16, byte and value.");
        int max = s.Max ?? -1;
        // A null max compares as false here and stays -1.
        if (s.Max < 0) throw Fail($"{at}.max must be 0 or more.");
        if (s.Value is { } value)
            return new NumberSource(NumberSource.Fixed, 0, value.Value, max);
        int kind = s.Le32 is not null ? NumberSource.Le32 :
            s.Le16 is not null ? NumberSource.Le16 : NumberSource.Byte;
        int offset = s.Le32 ?? s.Le16 ?? s.Byte!.Value;
        int width = kind == NumberSource.Le32 ? 4 : kind == NumberSource.Le16 ? 2 : 1;
        if (offset < 0 || offset + width > minLength)
            throw Fail($"{at} reads bytes {offset} to {offset + width - 1}, past the minLength " +
                       $"{minLength} every command it answers has.");
        return new NumberSource(kind, offset, 0, max);
    }

    /// <summary>
    /// A <c>memory</c> part names the profile's image, and the index is what the hot path reads.
    /// </summary>
    private int MemoryIndex(string name, string at)
    {
        for (int i = 0; i < Memories.Length; i++)
            if (Memories[i].Name == name) return i;
        throw Fail($"{at} '{name}' is not one of protocol.memory.");
    }

    /// <summary>
    /// Compiles a program condition for the model's register table.
    /// </summary>
    private Condition? Cond(ConditionText text, string at)
    {
        // An absent condition stays null. A parse error is rethrown with its path and reason under
        // the profile's text.
        if (text is null) return null;
        try { return ConditionParser.Parse(text, Model.Registers, at); }
        catch (FormException exception) { throw Fail(exception.Path + ": " + exception.Reason, exception); }
    }

    /// <summary>
    /// Splits on spaces. ".." adds a wildcard byte with mask 0, and each hex byte adds a mask of
    /// 0xFF. "02 .. 0a" gives the match 02 00 0a and the mask FF 00 FF. Null text gives an empty
    /// match, which CompileRule rejects.
    /// </summary>
    private void ParseMatch(string text, string at, out byte[] match, out byte[] mask)
    {
        var m = new List<byte>();
        var k = new List<byte>();
        foreach (string token in (text ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (token == "..") { m.Add(0); k.Add(0); continue; }
            if (!ModelText.TryParseBytes(token, out var bytes))
                throw Fail($"{at} \"{token}\" is neither hex bytes nor ..");
            foreach (byte b in bytes) { m.Add(b); k.Add(0xFF); }
        }
        match = m.ToArray();
        mask = k.ToArray();
    }

    /// <summary>
    /// Parses the endpoint address and requires it to exist in the descriptor with the given
    /// direction and transfer type.
    /// </summary>
    private byte Endpoint(UsbDescriptorSet d, string hex, string at, bool wantIn, int transferType)
    {
        byte ep = PortLayout.ParseByte(hex, FormException.ProfileText(ProfileId, at));
        if (!d.Endpoints.TryGetValue(ep, out var info))
            throw Fail($"{at} 0x{ep:X2} is not an endpoint of the configuration descriptor.");
        if (info.TransferType != transferType || info.IsIn != wantIn)
            throw Fail($"{at} 0x{ep:X2} must be {(transferType == 3 ? "an interrupt" : "a bulk")} " +
                       $"{(wantIn ? "IN" : "OUT")} endpoint.");
        return ep;
    }

    /// <summary>
    /// true means big-endian. When order is absent it is little-endian.
    /// </summary>
    private bool Order(string? order, string at) => order switch
    {
        null or "le" => false,
        "be" => true,
        _ => throw Fail($"{at} \"{order}\" is not le or be."),
    };

    /// <summary>
    /// The text must parse as exactly one byte.
    /// </summary>
    private byte HexByte(string text, string at) =>
        ModelText.TryParseBytes(text, out var b) && b.Length == 1
            ? b[0] : throw Fail($"{at} \"{text}\" is not one hex byte.");

    private byte[] Bytes(string text, string at) =>
        ModelText.TryParseBytes(text, out var bytes) ? bytes : throw Fail($"{at} \"{text}\" is not hex bytes.");

    /// <summary>
    /// Builds the exception rather than throwing it, so callers write throw Fail(...) and switch
    /// arms can use it in an expression.
    /// </summary>
    private InvalidOperationException Fail(string message, Exception? inner = null) =>
        new(FormException.ProfileText(ProfileId, message), inner);

    /// <summary>
    /// A compiled rule. Mutable, unlike the other nested types here, since it is filled in as it compiles.
    /// </summary>
    internal sealed class Rule
    {
        /// <summary>
        /// The command offset where Match begins.
        /// </summary>
        public int At;
        /// <summary>
        /// Match and MatchMask have the same length, and a mask byte of 0 makes that position a
        /// wildcard.
        /// </summary>
        public byte[] Match = [], MatchMask = [];
        /// <summary>
        /// Commands shorter than MinLength or longer than MaxLength do not match.
        /// </summary>
        public int MinLength, MaxLength = int.MaxValue;
        /// <summary>Register writes a rule makes when it holds, as register index and new value.</summary>
        public (int Reg, uint Value)[] Sets = [];
        public Store[] Stores = [];
        /// <summary>A count and fixed records a rule copies into registers.</summary>
        public Record? StoreRecord;
        /// <summary>Register bits a rule raises and clears, as (register, command byte, mask register) triples.</summary>
        public (int Reg, int Byte, int Mask)[] Ors = [], AndNots = [];
        /// <summary>Command bytes a rule writes into a memory image.</summary>
        public MemoryWrite[] Writes = [];
        /// <summary>
        /// Copied from the rule's consume, and false when it is absent.
        /// </summary>
        public bool Consume;
        /// <summary>The index of the emit this rule triggers, or -1.</summary>
        public int Emit = -1;
        /// <summary>The image a command writes its report into, or -1.</summary>
        public int EmitMemory = -1;
        /// <summary>
        /// The report ID byte and total size, ID included, of the report an emitOutput rule writes
        /// from its image.
        /// </summary>
        public byte EmitReportId;
        public int EmitSize;
        /// <summary>The index of the decoder this rule's command goes through, or -1.</summary>
        public int Decode = -1;
        /// <summary>Whether the reply starts with the protocol's reply prefix.</summary>
        public bool UsePrefix = true;
        /// <summary>
        /// The rule's own status or the commands' DefaultStatus.
        /// </summary>
        public byte Status;
        /// <summary>
        /// Null for a rule that sends no answer.
        /// </summary>
        public Part[]? Reply;
        /// <summary>
        /// -1 when unset, so Largest then sizes the reply from its parts.
        /// </summary>
        public int ReplyLength = -1;
    }
    /// <summary>
    /// Reads Bytes command bytes from Byte into Reg in the given order. In, when non-null, lists
    /// the accepted values, and Nonzero marks a nonzero store.
    /// </summary>
    internal readonly record struct Store(int Reg, int Byte, int Bytes, bool BigEndian, uint[]? In, bool Nonzero);

    /// <summary>
    /// <c>storeRecord</c>, compiled: a count at <c>CountByte</c>, <c>DivideBy</c> of it, and <c>Size</c>-byte
    /// records from <c>At</c> that the command carries that many of, each checked by the record byte at
    /// <c>KeyOffset</c> equalling <c>KeyValue</c>, its fields stored as <see cref="Store"/> is.
    /// </summary>
    internal sealed record Record(int At, int Size, int CountByte, int DivideBy, int KeyOffset, byte KeyValue,
        (int Reg, int Offset, int Bytes, bool BigEndian)[] Fields);
    /// <summary>
    /// Either copies command bytes Lo to Hi to Address in image Memory, or uses Flags, the command
    /// bits a nonzero write reads.
    /// </summary>
    internal readonly record struct MemoryWrite(int Memory, NumberSource Address, int Lo, int Hi,
        (int Byte, int Bit)[]? Flags = null);

    /// <summary>An address or length a report carries, compiled to the command bytes it comes from.</summary>
    internal readonly record struct NumberSource(int Kind, int Offset, uint Value, int Max)
    {
        /// <summary>
        /// The values that Kind takes, fixing how Read and Largest find a number.
        /// </summary>
        public const int Fixed = 0, Byte = 1, Le16 = 2, Le32 = 3;
        /// <summary>
        /// A source past the end of the command reads 0, and bytes are combined little-endian. Le16
        /// at 2 of a command holding 0x34 0x12 there gives 0x1234, and a Max of 0x100 caps it to
        /// 0x100.
        /// </summary>
        public uint Read(ReadOnlySpan<byte> cmd)
        {
            uint v = Kind switch
            {
                Byte => Offset < cmd.Length ? (uint)cmd[Offset] : 0,
                Le16 => Offset + 2 <= cmd.Length ? (uint)(cmd[Offset] | cmd[Offset + 1] << 8) : 0,
                Le32 => Offset + 4 <= cmd.Length
                    ? (uint)(cmd[Offset] | cmd[Offset + 1] << 8 | cmd[Offset + 2] << 16 | cmd[Offset + 3] << 24)
                    : 0,
                _ => Value,
            };
            return Max >= 0 && v > (uint)Max ? (uint)Max : v;
        }

        /// <summary>
        /// The largest value Read can return. It is the source's natural ceiling (255, 65535, or
        /// int.MaxValue for Le32) unless Max is lower. A fixed value is capped by Max as well.
        /// </summary>
        public int Largest => Kind switch
        {
            Fixed => (int)Math.Min(Value, (uint)(Max >= 0 ? Max : int.MaxValue)),
            Byte => Max >= 0 ? Math.Min(Max, 255) : 255,
            Le16 => Max >= 0 ? Math.Min(Max, 65535) : 65535,
            _ => Max >= 0 ? Max : int.MaxValue,
        };
    }

    /// <summary>One compiled part of a reply.</summary>
    internal sealed class Part
    {
        public PartKind Kind;
        public byte[]? Bytes;
        /// <summary>
        /// Its meaning depends on Kind: a register, snapshot, counter, image or layout index.
        /// </summary>
        public int Index;
        /// <summary>
        /// Lo and Hi are an inclusive byte range. Max -1 means the echoed byte is not capped.
        /// </summary>
        public int Lo, Hi, Max = -1, Width = 1;
        public bool BigEndian;
        /// <summary>
        /// Set only for memory parts, compiled by Number.
        /// </summary>
        public NumberSource Address, Length;
        public int BitmapByte, BitmapSize;
        /// <summary>A bitmap part's entries: the bit that selects each, where it goes and its bytes.</summary>
        public (int Bit, int At, byte[] Value)[] BitmapSet = [];
        public string? ValueSource, Encoding;
        public int Add;
        public Condition? While;
        /// <summary>The part's length when the command does not set it, or -1 for a <c>memory</c> part whose
        /// length the command sets.</summary>
        public int FixedLength;
        /// <summary>What the part can reach even when the command leaves it out, so the device reserves enough room.</summary>
        public int LargestLength;
    }

    /// <summary>A memory image: its name, size, fill byte and the segments laid over the fill.</summary>
    internal sealed record MemoryImage(string Name, long Size, byte Fill,
        (uint At, byte[]? Hex, string? Value, string? Encoding, int Length, int Add)[] Segments);

    internal enum PartKind : byte
    {
        /// <summary>
        /// One kind per reply part, matching the keys Parts accepts, with Status standing for
        /// status: true.
        /// </summary>
        Hex, State, Snapshot, Echo, Register, Counter, Memory, Bitmap, Input, Value, Status,
    }
}
