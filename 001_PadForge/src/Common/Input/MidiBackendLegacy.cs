using System.Globalization;
using System.Runtime.InteropServices;

namespace PadForge.Common.Input;

/// <summary>
/// The classic Windows MIDI API (winmm): the input devices by index and name. Its session holds
/// nothing on the system until a device is opened, so creating one never blocks.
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

    /// <summary>The legacy session: the API has no session of its own.</summary>
    private sealed class Session : IMidiInputSession
    {
        public void Dispose()
        {
        }
    }
}
