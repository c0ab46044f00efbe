/*
 * Checks the SBC decoder and the DS4 Bluetooth audio path built on it. Fixed reference frames must
 * decode to within four counts of known PCM. Signals encoded with Ds4SbcEncoder and decoded again
 * must keep a signal-to-error ratio above 40 dB once the filter-bank delay is allowed for, and
 * damaged or short input must be refused. The microphone tests use mSBC frames.
 * Ds4BtAudio.ExtractMicFrames takes them out of CRC-checked input reports and hands each with its
 * sequence number to Ds4MicStream.Feed, which passes decoded PCM to a callback. Ds4AudioSession
 * reacts to status reports by writing control reports to a recording channel.
 */
using PadForge.Common.Input;
using PadForge.ViewModels;

namespace PadForge.Tests;

public class SbcDecoderTests
{
    /// <summary>The first three frames of a reference mSBC encoding of 8000·sin(440 Hz) + 3000·sin(3100 Hz) at 16 kHz.</summary>
    private static readonly byte[] KnownMsbc =
    [
        0xAD, 0x00, 0x00, 0xB4, 0xC7, 0xAB, 0x88, 0x67, 0x7D, 0x77, 0x6D, 0x5F, 0x5D, 0xDB, 0x58, 0x57, 0x76, 0xD6, 0x26,
        0x1E, 0x31, 0xB6, 0x46, 0x24, 0xB9, 0x22, 0xCB, 0x96, 0x15, 0x36, 0xD4, 0x06, 0xAD, 0xB5, 0x69, 0x34, 0x6D, 0x7C,
        0x72, 0x5B, 0x5B, 0x92, 0x66, 0xD4, 0x87, 0x19, 0xB5, 0x1D, 0x29, 0x6D, 0x6D, 0x6C, 0xDB, 0x5F, 0x15, 0xB6, 0xD4,
        0xAD, 0x00, 0x00, 0x89, 0xC1, 0xAB, 0x00, 0x00, 0x73, 0x28, 0x85, 0x80, 0xD6, 0x46, 0x75, 0xE0, 0x54, 0x6F, 0xBE,
        0x6F, 0xDB, 0xCB, 0x92, 0xEB, 0x8B, 0x2B, 0x5C, 0x41, 0x4C, 0x29, 0x1E, 0xAC, 0x32, 0xAB, 0xFB, 0x14, 0x37, 0x60,
        0xAA, 0x89, 0xA0, 0x5D, 0x75, 0xA1, 0x3D, 0x1B, 0x17, 0xE7, 0x9A, 0x98, 0xF5, 0xD4, 0xFA, 0x33, 0x8E, 0xCF, 0x40,
        0xAD, 0x00, 0x00, 0x89, 0xC1, 0xAB, 0x00, 0x00, 0x0D, 0x92, 0x6E, 0xA7, 0x03, 0x53, 0x7F, 0xC9, 0x33, 0x4E, 0x49,
        0xAE, 0xA1, 0x0A, 0x15, 0xB9, 0x10, 0x42, 0x21, 0x6D, 0xE1, 0x91, 0x9F, 0x87, 0x55, 0x1B, 0x46, 0x6B, 0xF6, 0xC2,
        0x14, 0xBA, 0xE8, 0xC8, 0xD7, 0x13, 0xF1, 0x4A, 0x47, 0xA1, 0xAC, 0xAA, 0xC4, 0x05, 0x0D, 0xD3, 0x40, 0xA2, 0x68,
    ];

    /// <summary>The reference decoding of those frames: every 8th sample of frames 2 and 3.</summary>
    private static readonly short[] KnownPcmEvery8th =
    [
        9195, -3238, -4962, -5574, 9395, 2465, -3593, -7815, 2467, 8971, -1468, -5284, -6166, 9540, 2940,
        -2024, -9021, 2479, 8110, 322, -5633, -6665, 8789, 3399, -719, -10079, 2269, 7085, 2229, -6003,
    ];

    /// <summary>
    /// Matches the first row of the round-trip theory: frequency index 0 (16 kHz in the microphone
    /// tests), 15 blocks, mono, loudness allocation, 8 subbands, bitpool 26, with the mSBC flag
    /// set.
    /// </summary>
    private static readonly SbcFrameInfo Msbc = new(0, 15, SbcChannelMode.Mono, false, 8, 26, true);

    /// <summary>
    /// Builds interleaved PCM: sample t of channel ch goes to index t·channels + ch (t = 3, ch = 1,
    /// two channels → index 7). The wave gets (channel, time) and is rounded before the cast to
    /// short.
    /// </summary>
    private static short[] Tones(int count, int channels, int rate, Func<int, int, double> wave)
    {
        var pcm = new short[count * channels];
        for (int t = 0; t < count; t++)
            for (int ch = 0; ch < channels; ch++)
                pcm[t * channels + ch] = (short)Math.Round(wave(ch, t));
        return pcm;
    }

    /// <summary>
    /// Peaks at 8000 + 3000 = 11000, well inside the short range. It is the same signal the mSBC
    /// reference frames encode.
    /// </summary>
    private static double TwoTone(int t, int rate) =>
        8000 * Math.Sin(2 * Math.PI * 440 * t / rate) + 3000 * Math.Sin(2 * Math.PI * 3100 * t / rate);

    /// <summary>Signal-to-error ratio of one channel of the decoded stream against the input,
    /// shifted by the filter bank's delay of 10M - M + 1 samples, past the start-up.</summary>
    private static double SnrDb(short[] input, short[] output, int channels, int ch, int delay)
    {
        // Sample t of the input is paired with sample t + delay of the output. The sum starts at
        // 4·delay so the filter bank's start-up transient is left out; with delay 73 the first
        // compared sample is t = 292.
        double signal = 0, error = 0;
        int frames = input.Length / channels;
        for (int t = 4 * delay; t + delay < frames; t++)
        {
            double x = input[t * channels + ch], y = output[(t + delay) * channels + ch];
            signal += x * x;
            error += (x - y) * (x - y);
        }
        // The error floor of 1e-9 keeps an exact match from dividing by zero. A result above 40 dB
        // means the error energy is under a ten-thousandth of the signal energy.
        return 10 * Math.Log10(signal / Math.Max(error, 1e-9));
    }

    /// <summary>
    /// Encodes each whole frame of interleaved samples, then decodes it at once. Any tail shorter
    /// than a frame is dropped. The 256-sample buffer fits the largest layout used here: 16 blocks
    /// × 8 subbands × 2 channels.
    /// </summary>
    private static short[] RoundTrip(SbcFrameInfo info, short[] input)
    {
        var encoder = new Ds4SbcEncoder(info);
        var decoder = new SbcDecoder();
        var output = new List<short>();
        var frame = new byte[info.FrameLength];
        var pcm = new short[256];
        for (int p = 0; p + encoder.SamplesPerFrame <= input.Length; p += encoder.SamplesPerFrame)
        {
            Assert.Equal(info.FrameLength, encoder.Encode(input.AsSpan(p, encoder.SamplesPerFrame), frame));
            int n = decoder.Decode(frame, pcm, out var decoded);
            // The decoder's count is the interleaved total, so it must equal the encoder's frame
            // size. The mode it reads back from the header must also match what was encoded.
            Assert.Equal(encoder.SamplesPerFrame, n);
            Assert.Equal(info.Mode, decoded.Mode);
            output.AddRange(pcm.AsSpan(0, n).ToArray());
        }
        return output.ToArray();
    }

    [Fact]
    public void KnownFramesDecodeToTheReferencePcm()
    {
        var decoder = new SbcDecoder();
        var pcm = new short[256];
        var decoded = new List<short>();
        // The stream is cut into fixed-length frames, so its length must be a whole number of
        // frames; otherwise AsSpan throws on the last slice.
        for (int p = 0; p < KnownMsbc.Length; p += SbcDecoder.MsbcFrameLength)
        {
            int n = decoder.Decode(KnownMsbc.AsSpan(p, SbcDecoder.MsbcFrameLength), pcm, out var info);
            Assert.Equal(SbcDecoder.MsbcSamples, n);
            Assert.True(info.IsMsbc);
            decoded.AddRange(pcm.AsSpan(0, n).ToArray());
        }

        // Starting at index 120 skips the first frame's 120 samples. Then 30 values at a stride of
        // 8 span samples 120 to 352, the second and third frames. The ±4 margin allows for
        // rounding differences from the reference decoder.
        for (int i = 0; i < KnownPcmEvery8th.Length; i++)
            Assert.InRange(decoded[120 + 8 * i], KnownPcmEvery8th[i] - 4, KnownPcmEvery8th[i] + 4);
    }

    /// <summary>Two frames of a reference joint stereo encoding (44.1 kHz, 16 blocks, 8 subbands,
    /// bitpool 53) whose first frame joins seven subbands: left 8000·sin(440 Hz) + 2000·sin(5 kHz),
    /// right 7000·sin(440 Hz + 0.3).</summary>
    private static readonly byte[] KnownJointStereo =
    [
        0x9C, 0xBD, 0x35, 0xF3, 0xDE, 0xC9, 0x95, 0x54, 0x45, 0xA9, 0x77, 0x66, 0x56, 0x7F, 0xBD, 0xD5, 0x7F,
        0x7B, 0x6D, 0xAC, 0x01, 0xEE, 0xAB, 0xF3, 0xDB, 0x6D, 0x61, 0x30, 0x85, 0x5E, 0xDE, 0xDB, 0x6B, 0x15,
        0x7C, 0x04, 0xF7, 0x1A, 0xA3, 0x1B, 0x0E, 0xB4, 0x25, 0xE8, 0xBA, 0x80, 0x71, 0x35, 0x72, 0x33, 0x6C,
        0xB2, 0xEB, 0xCF, 0x5B, 0x56, 0x7A, 0x8D, 0xB6, 0xBC, 0xF6, 0xDA, 0xB7, 0x4D, 0x6D, 0xB5, 0xC1, 0x9A,
        0x95, 0xCA, 0x33, 0x6D, 0xAC, 0x60, 0x30, 0xAE, 0x38, 0x5B, 0x6D, 0x54, 0xC1, 0x65, 0x6C, 0xC2, 0xDB,
        0x6A, 0x4B, 0x32, 0x2B, 0x24, 0x66, 0xDB, 0x50, 0xDB, 0x4D, 0x56, 0xC6, 0xB6, 0xDA, 0x89, 0x2C, 0x6A,
        0xA5, 0xD9, 0xB6, 0xD4, 0xC7, 0xC5, 0x54, 0xDF, 0x8D, 0xB6, 0xAC, 0x8F, 0x3A, 0xA6, 0x9E, 0x6D, 0xB5,
        0x9C, 0xBD, 0x35, 0x74, 0x80, 0xCA, 0x90, 0x00, 0x00, 0xA0, 0x00, 0x00, 0x00, 0x9D, 0xED, 0xBE, 0xB5,
        0x2A, 0x26, 0xAE, 0x80, 0x4A, 0x74, 0xC0, 0x58, 0xDC, 0x7B, 0x9C, 0x31, 0x1E, 0x0F, 0x12, 0x2D, 0xE3,
        0x44, 0x9B, 0xEB, 0x6A, 0xC7, 0xAD, 0x8D, 0x61, 0x27, 0x14, 0x62, 0x77, 0x55, 0x15, 0x12, 0xE6, 0x37,
        0x31, 0xA5, 0xC4, 0x6A, 0x06, 0xA2, 0xF8, 0x21, 0xA7, 0x76, 0xE0, 0xE4, 0xEE, 0xA5, 0xA4, 0x17, 0x23,
        0x8A, 0x49, 0x04, 0x08, 0x00, 0x63, 0x1E, 0xFD, 0x67, 0x17, 0x06, 0x07, 0x87, 0x7A, 0xB4, 0x70, 0x80,
        0x08, 0x8F, 0xE3, 0x4F, 0xEC, 0x23, 0x3B, 0x07, 0xF9, 0x52, 0xD7, 0x85, 0x9D, 0x18, 0xDB, 0xA7, 0x51,
        0xDB, 0xED, 0x47, 0x77, 0x85, 0xB0, 0xE2, 0xD3, 0x0E, 0x9A, 0xDE, 0x71, 0x81, 0xF6, 0x02, 0x9A, 0xA6,
    ];

    /// <summary>The reference decoding of those frames: every 15th interleaved sample, both channels.</summary>
    private static readonly short[] KnownJointStereoEvery15th =
    [
        0, 0, 0, 0, 2, -2, -46, 2, 29, 3, 3086, 5377, 6060, 6800, 5823, 2718, 3318, -3613, -5032, -6979, -9947, -4602, -3072, 1548, 4768, 6426, 6091, 6026, 5525, 680, 1158, -5221, -7713, -6837, -8817,
    ];

    [Fact]
    public void KnownJointStereoFramesDecodeToTheReferencePcm()
    {
        var decoder = new SbcDecoder();
        var pcm = new short[256];
        var decoded = new List<short>();
        // Each joint stereo frame is 119 bytes and decodes to 256 interleaved samples: 16 blocks ×
        // 8 subbands × 2 channels.
        for (int p = 0; p < KnownJointStereo.Length; p += 119)
        {
            int n = decoder.Decode(KnownJointStereo.AsSpan(p, 119), pcm, out var info);
            Assert.Equal(256, n);
            Assert.Equal(SbcChannelMode.JointStereo, info.Mode);
            decoded.AddRange(pcm.AsSpan(0, n).ToArray());
        }

        // The stride of 15 is odd, so the checked samples alternate channels: even i reads the
        // left channel, odd i the right. The first values sit at zero because the synthesis filter
        // is still filling.
        for (int i = 0; i < KnownJointStereoEvery15th.Length; i++)
            Assert.InRange(decoded[15 * i], KnownJointStereoEvery15th[i] - 4, KnownJointStereoEvery15th[i] + 4);
    }

    /// <summary>
    /// Each row gives the constructor's arguments in order: frequency index, blocks, channel mode,
    /// SNR allocation, subbands, bitpool, mSBC flag.
    /// </summary>
    [Theory]
    [InlineData(0, 15, 0, false, 8, 26, true)]      // mSBC, the microphone's format
    [InlineData(1, 16, 0, false, 4, 40, false)]     // four subbands
    [InlineData(2, 16, 1, true, 8, 32, false)] // SNR allocation, one bitpool per channel
    [InlineData(3, 8, 2, false, 8, 35, false)]    // one bitpool shared by both channels
    public void EncodedFramesDecodeBackToTheSignal(int freq, int blocks, int mode, bool snr, int subbands, int bitpool, bool msbc)
    {
        var info = new SbcFrameInfo(freq, blocks, (SbcChannelMode)mode, snr, subbands, bitpool, msbc);
        // Thirty frames of input. Channel 0 carries the two-tone signal, and a second channel,
        // where present, carries a 1 kHz sine at 6000.
        var input = Tones(info.SamplesPerChannel * 30, info.Channels, info.SampleRate,
            (ch, t) => ch == 0 ? TwoTone(t, info.SampleRate) : 6000 * Math.Sin(2 * Math.PI * 1000 * t / info.SampleRate));

        var output = RoundTrip(info, input);

        // The delay is 10M − M + 1 = 9M + 1: 73 samples for 8 subbands, 37 for 4.
        int delay = 9 * subbands + 1;
        for (int ch = 0; ch < info.Channels; ch++)
            Assert.True(SnrDb(input, output, info.Channels, ch, delay) > 40, $"channel {ch}");
    }

    [Fact]
    public void JointStereoFramesKeepTheChannelsApart()
    {
        var info = new SbcFrameInfo(2, 16, SbcChannelMode.JointStereo, false, 8, 53, false);
        // The right channel is silent, so any energy that joint coding moved between the channels
        // would show up there.
        var input = Tones(info.SamplesPerChannel * 20, 2, info.SampleRate, (ch, t) => ch == 0 ? TwoTone(t, info.SampleRate) : 0);

        var output = RoundTrip(info, input);

        Assert.True(SnrDb(input, output, 2, 0, 73) > 40);
        // Odd indices are the right channel, which must stay within ±2 of zero in every frame.
        Assert.All(Enumerable.Range(0, output.Length / 2), t => Assert.InRange(output[2 * t + 1], (short)-2, (short)2));
    }

    [Fact]
    public void DamagedOrShortFramesAreRefused()
    {
        var pcm = new short[256];
        var decoder = new SbcDecoder();
        // The range slice copies the array, so flipping a bit below leaves the shared reference
        // frames intact for other tests.
        var frame = KnownMsbc[..SbcDecoder.MsbcFrameLength];

        frame[5] ^= 0x10;   // a scale factor bit: the CRC no longer matches
        Assert.Equal(0, decoder.Decode(frame, pcm, out _));
        // A frame one byte short must be refused, and so must an output buffer one sample too
        // small for a whole frame; each returns 0 samples.
        Assert.Equal(0, decoder.Decode(KnownMsbc.AsSpan(0, SbcDecoder.MsbcFrameLength - 1), pcm, out _));
        Assert.Equal(0, decoder.Decode(KnownMsbc.AsSpan(0, SbcDecoder.MsbcFrameLength), new short[SbcDecoder.MsbcSamples - 1], out _));
        // 16 blocks, 8 subbands, mono allows a bitpool of at most 124.
        Assert.False(SbcDecoder.TryReadHeader([0x9C, 0x31, 125, 0], out _));
        Assert.True(SbcDecoder.TryReadHeader([0x9C, 0x31, 124, 0], out _));
    }

    /// <summary>A DS4 Bluetooth input report carrying microphone frames, with its CRC.</summary>
    private static byte[] MicReport(ushort counter, params byte[][] frames)
    {
        // The report length comes from its ID. The 16-bit counter is stored low byte first at
        // offsets 3 and 4, and the frames follow from offset 6. The CRC covers everything except
        // its own last four bytes, so any later change to the report breaks it.
        var report = new byte[Ds4BtAudio.InputReportLength(0x12)];
        report[0] = 0x12;
        report[2] = 0x80;
        report[3] = (byte)counter;
        report[4] = (byte)(counter >> 8);
        report[5] = Ds4BtAudio.MicTargetGenuine;
        int p = 6;
        foreach (var f in frames) { f.CopyTo(report, p); p += f.Length; }
        uint crc = Ds4BtAudio.Crc32(0xa1, report.AsSpan(0, report.Length - 4));
        BitConverter.GetBytes(crc).CopyTo(report, report.Length - 4);
        return report;
    }

    private static byte[][] MicFrames(short[] input)
    {
        var encoder = new Ds4SbcEncoder(Msbc);
        // Integer division drops any tail shorter than one frame; each frame holds MsbcSamples
        // samples.
        var frames = new byte[input.Length / SbcDecoder.MsbcSamples][];
        for (int i = 0; i < frames.Length; i++)
        {
            frames[i] = new byte[SbcDecoder.MsbcFrameLength];
            encoder.Encode(input.AsSpan(i * SbcDecoder.MsbcSamples, SbcDecoder.MsbcSamples), frames[i]);
        }
        return frames;
    }

    [Fact]
    public void MicrophoneReportsBecome16kPcm()
    {
        // Eight frames go out two per report. The counters run 65530, 65532, 65534, and then
        // 65536, which the ushort cast wraps to 0. All eight frames must still decode across that
        // wrap.
        var input = Tones(SbcDecoder.MsbcSamples * 8, 1, 16000, (_, t) => TwoTone(t, 16000));
        var frames = MicFrames(input);
        var mic = new Ds4MicStream();
        var heard = new List<short>();

        for (int r = 0; r < frames.Length; r += 2)
        {
            var report = MicReport((ushort)(65530 + r), frames[r], frames[r + 1]);
            int delivered = Ds4BtAudio.ExtractMicFrames(report, report.Length,
                (seq, frame) => mic.Feed(seq, frame, pcm => heard.AddRange(pcm.ToArray())));
            Assert.Equal(2, delivered);
        }

        Assert.Equal(frames.Length, mic.FramesDecoded);
        // The delay of 73 samples is 9 × 8 + 1 for the 8 subbands of mSBC.
        Assert.True(SnrDb(input, heard.ToArray(), 1, 0, 73) > 40);

        var damaged = MicReport(0, frames[0], frames[1]);
        // The flip comes after the CRC was written, so the report no longer matches it, and
        // extraction must return −1 without calling back.
        damaged[10] ^= 1;
        Assert.Equal(-1, Ds4BtAudio.ExtractMicFrames(damaged, damaged.Length, (_, _) => { }));
    }

    /// <summary>A DS4 Bluetooth 0x11 report carrying the accessory status, with its CRC.</summary>
    private static byte[] StatusReport(byte status)
    {
        // The status byte sits at StatusOffset, and the CRC is computed last over the rest, as in
        // MicReport.
        var report = new byte[Ds4BtAudio.ControlReportSize];
        report[0] = 0x11;
        report[1] = 0x80;
        report[Ds4BtAudio.StatusOffset] = status;
        BitConverter.GetBytes(Ds4BtAudio.Crc32(0xa1, report.AsSpan(0, report.Length - 4))).CopyTo(report, report.Length - 4);
        return report;
    }

    /// <summary>
    /// Records each output report written. Reads always fail and feature calls return false, so the
    /// session under test can only be seen through its writes.
    /// </summary>
    private sealed class Ds4Channel : IHidReportChannel
    {
        public readonly List<byte[]> Written = new();
        public string Path => "";
        public bool FeatureOnly => false;
        public int InputReportLength => Ds4BtAudio.MaxInputReportSize;
        public int OutputReportLength => Ds4BtAudio.ControlReportSize;
        public int FeatureReportLength => 0;
        public bool SetFeature(byte[] report) => false;
        public bool GetFeature(byte reportId, byte[] buffer) => false;
        public bool WriteOutput(byte[] report, int timeoutMs = 1000) { Written.Add(report); return true; }
        public int ReadInput(byte[] buffer, int timeoutMs) => -1;
        public void Dispose() { }
    }

    [Fact]
    public void A_plugged_headset_routes_the_ds4s_audio_arms_its_microphone_and_the_uplink_comes_out_at_48k()
    {
        var frames = MicFrames(Tones(SbcDecoder.MsbcSamples * 4, 1, 16000, (_, t) => TwoTone(t, 16000)));
        var channel = new Ds4Channel();
        var heard = new List<short>();
        // Microphone reports that arrive before any status report must produce no PCM and no
        // writes.
        var session = new Ds4AudioSession(channel, AudioOutputPath.Headphones, 50, pcm => heard.AddRange(pcm.ToArray()));

        // Nothing plugged in: no uplink, nothing written.
        var early = MicReport(0, frames[0], frames[1]);
        session.OnReport(early, early.Length);
        Assert.Empty(heard);
        Assert.Empty(channel.Written);

        var headset = StatusReport(Ds4BtAudio.StatusHeadphones | Ds4BtAudio.StatusMicrophone);
        session.OnReport(headset, headset.Length);
        Assert.Equal(2, session.Route);
        // Plugging in a headset writes exactly two reports, a control report and then the
        // microphone mode set on, compared byte for byte.
        Assert.Equal([Ds4BtAudio.BuildControlReport(Ds4BtAudio.ModeMicrophone, 40, 0, true), Ds4BtAudio.BuildMicModeReport(true)], channel.Written);

        var speech = MicReport(2, frames[2], frames[3]);
        session.OnReport(speech, speech.Length);
        // Two frames of 120 samples upsampled 16 kHz → 48 kHz give 2 × 120 × 3 = 720 samples.
        Assert.Equal(2 * SbcDecoder.MsbcSamples * 3, heard.Count);

        // Headphones without a microphone: stereo, and the uplink is disarmed.
        var headphones = StatusReport(Ds4BtAudio.StatusHeadphones);
        session.OnReport(headphones, headphones.Length);
        Assert.Equal(1, session.Route);
        // Dropping to headphones only must leave the microphone mode set off as the last report
        // written.
        Assert.Equal(Ds4BtAudio.BuildMicModeReport(false), channel.Written[^1]);
        Assert.False(session.MicArmed);
        session.Dispose();
        Assert.Equal(4, channel.Written.Count);
    }

    [Fact]
    public void MicrophoneGapsAreConcealedAndRepeatsDropped()
    {
        var input = Tones(SbcDecoder.MsbcSamples * 10, 1, 16000, (_, t) => TwoTone(t, 16000));
        var frames = MicFrames(input);
        var mic = new Ds4MicStream();
        var chunks = new List<short[]>();
        void Feed(ushort seq, int frame) => mic.Feed(seq, frames[frame], pcm => chunks.Add(pcm.ToArray()));

        // Feeds sequence 1 once and again, then an older sequence 0, then sequence 4. Sequences 2
        // and 3 are missing, so the result is the first frame, two concealed frames and the new
        // frame: four chunks. The repeat and the older frame add no output, and only one of them
        // counts as out of order.
        Feed(1, 0);
        Feed(1, 0);            // delivered twice
        Feed(0, 1);            // older than the last one
        Feed(4, 1);            // two frames lost: two concealed, then this one
        Assert.Equal(4, chunks.Count);
        Assert.Equal(2, mic.FramesConcealed);
        Assert.Equal(1, mic.OutOfOrder);
        // The first repeat plays the last frame at 0.82 of its level.
        Assert.Equal((short)Math.Round(chunks[0][50] * 0.82), chunks[1][50]);

        // This jump leaves one more missing frame than can be concealed, so the stream restarts.
        // Only the new frame is output, and a discontinuity is counted.
        Feed(4 + Ds4MicStream.MaxConcealedFrames + 2, 2);   // too long a gap: restart, nothing concealed
        Assert.Equal(5, chunks.Count);
        Assert.Equal(1, mic.Discontinuities);
    }
}
