namespace HIDMaestro.Internal;

/// <summary>The three kinds of report a HID descriptor's main items declare.</summary>
internal enum HidReportKind
{
    Input,
    Output,
    Feature,
}
