/*
 * Turns interleaved 16-bit PCM into SBC or mSBC frames, one frame per Encode call. Each call
 * pushes every block into a per-channel history, windows it with the prototype filter and
 * multiplies it by a cosine matrix built once in the constructor to get subband samples. It then
 * picks scale factors, runs the bit allocation over them and packs the header, scale factors and
 * quantized samples into the output. The history carries over between calls, so one instance
 * serves one continuous stream and its frames must be encoded in order.
 */
using System;

namespace PadForge.Common.Input;

/// <summary>
/// SBC encoder (Bluetooth A2DP) for the controller's audio stream: the cosine-modulated analysis
/// filter bank, scale factors, the same bit allocation the decoder runs, and mid-step
/// quantization. Joint stereo frames are written with no subband joined.
/// </summary>
internal sealed class Ds4SbcEncoder
{
    /// <summary>Prototype filter for 8 subbands.</summary>
    internal static readonly double[] Proto880 =
    {
        0.0, 0.000156575398, 0.000343256425, 0.000554620202, 0.000823919506, 0.00113992507,
        0.00147640169, 0.00178371725, 0.00201182542, 0.00210371989, 0.00199454554, 0.00161656283,
        0.000902154502, -0.000178805361, -0.00164973098, -0.00349717454, 0.00565949473, 0.00802941163,
        0.0104584443, 0.0127472335, 0.0146525263, 0.0159045603, 0.0162208471, 0.0153184106,
        0.0129371806, 0.0088575754, 0.00292408442, -0.00491578024, -0.0146404076, -0.0261098752,
        -0.0390751381, -0.0531873032, 0.0679989431, 0.0829847578, 0.0975753918, 0.111196689,
        0.123264548, 0.133264415, 0.140753505, 0.145389847, 0.146955068, 0.145389847,
        0.140753505, 0.133264415, 0.123264548, 0.111196689, 0.0975753918, 0.0829847578,
        -0.0679989431, -0.0531873032, -0.0390751381, -0.0261098752, -0.0146404076, -0.00491578024,
        0.00292408442, 0.0088575754, 0.0129371806, 0.0153184106, 0.0162208471, 0.0159045603,
        0.0146525263, 0.0127472335, 0.0104584443, 0.00802941163, -0.00565949473, -0.00349717454,
        -0.00164973098, -0.000178805361, 0.000902154502, 0.00161656283, 0.00199454554, 0.00210371989,
        0.00201182542, 0.00178371725, 0.00147640169, 0.00113992507, 0.000823919506, 0.000554620202,
        0.000343256425, 0.000156575398
    };

    private readonly SbcFrameInfo _info;
    /// <summary>
    /// Input history per channel, newest sample first: ten blocks of up to 8 samples, which is how
    /// far the five window taps spaced 2m apart reach (index 10m - 1 at most).
    /// </summary>
    private readonly double[][] _x = { new double[80], new double[80] };
    private readonly double[,] _analysis;
    private readonly int[,] _scf = new int[2, 8];
    private readonly int[,] _bits = new int[2, 8];
    /// <summary>
    /// Subband samples of one frame, sized for the largest case: 16 blocks, 2 channels and 8
    /// subbands.
    /// </summary>
    private readonly double[,,] _sb = new double[16, 2, 8];

    /// <param name="info">The frame format to write; <see cref="SbcFrameInfo.IsMsbc"/> writes mSBC.</param>
    public Ds4SbcEncoder(SbcFrameInfo info)
    {
        _info = info;
        int m = info.Subbands;
        // The matrix depends only on the subband count, so it is built once here. Row i maps the
        // 2m windowed values to subband i.
        _analysis = new double[m, 2 * m];
        for (int i = 0; i < m; i++)
            for (int k = 0; k < 2 * m; k++)
                _analysis[i, k] = Math.Cos((i + 0.5) * (k - m / 2.0) * Math.PI / m);
    }

    public SbcFrameInfo Info => _info;

    /// <summary>Interleaved samples one frame takes: blocks × subbands × channels.</summary>
    public int SamplesPerFrame => _info.SamplesPerChannel * _info.Channels;

    /// <summary>Encodes one frame from <see cref="SamplesPerFrame"/> interleaved samples. Returns the
    /// frame length written, or 0 when the input is short or the output cannot hold the frame.</summary>
    public int Encode(ReadOnlySpan<short> pcm, Span<byte> frame)
    {
        var f = _info;
        int m = f.Subbands, nch = f.Channels, blocks = f.Blocks, length = f.FrameLength;
        // Returning here leaves the history untouched, so a rejected call does not advance the
        // stream.
        if (pcm.Length < SamplesPerFrame || frame.Length < length) return 0;
        var window = m == 4 ? SbcDecoder.Proto440 : Proto880;

        Span<double> y = stackalloc double[16];
        for (int blk = 0; blk < blocks; blk++)
            for (int ch = 0; ch < nch; ch++)
            {
                // The newest sample sits at x[0]: the block's first input goes to x[m - 1].
                var x = _x[ch];
                // Shifts the history up by one block and drops its oldest m samples. With 4
                // subbands only the first 40 entries are used.
                Array.Copy(x, 0, x, m, 9 * m);
                for (int i = 0; i < m; i++) x[m - 1 - i] = pcm[(blk * m + i) * nch + ch];
                for (int i = 0; i < 2 * m; i++)
                {
                    double sum = 0;
                    // Each of the 2m sums takes five taps spaced 2m apart; with m = 8, y[3] sums
                    // x[3], x[19], x[35], x[51] and x[67].
                    for (int j = 0; j < 5; j++) sum += window[i + j * 2 * m] * x[i + j * 2 * m];
                    y[i] = sum;
                }
                for (int i = 0; i < m; i++)
                {
                    double sum = 0;
                    for (int k = 0; k < 2 * m; k++) sum += _analysis[i, k] * y[k];
                    _sb[blk, ch, i] = sum;
                }
            }

        // Each scale factor is the smallest n with every sample of the subband inside ±2^(n+1).
        for (int ch = 0; ch < nch; ch++)
            for (int i = 0; i < m; i++)
            {
                double peak = 0;
                for (int blk = 0; blk < blocks; blk++) peak = Math.Max(peak, Math.Abs(_sb[blk, ch, i]));
                int n = 0;
                while (n < 15 && (1 << (n + 1)) < peak) n++;
                _scf[ch, i] = n;
            }

        // Stereo and joint stereo share one bit pool across both channels; mono and dual channel
        // allocate each channel on its own.
        if (f.Mode is SbcChannelMode.Mono or SbcChannelMode.DualChannel)
            for (int ch = 0; ch < nch; ch++) Allocate(ch, 1);
        else
            Allocate(0, 2);

        // The clear is required because BitWriter only ORs bits in; it also leaves the mSBC header
        // bytes after the first at zero.
        frame[..length].Clear();
        if (f.IsMsbc)
        {
            frame[0] = 0xAD;
        }
        else
        {
            frame[0] = 0x9C;
            // Sampling frequency index in bits 7-6, then blocks/4 - 1 in bits 5-4 (16 blocks give
            // 3), then the channel mode, the SNR flag and the 8-subband flag.
            frame[1] = (byte)(f.FrequencyIndex << 6 | (f.Blocks / 4 - 1) << 4 | (int)f.Mode << 2
                | (f.Snr ? 2 : 0) | (m == 8 ? 1 : 0));
            frame[2] = (byte)f.Bitpool;
        }

        // Payload bits start after the four header bytes; the fourth takes the CRC once the scale
        // factors are written.
        var w = new BitWriter(frame[4..length]);
        bool joint = f.Mode == SbcChannelMode.JointStereo;
        if (joint) w.Write(0, m);   // no subband joined; the last bit is reserved
        for (int ch = 0; ch < nch; ch++)
            for (int i = 0; i < m; i++)
                w.Write(_scf[ch, i], 4);
        // The count passed is the bits written past the header so far: 4 bits per scale factor,
        // for example 4 × 8 × 2 = 64 for 8-subband stereo, plus m when joint.
        frame[3] = SbcDecoder.Crc8(frame, (joint ? m : 0) + 4 * m * nch);

        for (int blk = 0; blk < blocks; blk++)
            for (int ch = 0; ch < nch; ch++)
                for (int i = 0; i < m; i++)
                {
                    int b = _bits[ch, i];
                    if (b == 0) continue;
                    // With b = 2 there are 3 levels: a scaled value of 0 gives floor(1 × 3 / 2) =
                    // 1 and -1 gives 0, while values near +1 would reach 3 and are clamped to 2.
                    int levels = (1 << b) - 1;
                    double scaled = _sb[blk, ch, i] / (1 << (_scf[ch, i] + 1));
                    int q = (int)Math.Floor((scaled + 1.0) * levels / 2.0);
                    w.Write(Math.Clamp(q, 0, levels - 1), b);
                }
        return length;
    }

    /// <summary>The bit allocation of the SBC specification, as the decoder runs it.</summary>
    private void Allocate(int firstCh, int nch)
    {
        var f = _info;
        int sb = f.Subbands;
        var offsets = sb == 4 ? Offset4[f.FrequencyIndex] : Offset8[f.FrequencyIndex];
        Span<int> bitneed = stackalloc int[2 * 8];
        int max = 0;
        for (int ch = 0; ch < nch; ch++)
            for (int i = 0; i < sb; i++)
            {
                int s = _scf[firstCh + ch, i];
                // In SNR mode the need is the scale factor itself. Otherwise a zero scale factor
                // needs -5, and the subband offset is subtracted, with positive differences
                // halved.
                int d = f.Snr ? s : s == 0 ? -5 : s - offsets[i] > 0 ? (s - offsets[i]) / 2 : s - offsets[i];
                bitneed[ch * sb + i] = d;
                if (d > max) max = d;
            }

        int bits = f.Bitpool, bitcount = 0, sliceNeed = 0, loudness = max + 1;
        do
        {
            // Each pass lowers the slice by one and totals how many bits the next slice would
            // cost: two for a band just reaching it, one for each band already above it.
            loudness--;
            bitcount += sliceNeed;
            sliceNeed = 0;
            for (int i = 0; i < nch * sb; i++)
            {
                int bn = bitneed[i];
                if (bn > loudness + 1 && bn < loudness + 16) sliceNeed++;
                else if (bn == loudness + 1) sliceNeed += 2;
            }
        }
        while (bitcount + sliceNeed < bits && loudness > -32);
        // When the next slice fills the pool exactly, it is taken and the loudness drops once
        // more.
        if (bitcount + sliceNeed == bits) { bitcount += sliceNeed; loudness--; }

        for (int ch = 0; ch < nch; ch++)
            for (int i = 0; i < sb; i++)
            {
                int bn = bitneed[ch * sb + i];
                // Bands less than two above the final loudness get no bits; the rest get their
                // distance from it, capped at 16.
                _bits[firstCh + ch, i] = bn < loudness + 2 ? 0 : Math.Min(bn - loudness, 16);
            }

        int c = 0, j = 0;
        // Leftover bits go round the subbands in order, alternating channels within each subband.
        // Bands already at 2 to 15 gain one, and a band just below the cut gets two while two bits
        // remain.
        while (bitcount < bits && j < sb)
        {
            int b = _bits[firstCh + c, j];
            if (b >= 2 && b < 16) { _bits[firstCh + c, j] = b + 1; bitcount++; }
            else if (bitneed[c * sb + j] == loudness + 1 && bits > bitcount + 1) { _bits[firstCh + c, j] = 2; bitcount += 2; }
            if (++c == nch) { c = 0; j++; }
        }
        c = 0; j = 0;
        // Any bits still left raise the remaining bands by one each, up to 16.
        while (bitcount < bits && j < sb)
        {
            if (_bits[firstCh + c, j] < 16) { _bits[firstCh + c, j]++; bitcount++; }
            if (++c == nch) { c = 0; j++; }
        }
    }

    /// <summary>
    /// Per frequency index, the per-subband offsets that the loudness method subtracts from each
    /// scale factor.
    /// </summary>
    private static readonly int[][] Offset4 =
        { new[] { -1, 0, 0, 0 }, new[] { -2, 0, 0, 1 }, new[] { -2, 0, 0, 1 }, new[] { -2, 0, 0, 1 } };

    private static readonly int[][] Offset8 =
    {
        new[] { -2, 0, 0, 0, 0, 0, 0, 1 },
        new[] { -3, 0, 0, 0, 0, 0, 1, 2 },
        new[] { -4, 0, 0, 0, 0, 0, 1, 2 },
        new[] { -4, 0, 0, 0, 0, 0, 1, 2 },
    };

    /// <summary>Tiny MSB-first bit writer over a cleared buffer.</summary>
    private ref struct BitWriter
    {
        private readonly Span<byte> _buf;
        private int _bitPos;

        public BitWriter(Span<byte> buf) { _buf = buf; _bitPos = 0; }

        public void Write(int value, int count)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                // MSB first: bit position p sets mask 0x80 >> (p % 8) in byte p / 8.
                if ((value >> i & 1) != 0) _buf[_bitPos >> 3] |= (byte)(0x80 >> (_bitPos & 7));
                _bitPos++;
            }
        }
    }
}
