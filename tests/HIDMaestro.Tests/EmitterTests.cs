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

    private static Type Compile(string methods, string assembly = "EmittedKernels")
    {
        string source = "using System;\nusing System.Runtime.CompilerServices;\nusing System.Runtime.Intrinsics;\n" +
                        "public static unsafe class Kernels\n{\n" + methods + "}\n";
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator)
            .Select(p => MetadataReference.CreateFromFile(p));
        var compilation = CSharpCompilation.Create(assembly, [CSharpSyntaxTree.ParseText(source)], references,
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

    [Fact]
    public void AnEmittedStateKernelWritesWhatTheStateProgramWrites()
    {
        string fields = """
        [
          { "byte": 1, "type": "uint8-axis", "semantic": "leftStickX", "center": 126 },
          { "byte": 2, "type": "uint8-trigger", "semantic": "leftTrigger", "invert": true },
          { "byte": 3, "type": "uint16-trigger", "semantic": "rightTrigger" },
          { "byte": 5, "type": "int16-axis", "semantic": "rightStickY" },
          { "byte": 7, "type": "button-mask", "bits": "0-11", "buttons": ["A", "#5", "DPAD_UP", "DPAD_RIGHT", "LT_DIGITAL", "RT_DIGITAL", "Start", "_", "LEFTPAD_TOUCH", "Y"], "triggerThreshold": { "max": 255, "at": 30 } },
          { "byte": 9, "type": "button-mask", "bits": "4-7", "buttons": ["DPAD_DOWN", "DPAD_LEFT", "X", "B"], "dpad": "resolved" },
          { "byte": 9, "type": "hat-octant", "bits": "0-3" },
          { "byte": 10, "type": "stick12-pair", "semantic": "leftStick", "invert": true },
          { "byte": 13, "type": "int16-le", "semantic": "gyroYaw" },
          { "byte": 15, "type": "int16-le", "semantic": "accelGY", "scale": [8192, 3], "negate": true, "repeat": [2, 4] },
          { "byte": 44, "type": "int16-le", "semantic": "accelGX", "scale": 100 },
          { "byte": 46, "type": "int16-le", "semantic": "accelGZ", "scale": 100 },
          { "byte": 48, "type": "int16-le", "semantic": "gyroDpsX", "scale": 16 },
          { "byte": 50, "type": "int16-le", "semantic": "gyroDpsY", "scale": 16 },
          { "byte": 52, "type": "int16-le", "semantic": "gyroDpsZ", "scale": 16 },
          { "byte": 54, "type": "int16-le", "semantic": "gyroPitch" },
          { "byte": 56, "type": "int16-le", "semantic": "accelX" },
          { "byte": 58, "type": "int16-le", "semantic": "accelY" },
          { "byte": 60, "type": "uint10-be", "semantic": "accelZ", "resolution": 1, "sourceResolution": 64 },
          { "byte": 17, "type": "uint8-pressure", "semantic": "pressureB" },
          { "byte": 21, "type": "uint8-level-map", "levels": [0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100], "chargingValue": 238, "fullValue": 239 },
          { "byte": 22, "type": "uint8-battery", "bits": "0-2", "fullValue": 7 },
          { "byte": 22, "type": "bitfield", "bits": "3-7", "buttons": ["batteryCharging", "batteryFull", "micMuted", "headphonesConnected", "cableConnected"] },
          { "byte": 23, "type": "touchpad-finger", "semantic": "touchpadFinger0" },
          { "byte": 27, "type": "int16-pad-or-stick", "semantic": "rightPadX", "invert": true },
          { "byte": 29, "type": "uint16-pressure", "semantic": "leftPadPressure", "min": 100, "max": 900 },
          { "byte": 31, "type": "uint10-be", "semantic": "gyroRoll", "resolution": 3, "sourceResolution": 8, "center": 500 },
          { "byte": 33, "type": "uint32-le", "semantic": "sensorTimestamp" },
          { "byte": 37, "type": "uint8", "semantic": "touchpadPacketCounter" },
          { "byte": 38, "type": "uint8-rolling", "initial": 3, "stride": 2 },
          { "byte": 40, "type": "crc32-le", "scope": { "prefix": [161, 2], "from": 0, "to": 39 } }
        ]
        """;
        ProgramSpec? spec = StateLowering.Lower(System.Text.Json.JsonDocument.Parse(fields).RootElement, 62, 0x11, true, out _, out string reason);
        Assert.True(spec != null, reason);
        ValidProgram v = ProgramForm.Validate(spec);
        // The state kernel reaches the library's internal helpers, which it sees as this
        // assembly does.
        var kernel = Compile(Emitter.EmitStateKernel(v, "KState"), "HIDMaestro.Tests").GetMethod("KState")!.MethodHandle.GetFunctionPointer();
        var interpreter = new StateRunner(v, interpretOnly: true);

        var random = new Random(11);
        float F() => random.Next(10) == 0 ? float.NaN : (float)(random.NextDouble() * 1.2 - 0.1);
        for (int i = 0; i < 300; i++)
        {
            var st = new HMGamepadState
            {
                Buttons = (HMButton)random.Next(), Hat = (HMHat)random.Next(10), GyroYaw = (short)random.Next(), GyroRoll = (short)random.Next(),
                AccelGX = (float)(random.NextDouble() * 16 - 8), AccelGY = (float)(random.NextDouble() * 16 - 8), AccelGZ = (float)random.NextDouble(),
                GyroDpsX = (float)(random.NextDouble() * 900), GyroDpsY = -(float)random.NextDouble(), GyroDpsZ = (float)(random.NextDouble() * 90),
                GyroPitch = (short)random.Next(), AccelX = (short)random.Next(), AccelY = (short)random.Next(), AccelZ = (short)random.Next(), PressureB = (byte)(random.Next(3) == 0 ? random.Next(256) : 0),
                BatteryLevel = (byte)random.Next(12), BatteryCharging = random.Next(2) == 0, BatteryFull = random.Next(3) == 0,
                MicMuted = random.Next(2) == 0, HeadphonesConnected = random.Next(2) == 0,
                TouchpadFinger0Active = random.Next(2) == 0, TouchpadFinger0Id = (byte)random.Next(256),
                TouchpadFinger0X = (ushort)random.Next(4096), TouchpadFinger0Y = (ushort)random.Next(4096),
                TouchpadFinger0Pressure = random.Next(2) == 0 ? 0f : (float)random.NextDouble(),
                TouchpadFinger1Active = random.Next(2) == 0, TouchpadFinger1X = (ushort)random.Next(1920),
                SensorTimestamp = (uint)random.Next(), TouchpadPacketCounter = (byte)random.Next(256),
            };
            float[] slots = [F(), F(), F(), F(), F(), F()];
            uint[] counters = [(uint)random.Next(), 0];
            var expected = new byte[62];
            var actual = new byte[62];
            fixed (float* sl = slots)
            fixed (byte* e = expected, a = actual)
            fixed (uint* c = counters)
            {
                interpreter.Run(in st, sl, e, c);
                ((delegate*<in HMGamepadState, float*, byte*, uint*, void>)kernel)(in st, sl, a, c);
            }
            Assert.Equal(expected, actual);
        }
    }

    [Fact]
    public void TheBuiltCatalogIsWhatTheEmitterWritesForTheShippedProfiles()
    {
        // Each shipped profile's model compiled, as a controller compiles it, gives the programs and
        // the layout sets the catalog is emitted from.
        var models = ProfileDatabase.LoadEmbedded().All.Select(p => p.GetOrCompileModel()).ToList();
        string emitted = Emitter.EmitFile(models.SelectMany(m => m.AllPrograms),
            models.Select(m => m.LayoutSet).OfType<ProgramSet>(), "HIDMaestro.Internal.Programs", "CatalogKernels",
            null, models.Select(m => m.StateProgram).OfType<ValidProgram>());
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "PadForge.sln"))) root = Path.GetDirectoryName(root)!;
        string built = File.ReadAllText(Path.Combine(root, "002_HIDMaestro/src/Internal/Programs/CatalogKernels.Emitted.cs"));
        Assert.Equal(emitted, built);
        Assert.Empty(CatalogKernels.ByHash);
        Assert.False(CatalogKernels.TryBindSet("any", null!, out _));
    }
}
