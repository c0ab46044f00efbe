namespace PadForge.Common
{
    /// <summary>
    /// The kind of failure a <see cref="DriverCheckException"/> carries: which driver or runtime
    /// check could not be completed, and why.
    /// </summary>
    public enum DriverCheckFailure
    {
        FalconDriverDeclined,
        FalconDriverNotBound,
        FalconDriverPackageMissing,
        FalconNotPluggedIn,
        FalconOnAnotherDriver,
        MidiReleaseTimedOut,
        MidiReleaseTimedOutOnDriver,
        MidiRuntimeHashMismatch,
        NoMidiRuntime,
        NoOwnedSteamVr,
        SteamCmdTimedOut,
        SteamVrDidNotLand,
        SteamVrFolderIsDriveRoot,
        SteamVrLocationIsDriveRoot,
        SteamVrLocationNotFull,
        SteamVrNotRemoved,
        SteamVrRunning,
        Strike7SdkHashMismatch,
        Vc2008RuntimeMissing,
        VcRedistStillRunning,
        VcRedistUnsigned,
        VcRuntimeHeld,
        VcRuntimeStillOld,
    }
}
