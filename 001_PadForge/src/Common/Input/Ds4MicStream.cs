using System;

namespace PadForge.Common.Input;

/// <summary>
/// Decodes the controller's SBC microphone frames into 16 kHz mono PCM. Frame counters are
/// tracked: duplicates and out-of-order frames are dropped, short gaps are concealed with a
/// decaying repeat crossfaded into the next real frame, and longer gaps reset the decoder.
/// </summary>
internal sealed class Ds4MicStream
{
    public delegate void Pcm16kSink(ReadOnlySpan<short> mono16k);

    public const int MaxConcealedFrames = 4;
    private const double ConcealDecay = 0.82;
    private const int CrossfadeSamples = 16;

    private readonly SbcDecoder _decoder = new();
    private readonly short[] _frame = new short[256];
    private readonly short[] _last = new short[128];
    private readonly short[] _conceal = new short[128];
    private int _lastCount;
    private ushort _lastSequence;
    private bool _haveSequence;

    public const int SourceRate = 16000;

    /// <summary>Telemetry: decoded, concealed, gaps, decode failures, out-of-order frames.</summary>
    public long FramesDecoded, FramesConcealed, Discontinuities, DecodeFailures, OutOfOrder;

    /// <summary>
    /// Fresh SBC decoder state for a new connection.
    /// </summary>
    public void Reset()
    {
        // _lastSequence is kept, but it is ignored until the next frame because _haveSequence is
        // cleared.
        _decoder.Reset();
        _lastCount = 0;
        _haveSequence = false;
    }

    public void Feed(ushort sequence, ReadOnlySpan<byte> frame, Pcm16kSink sink)
    {
        int lost = 0;
        if (_haveSequence)
        {
            // Unsigned wrap gives the forward distance: last 65535 and new 2 gives a delta of 3. A
            // delta of 0x8000 or more counts as an older frame; for example, last 10 and new 9
            // gives 65535.
            ushort delta = (ushort)(sequence - _lastSequence);
            if (delta == 0)
                return;                              // listener double-deliver
            if (delta >= 0x8000)
            {
                OutOfOrder++;
                return;
            }

            // A delta of 3 means two frames are concealed. More than MaxConcealedFrames skips
            // concealment and restarts the decoder instead.
            lost = delta - 1;
            if (lost > MaxConcealedFrames)
            {
                Discontinuities++;
                _decoder.Reset();
                _lastCount = 0;
                lost = 0;
            }
        }

        int n = _decoder.Decode(frame, _frame, out var info);
        // A failed frame leaves _lastSequence unchanged, so the next good frame's gap counts it as
        // lost.
        if (n <= 0 || info.Channels != 1 || info.SampleRate != SourceRate)
        {
            DecodeFailures++;                        // decoder bug or wire corruption: log it
            return;
        }

        FramesDecoded++;

        if (lost > 0)
        {
            // Conceal each skipped tile as a decaying repeat of the last delivered audio,
            // then crossfade the first real tile in from the repeat instead of a step.
            for (int k = 0; k < lost; k++)
            {
                int denom = _lastCount > 0 ? _lastCount : n;
                // The first repeat plays at 0.82 and the fourth at about 0.45.
                double gain = Math.Pow(ConcealDecay, k + 1);
                for (int i = 0; i < denom; i++)
                    _conceal[i] = _lastCount > 0
                        ? (short)Math.Clamp(Math.Round(_last[i] * gain), -32768, 32767)
                        : (short)0;

                sink(_conceal.AsSpan(0, denom));
                FramesConcealed++;
            }

            if (_lastCount > 0)
            {
                int cf = Math.Min(CrossfadeSamples, Math.Min(n, _lastCount));
                // 0.82^lost is the gain of the last concealed frame, so the fade starts where the
                // concealment left off.
                double lastGain = Math.Pow(ConcealDecay, lost);
                int lastStart = _lastCount - cf;
                for (int i = 0; i < cf; i++)
                {
                    // t runs from 1/(cf+1) to cf/(cf+1). With cf at 16 the first sample is 1/17
                    // new audio, and no sample is purely old.
                    double t = (i + 1.0) / (cf + 1);
                    double prev = _last[lastStart + i] * lastGain;
                    _frame[i] = (short)Math.Clamp(Math.Round(prev * (1 - t) + _frame[i] * t),
                        -32768, 32767);
                }
            }
        }

        sink(_frame.AsSpan(0, n));
        // _last keeps the crossfaded frame, not the raw decode. It holds 128 samples, so n must
        // not exceed that.
        Array.Copy(_frame, _last, n);
        _lastCount = n;
        _lastSequence = sequence;
        _haveSequence = true;
    }
}

/// <summary>
/// 3x PCM resampler: 16 kHz input to 48 kHz output.
/// </summary>
internal sealed class Upsampler3x
{
    private const int Factor = 3;
    private const int TapsPerPhase = 32;
    private const double CutoffHz = 7400.0;
    private const double OutputRate = 48000.0;
    private readonly double[] _history = new double[TapsPerPhase];

    /// <summary>Polyphase windowed-sinc low-pass (Blackman window, cutoff just under 8 kHz).</summary>
    private static readonly double[][] Phases = BuildPhases();

    private static double[][] BuildPhases()
    {
        const int taps = TapsPerPhase * Factor;
        // 7400 Hz at the 48 kHz output rate is about 0.154 cycles per sample, below the 8 kHz
        // Nyquist of the 16 kHz input.
        double fc = CutoffHz / OutputRate;
        double center = (taps - 1) / 2.0;
        var prototype = new double[taps];
        for (int n = 0; n < taps; n++)
        {
            double x = n - center;
            double sinc = x == 0.0
                ? 2.0 * fc
                : Math.Sin(2.0 * Math.PI * fc * x) / (Math.PI * x);
            double window = 0.42 - 0.5 * Math.Cos(2.0 * Math.PI * n / (taps - 1))
                                 + 0.08 * Math.Cos(4.0 * Math.PI * n / (taps - 1));
            prototype[n] = sinc * window;
        }

        // Normalize each phase to unity DC gain.
        var phases = new double[Factor][];
        for (int p = 0; p < Factor; p++)
        {
            phases[p] = new double[TapsPerPhase];
            double sum = 0.0;
            for (int k = 0; k < TapsPerPhase; k++)
            {
                phases[p][k] = prototype[k * Factor + p];
                sum += phases[p][k];
            }

            for (int k = 0; k < TapsPerPhase; k++)
                phases[p][k] /= sum;
        }

        return phases;
    }

    public void Reset() => Array.Clear(_history);

    /// <summary>Writes exactly Factor samples per input sample into output; returns count.</summary>
    public int Process(ReadOnlySpan<short> input, Span<short> output)
    {
        int written = 0;
        foreach (short sample in input)
        {
            // The newest sample goes to [0]. History carries across calls, so consecutive buffers
            // join without a seam.
            Array.Copy(_history, 0, _history, 1, TapsPerPhase - 1);
            _history[0] = sample;
            for (int p = 0; p < Factor; p++)
            {
                var coeffs = Phases[p];
                double acc = 0.0;
                for (int k = 0; k < TapsPerPhase; k++)
                    acc += coeffs[k] * _history[k];

                // The output span must hold three samples per input sample; for example, 128 in
                // gives 384 out.
                output[written++] = (short)Math.Clamp(Math.Round(acc), -32768, 32767);
            }
        }

        return written;
    }
}
