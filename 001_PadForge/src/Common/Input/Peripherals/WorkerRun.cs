using System.Threading;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// One run of a backend's worker thread. Stop is the run's own flag, so a worker that outlives its
/// run reads its own stop rather than a newer run's; Order and Worker are set by WorkerSuccession.
/// </summary>
internal class WorkerRun
{
    /// <summary>Set once the run is told to stop.</summary>
    public volatile bool Stop;

    /// <summary>The order in which runs entered the succession; later runs have larger numbers.</summary>
    public long Order;

    /// <summary>The thread the run works on.</summary>
    public Thread Worker;
}
