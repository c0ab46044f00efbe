/*
 * Tests how MidiVirtualController picks a MIDI API, using a fake backend it obtains through
 * BackendFactory. A probe that succeeds brings up the Services API and one input session. An
 * uninstall hold takes the inputs down and brings them back, and a probe slower than
 * ConnectTimeoutMs leaves MIDI off. The controller, the runtime switch and the input runtime keep
 * static state, so the constructor resets the controller, and Dispose shuts the runtime down,
 * resets both and restores the Windows legacy factory and a 10-second timeout. Every test here
 * joins the MIDI API collection, so xunit runs them one at a time.
 */
using PadForge.Common.Input;

namespace PadForge.Tests;

/// <summary>The MIDI API the engine runs on: its probe, and the hold a runtime uninstall puts on it.</summary>
[Collection(MidiApiCollection.Name)]
public sealed class MidiVirtualControllerTests : IDisposable
{
    /// <summary>
    /// The endpoint listing is the only call that waits, sleeping answerMs before it answers; a
    /// long answerMs is what makes the probe time out. Sessions counts the input sessions created,
    /// so a test can check that the runtime opened exactly one.
    /// </summary>
    private sealed class FakeBackend(int answerMs) : IMidiBackend
    {
        public int Sessions;
        public IMidiInputSession CreateInputSession(string name) { Sessions++; return new FakeSession(); }
        public List<(string DeviceId, string Name)> EnumerateNormalEndpoints()
        {
            Thread.Sleep(answerMs);
            return [("svc:1", "Keys")];
        }
        public IMidiOutputPort? OpenOutput(string name) => null;
    }

    /// <summary>
    /// OpenEndpoint returns no connection; these tests only check whether a session exists, never
    /// what it receives.
    /// </summary>
    private sealed class FakeSession : IMidiInputSession
    {
        public IMidiInputConnection? OpenEndpoint(string deviceId, Action<uint> received) => null;
        public void Dispose() { }
    }

    /// <summary>
    /// The controller's state is static, so each test starts from a reset one rather than from the
    /// previous test's probe.
    /// </summary>
    public MidiVirtualControllerTests() => MidiVirtualController.ResetForTest();

    public void Dispose()
    {
        MidiInputRuntime.Shutdown();
        MidiRuntimeSwitch.ResetForTest();
        MidiVirtualController.ResetForTest();
        MidiVirtualController.BackendFactory = () => OperatingSystem.IsWindows() ? new MidiBackendLegacy() : null;
        MidiVirtualController.ConnectTimeoutMs = 10_000;
    }

    [Fact]
    public void An_uninstall_releases_midi_takes_the_inputs_down_and_brings_them_back_after()
    {
        var backend = new FakeBackend(0);
        MidiVirtualController.BackendFactory = () => backend;
        Assert.True(MidiVirtualController.IsAvailable());
        Assert.Equal(MidiApiKind.Services, MidiVirtualController.ActiveApi);
        Assert.NotNull(MidiInputRuntime.Session);
        Assert.Equal(1, backend.Sessions);

        int down = 0, up = 0;
        // Releasing runs the down callback once and the up callback not yet. It reports the hold
        // as Released, blocks availability and drops the input session.
        Assert.True(MidiRuntimeSwitch.ReleaseForUninstall(() => down++, () => up++, out var hold));
        Assert.Equal(MidiUninstallHold.Released, hold);
        Assert.Equal((1, 0), (down, up));
        Assert.True(MidiVirtualController.IsHeldForUninstall);
        Assert.False(MidiVirtualController.IsAvailable());
        Assert.Null(MidiInputRuntime.Session);

        // Ending the Released hold runs up once, lifts the hold and opens a new session.
        MidiRuntimeSwitch.EndUninstall(hold, () => up++);
        Assert.Equal(1, up);
        Assert.False(MidiVirtualController.IsHeldForUninstall);
        Assert.True(MidiVirtualController.IsAvailable());
        Assert.NotNull(MidiInputRuntime.Session);
    }

    [Fact]
    public void A_started_uninstaller_keeps_the_inputs_down_until_it_exits()
    {
        MidiVirtualController.BackendFactory = () => new FakeBackend(0);
        Assert.True(MidiVirtualController.IsAvailable());

        int down = 0, up = 0, refreshed = 0;
        var exited = new TaskCompletionSource();
        // The launcher returns started = true and an exit task that is still pending, so the
        // inputs stay down and the uninstaller counts as running until that task completes.
        MidiRuntimeSwitch.RunUninstall(() => (true, exited.Task), () => down++, () => up++, () => refreshed++);
        Assert.Equal((1, 0), (down, up));
        Assert.True(MidiRuntimeSwitch.UninstallerRunning);
        Assert.True(MidiVirtualController.IsHeldForUninstall);

        exited.SetResult();
        // The restore follows the exit task's completion rather than happening inside SetResult,
        // so the test polls for the refresh callback before checking the other flags.
        Assert.True(TouchSenseTests.WaitFor(() => refreshed == 1));
        Assert.Equal(1, up);
        Assert.False(MidiRuntimeSwitch.UninstallerRunning);
        Assert.False(MidiVirtualController.IsHeldForUninstall);
    }

    [Fact]
    public void A_probe_that_does_not_answer_leaves_midi_off_and_says_so()
    {
        // A 50 ms timeout against a 2000 ms listing makes the probe hang. The test expects this to
        // count as a failed, hung probe that is not flagged as hung in a driver, with no backend
        // kept and no endpoints listed.
        MidiVirtualController.ConnectTimeoutMs = 50;
        MidiVirtualController.BackendFactory = () => new FakeBackend(2000);
        Assert.False(MidiVirtualController.IsAvailable());
        Assert.True(MidiVirtualController.ProbeFailed && MidiVirtualController.ProbeHung);
        Assert.False(MidiVirtualController.ProbeHungInDriver);
        Assert.Null(MidiVirtualController.Backend);
        Assert.Empty(MidiInputRuntime.EnumerateEndpoints());

        // A reconnect probes again; ending a hold that released nothing brings nothing back.
        MidiVirtualController.RestartService("test", false);
        MidiVirtualController.ConnectTimeoutMs = 10_000;
        MidiVirtualController.BackendFactory = () => new FakeBackend(0);
        Assert.True(MidiVirtualController.IsAvailable());
        // After the reprobe succeeds, a hold taken without releasing still reports Released.
        // Ending it with NotInUse returns false and leaves IsHeldForUninstall set; Dispose clears
        // it afterwards.
        Assert.Equal(MidiUninstallHold.Released, MidiVirtualController.TryHoldWithoutRelease());
        Assert.False(MidiVirtualController.EndUninstallHold(MidiUninstallHold.NotInUse));
        Assert.True(MidiVirtualController.IsHeldForUninstall);
    }
}

/// <summary>
/// The collection that MidiVirtualControllerTests joins by the name held in this constant.
/// </summary>
[CollectionDefinition(Name)]
public sealed class MidiApiCollection
{
    public const string Name = "MIDI API";
}
