using System;
using System.Threading;
using PadForge.ViewModels;

namespace PadForge.Common.Input;

/// <summary>
/// One Bluetooth DualShock 4's audio session. The pad's accessory status (read from its input
/// reports) and the slot's settings (<see cref="DeviceSlotConfigData.AudioOutputPath"/>,
/// <see cref="DeviceSlotConfigData.HeadphoneVolume"/>) pick the route, whose volumes go out in the
/// control report; while a headset microphone is plugged in the uplink is armed
/// (<see cref="Ds4BtAudio.BuildMicModeReport"/>) and its frames become 48 kHz mono PCM:
/// <see cref="Ds4BtAudio.ExtractMicFrames"/> → <see cref="Ds4MicStream"/> (16 kHz) →
/// <see cref="Upsampler3x"/>. The reports are read on the session's own thread.
/// </summary>
internal sealed class Ds4AudioSession : IDisposable
{
    public delegate void Pcm48kSink(ReadOnlySpan<short> mono48k);

    private readonly IHidReportChannel _channel;
    private readonly AudioOutputPath _path;
    private readonly int _headphonePercent;
    private readonly Pcm48kSink _sink;
    private readonly Ds4MicStream _mic = new();
    private readonly Upsampler3x _upsampler = new();
    private readonly short[] _out = new short[SbcDecoder.MaxSamplesPerChannel * 3];
    private Thread? _thread;
    private volatile bool _stop;
    private byte? _status;

    public Ds4AudioSession(IHidReportChannel channel, AudioOutputPath path, int headphonePercent, Pcm48kSink sink)
    {
        _channel = channel;
        _path = path;
        _headphonePercent = headphonePercent;
        _sink = sink;
    }

    /// <summary>The route in effect (1 stereo headphones, 2 headset, 3 both, 4 speaker); 0 until the pad's status is read.</summary>
    public int Route { get; private set; }

    /// <summary>Whether the microphone uplink is armed.</summary>
    public bool MicArmed { get; private set; }

    public void Start()
    {
        if (_thread != null) return;
        _thread = new Thread(Read) { IsBackground = true, Name = "PadForge.Ds4Audio" };
        _thread.Start();
    }

    private void Read()
    {
        var buffer = new byte[Math.Max(_channel.InputReportLength, Ds4BtAudio.MaxInputReportSize)];
        while (!_stop)
        {
            int got = _channel.ReadInput(buffer, 100);
            if (got < 0) break;
            if (got > 0) OnReport(buffer, got);
        }
    }

    /// <summary>
    /// One input report: a changed accessory status sets the route and arms or disarms the
    /// microphone; the microphone frames it carries go on as 48 kHz PCM.
    /// </summary>
    internal void OnReport(byte[] report, int got)
    {
        if (Ds4BtAudio.TryReadStatus(report, got, out byte status) && status != _status)
        {
            _status = status;
            bool headphones = (status & Ds4BtAudio.StatusHeadphones) != 0;
            bool microphone = (status & Ds4BtAudio.StatusMicrophone) != 0;
            Route = RouteOf(_path, headphones, microphone);
            var (headphone, speaker) = Ds4BtAudio.VolumesFor(Route, _headphonePercent);
            _channel.WriteOutput(Ds4BtAudio.BuildControlReport(
                microphone ? Ds4BtAudio.ModeMicrophone : Ds4BtAudio.ModeSpeaker, headphone, speaker, microphone));
            if (microphone != MicArmed)
            {
                MicArmed = microphone;
                if (microphone) _mic.Reset();
                _upsampler.Reset();
                _channel.WriteOutput(Ds4BtAudio.BuildMicModeReport(microphone));
            }
        }
        if (!MicArmed) return;
        Ds4BtAudio.ExtractMicFrames(report.AsSpan(0, got), got, (sequence, frame) =>
            _mic.Feed(sequence, frame, pcm => _sink(_out.AsSpan(0, _upsampler.Process(pcm, _out)))));
    }

    /// <summary>
    /// The route for the chosen output and what is plugged in: the speaker alone, both, or the
    /// headphones (a headset with a microphone is mono) while some are plugged in, else the speaker.
    /// </summary>
    internal static int RouteOf(AudioOutputPath path, bool headphones, bool microphone) => path switch
    {
        AudioOutputPath.Both => 3,
        AudioOutputPath.Headphones when microphone => 2,
        AudioOutputPath.Headphones when headphones => 1,
        _ => 4,
    };

    public void Dispose()
    {
        _stop = true;
        if (_thread != null && _thread != Thread.CurrentThread) _thread.Join(1000);
        if (MicArmed) _channel.WriteOutput(Ds4BtAudio.BuildMicModeReport(false));
        MicArmed = false;
        _channel.Dispose();
    }
}
