namespace HIDMaestro.Internal.Usbip;

/// <summary>Where a protocol's clock counts from: the device's attach, or the last time the
/// host opened its input stream.</summary>
internal enum ClockOrigin
{
    Attach,
    InputOpened,
}

/// <summary>The channel host commands arrive on; Unstated until an endpoint or source names one.</summary>
internal enum CommandSource
{
    Unstated,
    OutputReport,
    SetReport,
    InterruptOut,
    BulkOut,
}

/// <summary>The channel replies go out on: as input reports, or on a bulk IN endpoint.</summary>
internal enum ReplyChannel
{
    Input,
    BulkIn,
}

/// <summary>What a full reply queue does with one more reply.</summary>
internal enum ReplyOverflow
{
    DropNewest,
    DropOldest,
    DropOldestUnstarted,
}

/// <summary>What a GET_REPORT for an input report answers with.</summary>
internal enum GetReportMode
{
    Input,
    ReportId,
    DeviceReport,
}
