using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PadForge.Common.Input.Twitch;

/// <summary>
/// AtMs counts from the start of the command. Down false is a release.
/// </summary>
internal readonly record struct ChatEvent(int AtMs, int Button, bool Down);

/// <summary>
/// The <c>!press</c> command language. Compiles text to a timeline of button transitions.
///
/// Grammar (tokens are separated by whitespace):
///   token  := name | "_"name | "-"name | name"+"name... | name time |
///             #time | "["tokens"]" time? | "[" tokens "]*" n
///   name   := a button, as resolved by the caller's lookup
///   time   := digits with optional decimal point followed by ms or s
///
/// A plain press goes down and comes up after 200 ms or the given time; "_" holds
/// without a release unless a time is given, "-" releases and, with a time, presses
/// again after at least 50 ms. A button pressed again does not go down until 50 ms
/// after its last release.
///
/// "+" inside a token is a chord: its actions start together and the step ends when
/// the longest one ends. "[ ]time" gives that time to every button inside; "[ ]*n"
/// repeats the contents n times, the count being 1 to 50. Groups nest up to 4 deep.
///
/// The whole command is capped at <see cref="MaxCommandMs"/> and <see cref="MaxSteps"/>
/// steps. Anything that does not parse is refused whole rather than part-played.
/// </summary>
internal static class ChatCommandParser
{
    public const int DefaultPressMs = 200;
    public const int MaxCommandMs = 10_000; // the whole command, groups included
    public const int MaxSteps = 50;
    public const int MaxNesting = 4;

    public const int MaxLength = 500;
    public const int ReleaseGapMs = 50;

    /// <summary>Caps group parses per command, repeats included, so nesting cannot multiply the work.</summary>
    public const int MaxGroupParses = 200;

    // A time token is a number with an optional decimal point and no separator.
    private static readonly Regex s_trailingTime = new(@"(\d+(?:\.\d+)?)(ms|s)$", RegexOptions.CultureInvariant);
    private static readonly Regex s_time = new(@"^(\d+(?:\.\d+)?)(ms|s)$", RegexOptions.CultureInvariant);
    private static readonly Regex s_repeat = new(@"^\*(\d+)$", RegexOptions.CultureInvariant);

    /// <returns>The steps, or null when nothing usable was found.</returns>
    public static IReadOnlyList<ChatStep>? Parse(string? text, Func<string, int> buttonFor)
        => Parse(text, buttonFor, out _);

    internal static IReadOnlyList<ChatStep>? Parse(string? text, Func<string, int> buttonFor, out int groups)
    {
        groups = 0;
        // Blank text, text over 500 characters and a missing lookup are refused before any
        // parsing.
        if (string.IsNullOrWhiteSpace(text) || text.Length > MaxLength || buttonFor is null)
            return null;

        try
        {
            var steps = new List<ChatStep>();
            ParseTokens(Tokenize(text.Trim()), null, steps, buttonFor, ref groups);
            if (steps.Count == 0)
                return null;

            // The events are discarded here. Only the end time is needed to hold the command to
            // MaxCommandMs.
            Timeline([.. steps], out int endMs);
            // Over 10,000 ms the whole command is refused, not cut short.
            return endMs > MaxCommandMs ? null : steps;
        }
        catch (Rejected)
        {
            return null;
        }
    }

    /// <summary>
    /// Folds the steps into press/release events. A delay step moves the clock;
    /// the actions of one step start together.
    /// </summary>
    /// <returns>The ordered events and the time the last button is released.</returns>
    public static List<ChatEvent> Timeline(IReadOnlyList<ChatStep> steps, out int endMs)
    {
        var events = new List<ChatEvent>();
        // The latest release per button; a new press waits the gap after it.
        var upAt = new Dictionary<int, int>();
        var clock = 0;

        foreach (var step in steps)
        {
            if (step.Actions.Length == 0)
            {
                clock += step.DelayMs;
                continue;
            }

            // One re-press gap for the step, not one per action.
            foreach (var action in step.Actions)
            {
                // The whole step moves forward so a chord stays together: with A released at 300,
                // "A+B" starts both at 350.
                if (action.Kind != ChatActionKind.Release && upAt.TryGetValue(action.Button, out int previous))
                    clock = Math.Max(clock, previous + ReleaseGapMs);
            }

            int stepEnd = clock;
            foreach (var action in step.Actions)
            {
                int duration = action.DurationMs;
                int end;
                if (action.Kind == ChatActionKind.Release)
                {
                    events.Add(new ChatEvent(clock, action.Button, false));
                    NoteUp(upAt, action.Button, clock);
                    end = clock;
                    // An untimed release gets no re-press, and the step ends at once.
                    if (duration >= 0)
                    {
                        // A re-press comes at least 50 ms after the release: "-A20ms" is down
                        // again at clock + 50, "-A80ms" at clock + 80.
                        end = clock + Math.Max(duration, ReleaseGapMs);
                        events.Add(new ChatEvent(end, action.Button, true));
                    }
                }
                else
                {
                    // Usually equal to clock after the gap loop above, but an earlier action in
                    // the same step can release this button: "-A+A" releases A at 0 and presses it
                    // again at 50.
                    int at = upAt.TryGetValue(action.Button, out int previous)
                        ? Math.Max(clock, previous + ReleaseGapMs)
                        : clock;
                    events.Add(new ChatEvent(at, action.Button, true));
                    end = at;
                    // An untimed hold stays down until the player clears every button at the
                    // command's end.
                    if (duration >= 0)
                    {
                        end = at + duration;
                        events.Add(new ChatEvent(end, action.Button, false));
                        NoteUp(upAt, action.Button, end);
                    }
                }
                // The step ends when its longest action ends, so "A1s+B" ends 1000 ms after it
                // starts.
                stepEnd = Math.Max(stepEnd, end);
            }
            clock = stepEnd;
        }

        endMs = clock;
        // Events are ordered by time; ties keep the order the text gave them.
        var sorted = new List<ChatEvent>(events.Count);
        var index = new int[events.Count];
        for (int i = 0; i < index.Length; i++) index[i] = i;
        // Array.Sort is not stable, so equal times fall back to the original index, and a release
        // and a press at the same millisecond keep their written order.
        Array.Sort(index, (x, y) => events[x].AtMs.CompareTo(events[y].AtMs) is int o and not 0 ? o : x.CompareTo(y));
        foreach (var i in index) sorted.Add(events[i]);
        return sorted;
    }

    private static void NoteUp(Dictionary<int, int> upAt, int button, int at)
    {
        // Keeps the latest release, so a shorter action later in the same step cannot pull a
        // button's gap earlier.
        if (!upAt.TryGetValue(button, out int current) || at > current)
            upAt[button] = at;
    }

    /// <param name="input">trimmed, nonempty</param>
    private static List<string> Tokenize(string input)
    {
        var tokens = new List<string>();
        var token = new StringBuilder();
        int depth = 0;
        foreach (char c in input)
        {
            if (c == '[')
            {
                // Whitespace inside brackets is kept so a whole group stays one token. A fifth '['
                // open at once is refused.
                if (++depth > MaxNesting) throw new Rejected();
                token.Append(c);
            }
            else if (c == ']')
            {
                // A ']' with no open '[' is refused here.
                if (--depth < 0) throw new Rejected();
                token.Append(c);
            }
            else if (char.IsWhiteSpace(c) && depth == 0)
            {
                if (token.Length > 0) { tokens.Add(token.ToString()); token.Clear(); }
            }
            else
            {
                token.Append(c);
            }
        }
        if (depth != 0) throw new Rejected();
        if (token.Length > 0) tokens.Add(token.ToString());
        return tokens;
    }

    private static void ParseTokens(List<string> tokens, int? groupMs, List<ChatStep> steps, Func<string, int> buttonFor, ref int groups)
    {
        foreach (var token in tokens)
        {
            if (token.StartsWith('[') && token.Contains(']'))
                ParseGroup(token, steps, buttonFor, ref groups);
            else
                Add(steps, ParseToken(token, groupMs, buttonFor));
        }
    }

    /// <summary>Repeated group contents count too, so a repeat cannot exceed the cap.</summary>
    private static void Add(List<ChatStep> steps, ChatStep? step)
    {
        if (step is null) return;
        // Checked before each add, across repeats and nesting, so "[A B]*30" is refused at its
        // 51st step.
        if (steps.Count >= MaxSteps) throw new Rejected();

        steps.Add(step);
    }

    /// <param name="token">starts with '['</param>
    private static void ParseGroup(string token, List<ChatStep> steps, Func<string, int> buttonFor, ref int groups)
    {
        // Counted once per call, so every repetition of a nested group counts again.
        if (++groups > MaxGroupParses) throw new Rejected();

        int close = ClosingBracket(token);
        if (close < 0) throw new Rejected();

        string contents = token[1..close];
        string suffix = token[(close + 1)..];
        var inner = Tokenize(contents);
        // "[]", or a group holding only spaces, is refused.
        if (inner.Count == 0) throw new Rejected();

        var repeat = s_repeat.Match(suffix);
        if (repeat.Success)
        {
            // "[A B]*2" plays the group twice.
            if (!int.TryParse(repeat.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int count)
                || count is <= 0 or > MaxSteps)
                throw new Rejected();

            // A repeat suffix rules out a time, so the repeated contents get no group time.
            for (int i = 0; i < count; i++)
                ParseTokens(inner, null, steps, buttonFor, ref groups);
            return;
        }

        int? groupMs = null;
        if (suffix.Length > 0)
        {
            int t = ParseTime(suffix);
            if (t < 0) throw new Rejected(); // trailing text that is not the held time
            groupMs = t;
        }
        // A time written on an action inside overrides the group time.
        ParseTokens(inner, groupMs, steps, buttonFor, ref groups);
    }

    /// <summary>Index of the ']' that closes the first '[', or -1.</summary>
    private static int ClosingBracket(string token)
    {
        int depth = 0;
        for (int i = 0; i < token.Length; i++)
        {
            if (token[i] == '[') depth++;
            if (token[i] == ']' && --depth == 0) return i;
        }
        return -1;
    }

    /// <summary>
    /// One word: "#time", "1+2", or a button with an optional "_"/"-" prefix and
    /// a time suffix. Null for an empty word.
    /// </summary>
    private static ChatStep? ParseToken(string token, int? groupMs, Func<string, int> buttonFor)
    {
        if (token.Length == 0) return null;

        if (token[0] == '#')
        {
            int ms = ParseTime(token[1..]);
            if (ms < 0) throw new Rejected();
            return new ChatStep { DelayMs = ms };
        }

        // Empty parts are kept, so "A++B" is refused rather than quietly read as "A+B".
        var parts = token.Split('+');
        var actions = new ChatAction[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i].Length == 0) throw new Rejected();
            actions[i] = ParseAction(parts[i], groupMs, buttonFor);
        }
        return new ChatStep { Actions = actions };
    }

    private static ChatAction ParseAction(string token, int? groupMs, Func<string, int> buttonFor)
    {
        var kind = ChatActionKind.Press;
        string name = token;
        if (name.StartsWith('_')) { kind = ChatActionKind.Hold; name = name[1..]; }
        else if (name.StartsWith('-')) { kind = ChatActionKind.Release; name = name[1..]; }
        if (name.Length == 0) throw new Rejected();

        int duration = -1;
        // The time is taken from the end of the word, so "A1.5s" is A for 1500 ms.
        var suffix = s_trailingTime.Match(name);
        if (suffix.Success)
        {
            duration = ParseTime(suffix.Value);
            if (duration < 0) throw new Rejected();
            name = name[..suffix.Index];
        }
        else if (groupMs is int group)
        {
            duration = group;
        }

        int button = buttonFor(ChatCommandRegistry.Normalize(name));
        // Below 1 means the lookup found no button. This also keeps events off slot 0, the
        // player's playing flag.
        if (button < 1) throw new Rejected();

        // Hold and Release keep -1 when untimed, which means no second event.
        if (kind == ChatActionKind.Press && duration < 0)
            duration = DefaultPressMs;

        return new ChatAction(button, kind, duration);
    }

    /// <returns>Milliseconds, or -1 when the text is not a valid time.</returns>
    private static int ParseTime(string value)
    {
        var m = s_time.Match(value ?? string.Empty);
        if (!m.Success) return -1;
        if (!double.TryParse(m.Groups[1].Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double number))
            return -1;

        double ms = m.Groups[2].Value == "s" ? number * 1000.0 : number;
        // The cap is checked before the cast so it cannot overflow. "1.5s" gives 1500, and
        // Math.Round takes halves to even, so "2.5ms" gives 2.
        return ms > MaxCommandMs ? -1 : (int)Math.Round(ms);
    }

    /// <summary>A malformed command that must be refused outright, not half-played.</summary>
    private sealed class Rejected : Exception;
}

internal sealed class ChatPlay
{
    public required string User { get; init; }
    public required string Login { get; init; }
    public bool Moderator { get; init; }
    public required string Text { get; init; }
    public required IReadOnlyList<ChatEvent> Events { get; init; }
    public required int EndMs { get; init; }
}

/// <summary>
/// Delivers one command at a time and never lets two mix their inputs. Accepted
/// commands play in order; between them every button is released for ~50 ms so a
/// held button does not register twice. Runs on its own thread, not inside the
/// emulation loop.
/// </summary>
internal sealed class ChatCommandPlayer : IDisposable
{
    public const int MaxWaiting = 20;

    private readonly object _lock = new();
    private readonly LinkedList<ChatPlay> _waiting = new();
    /// <summary>
    /// Slots 1 to 128 are buttons; slot 0 is the playing flag set in Run.
    /// </summary>
    private readonly bool[] _down = new bool[129]; // by WinMM button number
    private readonly AutoResetEvent _wake = new(false);
    private readonly Thread _thread;

    private ChatPlay? _current;
    private int _skips;
    private int _version;
    private volatile bool _disposed;
    // Join can time out; the handle must outlive the thread then.
    private bool _wakeClosed;

    /// <summary>How long the last gap between commands actually took.</summary>
    internal long LastGapMs { get; private set; }

    public ChatCommandPlayer()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "PadForge Twitch commands" };
        _thread.Start();
    }

    /// <summary>
    /// Increases when any of the state below changes, so a console can repaint when
    /// something changed rather than every frame.
    /// </summary>
    public int Version
    {
        get { lock (_lock) return _version; }
    }

    /// <summary>
    /// Everything readable below is read under the same lock the playback thread
    /// writes under, so a console never sees the queue, the current command and the
    /// buttons from two different moments of the playback.
    /// </summary>
    public bool IsPlaying
    {
        get { lock (_lock) return _current is not null; }
    }

    public (string User, string Text)? Current
    {
        get { lock (_lock) return _current is { } c ? (c.User, c.Text) : null; }
    }

    public int WaitingCount
    {
        get { lock (_lock) return _waiting.Count; }
    }

    /// <summary>The commands that will play after the current one, in order.</summary>
    public List<(string User, string Text)> NextWaiting(int max)
    {
        var result = new List<(string, string)>();
        lock (_lock)
        {
            foreach (var play in _waiting)
            {
                if (result.Count >= max) break;
                result.Add((play.User, play.Text));
            }
        }
        return result;
    }

    /// <summary>
    /// Down right now, by WinMM button number, for whoever is playing. The caller
    /// supplies the buffer, so reading this from a console paints does not allocate.
    /// </summary>
    public void CopyButtons(Span<bool> into)
    {
        lock (_lock)
        {
            int count = Math.Min(into.Length, _down.Length);
            for (int i = 0; i < count; i++) into[i] = _down[i];
        }
    }

    public void Enqueue(ChatPlay play)
    {
        if (play is null || _disposed) return;
        lock (_lock)
        {
            // Nothing is queued while chat control is paused.
            if (TwitchChatRuntime.Paused) return;

            _waiting.AddLast(play);
            // When the queue is full the oldest waiting command is dropped, not the new one.
            while (_waiting.Count > MaxWaiting)
                _waiting.RemoveFirst();

            _version++;
        }
        Wake();
    }

    /// <summary>
    /// Ends the running command. Skipping a command that already finished must do
    /// nothing, so the generation is checked rather than a flag that outlives it.
    /// </summary>
    public bool Skip(bool all)
    {
        bool any;
        lock (_lock)
        {
            any = _current is not null || (all && _waiting.Count > 0);
            // _skips is a generation, raised only when something is playing, so a skip with
            // nothing current cannot cut the next command short.
            if (_current is not null) _skips++;
            if (all) _waiting.Clear();
            _version++;
        }
        Wake();
        return any;
    }

    /// <summary>Keeps only the commands the predicate allows, on both the running one and the queue.</summary>
    public void KeepOnly(Func<ChatPlay, bool> mayPlay)
    {
        lock (_lock)
        {
            for (var node = _waiting.First; node is not null;)
            {
                var next = node.Next;
                if (!mayPlay(node.Value)) _waiting.Remove(node);
                node = next;
            }
            // Only the generation is raised. The running command ends at its next check.
            if (_current is not null && !mayPlay(_current))
                _skips++;
            _version++;
        }
        Wake();
    }

    private void Wake()
    {
        lock (_lock)
        {
            // Checked under the lock that Dispose closes the handle in, so no caller sets a
            // disposed handle.
            if (_wakeClosed) return;
            _wake.Set();
        }
    }

    public void ClearWaiting()
    {
        lock (_lock)
        {
            _waiting.Clear();
            _version++;
        }
    }

    private void Run()
    {
        var clock = Stopwatch.StartNew();
        while (!_disposed)
        {
            ChatPlay? play;
            int skips;
            lock (_lock)
            {
                play = _waiting.First?.Value;
                if (play is not null)
                {
                    _waiting.RemoveFirst();
                    _current = play;
                    // Slot 0 is no button, since parsed buttons are 1 or above. It marks that a
                    // command is playing and is cleared with the rest.
                    _down[0] = true;
                    _version++;
                }
                // Read under the same lock that sets _current, so any skip that counts this
                // command as current changes _skips after this copy and ends it.
                skips = _skips;
            }

            if (play is null)
            {
                // The timeout makes the loop recheck _disposed even without a wake.
                _wake.WaitOne(1000);
                continue;
            }

            long start = clock.ElapsedMilliseconds;
            bool skipped = false;
            foreach (var ev in play.Events)
            {
                if (!WaitUntil(clock, start + ev.AtMs, skips)) { skipped = true; break; }
                // The uint cast also sends negative numbers out of range. Such events are passed
                // over.
                if ((uint)ev.Button >= _down.Length) continue;
                lock (_lock) { _down[ev.Button] = ev.Down; _version++; }
            }
            // Waits to the command's end so a trailing delay still counts: "A #500ms" lasts 700
            // ms. This wait is left out when the generation has already moved.
            if (!skipped) WaitUntil(clock, start + play.EndMs, skips);

            lock (_lock) { Array.Clear(_down); _version++; }
            // Every button stays released for the gap before the next command.
            long gapStart = clock.ElapsedMilliseconds;
            // The gap ignores skips, so even a skipped command is followed by a full release. Only
            // disposal cuts it short.
            WaitOutGap(clock, gapStart + ChatCommandParser.ReleaseGapMs);
            LastGapMs = clock.ElapsedMilliseconds - gapStart;

            // Cleared only after the gap, so IsPlaying stays true until the next command may
            // begin.
            lock (_lock) { _current = null; _version++; }
        }
    }

    private void WaitOutGap(Stopwatch clock, long deadline)
    {
        while (!_disposed)
        {
            long left = deadline - clock.ElapsedMilliseconds;
            if (left <= 0) return;
            // left is at most the 50 ms gap here, so the cast fits.
            _wake.WaitOne((int)left);
        }
    }

    /// <summary>
    /// Waits out the deadline in short steps so a skip, which raises the generation,
    /// is seen promptly. A wake of the handle only means look again; the generation
    /// is the test.
    /// </summary>
    /// <returns>False when the generation moved on before the deadline.</returns>
    private bool WaitUntil(Stopwatch clock, long deadline, int skips)
    {
        while (!_disposed)
        {
            lock (_lock) { if (_skips != skips) return false; }

            long left = deadline - clock.ElapsedMilliseconds;
            if (left <= 0) return true;

            // No requeue: a skip already raised the generation before this wake and
            // was read above, so setting the event again only spins the next wait.
            _wake.WaitOne((int)Math.Min(left, 1000));
        }
        return false;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _wake.Set();
        // A wait in Run can last up to a second, so this can return false while the thread is
        // still alive.
        bool stopped = _thread.Join(50);
        lock (_lock)
        {
            Array.Clear(_down);
            _waiting.Clear();
            _current = null;
            // A thread still inside WaitOne can be woken a second later and then
            // touch the handle, so it is only closed when the thread has gone.
            if (stopped) { _wakeClosed = true; _wake.Dispose(); }
        }
    }
}
