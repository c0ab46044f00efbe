using System;

namespace PadForge.Common.Input;

/// <summary>Decoded SBC frame header.</summary>
internal readonly struct SbcFrameInfo
{
    public int FrequencyIndex { get; }  // 0=16k, 1=32k, 2=44.1k, 3=48k
    public int Blocks { get; }          // 4|8|12|16
    public SbcChannelMode Mode { get; }
    public bool Snr { get; }            // false = loudness allocation
    public int Subbands { get; }        // 4 | 8
    public int Bitpool { get; }

    /// <summary>True for an mSBC frame (fixed 16 kHz, 15 blocks, mono,
    /// 8 subbands, bitpool 26).</summary>
    public bool IsMsbc { get; }

    public SbcFrameInfo(int frequencyIndex, int blocks, SbcChannelMode mode,
        bool snr, int subbands, int bitpool, bool msbc)
        => (FrequencyIndex, Blocks, Mode, Snr, Subbands, Bitpool, IsMsbc)
            = (frequencyIndex, blocks, mode, snr, subbands, bitpool, msbc);

    public int Channels => Mode == SbcChannelMode.Mono ? 1 : 2;
    public int SampleRate => FrequencyIndex switch { 0 => 16000, 1 => 32000, 2 => 44100, _ => 48000 };
    /// <summary>
    /// At most 16 × 8 = 128 (MaxSamplesPerChannel). mSBC gives 15 × 8 = 120 (MsbcSamples).
    /// </summary>
    public int SamplesPerChannel => Blocks * Subbands;

    /// <summary>Total on-wire frame length, 4-byte header + payload, byte-aligned.</summary>
    public int FrameLength
    {
        get
        {
            // mSBC gives 4*8*1 + 15*26 + 0 = 422 bits, so 4 + (422 + 7) / 8 = 57 bytes, matching
            // MsbcFrameLength. Joint stereo adds one join bit per subband.
            int dataBits = 4 * Subbands * Channels
                         + Blocks * Bitpool * (Mode == SbcChannelMode.DualChannel ? 2 : 1)
                         + (Mode == SbcChannelMode.JointStereo ? Subbands : 0);
            return 4 + (dataBits + 7) / 8;
        }
    }
}

/// <summary>
/// SBC decoder (Bluetooth A2DP) for standard SBC and mSBC frames, using a
/// floating-point cosine-modulated synthesis filter bank.
/// </summary>
internal sealed class SbcDecoder
{
    public const int MsbcFrameLength = 57;
    public const int MsbcSamples = 120;
    public const int MaxSamplesPerChannel = 128;

    private readonly double[][] _v = { new double[160], new double[160] };
    private readonly int[,] _scf = new int[2, 8];
    private readonly int[,] _bits = new int[2, 8];
    private readonly bool[] _join = new bool[8];

    private readonly double[,,] _sb = new double[16, 2, 8];

    private int _stateSubbands;

    /// <summary>Prototype filter for 4 subbands.</summary>
    internal static readonly double[] Proto440 =
    {
        0.0, 0.000536548976, 0.00149188357, 0.00273370904, 0.00383720193, 0.00389205149,
        0.00186581691, -0.00306012286, 0.010913762, 0.0204385087, 0.0288757392, 0.032193929,
        0.0258767811, 0.00613245186, -0.0288217274, -0.0776463494, 0.135593274, 0.194987841,
        0.246636662, 0.281828203, 0.294315332, 0.281828203, 0.246636662, 0.194987841,
        -0.135593274, -0.0776463494, -0.0288217274, 0.00613245186, 0.0258767811, 0.032193929,
        0.0288757392, 0.0204385087, -0.010913762, -0.00306012286, 0.00186581691, 0.00389205149,
        0.00383720193, 0.00273370904, 0.00149188357, 0.000536548976
    };

    private static readonly int[][] Offset4 =
        { new[] { -1, 0, 0, 0 }, new[] { -2, 0, 0, 1 }, new[] { -2, 0, 0, 1 }, new[] { -2, 0, 0, 1 } };

    private static readonly int[][] Offset8 =
    {
        new[] { -2, 0, 0, 0, 0, 0, 0, 1 },
        new[] { -3, 0, 0, 0, 0, 0, 1, 2 },
        new[] { -4, 0, 0, 0, 0, 0, 1, 2 },
        new[] { -4, 0, 0, 0, 0, 0, 1, 2 },
    };

    internal const double WindowGainPerSubband = -1.0;

    // Synthesis windows: -M times the prototype filter.
    private static readonly double[] Window4 = BuildWindow(Proto440, 4);
    private static readonly double[] Window8 = BuildWindow(Ds4SbcEncoder.Proto880, 8);

    // Synthesis cosine matrices, indexed [k, i].
    private static readonly double[,] Matrix4 = BuildMatrix(4);
    private static readonly double[,] Matrix8 = BuildMatrix(8);

    private static double[] BuildWindow(double[] proto, int m)
    {
        var window = new double[proto.Length];
        for (int i = 0; i < window.Length; i++) window[i] = -1.0 * m * proto[i];
        return window;
    }

    private static double[,] BuildMatrix(int m)
    {
        var matrix = new double[2 * m, m];
        for (int k = 0; k < 2 * m; k++)
            for (int j = 0; j < m; j++)
                matrix[k, j] = Math.Cos((j + 0.5) * (k + (double)m / 2) * Math.PI / m);
        return matrix;
    }

    public void Reset()
    {
        // Clears synthesis history so a new stream does not mix in samples from the previous one.
        Array.Clear(_v[0]);
        Array.Clear(_v[1]);
    }

    // MARK: - Header

    /// <summary>Parses an SBC (0x9C) or mSBC (0xAD) frame header. A frame whose
    /// bitpool exceeds the maximum for its configuration is rejected.</summary>
    public static bool TryReadHeader(ReadOnlySpan<byte> data, out SbcFrameInfo info)
    {
        info = default;
        // Four bytes are required, which covers the CRC byte as well as the header.
        if (data.Length < 4) return false;
        // mSBC returns its fixed parameters without reading bytes 1-2 or checking the bitpool.
        if (data[0] == 0xAD)
        {
            // mSBC: fixed parameters.
            info = new SbcFrameInfo(
                frequencyIndex: 0, blocks: 15, mode: SbcChannelMode.Mono,
                snr: false, subbands: 8, bitpool: 26, msbc: true);
            return true;
        }
        if (data[0] != 0x9C) return false;

        byte h = data[1];
        int frequencyIndex = h >> 6;
        // The 2-bit field maps 0..3 to 4, 8, 12 or 16 blocks.
        int blocks = ((h >> 4 & 0b11) + 1) * 4;
        var mode = (SbcChannelMode)(h >> 2 & 0b11);
        bool snr = (h >> 1 & 1) != 0;
        int subbands = (h & 1) != 0 ? 8 : 4;
        int bitpool = data[2];
        info = new SbcFrameInfo(frequencyIndex, blocks, mode, snr, subbands, bitpool, false);
        return BitpoolFits(in info);
    }

    /// <summary>Bitpool maximum rule (allocation method ignored:
    /// this decoder accepts both).</summary>
    private static bool BitpoolFits(in SbcFrameInfo f)
    {
        bool stereo = f.Channels == 2;
        bool dual = f.Mode == SbcChannelMode.DualChannel;
        bool join = f.Mode == SbcChannelMode.JointStereo;
        bool biPerSb = join || f.Mode == SbcChannelMode.Stereo;
        // For 16 blocks, 8 subbands, mono: (2048 - 32 - 32) / 16 = 124, and min(124, 128) = 124.
        int max = Math.Min(
            (16 * f.Subbands * f.Blocks * (stereo ? 2 : 1) - 32
                - 4 * f.Subbands * (stereo ? 2 : 1) - (join ? f.Subbands : 0))
            / (f.Blocks * (dual ? 2 : 1)),
            (biPerSb ? 32 : 16) * f.Subbands);
        return f.Bitpool <= max;
    }

    // MARK: - Decode

    /// <summary>
    /// Decodes one SBC or mSBC frame into 16-bit PCM, channels interleaved. Returns the number of
    /// samples written (blocks × subbands × channels), or 0 when the frame is short, its header
    /// is not SBC, its CRC does not match, or <paramref name="pcm"/> cannot hold it.
    /// </summary>
    public int Decode(ReadOnlySpan<byte> frame, Span<short> pcm, out SbcFrameInfo info)
    {
        if (!TryReadHeader(frame, out info) || frame.Length < info.FrameLength) return 0;
        int sb = info.Subbands, nch = info.Channels, blocks = info.Blocks;
        if (pcm.Length < blocks * sb * nch) return 0;

        var bits = new BitReader(frame[4..]);
        bool joint = info.Mode == SbcChannelMode.JointStereo;
        if (joint)
        {
            // One join flag per subband but the last, whose bit is reserved.
            for (int i = 0; i < sb - 1; i++) _join[i] = bits.Read(1) != 0;
            bits.Read(1);
            _join[sb - 1] = false;
        }
        for (int ch = 0; ch < nch; ch++)
            for (int i = 0; i < sb; i++)
                _scf[ch, i] = bits.Read(4);

        // The CRC covers the join flags and the scale factors.
        if (Crc8(frame, (joint ? sb : 0) + 4 * sb * nch) != frame[3]) return 0;

        // Mono and dual channel allocate each channel on its own bitpool; stereo shares one.
        if (info.Mode is SbcChannelMode.Mono or SbcChannelMode.DualChannel)
            for (int ch = 0; ch < nch; ch++) Allocate(in info, ch, 1);
        else
            Allocate(in info, 0, 2);

        for (int blk = 0; blk < blocks; blk++)
            for (int ch = 0; ch < nch; ch++)
                for (int i = 0; i < sb; i++)
                {
                    int b = _bits[ch, i];
                    if (b == 0) { _sb[blk, ch, i] = 0; continue; }
                    // Levels 2^b - 1 spread over ±2^(scf+1), each sample at the middle of its step.
                    double levels = (1 << b) - 1;
                    _sb[blk, ch, i] = (1 << (_scf[ch, i] + 1)) * ((bits.Read(b) * 2.0 + 1.0) / levels - 1.0);
                }

        if (joint)
            for (int blk = 0; blk < blocks; blk++)
                for (int i = 0; i < sb; i++)
                {
                    if (!_join[i]) continue;
                    // A joined subband carries mid and side: left = m + s, right = m - s.
                    double m = _sb[blk, 0, i], d = _sb[blk, 1, i];
                    _sb[blk, 0, i] = m + d;
                    _sb[blk, 1, i] = m - d;
                }

        // A change of subband count starts the synthesis history over.
        if (_stateSubbands != sb) { Reset(); _stateSubbands = sb; }

        Span<double> s = stackalloc double[8];
        for (int blk = 0; blk < blocks; blk++)
            for (int ch = 0; ch < nch; ch++)
            {
                for (int i = 0; i < sb; i++) s[i] = _sb[blk, ch, i];
                Synthesize(_v[ch], s[..sb], sb, pcm, blk * sb * nch + ch, nch);
            }
        return blocks * sb * nch;
    }

    // MARK: - Synthesis

    private static void Synthesize(double[] v, ReadOnlySpan<double> s, int m,
        Span<short> pcm, int offset, int stride)
    {
        // Shifts the history up by 2m and drops the oldest 2m values. Array.Copy handles the
        // overlap within the same array. Only the first 20m entries are used, so 80 of the 160
        // when m is 4.
        Array.Copy(v, 0, v, 2 * m, 18 * m);

        var matrix = m == 4 ? Matrix4 : Matrix8;
        for (int k = 0; k < 2 * m; k++)
        {
            double sum = 0;
            for (int i = 0; i < m; i++) sum += matrix[k, i] * s[i];
            v[k] = sum;
        }

        var window = m == 4 ? Window4 : Window8;
        for (int i = 0; i < m; i++)
        {
            double sum = 0;
            for (int j = 0; j < 10; j++)
            {
                // idx stays below 10m, so blockIdx reaches at most 4 and the highest index read is
                // 20m - 1, which fits in v.
                int idx = i + m * j;
                int blockIdx = idx / (2 * m);
                int rem = idx % (2 * m);
                double vv = rem < m
                    ? v[blockIdx * 4 * m + rem]
                    : v[blockIdx * 4 * m + 3 * m + (rem - m)];
                sum += vv * window[idx];
            }
            // Rounds to even at .5, then clamps so loud samples saturate instead of wrapping.
            pcm[offset + i * stride] = (short)Math.Clamp(Math.Round(sum), short.MinValue, short.MaxValue);
        }
    }

    // MARK: - Allocation

    private void Allocate(in SbcFrameInfo f, int firstCh, int nch)
    {
        int sb = f.Subbands;
        // Rows are indexed by FrequencyIndex (0..3), the same order as SampleRate.
        var offsets = sb == 4 ? Offset4[f.FrequencyIndex] : Offset8[f.FrequencyIndex];

        // Sized for at most 2 channels × 8 subbands, indexed [ch * sb + i].
        Span<int> bitneed = stackalloc int[2 * 8];
        int max = 0;
        for (int ch = 0; ch < nch; ch++)
        {
            for (int i = 0; i < sb; i++)
            {
                int s = _scf[firstCh + ch, i];
                int d;
                if (f.Snr)
                {
                    d = s;
                }
                else if (s == 0)
                {
                    // Without SNR, a zero scale factor ranks below every normal need.
                    d = -5;
                }
                else
                {
                    int diff = s - offsets[i];
                    // Positive differences are halved and negative ones are kept whole. For
                    // example, 9 - 2 gives 3, while 1 - 2 gives -1.
                    d = diff > 0 ? diff / 2 : diff;
                }
                bitneed[ch * sb + i] = d;
                if (d > max) max = d;
            }
        }

        int bits = f.Bitpool;
        int bitcount = 0;
        int sliceNeed = 0;
        int loudness = max + 1;

        do
        {
            loudness--;
            bitcount += sliceNeed;
            sliceNeed = 0;
            for (int i = 0; i < nch * sb; i++)
            {
                int bn = bitneed[i];
                // A subband at exactly loudness + 1 costs 2 bits in this slice, because it enters
                // the allocation at the 2-bit minimum. Subbands more than 15 above loudness are
                // already capped at 16.
                if (bn > loudness + 1 && bn < loudness + 16) sliceNeed++;
                else if (bn == loudness + 1) sliceNeed += 2;
            }
        }
        while (bitcount + sliceNeed < bits && loudness > -32);

        if (bitcount + sliceNeed == bits)
        {
            bitcount += sliceNeed;
            loudness--;
        }
        for (int ch = 0; ch < nch; ch++)
        {
            for (int i = 0; i < sb; i++)
            {
                int bn = bitneed[ch * sb + i];
                // Needs below loudness + 2 get no bits, so no subband is left with a single bit.
                // Others get their excess over loudness, capped at 16.
                _bits[firstCh + ch, i] = bn < loudness + 2
                    ? 0
                    : Math.Min(bn - loudness, 16);
            }
        }

        // Channels are interleaved within each subband, so spare bits go to the lowest subbands
        // first.
        int c = 0, i_ = 0;
        while (bitcount < bits && i_ < sb)
        {
            int b = _bits[firstCh + c, i_];
            if (b >= 2 && b < 16)
            {
                _bits[firstCh + c, i_] = b + 1;
                bitcount++;
            }
            else if (bitneed[c * sb + i_] == loudness + 1 && bits > bitcount + 1)
            {
                _bits[firstCh + c, i_] = 2;
                bitcount += 2;
            }
            if (++c == nch) { c = 0; i_++; }
        }

        c = 0; i_ = 0;
        while (bitcount < bits && i_ < sb)
        {
            if (_bits[firstCh + c, i_] < 16)
            {
                _bits[firstCh + c, i_]++;
                bitcount++;
            }
            if (++c == nch) { c = 0; i_++; }
        }
    }

    // MARK: - CRC

    /// <summary>CRC-8 over the header bytes plus the first <paramref name="dataBits"/>
    /// payload bits, MSB-first, poly 0x1D, init 0x0F.</summary>
    /// <param name="frame">The full frame: header at [0..2], CRC at [3].</param>
    internal static byte Crc8(ReadOnlySpan<byte> frame, int dataBits)
    {
        byte Step(byte crc, int bit)
        {
            int inBit = (bit ^ (crc >> 7)) & 1;
            crc = (byte)(crc << 1);
            if (inBit != 0) crc ^= 0x1D;
            return crc;
        }

        byte c = 0xF;
        // Byte 0 (the sync byte) and byte 3 (the CRC itself) are not part of the checksum.
        for (int i = 7; i >= 0; i--) c = Step(c, (frame[1] >> i) & 1);  // header bits 8-15
        for (int i = 7; i >= 0; i--) c = Step(c, (frame[2] >> i) & 1);  // header bits 16-23
        // Payload bits start at byte 4, right after the CRC byte.
        for (int i = 0; i < dataBits; i++) c = Step(c, (frame[4 + (i >> 3)] >> (7 - (i & 7))) & 1);
        return c;
    }

    /// <summary>Tiny MSB-first bit reader.</summary>
    private ref struct BitReader
    {
        private readonly ReadOnlySpan<byte> _buf;
        private int _bitPos;

        public BitReader(ReadOnlySpan<byte> buf) { _buf = buf; _bitPos = 0; }

        public int Read(int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++)
            {
                int byteIndex = _bitPos >> 3;
                // Bits past the end of the buffer read as 0 instead of throwing.
                int bit = byteIndex < _buf.Length ? (_buf[byteIndex] >> (7 - (_bitPos & 7))) & 1 : 0;
                v = (v << 1) | bit;
                _bitPos++;
            }
            return v;
        }
    }
}
