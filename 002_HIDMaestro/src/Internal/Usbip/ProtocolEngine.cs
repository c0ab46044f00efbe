using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal.Usbip;

/// <summary>
/// Serves one device emulation from a compiled protocol. It holds the registers,
/// counters and memory images, the input-report queue with its pending replies, and
/// the control handoff: a command arrives as opaque bytes, the evaluator applies its
/// rules in order, and any that produce a reply leave that reply queued until the host
/// reads it, at which point input resumes.
/// </summary>
internal sealed partial class ProtocolEngine
{
    private readonly CompiledProtocol _p;
    private readonly CompiledModel _m;
    private readonly uint[] _regs;
    private readonly uint[] _counters;
    private readonly uint[] _counterMask;
    private readonly (uint At, byte[] Bytes)[][] _segments;   // by memory, top to bottom
    private readonly byte[][] _images;                        // null when no rule stores there
    // The pending replies. The ring's capacity is the protocol's declared one.
    private readonly byte[][] _replyBuf;
    private readonly int[] _replyLen;
    private int _replyHead, _replyCount, _headOffset;
    // The command log: the last device commands, each with when it arrived on the
    // stopwatch, to diagnose a session after the fact.
    // Bounded, overwriting the oldest. Copied out only on a diagnostic read.
    private readonly long[] _logTicks;
    private readonly byte[][] _logBuf;
    private readonly int[] _logLen;
    private int _logNext, _logCount;
    // One scratch state block, one built layout, under the engine's lock.
    private readonly byte[] _state;
    private readonly LayoutRunner? _runner; // null for hand-written engines (tests)
    private readonly byte[] _peek;
    // Per layout: the last bytes sent, and whether any have been (the change rule
    // needs to know nothing has been sent yet).
    private readonly byte[][] _lastSent;
    private readonly bool[] _sentOnce;
    private readonly uint[] _framesWritten; // per layout: counter slots its program writes
    // The input queue's own state; the orchestrator polls it, and the two share the
    // engine's lock.
    private bool _inputOpen;            // the while condition holds, whatever the halt condition says
    private long _inputOpenedAt;        // the stopwatch value when it last opened
    private readonly byte[] _report;    // the current input report
    private int _reportLength;
    // The bound programs of the rules' emits and of the live features, with their
    // scratch buffers.
    private readonly BoundProgram?[] _emits;
    private readonly byte[] _emitState;
    private readonly BoundProgram?[] _live;
    private readonly byte[] _built;
    private readonly byte[] _sampled;
    private int _sampledLength;
    private long _lastSetTicks;
    // PER-PORT STATE: the snapshots a reply reads, whether a port's snapshot has been
    // taken, and whether a port's controller is held this instant.
    private readonly byte[][] _snapshots;
    private readonly bool[] _snapshotTaken;
    private readonly bool[] _held;
    private uint _connectedMask;
    // The message being delivered to the host, across packets.
    private readonly byte[] _message;   // the report being delivered, across packets
    private int _messageLength, _messageOffset;
    // The source reads at the poll rate: reports the source produces between reads are
    // lost, and the host sees what the source has when it reads.
    private long _lastReportTicks;
    private int _hostPollMicros;
    private uint _reportsSent;
    private uint _resets;
    private Action? _registersChanged;
    private readonly object _sync = new();
    private readonly Dictionary<CompiledProtocol.Part, byte[]> _values = new();
    private long _clockOrigin = Stopwatch.GetTimestamp();

    // The initial register values are written and the empty report is in place before
    // the host's first read.
    public ProtocolEngine(CompiledProtocol protocol, string? serial = null, int index = 0, LayoutRunner? runner = null)
    {
        _p = protocol;
        _m = protocol.Model;
        _regs = GC.AllocateArray<uint>(Math.Max(1, _m.Registers.Names.Length), pinned: true);
        _counters = GC.AllocateArray<uint>(8, pinned: true);
        _counterMask = new uint[_m.CounterNames.Length];
        for (var counterIndex = 0; counterIndex < _counterMask.Length; counterIndex++)
        {
            // C# masks an int shift count to five bits, so 1 << 32 would be 1 and give a mask of
            // 0. A 32-bit counter takes all ones instead. An 8-bit counter gets (1 << 8) - 1 =
            // 0xFF.
            _counterMask[counterIndex] = (uint)(_m.CounterBits[counterIndex] == 32 ? -1 : (1 << _m.CounterBits[counterIndex]) - 1);
        }
        // A memory is materialised when any rule stores there; otherwise its segments
        // are read directly at the address, over the fill. Instances
        // draw fresh values per serial.
        var stored = new bool[protocol.Memories.Length];
        foreach (var rule in protocol.Rules)
        {
            foreach (var write in rule.Writes)
            {
                // Every memory that any rule writes gets a materialised image. ApplyLocked relies
                // on this when it indexes _images[write.Memory] without a null check.
                stored[write.Memory] = true;
            }
        }
        _segments = new (uint, byte[])[protocol.Memories.Length][];
        _images = new byte[protocol.Memories.Length][];
        for (var memoryIndex = 0; memoryIndex < protocol.Memories.Length; memoryIndex++)
        {
            var image = protocol.Memories[memoryIndex];
            var parsed = new (uint, byte[])[image.Segments.Length];
            for (var i = 0; i < parsed.Length; i++)
            {
                var s = image.Segments[i];
                // A segment without literal bytes is drawn from its value source, the serial and
                // the index. Two instances with different serials can therefore hold different
                // bytes at the same address.
                parsed[i] = (s.At, s.Hex ?? CompiledProtocol.ValueBytes(s.Value!, s.Encoding, s.Length, s.Add, serial, index));
            }
            _segments[memoryIndex] = parsed;
            if (!stored[memoryIndex])
            {
                continue;
            }

            var full = new byte[image.Size];
            Array.Fill(full, image.Fill);
            foreach (var (at, bytes) in parsed)
            {
                bytes.CopyTo(full, (int)at);
            }

            _images[memoryIndex] = full;
        }
        // Instances draw fresh values per serial: the reply template's
        // and any explicit reply parts'.
        Draw(protocol.ReplyPrefix);
        foreach (var rule in protocol.Rules)
        {
            Draw(rule.Reply);
        }
        // Every reply slot has the longest reply's length, at least one byte, so a reply is built
        // in place without allocating.
        var maxReplyLength = Math.Max(1, protocol.MaxReplyLength);
        _replyBuf = new byte[protocol.PendingReplies][];
        for (var i = 0; i < _replyBuf.Length; i++)
        {
            _replyBuf[i] = new byte[maxReplyLength];
        }
        _replyLen = new int[protocol.PendingReplies];
        _logTicks = new long[protocol.LogCapacity];
        _logBuf = new byte[protocol.LogCapacity][];
        _logLen = new int[protocol.LogCapacity];
        // The block has at least one byte even for a model without state, plus four more beyond
        // it.
        _state = GC.AllocateArray<byte>(Math.Max(1, _m.StateSize) + 3 + 1, pinned: true);
        _runner = runner;
        _emits = new BoundProgram?[_m.RuleEmits.Length];
        var maxEmit = 1;
        for (var i = 0; i < _emits.Length; i++)
        {
            if (_m.RuleEmits[i] is { } form)
            {
                _emits[i] = ProgramBinder.Bind(form.Program, runner is not null && !runner.Generated);
                maxEmit = Math.Max(maxEmit, form.Program.Spec.StateSize);
            }
        }

        _emitState = GC.AllocateArray<byte>(maxEmit + 3 + 1, pinned: true);
        _live = Array.ConvertAll(_m.LiveFeatures, Bind);
        _built = GC.AllocateArray<byte>(64, pinned: true);
        var peek = 1;
        foreach (var form in _m.Layouts)
        {
            peek = Math.Max(peek, form.Size);
        }

        // _peek is sized to the largest layout, so any layout can be built into it for Peek,
        // TickWouldSend or an Input reply part.
        _peek = GC.AllocateArray<byte>(peek, pinned: true);
        _lastSent = new byte[_m.Layouts.Length][];
        for (var i = 0; i < _lastSent.Length; i++)
        {
            _lastSent[i] = new byte[_m.Layouts[i].Size];
        }

        _sentOnce = new bool[_m.Layouts.Length];
        _framesWritten = new uint[_m.Layouts.Length];
        for (var i = 0; i < _framesWritten.Length; i++)
        {
            _framesWritten[i] = CountersWritten(_m.Layouts[i].Program.Spec.Ops);
        }

        // Math.Max(80, 257) is always 257, so the report, the sample and the message hold at least
        // 257 bytes. A protocol with a 512-byte report gets 512.
        var reportCapacity = Math.Max(protocol.ReportSize, Math.Max(80, 257));
        _report = new byte[reportCapacity];
        _sampled = new byte[reportCapacity];
        // The message buffer carries either an input report or a whole reply, so it takes the
        // larger of the two.
        _message = new byte[Math.Max(reportCapacity, protocol.MaxReplyLength)];
        var ports = protocol.Ports;
        // A protocol without ports gets empty per-port arrays and zero-length snapshots.
        var portCount = ports?.Count ?? 0;
        _held = new bool[portCount];
        _snapshotTaken = new bool[portCount];
        _snapshots = new byte[protocol.SnapshotNames.Length][];
        for (var i = 0; i < _snapshots.Length; i++)
        {
            _snapshots[i] = new byte[portCount * (ports?.Stride ?? 0)];
        }
        _hostPollMicros = protocol.DescriptorPollMicros;
        InitialRegistersLocked();
        WriteEmptyReport();

        void Draw(CompiledProtocol.Part[]? parts)
        {
            if (parts is null)
            {
                return;
            }

            foreach (var part in parts)
            {
                if (part.Kind == CompiledProtocol.PartKind.Value)
                {
                    _values[part] = CompiledProtocol.ValueBytes(part.ValueSource!, part.Encoding, part.Width, part.Add, serial, index);
                }
            }
        }

        BoundProgram Bind(ValidProgram program) =>
            ProgramBinder.Bind(program, runner is not null && !runner.Generated);
    }

    /// <summary>The protocol this engine serves (when it runs one).</summary>
    public CompiledProtocol? Protocol => _p;

    /// <summary>
    /// Invoked after a reset and after a command that changed engine state.
    /// </summary>
    internal Action? RegistersChanged
    {
        // The field is volatile because the callback is read and invoked outside the lock: after
        // Reset releases it, and after ApplyCommand returns.
        get => Volatile.Read(in _registersChanged);
        set => Volatile.Write(ref _registersChanged, value);
    }

    /// <summary>Registers, counters and the input-open condition return to their initial
    /// values; on a port reset, registers the protocol keeps across it stay.</summary>
    private void InitialRegistersLocked(bool portReset = false)
    {
        var table = _m.Registers;
        for (var i = 0; i < table.Initial.Length; i++)
        {
            // On a full reset every register takes its initial value.
            if (!portReset || !table.KeepOnPortReset[i])
            {
                _regs[i] = table.Initial[i];
            }
        }

        // Counters are cleared before the initial values are copied, so any slot beyond
        // CounterInitial's length starts at zero.
        Array.Clear(_counters);
        _m.CounterInitial.CopyTo(_counters, 0);
        // With no while condition, input is open from the start.
        _inputOpen = _p.InputWhile is null || _p.InputWhile.Holds(_regs);
    }

    /// <summary>The report the host reads before any report is set: zeros, the report id,
    /// and each port's status at its flags' defaults.</summary>
    private void WriteEmptyReport()
    {
        Array.Clear(_report);
        _reportLength = Math.Min(_p.ReportSize, _report.Length);
        if (_p.ReportId != 0)
        {
            _report[0] = _p.ReportId;
        }

        // A port reads at rest immediately, not only after the first report is set.
        var ports = _p.Ports;
        // A StatusByte below zero means the protocol declares no status byte.
        if (ports is { StatusByte: >= 0 })
        {
            Span<bool> flags = stackalloc bool[ports.Flags.Count];
            for (var i = 0; i < flags.Length; i++)
            {
                flags[i] = ports.FlagDefault(i);
            }

            // One status byte is computed once and written into every port's block.
            var rest = ports.Status(0, flags);
            for (var port = 0; port < ports.Count; port++)
            {
                _report[ports.BlockAt(port) + ports.StatusByte] = rest;
            }
        }

        // The sample equals the report, so the host's first read sees this empty report whichever
        // of the two it picks.
        _report.AsSpan(0, _reportLength).CopyTo(_sampled);
        _sampledLength = _reportLength;
    }

    /// <summary>Called when the port is replugged, and before the first packet.</summary>
    public void Reset() => Reset(portReset: false);

    /// <summary>As Reset, but registers the protocol keeps across a port reset keep
    /// their values.</summary>
    public void ResetPort() => Reset(portReset: true);

    private void Reset(bool portReset)
    {
        lock (_sync)
        {
            InitialRegistersLocked(portReset);
            Array.Clear(_sentOnce);
            // A reset drops every pending reply, including one partly read, and any part-delivered
            // message.
            _replyHead = _replyCount = _headOffset = 0;
            _messageLength = 0; _messageOffset = 0;
            // A _lastReportTicks of 0 lets the first read after a reset send a report without
            // waiting for a source poll. The _lastSetTicks of 0 below likewise turns off the
            // sampling filter until the next SetReport.
            _lastReportTicks = 0;
            _reportsSent = 0;
            // A port already holding a controller retakes its snapshots; the rest are cleared.
            for (var port = 0; port < _held.Length; port++)
            {
                if (_held[port])
                {
                    TakeSnapshots(port);
                }
                else
                {
                    ClearSnapshots(port);
                }
            }

            // The sample is made equal to the current report, so no older sample can be delivered
            // after the reset.
            _report.AsSpan(0, _reportLength).CopyTo(_sampled);
            _sampledLength = _reportLength;
            _lastSetTicks = 0;
            _clockOrigin = Stopwatch.GetTimestamp();
            // The clock restarts with the transport.
            _resets++;
        }

        // Invoked after the lock is released.
        RegistersChanged?.Invoke();
    }

    /// <summary>Port resets served: a diagnostic.</summary>
    public uint Resets { get { lock (_sync) { return _resets; } } }

    /// <summary>How many input reports the host has taken from the queue.</summary>
    public uint ReportsSent { get { lock (_sync) { return _reportsSent; } } }

    /// <summary>The halt condition, against the current registers.</summary>
    public bool IsHalted { get { lock (_sync) { return HaltedLocked(); } } }

    /// <summary>Whether a reply is waiting for the host.</summary>
    public bool HasReply { get { lock (_sync) { return _replyCount > 0; } } }

    /// <summary>True when a reply is waiting, read without the lock - one volatile
    /// compare on the common visit where nothing is waiting.</summary>
    public bool ReplyWaiting => Volatile.Read(in _replyCount) > 0;

    /// <summary>Whether a transfer enqueued now would be answered: not halted, and a
    /// reply or message is waiting or input is open.</summary>
    public bool CanSend
    {
        get
        {
            lock (_sync)
            {
                return !HaltedLocked() && (_replyCount > 0 || _messageLength > 0 || _inputOpen);
            }
        }
    }

    /// <summary>Whether a register is non-zero.</summary>
    public bool GetState(int index)
    {
        lock (_sync)
        {
            return _regs[index] != 0;
        }
    }

    /// <summary>
    /// One register's current value: reads go through the same lock the command
    /// handler writes under.
    /// </summary>
    public uint GetRegister(int index)
    {
        lock (_sync)
        {
            return _regs[index];
        }
    }

    /// <summary>
    /// The live register words, unlocked. The array is GC.AllocateArray pinned and
    /// never resized; the constructor sizes it to the register count.
    /// </summary>
    internal uint[] RegisterWords => _regs;

    /// <summary>
    /// One counter's current value, read under the engine's lock.
    /// </summary>
    public uint GetCounter(int index)
    {
        lock (_sync)
        {
            return _counters[index];
        }
    }

    /// <summary>
    /// Whether the input stream's while condition currently holds, and the clock origin's
    /// stopwatch timestamp. A stream gated off, or the protocol halted, is not open.
    /// </summary>
    public bool InputOpenSince(out long timestamp)
    {
        lock (_sync)
        {
            // The origin here is the same one the clock counters use.
            timestamp = _p.ClockOrigin is ClockOrigin.InputOpened ? _inputOpenedAt : _clockOrigin;
            return _inputOpen && !HaltedLocked();
        }
    }

    /// <summary>Microseconds between host polls. Locked: a write is seen by the next
    /// read.</summary>
    public int HostPollMicros { set { lock (_sync) { _hostPollMicros = value; } } get { lock (_sync) { return _hostPollMicros; } } }

    /// <summary>Whether the engine stopped. A halted protocol drops
    /// input.</summary>
    private bool HaltedLocked() =>
        _p.HaltWhile is not null && _p.HaltWhile.Holds(_regs);

    // The command log: bounded, overwriting the oldest.
    /// <summary>Stores in place and advances; the oldest is overwritten.</summary>
    private void LogLocked(ReadOnlySpan<byte> command, long timestamp)
    {
        var capacity = _logTicks.Length;
        if (capacity == 0)
        {
            return;
        }

        var slot = _logNext;
        // A missing slot, or one too small for this command, is replaced with a buffer of at least
        // 64 bytes. Slots only grow, so short commands reuse them.
        if (_logBuf[slot] is not { Length: var room } || room < command.Length)
        {
            _logBuf[slot] = new byte[Math.Max(64, command.Length)];
        }

        command.CopyTo(_logBuf[slot]);
        _logLen[slot] = command.Length;
        _logTicks[slot] = timestamp;
        _logNext = (slot + 1) % capacity;
        if (_logCount < capacity)
        {
            _logCount++;
        }
    }

    /// <summary>The recent commands, oldest first, each with its arrival timestamp.
    /// A diagnostic read, off the input path.</summary>
    public List<(long Ticks, byte[] Bytes)> SnapshotLog()
    {
        lock (_sync)
        {
            var capacity = _logTicks.Length;
            var entries = new List<(long Ticks, byte[] Bytes)>(_logCount);
            for (var i = 0; i < _logCount; i++)
            {
                // The oldest entry sits _logCount slots behind _logNext, and adding the capacity
                // keeps the value non-negative before the modulus. With capacity 4, _logNext 1 and
                // four entries, the slots read are 1, 2, 3, 0. With capacity 0 the count stays 0
                // and the loop never runs.
                var slot = (_logNext - _logCount + i + capacity) % capacity;
                entries.Add((_logTicks[slot], _logBuf[slot].AsSpan(0, _logLen[slot]).ToArray()));
            }

            return entries;
        }
    }

    /// <summary>
    /// Applies one command from the host: returns the effect and leaves any reply in
    /// the engine's queue.
    /// </summary>
    public Effect HandlePacket(ReadOnlySpan<byte> packet) =>
        HandleCommand(packet, Stopwatch.GetTimestamp()).Effect;

    /// <summary>
    /// The same matching and effects, with the timestamp the command log stamps, and the
    /// full result of the command.
    /// </summary>
    public CommandResult HandleCommand(ReadOnlySpan<byte> command, long timestamp)
    {
        if (DeviceOrchestrator.DiagEnabled)
        {
            // The hex string is built only when diagnostics are on.
            DeviceOrchestrator.LogDiag("protocol command " + _p.ProfileId + ": " + Convert.ToHexString(command));
        }

        var result = ApplyCommand(command, timestamp);
        // Invoked after ApplyCommand returns.
        if ((result.Effect & Effect.StateChanged) != 0)
        {
            RegistersChanged?.Invoke();
        }

        return result;
    }

    /// <summary>The first rule, in declaration order, that matches the command, or -1.</summary>
    public int Match(ReadOnlySpan<byte> command)
    {
        lock (_sync)
        {
            return MatchLocked(command);
        }
    }

    private int MatchLocked(ReadOnlySpan<byte> command)
    {
        var rules = _p.Rules;
        for (var i = 0; i < rules.Length; i++)
        {
            var rule = rules[i];
            // Rules are tried in declaration order, and the first whose length window and masked
            // bytes fit wins. A later rule matching the same bytes never runs.
            if (command.Length < rule.MinLength || command.Length > rule.MaxLength)
            {
                continue;
            }

            var end = rule.At + rule.Match.Length;
            // The match bytes must lie inside the command even when the length window allows a
            // shorter one.
            if (command.Length < end)
            {
                continue;
            }

            var hit = true;
            for (var j = 0; j < rule.Match.Length && hit; j++)
            {
                // Each byte is masked before the compare: mask 0xF0 with match 0x20 accepts 0x20
                // through 0x2F.
                hit = (command[rule.At + j] & rule.MatchMask[j]) == rule.Match[j];
            }

            if (hit)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>Applies one matched rule: sets, stores, the record store, ors, and-nots,
    /// then the memory writes.</summary>
    private void ApplyLocked(CompiledProtocol.Rule rule, ReadOnlySpan<byte> cmd)
    {
        // Sets in declaration order, then stores.
        foreach (var (reg, to) in rule.Sets)
        {
            _regs[reg] = to;
        }

        // Stores come after sets, so a store to the same register overrides its set, but only when
        // the store applies. A value outside its In list leaves the set value in place.
        foreach (var store in rule.Stores)
        {
            var value = ReadValue(cmd, store.Byte, store.Bytes, store.BigEndian);
            // Nonzero folds the value to 0 or 1, and the In list is then not consulted.
            if (store.Nonzero)
            {
                value = (uint)(value != 0 ? 1 : 0);
            }
            else if (store.In is not null && Array.IndexOf(store.In, value) < 0)
            {
                continue;
            }

            _regs[store.Reg] = value & _m.Registers.WidthMask(store.Reg);
        }

        // The record store: every record carrying the key value at KeyOffset
        // refills its fields.
        var record = rule.StoreRecord;
        if (record is not null)
        {
            // Records are counted from the command: a count byte of 12 with DivideBy 4 gives three
            // records. A record that would run past the command's end ends the loop. When several
            // records carry the key, the last one's fields stand.
            var count = cmd[record.CountByte] / record.DivideBy;
            for (var i = 0; i < count; i++)
            {
                var start = record.At + i * record.Size;
                if (start + record.Size > cmd.Length)
                {
                    break;
                }

                if (cmd[start + record.KeyOffset] != record.KeyValue)
                {
                    continue;
                }

                foreach (var (reg, offset, bytes, big) in record.Fields)
                {
                    _regs[reg] = ReadValue(cmd, start + offset, bytes, big) & _m.Registers.WidthMask(reg);
                }
            }
        }

        // The or store: the command byte masked by the mask register, the result
        // masked by the slot's width.
        foreach (var (reg, from, maskReg) in rule.Ors)
        {
            // Example: with command byte 0xFF, mask register 0x0F and an 8-bit slot, bits 0 to 3
            // are set and the rest keep their values.
            _regs[reg] |= cmd[from] & _regs[maskReg] & _m.Registers.WidthMask(reg);
        }

        foreach (var (reg, from, maskReg) in rule.AndNots)
        {
            // This clears the bits set in both the command byte and the mask register. It only
            // clears, so no width mask is needed.
            _regs[reg] &= ~(cmd[from] & _regs[maskReg]);
        }

        // Writes, each through the memory's own modulus, and each
        // a straight byte copy or a flags fold.
        foreach (var write in rule.Writes)
        {
            // Never null here, because the constructor materialises every memory a rule writes.
            var store = _images[write.Memory];
            var address = write.Address.Read(cmd);
            if (write.Flags is { } flags)
            {
                // Each non-zero command byte at its offset sets its bit. With offsets 3 and 4 on
                // bits 0 and 2, and bytes 5 and 0, the fold stores 0x01.
                var folded = 0;
                foreach (var (offset, bit) in flags)
                {
                    if (cmd[offset] != 0)
                    {
                        folded |= 1 << bit;
                    }
                }

                store[(int)(address % (uint)store.Length)] = (byte)folded;
                continue;
            }

            // This copies bytes Lo through Hi inclusive, Hi - Lo + 1 of them, wrapping at the
            // image's end. In a 256-byte image, three bytes at address 255 land at 255, 0 and 1.
            for (var i = 0; i <= write.Hi - write.Lo; i++)
            {
                store[(int)(((uint)((int)address + i)) % (uint)store.Length)] = cmd[write.Lo + i];
            }
        }
    }

    // Little-endian is the default: shift each byte up and OR it in.
    private static uint ReadValue(ReadOnlySpan<byte> cmd, int at, int bytes, bool bigEndian)
    {
        uint value = 0;
        for (var i = 0; i < bytes; i++)
        {
            var b = cmd[at + i];
            // Bytes 0x34 0x12 read as 0x1234 little-endian and as 0x3412 big-endian.
            value = bigEndian ? (value << 8) | b : value | ((uint)b << (8 * i));
        }

        return value;
    }

    /// <summary>Queues one reply under the protocol's overflow rule. False if the reply
    /// was dropped.</summary>
    private bool EnqueueReplyLocked(CompiledProtocol.Rule rule, ReadOnlySpan<byte> cmd)
    {
        if (_replyCount >= _p.PendingReplies)
        {
            switch (_p.Overflow)
            {
                case ReplyOverflow.DropNewest:
                    return false;
                // The guarded case must stay ahead of the unguarded DropOldestUnstarted case.
                // Under that rule a head reply already partly read is never discarded, so the new
                // reply is dropped instead.
                case ReplyOverflow.DropOldestUnstarted when _headOffset > 0:
                    return false;
                case ReplyOverflow.DropOldestUnstarted:
                // DropOldest discards the head even when it is partly read, and the host's
                // remaining bytes of it are lost.
                case ReplyOverflow.DropOldest:
                    _replyHead = (_replyHead + 1) % _replyBuf.Length;
                    _replyCount--;
                    _headOffset = 0;
                    break;
            }
        }

        // The new reply goes to the slot after the last queued one.
        var slot = (_replyHead + _replyCount) % _replyBuf.Length;
        _replyLen[slot] = BuildReplyLocked(rule, cmd, _replyBuf[slot]);
        _replyCount++;
        return true;
    }

    /// <summary>Builds one rule's reply into dst: the protocol-wide reply
    /// prefix, then the rule's parts in order, over zeros out to the declared length.</summary>
    private int BuildReplyLocked(CompiledProtocol.Rule rule, ReadOnlySpan<byte> cmd, byte[] dst)
    {
        var at = 0;
        if (rule.UsePrefix && _p.ReplyPrefix is not null)
        {
            foreach (var part in _p.ReplyPrefix)
            {
                at = WritePartLocked(part, rule, cmd, dst, at);
            }
        }

        foreach (var part in rule.Reply)
        {
            at = WritePartLocked(part, rule, cmd, dst, at);
        }

        // Padding to ReplyLength only extends. A reply whose parts run longer keeps its full
        // length.
        if (rule.ReplyLength > at)
        {
            dst.AsSpan(at, rule.ReplyLength - at).Clear();
            at = rule.ReplyLength;
        }

        return at;
    }

    /// <summary>One reply part. A part whose while condition does not hold writes
    /// nothing and leaves the zeros in place.</summary>
    private int WritePartLocked(CompiledProtocol.Part part, CompiledProtocol.Rule rule,
        ReadOnlySpan<byte> cmd, byte[] dst, int at)
    {
        // A part's length is either fixed or read from the command. The part spans that length
        // even when it writes nothing, so later parts keep their positions.
        var length = part.FixedLength >= 0 ? (uint)part.FixedLength : part.Length.Read(cmd);
        var span = dst.AsSpan(at, (int)length);
        // The span is cleared first, so zeros remain wherever a part writes nothing: all of a
        // gated part, the gaps of a Snapshot with untaken ports, the unset ports of a Bitmap, and
        // all but the first byte of a State.
        span.Clear();
        if (part.While is not null && !part.While.Holds(_regs))
        {
            return at + (int)length;
        }

        switch (part.Kind)
        {
            case CompiledProtocol.PartKind.Hex:
                part.Bytes.CopyTo(span);
                break;

            case CompiledProtocol.PartKind.State:
                span[0] = _regs[part.Index] != 0 ? (byte)1 : (byte)0;
                break;

            case CompiledProtocol.PartKind.Snapshot:
            {
                // Each port's snapshot of the byte range, in port order, over the gaps of
                // ports whose snapshot was not taken.
                var map = _p.Ports!;
                var width = part.Hi - part.Lo + 1;
                for (var port = 0; port < map.Count; port++)
                {
                    if (_snapshotTaken[port])
                    {
                        _snapshots[part.Index].AsSpan(port * map.Stride + part.Lo, width)
                            .CopyTo(span.Slice(port * width));
                    }
                }

                break;
            }

            case CompiledProtocol.PartKind.Echo:
                cmd.Slice(part.Lo, (int)length).CopyTo(span);
                // Only the first echoed byte is clamped to Max, and a negative Max turns the clamp
                // off.
                if (part.Max >= 0 && span[0] > part.Max)
                {
                    span[0] = (byte)part.Max;
                }

                break;

            case CompiledProtocol.PartKind.Register:
                WriteNumber(span, _regs[part.Index], part.BigEndian);
                break;

            case CompiledProtocol.PartKind.Counter:
            {
                // The reply carries the value before the increment: an 8-bit counter at 255
                // replies 255 and then reads 0. A Frame counter therefore advances both on builds
                // and on each reply that reads it.
                WriteNumber(span, _counters[part.Index], part.BigEndian);
                switch (_m.CounterOn[part.Index])
                {
                    case CounterEvent.Frame or CounterEvent.Read:
                        _counters[part.Index] = (_counters[part.Index] + 1) & _counterMask[part.Index];
                        break;
                }

                break;
            }

            case CompiledProtocol.PartKind.Memory:
                ReadMemoryLocked(part.Index, part.Address.Read(cmd), span);
                break;

            case CompiledProtocol.PartKind.Bitmap:
            {
                // One command byte selects the ports: each set port writes its constant at
                // its offset, the rest write nothing.
                var flags = part.BitmapByte < cmd.Length ? cmd[part.BitmapByte] : 0;
                foreach (var (port, offset, constant) in part.BitmapSet)
                {
                    if ((flags & (1 << port)) != 0)
                    {
                        constant.CopyTo(span.Slice(offset));
                    }
                }

                break;
            }

            case CompiledProtocol.PartKind.Input:
                if (_runner is not null)
                {
                    // Built into _peek without counting, so reading an input part never advances a
                    // build counter. Without a runner the part stays zeros.
                    BuildLayoutLocked(part.Index, _peek, false);
                    _peek.AsSpan(part.Lo, (int)length).CopyTo(span);
                }

                break;

            case CompiledProtocol.PartKind.Value:
                _values[part].CopyTo(span);
                break;

            case CompiledProtocol.PartKind.Status:
                span[0] = rule.Status;
                break;
        }

        return at + (int)length;
    }

    private static void WriteNumber(Span<byte> dst, uint v, bool bigEndian)
    {
        for (var i = 0; i < dst.Length; i++)
        {
            // With two bytes, 0x1234 is written as 34 12 little-endian and as 12 34 big-endian.
            dst[i] = (byte)(v >> (8 * (bigEndian ? dst.Length - 1 - i : i)));
        }
    }

    public void ReadMemory(int memory, uint address, Span<byte> dst)
    {
        lock (_sync)
        {
            ReadMemoryLocked(memory, address, dst);
        }
    }

    private void ReadMemoryLocked(int memory, uint address, Span<byte> dst)
    {
        var image = _p.Memories[memory];
        var materialised = _images[memory];
        if (materialised is not null)
        {
            for (var i = 0; i < dst.Length; i++)
            {
                // Addresses wrap at the memory's size, as writes do.
                dst[i] = materialised[(int)(((uint)((int)address + i)) % (uint)image.Size)];
            }

            return;
        }

        var segments = _segments[memory];
        for (var i = 0; i < dst.Length; i++)
        {
            var at = (uint)((int)address + i) % (uint)image.Size;
            var value = image.Fill;
            // Without an image, each byte is looked up in the segments and the first segment
            // covering the address wins. An address that no segment covers reads as the fill.
            foreach (var (segmentAt, bytes) in segments)
            {
                if (at < segmentAt || at - segmentAt >= bytes.Length)
                {
                    continue;
                }

                value = bytes[(int)(at - segmentAt)];
                break;
            }

            dst[i] = value;
        }
    }

    /// <summary>
    /// Hand the host one pending reply: the rest of the current reply,
    /// up to the asked byte count, and the whole of it once read. -1 if nothing is
    /// pending.
    /// </summary>
    public int TakeReply(int capacity, Span<byte> dst)
    {
        lock (_sync)
        {
            if (_replyCount == 0)
            {
                return -1;
            }

            var replyLength = _replyLen[_replyHead];
            var remaining = replyLength - _headOffset;
            // A negative capacity copies nothing and returns 0, not -1. A reply is dequeued only
            // once its last byte has been taken, and a zero-length reply is dequeued on the first
            // call, which returns 0.
            var copy = Math.Min(Math.Max(0, capacity), remaining);
            _replyBuf[_replyHead].AsSpan(_headOffset, copy).CopyTo(dst);
            _headOffset += copy;
            if (_headOffset >= replyLength)
            {
                _replyHead = (_replyHead + 1) % _replyBuf.Length;
                _replyCount--;
                _headOffset = 0;
            }

            return copy;
        }
    }

    /// <summary>
    /// Installs one state block from outside. A no-op for any other size than the
    /// model's state size.
    /// </summary>
    public void SetStateBlock(ReadOnlySpan<byte> block)
    {
        if (block.Length != _m.StateSize)
        {
            return;
        }

        lock (_sync) { block.CopyTo(_state); }
    }

    /// <summary>
    /// An emit's bytes: either the report id followed by the rule's memory, or the
    /// emit's program run over the issuing command.
    /// </summary>
    public unsafe int BuildEmit(int emit, ReadOnlySpan<byte> command, Span<byte> dst)
    {
        var rule = _p.Rules[emit];
        if (rule.EmitMemory >= 0)
        {
            // The report id, then the memory's bytes right after it.
            lock (_sync)
            {
                // The memory path writes EmitSize bytes: the id, then EmitSize - 1 bytes from
                // address 0.
                dst[0] = rule.EmitReportId;
                ReadMemoryLocked(rule.EmitMemory, 0, dst.Slice(1, rule.EmitSize - 1));
            }

            return rule.EmitSize;
        }

        var form = _emits[emit]!;
        var stateSize = form.Program.Spec.StateSize;
        var built = form.Program.Spec.Size;
        lock (_sync)
        {
            // The state block is the command, cut to the program's state size.
            _emitState.AsSpan().Clear();
            var cap = command.Slice(0, Math.Min(command.Length, stateSize));
            cap.CopyTo(_emitState);
            UpdateClockCountersLocked();
            fixed (byte* st = _emitState)
            fixed (byte* b = _built)
            fixed (uint* regs = _regs, ctrs = _counters)
            {
                form.Run(st, b, regs, ctrs);
            }

            // Copied out inside the lock because _built is scratch shared with the live features.
            _built.AsSpan(0, built).CopyTo(dst);
        }

        return built;
    }

    /// <summary>
    /// One feature report read: runs the live feature program for the report id against
    /// the current registers and returns its size, or -1 when the id has none. Under the
    /// engine's own lock.
    /// </summary>
    public int BuildLiveFeature(byte reportId, Span<byte> dst)
    {
        lock (_sync)
        {
            return LiveFeatureLocked(reportId, dst);
        }
    }

    private unsafe int LiveFeatureLocked(byte reportId, Span<byte> dst)
    {
        var which = Array.IndexOf(_m.LiveFeatureIds, reportId);
        if (which < 0)
        {
            return -1;
        }

        var form = _live[which]!;
        var size = form.Program.Spec.Size;
        UpdateClockCountersLocked();
        fixed (byte* st = _state)
        fixed (byte* b = _built)
        fixed (uint* regs = _regs, ctrs = _counters)
        {
            form.Run(st, b, regs, ctrs);
        }

        // The copy is cut to dst but the full size is returned, so a result above dst.Length shows
        // truncation.
        _built.AsSpan(0, Math.Min(size, dst.Length)).CopyTo(dst);
        return size;
    }

    /// <summary>
    /// Installs the host's state block (when it has the model's state size), builds the
    /// selected layout on the submit occasion, and optionally builds a live feature.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public int Submit<TSet>(ref TSet set, ReadOnlySpan<byte> block, Span<byte> dst, int featureId, Span<byte> feature, out int featureLength) where TSet : struct, IReportSet
    {
        int built;
        lock (_sync)
        {
            // The whole single-writer cycle closes inside the lock.
            if (block.Length == _m.StateSize)
            {
                block.CopyTo(_state);
            }

            built = BuildLocked(ref set, dst, SendRule.Submit, commit: true, out _);
            // Built under the same lock as the layout, so the feature sees the same registers and
            // state block.
            featureLength = featureId >= 0 ? LiveFeatureLocked((byte)featureId, feature) : -1;
        }

        return built;
    }

    /// <summary>
    /// The current state block. Diagnostic.
    /// </summary>
    public byte[] CopyStateBlock()
    {
        lock (_sync)
        {
            // Only StateSize bytes are copied, without the padding beyond them.
            return _state.AsSpan(0, _m.StateSize).ToArray();
        }
    }

    /// <summary>
    /// The index of the selected layout, -1 if none is selected now. Locked: registers read.
    /// </summary>
    public int SelectedLayout
    {
        get { lock (_sync) { return SelectLocked(); } }
    }

    /// <summary>
    /// The first layout in order whose while holds, or -1 if none.
    /// </summary>
    private int SelectLocked()
    {
        var layouts = _m.Layouts;
        for (var i = 0; i < layouts.Length; i++)
        {
            if (layouts[i].While is null || layouts[i].While.Holds(_regs))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// One built report for the clock occasion, or 0 when nothing is due.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public int BuildNext<TSet>(ref TSet set, Span<byte> dst) where TSet : struct, IReportSet
    {
        int built;
        lock (_sync) { built = BuildLocked(ref set, dst, SendRule.Clock, commit: true, out _); }
        return built;
    }

    /// <summary>As BuildNext, reporting the selected layout (-1 when none) through out.</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public int BuildNext<TSet>(ref TSet set, Span<byte> dst, out int layout) where TSet : struct, IReportSet
    {
        lock (_sync) { return BuildLocked(ref set, dst, SendRule.Clock, commit: true, out layout); }
    }

    /// <summary>
    /// Whether the next clock build would produce a report, without committing anything.
    /// </summary>
    public bool TickWouldSend<TSet>(ref TSet set) where TSet : struct, IReportSet
    {
        lock (_sync)
        {
            return BuildLocked(ref set, _peek, SendRule.Clock, commit: false, out _) > 0;
        }
    }

    /// <summary>
    /// The submit occasion: the selected layout built from the fresh registers.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public int BuildOnSubmit<TSet>(ref TSet set, Span<byte> dst) where TSet : struct, IReportSet
    {
        int built;
        lock (_sync) { built = BuildLocked(ref set, dst, SendRule.Submit, commit: true, out _); }
        return built;
    }

    /// <summary>
    /// Whether the selected layout's occasion is the submit event.
    /// </summary>
    public bool SendsOnSubmit
    {
        // When no layout is selected, this reads as false.
        get { lock (_sync) { var s = SelectLocked(); return s >= 0 && _m.Layouts[s].Send == SendRule.Submit; } }
    }

    // One occasion's single writer. The selected layout's send rule decides the build;
    // a declined occasion returns 0 and records nothing.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private unsafe int BuildLocked<TSet>(ref TSet set, Span<byte> dst, SendRule occasion, bool commit, out int layout) where TSet : struct, IReportSet
    {
        layout = SelectLocked();
        if (layout < 0)
        {
            return 0;
        }

        var form = _m.Layouts[layout];
        var rule = form.Send;
        // A Submit layout builds only on the submit occasion, and every other layout builds only
        // on the other occasions.
        if (rule == SendRule.Submit ? occasion != SendRule.Submit : occasion == SendRule.Submit)
        {
            return 0;
        }

        // A peek of a layout that is not sent on change builds nothing and writes
        // nothing; it only reports the size.
        if (!commit && rule != SendRule.Change)
        {
            return form.Size;
        }

        UpdateClockCountersLocked();
        // dst must hold at least the layout's size, because the program writes through the
        // pointer.
        fixed (byte* s = &dst.GetPinnableReference())
        fixed (byte* block = _state)
        fixed (uint* regs = _regs, ctrs = _counters)
        {
            set.Run(layout, block, s, regs, ctrs);
        }

        var size = form.Size;
        if (rule == SendRule.Change)
        {
            var packed = dst.Slice(0, size);
            // The first build after a reset is always sent, since Reset clears _sentOnce. After
            // that, an identical build returns 0. A peek compares but records nothing.
            if (_sentOnce[layout] && packed.SequenceEqual(_lastSent[layout]))
            {
                return 0;
            }

            if (commit)
            {
                // The next change compare runs against what this build produced.
                packed.CopyTo(_lastSent[layout]);
                _sentOnce[layout] = true;
            }
        }

        // Counters advance only on a committed build, and a build declined as unchanged has
        // already returned.
        if (commit)
        {
            CountLocked(layout);
        }

        return size;
    }

    /// <summary>
    /// Builds a layout for reading right now; produces bytes only, nothing is counted.
    /// </summary>
    public int Peek(byte reportId, Span<byte> dst)
    {
        lock (_sync)
        {
            // Routing by ReportId, selecting by while: the first layout with the id whose
            // while holds, else the first layout with the id.
            var argument = -1;
            var whileMatch = -1;
            var layouts = _m.Layouts;
            for (var i = 0; i < layouts.Length && argument < 0; i++)
            {
                if (layouts[i].ReportId == reportId)
                {
                    if (whileMatch < 0)
                    {
                        whileMatch = i;
                    }

                    if (layouts[i].While is null || layouts[i].While.Holds(_regs))
                    {
                        argument = i;
                    }
                }
            }

            if (argument < 0)
            {
                argument = whileMatch;
            }

            if (argument < 0)
            {
                // No id match: fall back to the selected layout.
                argument = SelectLocked();
            }

            if (argument < 0 || _runner is null)
            {
                return 0; // read-only op: zeros
            }

            // Peek never counts, so reading a layout this way leaves every counter but the clock
            // ones as it was.
            BuildLayoutLocked(argument, _peek, false);
            var size = layouts[argument].Size;
            _peek.AsSpan(0, size).CopyTo(dst);
            return size;
        }
    }

    // Runs a layout's program over the state block into a pinned buffer, then counts
    // when asked. count=false for the read-only peek. Lock held.
    private unsafe void BuildLayoutLocked(int layout, byte[] pinnedDst, bool count)
    {
        UpdateClockCountersLocked();
        fixed (byte* dst = pinnedDst)
        fixed (byte* block = _state)
        fixed (uint* regs = _regs, ctrs = _counters)
        {
            _runner!.Run(layout, block, dst, regs, ctrs);
        }

        if (count)
        {
            CountLocked(layout);
        }
    }

    // The counters' events: event 0 counts every build, a Frame slot counts the builds of
    // layouts whose program writes it.
    private void CountLocked(int layout)
    {
        var frames = _framesWritten[layout];
        for (var i = 0; i < _counterMask.Length; i++)
        {
            if ((byte)_m.CounterOn[i] == 0
                || (_m.CounterOn[i] == CounterEvent.Frame && (frames & (1u << i)) != 0))
            {
                _counters[i] = (_counters[i] + 1) & _counterMask[i];
            }
        }
    }

    /// <summary>
    /// The counter slots a layout program writes, walking nested when ops recursively.
    /// </summary>
    private static uint CountersWritten(Op[] ops)
    {
        uint mask = 0;
        foreach (var op in ops)
        {
            switch (op)
            {
                case CounterOp counter:
                    // Only CounterOp, directly or nested in a WhenOp, marks a slot; each slot is
                    // one bit of the mask.
                    mask |= 1u << counter.Slot;
                    break;
                case WhenOp nested:
                    mask |= CountersWritten(nested.Ops);
                    break;
            }
        }

        return mask;
    }

    // Clock counters: the elapsed time since the clock origin on the stopwatch, divided
    // by the counter's period. An InputOpened origin counts from the stream's last
    // opening instead. Called under the engine lock.
    private void UpdateClockCountersLocked()
    {
        for (var i = 0; i < _counterMask.Length; i++)
        {
            if (_m.CounterOn[i] != CounterEvent.Clock)
            {
                continue;
            }

            var origin = _p.ClockOrigin is ClockOrigin.InputOpened ? _inputOpenedAt : _clockOrigin;
            // Example: a period of 1000 µs and 2.5 s elapsed give 2500, which an 8-bit counter
            // holds as 2500 & 0xFF = 196. A negative elapsed time reads as 0.
            var micros = (Stopwatch.GetTimestamp() - origin) * 1_000_000.0 / Stopwatch.Frequency;
            _counters[i] = (uint)((ulong)Math.Max(0, micros / _m.CounterPeriodUs[i]) & _counterMask[i]);
        }
    }

    /// <summary>
    /// A new input report from the source. `nowTicks` stamps the arrival for the source
    /// poll filter: when a source poll fell since the previous report, that previous
    /// report becomes the sampled one.
    /// </summary>
    public void SetReport(ReadOnlySpan<byte> report, long nowTicks, long clockOriginTicks)
    {
        lock (_sync)
        {
            // The source sampled the previous report before this one arrived.
            if (_p.SourcePollMs > 0 && _lastSetTicks != 0
                && SourcePolledBetweenLocked(_lastSetTicks, nowTicks, clockOriginTicks))
            {
                _report.AsSpan(0, _reportLength).CopyTo(_sampled);
                _sampledLength = _reportLength;
            }

            _lastSetTicks = nowTicks;
            // A report longer than the buffer is cut to its capacity.
            var length = Math.Min(report.Length, _report.Length);
            report.Slice(0, length).CopyTo(_report);
            _reportLength = length;
            // The per-port activity flags of the report, where the protocol declares a
            // port status byte: a port taking hold snapshots its range, a releasing port
            // clears them.
            var ports = _p.Ports;
            // BlockAt(Count) is where a block after the last port would start, so the report must
            // cover every port's block. A shorter report, or one with another report id, leaves
            // the hold flags, the snapshots and the connected mask as they were.
            if (ports is null || ports.StatusByte < 0 || length < ports.BlockAt(ports.Count))
            {
                return;
            }

            if (_p.ReportId != 0 && report[0] != _p.ReportId)
            {
                // Only a report with the protocol's own report id updates the flags.
                return;
            }

            uint connected = 0;
            for (var port = 0; port < ports.Count; port++)
            {
                    var held = ports.HoldsController(_report[ports.BlockAt(port) + ports.StatusByte]);
                if (held)
                {
                    connected |= 1u << port;
                }

                // Snapshots are taken only on a port's rising edge and cleared only on its falling
                // edge. While a port stays held, its snapshot keeps the bytes from the report that
                // first showed it held.
                if (held && !_held[port])
                {
                    TakeSnapshots(port);
                }
                else if (!held && _held[port])
                {
                    ClearSnapshots(port);
                }

                _held[port] = held;
            }

            _connectedMask = connected;
        }
    }

    private void TakeSnapshots(int port)
    {
        var map = _p.Ports!;
        for (var s = 0; s < _snapshots.Length; s++)
        {
            // Every snapshot set receives the same bytes at the moment of hold.
            _report.AsSpan(map.BlockAt(port), map.Stride)
                .CopyTo(_snapshots[s].AsSpan(port * map.Stride));
        }

        _snapshotTaken[port] = true;
    }

    private void ClearSnapshots(int port)
    {
        var map = _p.Ports!;
        for (var s = 0; s < _snapshots.Length; s++)
        {
            _snapshots[s].AsSpan(port * map.Stride, map.Stride).Clear();
        }

        _snapshotTaken[port] = false;
    }

    /// <summary>
    /// The current input report, for diagnostics: copied out under the
    /// engine's own lock, never returned raw.
    /// </summary>
    public byte[] CopyReport()
    {
        lock (_sync)
        {
            return _report.AsSpan(0, _reportLength).ToArray();
        }
    }

    /// <summary>
    /// The current input report into the caller's buffer under the engine's lock;
    /// returns its length.
    /// </summary>
    public int CopyReport(Span<byte> dst)
    {
        lock (_sync)
        {
            _report.AsSpan(0, _reportLength).CopyTo(dst);
            return _reportLength;
        }
    }

    /// <summary>The report buffer's allocated length, read without the lock
    /// (allocated once in the constructor, never resized).</summary>
    public int ReportCapacity => _report.Length;

    /// <summary>
    /// Fills the host's read from the engine's current state: a pending
    /// reply ahead of input reports, subject to the input-open condition and the
    /// source poll rate. Returns the result; Nak means no data waiting.
    /// </summary>
    public PollResult Poll(long pollTicks, long clockOriginTicks, Span<byte> room, out int written, out bool shortPacket)
    {
        written = 0;
        shortPacket = false;
        lock (_sync)
        {
            // Halt is checked before everything else, so a halted engine answers Nak even with a
            // reply waiting or a message part-delivered. The message resumes where it stopped once
            // the halt condition stops holding.
            if (HaltedLocked())
            {
                return PollResult.Nak;
            }

            // A message already in progress is finished before any new reply or report is taken,
            // and a waiting reply always goes ahead of input.
            if (_messageLength == 0)
            {
                if (_replyCount > 0)
                {
                    // The whole reply moves into the message buffer and leaves the queue at once,
                    // and the packets then come from _message.
                    var length = _replyLen[_replyHead];
                    _replyBuf[_replyHead].AsSpan(0, length).CopyTo(_message);
                    _messageLength = length;
                    _replyHead = (_replyHead + 1) % _replyBuf.Length;
                    _replyCount--;
                }
                else if (_inputOpen && HasNewsLocked(pollTicks, clockOriginTicks))
                {
                    // The host reads the current report when the source has polled since it
                    // was set; otherwise it reads the report the source sampled before.
                    var fresh = (_p.SourcePollMs <= 0 || _lastSetTicks == 0
                        || SourcePolledBetweenLocked(_lastSetTicks, pollTicks, clockOriginTicks))
                        ? _report.AsSpan(0, _reportLength)
                        : _sampled.AsSpan(0, _sampledLength);
                    fresh.CopyTo(_message);
                    _messageLength = fresh.Length;
                    // This read's time becomes the mark HasNewsLocked measures from, so the next
                    // report waits until a source poll boundary passes after it.
                    _lastReportTicks = pollTicks;
                    _reportsSent++;
                }
                else
                {
                    return PollResult.Nak;
                }

                _messageOffset = 0;
            }

            // The message goes out in packets of at most InputPacketSize bytes. With 64, a
            // 100-byte message goes as 64 then 36, and the 36 is a short packet. A 128-byte
            // message goes as two full packets with nothing after them. An empty reply goes as one
            // zero-length short packet.
            var take = Math.Min(_p.InputPacketSize, _messageLength - _messageOffset);
            var chunk = _message.AsSpan(_messageOffset, take);
            _messageOffset += take;
            if (_messageOffset >= _messageLength)
            {
                _messageLength = 0;
                _messageOffset = 0;
            }

            // The offset has already advanced, so on Babble this chunk counts as taken and the
            // next poll carries on after it. A message that ends with this chunk is cleared as
            // well.
            if (take > room.Length)
            {
                return PollResult.Babble;
            }

            chunk.CopyTo(room);
            written = take;
            shortPacket = take < _p.InputPacketSize;
            return PollResult.Packet;
        }
    }

    // Whether the source polled since the last delivered report: so while source reads
    // fall more than a poll interval apart the host always sees something new.
    private bool HasNewsLocked(long pollTicks, long clockOriginTicks) =>
        _p.SourcePollMs <= 0 || _lastReportTicks == 0
        || SourcePolledBetweenLocked(_lastReportTicks, pollTicks, clockOriginTicks);

    private bool SourcePolledBetweenLocked(long fromTicks, long toTicks, long clockOriginTicks)
    {
        // The poll rate per connected-port mask, with the protocol's overall rate as the
        // fallback.
        var pollMs = _p.SourcePollMs;
        // A rule applies only when its mask equals the whole connected mask, and the first such
        // rule wins. The mask is the one the last qualifying SetReport recorded.
        foreach (var (connected, ms) in _p.SourcePollRules)
        {
            if (connected == _connectedMask)
            {
                pollMs = ms;
                break;
            }
        }

        // Poll boundaries are whole periods counted from the clock origin; a boundary
        // lies between the two times when their period counts differ.
        var periodTicks = Stopwatch.Frequency / 1000.0 * pollMs;
        var fromBoundary = (long)Math.Floor((fromTicks - clockOriginTicks) / periodTicks);
        return (long)Math.Floor((toTicks - clockOriginTicks) / periodTicks) > fromBoundary;
    }

    /// <summary>
    /// What the engine did with the host's read. Nak means nothing to send, Packet is one
    /// wire packet, and Babble answers what would overflow the host's buffer.
    /// </summary>
    public enum PollResult
    {
        Nak,
        Packet,
        Babble,
    }

    /// <summary>What a command did to the device.</summary>
    [Flags]
    public enum Effect
    {
        None = 0,
        Reply = 1 << 0,
        InputOpened = 1 << 1,
        Halted = 1 << 2,
        StateChanged = 1 << 3,
        InputClosed = 1 << 4,
    }

    /// <summary>
    /// A command's outcome for the wire layer: the effects applied, the rule matched,
    /// whether the bytes were consumed, the emit, and the command decoder.
    /// </summary>
    public readonly record struct CommandResult(Effect Effect, int Rule, bool Consume, int Emit, int Decoder);

    private static readonly CommandResult NoRule =
        new(Effect.None, -1, Consume: false, -1, -1);
}
