using System;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

// One Razer feature-report channel. Every exchange holds the shared guard. Query sends and then reads on the same handle, keeps only
// a reply that Check() accepts, and gives up after a fixed number of tries, so a silent device returns null instead of hanging.
// Between tries it waits 10 ms, and after a send it waits 1 ms before reading.
internal static class RazerFeatureLink
{
    /// <summary>
    /// One try covers the send, the reply wait and the read; a failed guard take or a failed send
    /// also uses up a try.
    /// </summary>
    internal const int Tries = 5;
    internal const int RetryMs = 10;
    internal const int ReplyWaitMs = 1;

    // bool? — null only when the guard could not be taken
    internal static bool? Send(IHidReportChannel io, byte[] report, int guardWaitMs)
    {
        if (!Guard.Take(guardWaitMs)) return null;
        try { return io.SetFeature(report); }
        finally { Guard.Release(); }
    }

    internal static byte[] Query(IHidReportChannel io, Action<int> wait, byte[] request)
    {
        for (int i = 0; i < Tries; i++)
        {
            if (i > 0 && wait != null) wait(RetryMs);
            // If the guard is not taken within 250 ms, nothing is sent on this try.
            if (!Guard.Take(250)) continue;
            try
            {
                // The continue still runs finally, so the guard is released before the next try's
                // retry wait.
                if (!io.SetFeature(request)) continue;
                if (wait != null) wait(ReplyWaitMs);
                var reply = new byte[91];
                if (io.GetFeature(request[0], reply)
                    && RazerDirectProtocol.Check(request, reply) == RazerReply.Accepted) return reply;
            }
            finally { Guard.Release(); }
        }
        return null;
    }

    private static readonly IRazerGuard Guard = new RazerGuard();
}
