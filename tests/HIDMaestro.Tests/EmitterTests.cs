using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using HIDMaestro.Internal;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Tests;

public unsafe class EmitterTests
{
    // Every op a report kernel emits, a block that overwrites an unconditional byte, and a
    // condition whose first term is negated.
    private static ValidProgram Program()
    {
        byte[] hat = [0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x0F];
        byte[] four = [0, 9, 3, 4, 7, 1, 2, 8, 5, 5, 6, 0, 11, 12, 3, 1];
        byte[] three = [4, 0, 13, 2, 7, 7, 1, 10];
        var spec = new ProgramSpec("every op", 20, 12, [8, 4],
        [
            new ConstOp(0, [0xA5, 0x00, 0x10]),
            new BitsOp([0, 8, 9, 12, 15, 11]),
            new LookupOp(16, 3, 2, [0, 2, 4, 6, 8, 0x0A, 0x0C, 0x0E]),
            new XorOp(3, 3, 1, 0x5A),
            new CopyOp(4, 4, 2),
            new Swap16Op(6, 6, 1),
            new FieldOp(new Src(64, 12), 2048, true, 3, 4, 10, -1000, 1000, false, 8, 2, false),
            new FieldOp(new Src(72, 16, true), 0, false, 1, 1, 0, 0, 0, true, 10, 2, true),
            new Pack12Op(0, 2, 12),
            new CounterOp(1, 15, 2, 3, 7, true),
            new Hat8Op(new Src(80, 8), new Src(88, 8), 128, 20, false, hat, 17),
            new MaxOfOp([new DecodeTerm([new Src(0, 2), new Src(4, 2)], four), new DecodeTerm([new Src(8, 3)], three)], 18),
            new WhenOp(new Condition(
            [
                [new Term(0, 0xFF, 5, true, null), new Term(1, 0x0F, 0, false, [1, 2])],
                [new Term(0, 0xFF, 9, false, null)],
            ]), [new ConstOp(4, [0xEE]), new CopyOp(0, 19, 1), new CounterOp(0, 16, 1, 1, 0)]),
        ]);
        return ProgramForm.Validate(spec);
    }

    private static Type Compile(string methods)
    {
        string source = "using System;\nusing System.Runtime.CompilerServices;\nusing System.Runtime.Intrinsics;\n" +
                        "public static unsafe class Kernels\n{\n" + methods + "}\n";
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator)
            .Select(p => MetadataReference.CreateFromFile(p));
        var compilation = CSharpCompilation.Create("EmittedKernels", [CSharpSyntaxTree.ParseText(source)], references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, allowUnsafe: true, optimizationLevel: OptimizationLevel.Release));
        using var image = new MemoryStream();
        var result = compilation.Emit(image);
        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        return Assembly.Load(image.ToArray()).GetType("Kernels")!;
    }

    private static byte[] Run(delegate*<byte*, byte*, uint*, uint*, void> kernel, ReportProgram? interpreter,
        byte[] state, uint[] registers, uint[] counters)
    {
        // The report starts dirty, so a store the path leaves out shows.
        var d = Enumerable.Repeat((byte)0xCC, 20).ToArray();
        fixed (byte* s = state)
        fixed (byte* pd = d)
        fixed (uint* r = registers, c = counters)
        {
            if (kernel != null) kernel(s, pd, r, c);
            else interpreter!.Run(s, pd, r, c);
        }
        return d;
    }

    private static IEnumerable<(byte[] State, uint[] Registers, uint[] Counters)> Inputs()
    {
        var random = new Random(7);
        for (int i = 0; i < 400; i++)
        {
            var state = new byte[16];
            random.NextBytes(state);
            uint r0 = (i % 3) switch { 0 => 5u, 1 => 9u, _ => (uint)random.Next(256) };
            yield return (state, [r0, (uint)random.Next(16)], [(uint)random.Next(), (uint)random.Next()]);
        }
    }

    [Fact]
    public void EmittedKernelsBuildWhatTheInterpreterBuildsAndEveryMutationShows()
    {
        ValidProgram v = Program();
        PathMutation[] mutations = [PathMutation.None, PathMutation.ReadOneBitNarrower, PathMutation.MaskedShiftDropped,
                                    PathMutation.ZeroTemplateSkipped, PathMutation.BlocksFirst];
        Type kernels = Compile(string.Concat(mutations.Select(m => Emitter.EmitKernel(v, m, "K" + m))));
        var pointer = mutations.ToDictionary(m => m, m => kernels.GetMethod("K" + m)!.MethodHandle.GetFunctionPointer());

        var interpreter = new ReportProgram(v);
        var caught = new HashSet<object>();
        var interpMutants = new[] { InterpMutation.FieldOffsetPlusOne, InterpMutation.NotEqualIgnored }
            .ToDictionary(m => m, m => new ReportProgram(v, m));
        foreach (var (state, registers, counters) in Inputs())
        {
            byte[] expected = Run(null, interpreter, state, registers, counters);
            Assert.Equal(expected, Run((delegate*<byte*, byte*, uint*, uint*, void>)pointer[PathMutation.None], null, state, registers, counters));
            foreach (PathMutation m in mutations.Skip(1))
                if (!Run((delegate*<byte*, byte*, uint*, uint*, void>)pointer[m], null, state, registers, counters).SequenceEqual(expected)) caught.Add(m);
            foreach (var (m, mutant) in interpMutants)
                if (!Run(null, mutant, state, registers, counters).SequenceEqual(expected)) caught.Add(m);
        }
        Assert.Equal(mutations.Length - 1 + interpMutants.Count, caught.Count);
    }
}
