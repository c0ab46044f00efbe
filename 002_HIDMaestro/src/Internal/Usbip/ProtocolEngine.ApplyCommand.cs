namespace HIDMaestro.Internal.Usbip;

internal sealed partial class ProtocolEngine
{
    /// <summary>
    /// Logs the command, then runs the first rule that matches it: its register and memory
    /// effects, then its reply, built from the registers as the rule left them and queued
    /// under the overflow rule. Reports what changed: a queued reply, the input opening or
    /// closing, the halt condition starting to hold, and any register or memory write.
    /// </summary>
    private CommandResult ApplyCommand(ReadOnlySpan<byte> command, long timestamp)
    {
        lock (_sync)
        {
            // Every command is logged, matched or not.
            LogLocked(command, timestamp);
            var index = MatchLocked(command);
            if (index < 0)
            {
                return NoRule;
            }

            var rule = _p.Rules[index];
            var wasOpen = _inputOpen;
            var wasHalted = HaltedLocked();
            // The registers before the rule, to tell whether it changed any.
            Span<uint> before = stackalloc uint[_regs.Length];
            _regs.AsSpan().CopyTo(before);

            ApplyLocked(rule, command);

            var effect = Effect.None;
            if (rule.Reply is not null && EnqueueReplyLocked(rule, command))
            {
                effect |= Effect.Reply;
            }

            // The input-open condition follows the registers the rule wrote.
            _inputOpen = _p.InputWhile is null || _p.InputWhile.Holds(_regs);
            if (_inputOpen && !wasOpen)
            {
                // An InputOpened clock counts from this command.
                _inputOpenedAt = timestamp;
                effect |= Effect.InputOpened;
            }
            else if (!_inputOpen && wasOpen)
            {
                effect |= Effect.InputClosed;
            }

            if (!wasHalted && HaltedLocked())
            {
                effect |= Effect.Halted;
            }

            // A memory write changes the engine's state even when it writes the bytes already there.
            if (rule.Writes.Length > 0 || !before.SequenceEqual(_regs))
            {
                effect |= Effect.StateChanged;
            }

            return new CommandResult(effect, index, rule.Consume, rule.Emit, rule.Decode);
        }
    }
}
