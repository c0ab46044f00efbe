/*
 * Tests the pure colour maths behind screen-colour lighting on small hand-built frames of packed
 * 0xRRGGBB cells: area averages, the dominant hue, saturation and dimming curves, smoothing steps,
 * rotation into display orientation and scRGB conversion. It also drives ScreenCaptureWorker one
 * Step at a time with a fake grabber and an injected clock, reading each Step's return value as
 * the wait before the next one.
 */
using PadForge.Common.Input.ScreenColor;
using PadForge.ViewModels;

namespace PadForge.Tests;

public class ScreenColorMathTests
{
    private const int Red = 0xFF0000, Green = 0x00FF00, Blue = 0x0000FF, Grey = 0x808080, White = 0xFFFFFF, Black = 0;

    /// <summary>A 6×6 frame: each third of the screen is a 2×2 block of one colour.</summary>
    private static ScreenFrame Thirds(params int[] nine)
    {
        // Cell (row, col) takes nine[(row / 2)·3 + col / 2]; for example, row 3, col 5 reads
        // nine[5]. Each of the nine colours fills a 2×2 block of the 6×6 grid.
        var cells = new int[36];
        for (int row = 0; row < 6; row++)
            for (int col = 0; col < 6; col++)
                cells[row * 6 + col] = nine[(row / 2) * 3 + col / 2];
        return new ScreenFrame(6, 6, cells);
    }

    [Fact]
    public void AnAreaReadsTheColourOfItsPartOfTheScreen()
    {
        // The layout by rows is red, green, blue / grey, white, black / blue, red, green.
        var frame = Thirds(Red, Green, Blue, Grey, White, Black, Blue, Red, Green);

        int Read(ScreenColorArea area) => ScreenColorMath.Average(frame, ScreenColorMath.RectOf(area, 0, 0, 0, 0));

        Assert.Equal(Red, Read(ScreenColorArea.TopLeft));
        Assert.Equal(Blue, Read(ScreenColorArea.TopRight));
        Assert.Equal(White, Read(ScreenColorArea.Center));
        Assert.Equal(Black, Read(ScreenColorArea.Right));
        Assert.Equal(Green, Read(ScreenColorArea.BottomRight));
        // Custom: the left half of the top third covers two red columns and one green one.
        var custom = ScreenColorMath.RectOf(ScreenColorArea.Custom, 0, 0, 50, 33);
        // Columns 0–2 hold red, red and green, so red averages 255·2/3 = 170 (0xAA) and green
        // 255/3 = 85 (0x55).
        Assert.Equal(0xAA5500, ScreenColorMath.Average(frame, custom));
    }

    [Fact]
    public void MostCommonPicksTheHueClusterOverMoreNeutralCells()
    {
        // Two thirds of the cells grey or white, one third a strong blue in two shades.
        var cells = Enumerable.Repeat(Grey, 6).Concat(Enumerable.Repeat(White, 6))
            .Concat([0x0000F0, 0x0000F0, 0x0000F0, 0x1010D0, 0x1010D0, 0x1010D0]).ToArray();
        // Eighteen cells in a 6×3 frame: six grey, six white and six blue in two shades.
        var frame = new ScreenFrame(6, 3, cells);
        var whole = ScreenColorMath.RectOf(ScreenColorArea.WholeScreen, 0, 0, 0, 0);

        var blue = ScreenColorMath.MostCommon(frame, whole);

        // The dominant colour must carry almost no red and a blue between the two shades.
        Assert.Equal(0, blue >> 16 & 0xF0);
        Assert.InRange(blue & 0xFF, 0xD0, 0xF0);
        // The plain average is washed out by the neutral cells.
        Assert.True((ScreenColorMath.Average(frame, whole) >> 16 & 0xFF) > 0x60);
        // A screen with no hue at all reads as its neutral colour.
        Assert.Equal(Grey, ScreenColorMath.MostCommon(new ScreenFrame(2, 1, [Grey, Grey]), whole));
    }

    [Fact]
    public void ColourCurveAndEasing()
    {
        Assert.Equal(Grey, ScreenColorMath.Saturate(Grey, 0));
        var grey = ScreenColorMath.Saturate(Red, 0);
        Assert.Equal(grey >> 16 & 0xFF, grey & 0xFF);           // pure grey
        Assert.Equal(0x4F, grey & 0xFF);                          // red's own perceived level: 0.3086 × 255
        Assert.Equal(Red, ScreenColorMath.Saturate(Red, 100));
        // Dimming to 50 takes 0xFF to 0x80, and a negative level is held at black.
        Assert.Equal(0x800000, ScreenColorMath.Dim(Red, 50));
        Assert.Equal(Black, ScreenColorMath.Dim(Red, -5));

        // The results fit a step of 1 − e^(−elapsed/timeConstant): a zero time constant jumps
        // straight to the target, no elapsed time does not move at all, and equal values give
        // about 0.632.
        Assert.Equal(1f, ScreenColorMath.SmoothingStep(16, 0));
        Assert.Equal(0f, ScreenColorMath.SmoothingStep(0, 30));
        Assert.Equal(1 - MathF.Exp(-1), ScreenColorMath.SmoothingStep(100, 100), 4);
    }

    [Fact]
    public void RotatedDesktopsAreReadInDisplayOrientation()
    {
        // A 3×2 surface, row-major: 1 2 3 / 4 5 6.
        int[] surface = [1, 2, 3, 4, 5, 6];

        // Code 2 gives a 2-column, 3-row frame whose first row is the first source column read
        // bottom to top (4, 1). Code 3 reverses the cells, and code 4 reads the last column first,
        // top to bottom. Code 1 returns the same array without copying.
        var rotated90 = ScreenColorMath.Oriented(3, 2, surface, 2);
        Assert.Equal((2, 3), (rotated90.Cols, rotated90.Rows));
        Assert.Equal([4, 1, 5, 2, 6, 3], rotated90.Cells);
        Assert.Equal([6, 5, 4, 3, 2, 1], ScreenColorMath.Oriented(3, 2, surface, 3).Cells);
        Assert.Equal([3, 6, 2, 5, 1, 4], ScreenColorMath.Oriented(3, 2, surface, 4).Cells);
        Assert.Same(surface, ScreenColorMath.Oriented(3, 2, surface, 1).Cells);
    }

    [Fact]
    public void HdrLightIsScaledToTheSdrWhite()
    {
        // scRGB 1.0 is 80 nits, so 3.0 is 240 nits; with the SDR white at 240 nits that gives full
        // white.
        Assert.Equal(White, ScreenColorMath.ScRgbToRgb(3f, 3f, 3f, 240f));
        Assert.Equal(0x7F7F7F, ScreenColorMath.ScRgbToRgb(0.214f, 0.214f, 0.214f, 80f));   // linear 0.214 is sRGB half grey
        // NaN and negative components both come out as 0.
        Assert.Equal(Black, ScreenColorMath.ScRgbToRgb(float.NaN, -1f, 0f, 80f));
    }
}

public class ScreenCaptureWorkerTests
{
    /// <summary>
    /// Dequeues one scripted result per Grab and reports NoChange once the queue is empty. Only a
    /// Frame result hands out a frame, a 1×1 frame of 0x123456. The work time it reports is fixed
    /// by the constructor.
    /// </summary>
    private sealed class Grabber(Queue<ScreenGrabResult> results, long workMs = 5) : IScreenGrabber
    {
        public bool Disposed;
        public string Kind => "test";
        public string Output => @"\\.\DISPLAY1";
        public long LastWorkMs => workMs;
        public ScreenGrabResult Grab(int timeoutMs, out ScreenFrame? frame)
        {
            var r = results.Count > 0 ? results.Dequeue() : ScreenGrabResult.NoChange;
            frame = r == ScreenGrabResult.Frame ? new ScreenFrame(1, 1, [0x123456]) : null;
            return r;
        }
        public void Dispose() => Disposed = true;
    }

    [Fact]
    public void FramesArePublishedAndPacedByTheirCost()
    {
        long now = 0;
        var grabber = new Grabber(new([ScreenGrabResult.Frame, ScreenGrabResult.NoChange]), workMs: 20);
        // The clock stays at 0 throughout, so only the grab's cost and result decide the wait.
        var worker = new ScreenCaptureWorker(@"\\.\DISPLAY1", _ => grabber, () => now, _ => true);

        // 20 ms of work waits three times as long; a cheap grab would wait out the frame time.
        Assert.Equal(60, worker.Step());
        Assert.Equal(0x123456, worker.Latest!.Cells[0]);
        Assert.Equal(ScreenCaptureState.Capturing, worker.State);
        // The second grab reports NoChange, and Step returns 0 for it.
        Assert.Equal(0, worker.Step());
    }

    [Fact]
    public void FailingStartsBackOffAndEndedCapturesRestart()
    {
        long now = 0;
        int starts = 0;
        var worker = new ScreenCaptureWorker(@"\\.\DISPLAY2", _ =>
        {
            starts++;
            if (starts <= 4) throw new ScreenGrabberUnavailable("no output");
            return new Grabber(new([ScreenGrabResult.Ended]));
        }, () => now, _ => true);

        // The first four starts throw, and the wait doubles each time from 250 ms to 2000 ms.
        int[] waits = [worker.Step(), worker.Step(), worker.Step(), worker.Step()];
        Assert.Equal([250, 500, 1000, 2000], waits);
        Assert.Equal(ScreenCaptureState.Unavailable, worker.State);

        // A capture that starts and then ends restarts within the shorter cap.
        Assert.Equal(1000, worker.Step());
        Assert.Equal(ScreenCaptureState.Restarting, worker.State);
    }

    [Fact]
    public void AnIdleCaptureRetiresAndClosesItsGrabber()
    {
        long now = 0;
        var grabber = new Grabber(new([ScreenGrabResult.Frame]));
        var worker = new ScreenCaptureWorker("", _ => grabber, () => now, _ => true);
        worker.Step();

        // Moving the clock one millisecond past IdleStopMs after the last frame makes Step return
        // −1, stop and dispose of the grabber.
        now += ScreenCaptureWorker.IdleStopMs + 1;
        Assert.Equal(-1, worker.Step());
        Assert.Equal(ScreenCaptureState.Stopped, worker.State);
        Assert.True(grabber.Disposed);
    }
}
