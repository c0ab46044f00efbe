using System.Globalization;
using PadForge.Resources.Strings;

namespace PadForge.Services;

/// <summary>
/// What the start shows of an unexpected error that a handler let through: one message at a
/// time. An error that comes while a message is open, or within <see cref="QuietTime"/> after it
/// closed, is only counted, and the next message shown says how many were not.
/// </summary>
internal sealed class UnexpectedErrorReports
{
    /// <summary>How long after a message closes further errors are only counted.</summary>
    internal static readonly TimeSpan QuietTime = TimeSpan.FromSeconds(10);

    private bool _open;
    private DateTime _closedAtUtc = DateTime.MinValue;
    private int _suppressed;

    /// <summary>
    /// The text of the message to show for <paramref name="error"/>, or null when it is only
    /// counted. A text given marks a message as open until <see cref="Closed"/>.
    /// </summary>
    internal string? Admit(Exception error, DateTime nowUtc)
    {
        if (_open || nowUtc - _closedAtUtc < QuietTime)
        {
            _suppressed++;
            return null;
        }
        _open = true;
        var text = Describe(error);
        if (_suppressed > 0)
            text += Environment.NewLine + Environment.NewLine
                + string.Format(CultureInfo.CurrentCulture, Strings.Instance.App_SuppressedErrors_Format, _suppressed);
        _suppressed = 0;
        return text;
    }

    /// <summary>The message was closed at <paramref name="nowUtc"/>.</summary>
    internal void Closed(DateTime nowUtc)
    {
        _open = false;
        _closedAtUtc = nowUtc;
    }

    /// <summary>The text that tells of <paramref name="error"/>.</summary>
    internal static string Describe(Exception error) =>
        string.Format(CultureInfo.CurrentCulture, Strings.Instance.App_UnexpectedError_Format, error.Message);
}
