namespace PadForge.Common.Input.Twitch;

internal sealed partial class ChatTurns
{
    /// <summary>
    /// !skip ends the command playing and !skipall drops the waiting line with it. A moderator or
    /// the viewer holding control skips at once; anyone else votes, and
    /// <see cref="SkipConfirmations"/> viewers agreeing within <see cref="SkipWindowMs"/> skip.
    /// </summary>
    private void Skip(string user, string login, bool moderator, bool running, bool all, Func<bool, bool> skip)
    {
        bool now;
        lock (_lock)
        {
            ExpireOwner();
            string shown = Clean(user);
            string what = all ? "the line" : "the command";
            if (!running)
            {
                Say("@" + shown + ": nothing is playing.");
                return;
            }
            // Each kind of skip has its own vote, slot 0 for !skip and 1 for !skipall.
            ref SkipVote vote = ref _skips[all ? 1 : 0];
            if (moderator || OwnerIs(user, login))
            {
                vote = null;
                now = true;
                Say($"@{shown} skipped {what}.");
            }
            else
            {
                string key = Key(user, login);
                // A blank name with no login is ignored without a notice.
                if (key.Length == 0)
                    return;
                long at = _now();
                // A vote older than the window starts over.
                if (vote == null || at - vote.StartedAt >= SkipWindowMs)
                    vote = new SkipVote { StartedAt = at };
                if (!vote.Users.Add(key))
                {
                    Say($"@{shown}: you already voted to skip {what}.");
                    return;
                }
                now = vote.Users.Count >= SkipConfirmations;
                if (now)
                {
                    vote = null;
                    Say($"Chat skipped {what}.");
                }
                else
                {
                    // Rounds up, as the claim votes do.
                    long left = (Math.Max(0, vote.StartedAt + SkipWindowMs - at) + 999) / 1000;
                    Say($"@{shown} voted to skip {what}: {vote.Users.Count} of {SkipConfirmations}, {left} seconds left.");
                }
            }
        }
        // The player takes its own lock, so it is called once this one is let go.
        if (now)
            skip?.Invoke(all);
    }
}
