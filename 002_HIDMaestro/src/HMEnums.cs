namespace HIDMaestro;

/// <summary>A payload the library carries besides its code.</summary>
public enum HMPayload
{
    /// <summary>The UMDF2 driver package.</summary>
    Driver,
    /// <summary>The USB/IP transport (its UDE client driver).</summary>
    UsbipTransport,
    /// <summary>The OpenVR driver.</summary>
    OpenVrDriver,
}

/// <summary>What a driver install found and did.</summary>
public enum HMDriverInstallOutcome
{
    /// <summary>The installed driver is this build's; nothing was done.</summary>
    AlreadyCurrent,
    /// <summary>An older driver was replaced by this build's.</summary>
    Updated,
    /// <summary>No driver was installed; this build's is now.</summary>
    Installed,
    /// <summary>A newer driver than this build's is installed and was kept.</summary>
    KeptNewer,
}

/// <summary>The load status of a PID block-load report (USB PID usage page, Block Load Status).</summary>
public enum PidLoadStatus : byte
{
    Success = 1,
    Full = 2,
    Error = 3,
}

/// <summary>How the host delivered an output.</summary>
public enum HMOutputSource
{
    /// <summary>An output report (interrupt OUT or SET_REPORT Output).</summary>
    OutputReport,
    /// <summary>A feature report (SET_REPORT Feature).</summary>
    FeatureReport,
    /// <summary>A feature report the host read (GET_REPORT Feature) whose answer asks to notify;
    /// the data is the answer.</summary>
    FeatureRead,
}
