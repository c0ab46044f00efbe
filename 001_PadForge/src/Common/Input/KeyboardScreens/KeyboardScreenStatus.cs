using System.Collections.Immutable;
using Microsoft.Win32.SafeHandles;

namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// What is happening to one screen, as the dialog shows it: the route its frames take and
/// an optional detail such as the model or the driver in the way.
/// </summary>
internal readonly record struct KeyboardScreenStatus(
    KeyboardScreenRoute Route,
    string Detail = "");
