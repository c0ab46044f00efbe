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

    /// <summary>The legacy session: the API has no session of its own.</summary>
    private sealed class Session : IMidiInputSession
    {
        public void Dispose()
        {
        }
    }
}
