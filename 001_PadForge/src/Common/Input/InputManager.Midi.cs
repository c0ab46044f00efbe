using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.ViewModels;

namespace PadForge.Common.Input;

// MIDI slots: the slot's "Midi…" rows drive notes, controllers and the pitch bend on the output
// port its config picks, on the first channel.
public sealed partial class InputManager
{
    /// <summary>A MIDI slot's row targets: "MidiNote{n}" holds note n while its row is down.</summary>
    public const string MidiNotePrefix = "MidiNote";

    /// <summary>"MidiCc{n}" sets controller n from its row's 0..1 travel (0..127).</summary>
    public const string MidiCcPrefix = "MidiCc";

    /// <summary>"MidiPitchBend" bends up, its "Neg" row down.</summary>
    public const string MidiPitchBendTarget = "MidiPitchBend";

    private const int MidiBendCenter = 8192;

    /// <summary>
    /// A MIDI slot's rows as its pad page lists them: the controllers and the pitch bend a MIDI
    /// input reads (<see cref="MidiInputDevice.CcAxes"/>), then the 128 notes.
    /// </summary>
    internal static readonly string[] MidiTargets = Enumerable.Range(0, MidiInputDevice.CcAxes).Select(cc => MidiCcPrefix + cc)
        .Append(MidiPitchBendTarget).Concat(Enumerable.Range(0, 128).Select(note => MidiNotePrefix + note)).ToArray();

    /// <summary>What a MIDI slot holds between polls: its open port and what it last sent.</summary>
    private sealed class MidiRuntime : IDisposable
    {
        public string PortName = "";
        public IMidiOutputPort? Port;
        public readonly HashSet<int> NotesOn = new();
        public readonly Dictionary<int, int> Controllers = new();
        public int Bend = MidiBendCenter;

        public void Send(Midi1Status status, int data1, int data2) =>
            Port?.Send(MidiUmp.Midi1Word(status, 0, data1, data2));

        /// <summary>Releases the notes still held, then closes the port.</summary>
        public void Dispose()
        {
            foreach (int note in NotesOn) Send(Midi1Status.NoteOff, note, 0);
            NotesOn.Clear();
            Port?.Dispose();
            Port = null;
        }
    }

    private readonly MidiRuntime?[] _midi = new MidiRuntime?[SettingsManager.MaxSlots];

    /// <summary>A MIDI slot's config (its pad's), or null; the input service hands in the pads'.</summary>
    internal Func<int, MidiSlotConfigData?>? MidiConfigOf { get; set; }

    /// <summary>
    /// Opens the port the slot's config picks, again when the pick changed. A slot with no port
    /// picked, or whose port is missing or does not open, counts as failed until the pick changes.
    /// </summary>
    private MidiRuntime EnsureMidi(int slot)
    {
        var config = MidiConfigOf?.Invoke(slot);
        string portName = config?.PortName ?? "";
        var rt = _midi[slot];
        if (rt != null && rt.PortName == portName)
            return rt;
        DestroyMidi(slot);
        rt = _midi[slot] = new MidiRuntime { PortName = portName };
        string? failure = portName.Length == 0 ? "no port is picked" : null;
        try
        {
            if (failure == null && MidiVirtualController.IsAvailable())
                rt.Port = MidiVirtualController.Backend?.OpenOutput(portName);
            failure ??= rt.Port == null ? $"no output port \"{portName}\"" : null;
        }
        catch (InvalidOperationException ex)
        {
            failure = ex.Message;
        }
        if (failure != null)
            SdlDiagLog.WriteLine($"MIDI slot {slot + 1}: {failure}");
        _slots[slot].ConnectFailureLogged = failure != null;
        return rt;
    }

    private void DestroyMidi(int slot)
    {
        var rt = _midi[slot];
        if (rt == null) return;
        _midi[slot] = null;
        rt.Dispose();
    }

    /// <summary>
    /// Sends what changed of a MIDI slot's rows on its layer in effect: a note on (velocity 127)
    /// or off for each "MidiNote{n}" row, a control change for each "MidiCc{n}" row, and the
    /// pitch bend (centre 8192) for the "MidiPitchBend" rows.
    /// </summary>
    private void SubmitMidi(int slot)
    {
        var rt = EnsureMidi(slot);
        if (rt.Port == null) return;
        var set = SettingsManager.SlotMappingSets[slot] ?? new MappingSet();
        var ctx = new ReadContext(this, SlotDevices(slot));
        string layer = _slots[slot].ActiveLayer;
        var seen = new HashSet<string>();
        bool bend = false;
        foreach (var row in set.Rows)
        {
            if (row?.Target is not { } target || !seen.Add(target)) continue;
            if (MidiNumber(target, MidiNotePrefix) is int note)
            {
                bool down = Digital(set, layer, target, ctx);
                if (down ? rt.NotesOn.Add(note) : rt.NotesOn.Remove(note))
                    rt.Send(down ? Midi1Status.NoteOn : Midi1Status.NoteOff, note, down ? 127 : 0);
            }
            else if (MidiNumber(target, MidiCcPrefix) is int cc)
            {
                int value = (int)Math.Round(Trigger(set, layer, target, ctx) * 127);
                if (!rt.Controllers.TryGetValue(cc, out int sent) || sent != value)
                    rt.Send(Midi1Status.ControlChange, cc, rt.Controllers[cc] = value);
            }
            else bend |= target.StartsWith(MidiPitchBendTarget, StringComparison.Ordinal);
        }
        if (!bend) return;
        int position = Math.Clamp((int)Math.Round(MidiBendCenter + StickAxis(set, layer, MidiPitchBendTarget, ctx) * MidiBendCenter), 0, 16383);
        if (position == rt.Bend) return;
        rt.Bend = position;
        rt.Send(Midi1Status.PitchBend, position & 0x7F, position >> 7);
    }

    /// <summary>The note or controller number (0..127) a target names after its prefix, or null.</summary>
    private static int? MidiNumber(string target, string prefix) =>
        target.StartsWith(prefix, StringComparison.Ordinal)
        && int.TryParse(target.AsSpan(prefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out int n) && n <= 127 ? n : null;
}
