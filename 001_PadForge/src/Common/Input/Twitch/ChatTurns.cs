/*
 * Tracks which chat viewer controls the gamepad and turns the claim, accept and release commands
 * into changes of that control, leaving one notice line for each outcome. The three command paths
 * shown take the lock, drop an expired owner or expired requests against the injected clock, then
 * change state and set a notice. A viewer gets control either straight from an approver or by
 * collecting votes on a waiting request; a grant clears every waiting request and starts a
 * five-minute hold. Readers poll Version, then reread Notice, Owner and PendingRequests. A viewer
 * is identified by a key: the lowercase login, or the shown name when no login is given.
 */
using PadForge.Common;

namespace PadForge.Common.Input.Twitch;

/// <summary>
/// Who may play from chat. One viewer at a time can hold control for a few minutes, granted by
/// the streamer, a moderator or other viewers' votes, depending on the approval setting.
/// Moderators always pass.
/// </summary>
internal sealed partial class ChatTurns
{
    /// <summary>How long a claim lasts.</summary>
    public const int ControlMs = 300000;

    /// <summary>How long viewers have to agree.</summary>
    public const int VoteMs = 60000;

    /// <summary>Votes a viewer's request needs.</summary>
    public const int RequiredVotes = 2;

    /// <summary>Requests waiting at once.</summary>
    public const int MaxPendingRequests = 5;

    /// <summary>How long skip votes are collected.</summary>
    public const int SkipWindowMs = 30000;

    /// <summary>How many viewers must agree to skip.</summary>
    public const int SkipConfirmations = 2;

    /// <summary>
    /// Millisecond clock that every deadline is measured against. It defaults to
    /// Environment.TickCount64, and the constructor can take any other source.
    /// </summary>
    private readonly Func<long> _now;
    /// <summary>
    /// Read afresh on each call, so a changed approval setting applies to the next command without
    /// rebuilding this object.
    /// </summary>
    private readonly Func<TwitchClaimApproval> _approval;

    /// <summary>
    /// _owner is the name shown in chat, _ownerKey the lowercase identity that is compared, and
    /// _ownerExpiresAt a time on the _now clock. A null _owner means nobody has control; the other
    /// three fields are then left stale and every reader checks _owner first.
    /// </summary>
    private string _owner;
    private string _ownerKey;
    private bool _ownerKeyIsLogin;
    private long _ownerExpiresAt;
    /// <summary>
    /// Grows with every notice and every expired owner or request, so a poller that sees it change
    /// knows to reread the other properties.
    /// </summary>
    private int _version;
    private readonly object _lock = new();

    // When the owner was granted by name rather than by login, the shown name matches too;
    // _ownerKeyIsLogin keeps that fallback from ever matching a login.

    private readonly Dictionary<string, Request> _requests = new(StringComparer.Ordinal);
    private readonly SkipVote[] _skips = new SkipVote[2];

    /// <summary>
    /// A waiting claim. User is the cleaned name to show, Key the lowercase login or name it is
    /// stored under, Voters the keys of viewers who approved it, and ExpiresAt the _now time at
    /// which it lapses.
    /// </summary>
    private sealed class Request
    {
        public string User;
        public string Key;
        public readonly HashSet<string> Voters = new(StringComparer.Ordinal);
        public long ExpiresAt;
    }

    private sealed class SkipVote
    {
        public long StartedAt;
        public readonly HashSet<string> Users = new(StringComparer.Ordinal);
    }

    /// <summary>
    /// Only the latest message is kept; each new notice overwrites the last one.
    /// </summary>
    private string _notice = string.Empty;

    public ChatTurns(Func<long> now = null, Func<TwitchClaimApproval> approval = null)
    {
        _now = now ?? (() => Environment.TickCount64);
        _approval = approval ?? (() => TwitchChatRuntime.ClaimApproval);
    }

    public int Version { get { lock (_lock) return _version; } }

    /// <summary>
    /// Reading this can itself end an expired claim and bump Version, because expiry is applied
    /// only when state is looked at; there is no timer.
    /// </summary>
    public string Owner
    {
        get
        {
            lock (_lock)
            {
                ExpireOwner();
                return _owner;
            }
        }
    }

    /// <summary>
    /// Zero when nobody holds control; Math.Max keeps a clock read just past the deadline from
    /// giving a negative value.
    /// </summary>
    public long RemainingControlMs
    {
        get
        {
            lock (_lock)
            {
                ExpireOwner();
                return _owner == null ? 0 : Math.Max(0, _ownerExpiresAt - _now());
            }
        }
    }

    /// <summary>
    /// Two under viewer approval and zero otherwise, because under the streamer or moderator
    /// settings votes cannot grant control.
    /// </summary>
    public int VotesNeeded => _approval() == TwitchClaimApproval.Viewers ? RequiredVotes : 0;

    /// <summary>
    /// Expired requests are dropped before listing. The order is the dictionary's enumeration
    /// order, not the order in which requests were made.
    /// </summary>
    public IReadOnlyList<(string User, int Votes, long RemainingMs)> PendingRequests
    {
        get
        {
            lock (_lock)
            {
                ExpireRequests();
                long now = _now();
                return _requests.Values.Select(r => (r.User, r.Voters.Count, Math.Max(0, r.ExpiresAt - now))).ToList();
            }
        }
    }

    public string Notice { get { lock (_lock) return _notice; } }

    /// <summary>
    /// Anyone may play while control is free. While it is held, only moderators and the owner may
    /// play, and the login, when given, is what identifies the owner.
    /// </summary>
    public bool CanPlay(string user, bool moderator, string login = null)
    {
        lock (_lock)
        {
            ExpireOwner();
            return _owner == null || moderator || OwnerIs(user, login);
        }
    }

    /// <summary>
    /// Handles a claim command. Returns false for anything the claim layer doesn't own, so
    /// the caller knows to carry on with the message.
    /// </summary>
    public bool Handle(string user, bool moderator, string command, string argument, bool running, Func<bool, bool> skip, bool broadcaster = false, string login = null)
    {
        // Claim and accept get the combined approver flag from Approves, while release and both
        // skip commands get the raw moderator flag. Any other word returns false without touching
        // state.
        switch (command)
        {
            case "claim":
                Claim(user, login, Approves(moderator, broadcaster), argument);
                return true;
            case "accept":
                Accept(user, login, Approves(moderator, broadcaster), argument);
                return true;
            case "release":
                Release(user, login, moderator, argument);
                return true;
            case "skip":
                Skip(user, login, moderator, running, false, skip);
                return true;
            case "skipall":
                Skip(user, login, moderator, running, true, skip);
                return true;
            default:
                return false;
        }
    }

    /// <summary>Ends the current claim from the streamer's side.</summary>
    public void EndClaim()
    {
        lock (_lock)
        {
            // With no owner nothing happens: no notice is set and Version stays the same. Waiting
            // requests are left in place.
            if (_owner == null)
                return;
            Say("The streamer ended @" + _owner + "'s control.");
            _owner = null;
        }
    }

    /// <summary>The broadcaster always approves; a moderator does unless only the streamer may.</summary>
    private bool Approves(bool moderator, bool broadcaster)
        => broadcaster || moderator && _approval() != TwitchClaimApproval.Streamer;

    /// <summary>!claim asks for control, !claim status reports it, and !claim @name grants it
    /// (an approver) or votes for it (a viewer).</summary>
    private void Claim(string user, string login, bool approver, string argument)
    {
        lock (_lock)
        {
            // Stale requests are cleared first, so the lookups and the five-request limit count
            // only live ones.
            ExpireRequests();
            if (string.IsNullOrEmpty(argument))
            {
                RequestControl(user, login);
                return;
            }
            // Status is matched case-insensitively before the @ check, so "!claim status" never
            // names a viewer called status.
            if (string.Equals(argument, "status", StringComparison.OrdinalIgnoreCase))
            {
                Status();
                return;
            }
            string target = Normalize(argument);
            // The @ is tested on the raw argument, so a bare name is rejected rather than read as
            // a target.
            if (!argument.StartsWith('@') || target.Length == 0)
            {
                Say("@" + Clean(user) + ": use !claim or !claim @name.");
                return;
            }
            // An approver grants at once, even over a current owner. A matching request keeps its
            // login key. Otherwise the typed name becomes the key with keyIsLogin false. Example:
            // a moderator sends !claim @Alice with no request waiting; the owner becomes Alice
            // with key alice, and a message shown as Alice matches by name whatever her login.
            if (approver)
            {
                Request request = FindRequest(target);
                if (request != null)
                    Grant(request.User, request.Key, true);
                else
                    Grant(Clean(argument), target, false);
                // _owner is read after Grant so the message names whoever was just granted; 300000
                // / 60000 prints 5 minutes.
                Say($"@{Clean(user)} gave @{_owner} control for {ControlMs / 60000} minutes.");
                return;
            }
            Vote(user, login, target);
        }
    }

    private void Accept(string user, string login, bool approver, string argument)
    {
        lock (_lock)
        {
            ExpireRequests();
            // Unlike !claim, the @ is optional here, since Normalize strips it: !accept bob and
            // !accept @bob name the same request.
            string target = Normalize(argument);
            if (target.Length == 0)
            {
                Say("@" + Clean(user) + ": use !accept @name.");
                return;
            }
            if (approver)
            {
                Approve(user, target);
                return;
            }
            Vote(user, login, target);
        }
    }

    private void Approve(string user, string target)
    {
        // Approvers cannot replace a live owner through !accept, unlike !claim @name, which grants
        // regardless.
        ExpireOwner();
        string shown = Clean(user);
        if (_owner != null)
        {
            Say($"@{shown}: control belongs to @{_owner}.");
            return;
        }
        Request request = FindRequest(target);
        if (request == null)
        {
            Say($"@{shown}: @{target} has not asked for control.");
            return;
        }
        Grant(request.User, request.Key, true);
        Say($"@{shown} gave @{request.User} control for {ControlMs / 60000} minutes.");
    }

    private void RequestControl(string user, string login)
    {
        ExpireOwner();
        string shown = Clean(user);
        if (_owner != null)
        {
            Say($"@{shown}: control already belongs to @{_owner}.");
            return;
        }
        // An empty key, from a blank name and login, is ignored without any notice.
        string key = Key(user, login);
        if (key.Length == 0)
            return;
        if (_requests.ContainsKey(key))
        {
            Say("@" + shown + ": you already asked for control.");
            return;
        }
        // The limit counts every live request; a requester over it is told so and not queued.
        if (_requests.Count >= MaxPendingRequests)
        {
            Say($"@{shown}: {MaxPendingRequests} requests are already waiting.");
            return;
        }
        // The deadline starts now, so approvals must arrive within 60 seconds or ExpireRequests
        // drops the request.
        _requests[key] = new Request { User = shown, Key = key, ExpiresAt = _now() + VoteMs };
        // Any setting other than streamer or moderators falls to the viewer-vote wording.
        string approvers = _approval() switch
        {
            TwitchClaimApproval.Streamer => "The streamer",
            TwitchClaimApproval.Moderators => "The streamer or a moderator",
            _ => $"{RequiredVotes} other viewers",
        };
        Say($"@{shown} asked for control. {approvers} can approve with !accept @{shown} within {VoteMs / 1000} seconds.");
    }

    private void Vote(string user, string login, string target)
    {
        ExpireOwner();
        string shown = Clean(user);
        // Votes count only under viewer approval. Under the other two settings, a non-approver's
        // !claim @name or !accept is answered with who may approve instead.
        switch (_approval())
        {
            case TwitchClaimApproval.Streamer:
                Say("@" + shown + ": only the streamer approves claims.");
                return;
            case TwitchClaimApproval.Moderators:
                Say("@" + shown + ": only the streamer and moderators approve claims.");
                return;
        }
        if (_owner != null)
        {
            Say($"@{shown}: control belongs to @{_owner}.");
            return;
        }
        Request request = FindRequest(target);
        if (request == null)
        {
            Say("@" + shown + ": that viewer has not asked for control.");
            return;
        }
        // Voters are counted by key, so a viewer whose shown name changes still counts once, and a
        // requester is refused under their own key.
        string voter = Key(user, login);
        if (voter == request.Key)
        {
            Say("@" + shown + ": you cannot approve your own request.");
            return;
        }
        // HashSet.Add returns false for a key already present, which is how a repeat approval is
        // detected.
        if (!request.Voters.Add(voter))
        {
            Say($"@{shown}: you already approved @{request.User}.");
            return;
        }
        // With two required, the second distinct voter grants at once, which also clears every
        // other waiting request.
        if (request.Voters.Count >= RequiredVotes)
        {
            Grant(request.User, request.Key, true);
            Say($"@{request.User} has control for {ControlMs / 60000} minutes.");
            return;
        }
        // Seconds left round up: 1500 ms gives (1500 + 999) / 1000 = 2, and a passed deadline
        // gives 0 rather than a negative.
        long left = (Math.Max(0, request.ExpiresAt - _now()) + 999) / 1000;
        Say($"@{shown} approved @{request.User}: {request.Voters.Count} of {RequiredVotes}, {left} seconds left.");
    }

    private void Status()
    {
        ExpireOwner();
        if (_owner != null)
        {
            Say($"@{_owner} has control, {(_ownerExpiresAt - _now() + 999) / 1000} seconds left.");
            return;
        }
        if (_requests.Count == 0)
        {
            Say("Nobody has control or has asked for it.");
            return;
        }
        long now = _now();
        // Vote counts appear only under viewer approval, where they decide the grant.
        bool votes = _approval() == TwitchClaimApproval.Viewers;
        Say("Waiting: " + string.Join(", ", _requests.Values.Select(r =>
        {
            string count = votes ? $"{r.Voters.Count} of {RequiredVotes}, " : "";
            return $"@{r.User} {count}{(Math.Max(0, r.ExpiresAt - now) + 999) / 1000} seconds";
        })) + ".");
    }

    private void Release(string user, string login, bool moderator, string argument)
    {
        lock (_lock)
        {
            ExpireOwner();
            string shown = Clean(user);
            if (_owner == null)
            {
                Say("@" + shown + ": nobody has control.");
                return;
            }
            // With an argument, this is a moderator ending someone else's control; without one, it
            // is the owner giving control up.
            if (!string.IsNullOrEmpty(argument))
            {
                if (!moderator)
                {
                    Say("@" + shown + ": only moderators can end someone else's control.");
                    return;
                }
                string target = Normalize(argument);
                // The target may match the owner's shown name or key, so either the display name
                // or the login works.
                if (target != Normalize(_owner) && target != _ownerKey)
                {
                    Say($"@{shown}: @{Clean(argument)} does not have control.");
                    return;
                }
                Say($"@{shown} ended @{_owner}'s control.");
                _owner = null;
                return;
            }
            if (!OwnerIs(user, login))
            {
                Say($"@{shown}: only @{_owner} or a moderator can end control.");
                return;
            }
            _owner = null;
            Say("@" + shown + " gave up control.");
        }
    }

    private void Grant(string shown, string key, bool keyIsLogin)
    {
        // Granting empties the request list, so one grant ends every other waiting claim along
        // with its votes.
        _requests.Clear();
        _owner = shown;
        _ownerKey = key;
        _ownerKeyIsLogin = keyIsLogin;
        _ownerExpiresAt = _now() + ControlMs;
    }

    /// <summary>A waiting request by key, or else by its shown name.</summary>
    private Request FindRequest(string target)
    {
        // Key lookup comes first, then a scan of shown names, so @bob finds a request stored under
        // login bob123 whose shown name is Bob.
        if (_requests.TryGetValue(target, out Request request))
            return request;
        foreach (Request r in _requests.Values)
        {
            if (Normalize(r.User) == target)
                return r;
        }
        return null;
    }

    private bool OwnerIs(string user, string login)
        => _owner != null && (Key(user, login) == _ownerKey || !_ownerKeyIsLogin && Normalize(user) == _ownerKey);

    private void ExpireOwner()
    {
        // Every caller shown runs this inside the lock before any owner check, and clearing bumps
        // Version so pollers see the change.
        if (_owner != null && _now() >= _ownerExpiresAt)
        {
            _owner = null;
            _version++;
        }
    }

    private void ExpireRequests()
    {
        long now = _now();
        // Keys are copied with ToList first because removing from a Dictionary while enumerating
        // it throws; Version grows once per removed request.
        foreach (string key in _requests.Where(r => now >= r.Value.ExpiresAt).Select(r => r.Key).ToList())
        {
            _requests.Remove(key);
            _version++;
        }
    }

    private void Say(string notice)
    {
        // Version grows even when the text repeats, so two identical refusals in a row are still
        // seen as new.
        _notice = notice;
        _version++;
    }

    /// <summary>The viewer's key: the login when there is one, else the shown name, trimmed and
    /// lowercased.</summary>
    private static string Key(string user, string login)
        => Normalize(string.IsNullOrEmpty(login) ? user : login);

    internal static string Clean(string user)
        => (user ?? string.Empty).Trim().TrimStart('@');

    /// <summary>
    /// Lowercasing uses the invariant culture, so keys compare the same whatever the machine's
    /// locale.
    /// </summary>
    internal static string Normalize(string user)
        => Clean(user).ToLowerInvariant();
}
