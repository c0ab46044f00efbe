using System.Globalization;
using System.Runtime.InteropServices;

namespace PadForge.Common.Input;

/// <summary>
/// The classic Windows MIDI API (winmm): the input devices by index and name, and the output
/// devices the MIDI slots open by name. Its session holds nothing on the system until a device is
/// opened, so creating one never blocks.
/// </summary>
internal sealed class MidiBackendLegacy : IMidiBackend
{
    /// <summary>The prefix of a legacy device id; the rest is the winmm device index.</summary>
    internal const string IdPrefix = "winmm:";

    private const int MMSYSERR_NOERROR = 0;
    private const int MAXPNAMELEN = 32;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct MIDIINCAPS
    {
        public ushort wMid;
        public ushort wPid;
        public uint vDriverVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXPNAMELEN)]
        public string szPname;
        public uint dwSupport;
    }

    [DllImport("winmm.dll")]
    private static extern uint midiInGetNumDevs();

    [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
    private static extern int midiInGetDevCaps(nuint deviceId, out MIDIINCAPS caps, uint size);

    public IMidiInputSession CreateInputSession(string name) => new Session();

    public List<(string DeviceId, string Name)> EnumerateNormalEndpoints()
    {
        var endpoints = new List<(string DeviceId, string Name)>();
        uint count = midiInGetNumDevs();
        for (uint i = 0; i < count; i++)
        {
            if (midiInGetDevCaps(i, out MIDIINCAPS caps, (uint)Marshal.SizeOf<MIDIINCAPS>()) != MMSYSERR_NOERROR)
                continue;
            endpoints.Add((IdPrefix + i.ToString(CultureInfo.InvariantCulture), caps.szPname ?? string.Empty));
        }

        return endpoints;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct MIDIOUTCAPS
    {
        public ushort wMid;
        public ushort wPid;
        public uint vDriverVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXPNAMELEN)]
        public string szPname;
        public ushort wTechnology;
        public ushort wVoices;
        public ushort wNotes;
        public ushort wChannelMask;
        public uint dwSupport;
    }

    [DllImport("winmm.dll")]
    private static extern uint midiOutGetNumDevs();

    [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
    private static extern int midiOutGetDevCaps(nuint deviceId, out MIDIOUTCAPS caps, uint size);

    [DllImport("winmm.dll")]
    private static extern int midiOutOpen(out nint handle, uint deviceId, nint callback, nint instance, uint flags);

    [DllImport("winmm.dll")]
    private static extern int midiOutShortMsg(nint handle, uint message);

    [DllImport("winmm.dll")]
    private static extern int midiOutClose(nint handle);

    /// <summary>Opens the first output device with the name; its messages go out as winmm short messages.</summary>
    public IMidiOutputPort? OpenOutput(string name)
    {
        uint count = midiOutGetNumDevs();
        for (uint i = 0; i < count; i++)
        {
            if (midiOutGetDevCaps(i, out MIDIOUTCAPS caps, (uint)Marshal.SizeOf<MIDIOUTCAPS>()) != MMSYSERR_NOERROR
                || !string.Equals(caps.szPname, name, StringComparison.OrdinalIgnoreCase))
                continue;
            int result = midiOutOpen(out nint handle, i, 0, 0, 0);
            if (result != MMSYSERR_NOERROR)
                throw new InvalidOperationException($"winmm error {result} opening \"{name}\"");
            return new OutputPort(handle);
        }
        return null;
    }

    private sealed class OutputPort(nint handle) : IMidiOutputPort
    {
        private nint _handle = handle;

        // The packet word's status, data 1 and data 2 bytes, lowest first, as winmm packs them.
        public void Send(uint word)
        {
            if (_handle != 0)
                midiOutShortMsg(_handle, ((word >> 16) & 0xFF) | (word & 0x7F00) | ((word & 0x7F) << 16));
        }

        public void Dispose()
        {
            if (_handle != 0) midiOutClose(_handle);
            _handle = 0;
        }
    }

    private const uint CALLBACK_FUNCTION = 0x30000, MIM_DATA = 0x3C3;

    private delegate void MidiInProc(nint handle, uint message, nint instance, nint param1, nint param2);

    [DllImport("winmm.dll")]
    private static extern int midiInOpen(out nint handle, uint deviceId, MidiInProc callback, nint instance, uint flags);

    [DllImport("winmm.dll")]
    private static extern int midiInStart(nint handle);

    [DllImport("winmm.dll")]
    private static extern int midiInStop(nint handle);

    [DllImport("winmm.dll")]
    private static extern int midiInReset(nint handle);

    [DllImport("winmm.dll")]
    private static extern int midiInClose(nint handle);

    /// <summary>
    /// The packet word of a winmm short message (status, data 1 and data 2 bytes, lowest first); 0 for
    /// what is no channel-voice message (running data, system messages).
    /// </summary>
    internal static uint WordOf(uint shortMessage)
    {
        uint status = shortMessage & 0xFF;
        if (status is < 0x80 or >= 0xF0) return 0;
        return MidiUmp.Midi1Word((Midi1Status)(status >> 4), (int)(status & 0xF), (int)(shortMessage >> 8), (int)(shortMessage >> 16));
    }

    /// <summary>
    /// The legacy session: the API has no session of its own, so it only keeps the input devices it
    /// opened, and closes them when it is disposed.
    /// </summary>
    private sealed class Session : IMidiInputSession
    {
        private readonly List<InputPort> _open = new();

        /// <summary>Opens the winmm input device whose index the id carries (<see cref="IdPrefix"/>) and starts it.</summary>
        public IMidiInputConnection? OpenEndpoint(string deviceId, Action<uint> received)
        {
            if (deviceId == null || !deviceId.StartsWith(IdPrefix, StringComparison.Ordinal)
                || !uint.TryParse(deviceId.AsSpan(IdPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out uint index))
                return null;
            var port = new InputPort(this, received);
            if (midiInOpen(out nint handle, index, port.Callback, 0, CALLBACK_FUNCTION) != MMSYSERR_NOERROR)
                return null;
            port.Handle = handle;
            lock (_open) _open.Add(port);
            midiInStart(handle);
            return port;
        }

        internal void Forget(InputPort port)
        {
            lock (_open) _open.Remove(port);
        }

        public void Dispose()
        {
            InputPort[] open;
            lock (_open) open = _open.ToArray();
            foreach (var port in open) port.Disconnect();
        }
    }

    /// <summary>An open winmm input device; its callback (kept alive here) hands each message on.</summary>
    private sealed class InputPort : IMidiInputConnection
    {
        private readonly Session _session;
        private readonly Action<uint> _received;

        public InputPort(Session session, Action<uint> received)
        {
            _session = session;
            _received = received;
            Callback = OnMessage;
        }

        public MidiInProc Callback { get; }
        public nint Handle { get; set; }

        private void OnMessage(nint handle, uint message, nint instance, nint param1, nint param2)
        {
            if (message == MIM_DATA && WordOf((uint)param1) is var word and not 0) _received(word);
        }

        public void Disconnect()
        {
            nint handle = Handle;
            Handle = 0;
            if (handle == 0) return;
            midiInStop(handle);
            midiInReset(handle);
            midiInClose(handle);
            _session.Forget(this);
        }
    }
}
