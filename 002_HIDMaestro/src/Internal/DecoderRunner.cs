using System.Linq;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

/// <summary>
/// One decoder, bound either to a catalog kernel or to the interpreter, and the decision of which input buffer it runs on.
/// </summary>
internal sealed unsafe partial class DecoderRunner(DecoderForm form, delegate*<byte*, byte*, uint*, uint*, void> kernel, ReportProgram? interpreted)
{
    public DecoderForm Form { get; } = form;
    public bool Generated => _kernel != default;

    /// <summary>
    /// Runs the captured input through the decoder; false when the input is shorter than the decoder's minimum length.
    /// </summary>
    public unsafe bool RunOutput(byte reportId, byte[] data, int dataSize, byte[] scratch, byte* d)
    {
        int need = Form.MinLength;
        // The data excludes the report id, which the decoder counts; with MinLength 10, dataSize
        // must be at least 9.
        if (dataSize + 1 < need) return false;
        // In place when allowed and the buffer is long enough: the base is one byte before the data.
        // Otherwise the report id and the data are copied into the caller's scratch.
        if (_inPlace && data.Length >= need + 3)
        {
            // The base is one byte before the data, so offset 0 is not the report id; _inPlace
            // excludes max-of parts that would read it.
            fixed (byte* p = data) Run(p - 1, d);
        }
        else
        {
            scratch[0] = reportId;
            // Writes the id followed by exactly need - 1 data bytes, so scratch must hold at least
            // need bytes.
            System.Buffer.BlockCopy(data, 0, scratch, 1, need - 1);
            fixed (byte* p = scratch) Run(p, d);
        }
        return true;
    }

    private readonly delegate*<byte*, byte*, uint*, uint*, void> _kernel = kernel;
    private readonly ReportProgram? _interpreted = interpreted;

    /// <summary>
    /// A decoder runs in place unless one of its max-of terms reads a part starting within the first byte.
    /// </summary>
    private readonly bool _inPlace = !form.Program.Spec.Ops.OfType<MaxOfOp>().SelectMany(m => m.Terms).SelectMany(t => t.Parts).Any(p => p.BitOffset < 8);
}
