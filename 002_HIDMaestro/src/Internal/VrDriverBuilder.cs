namespace HIDMaestro.Internal;

/// <summary>
/// The OpenVR mirror driver this build may carry: the resources it is made of. Its install is
/// not part of this library's files.
/// </summary>
internal static class VrDriverBuilder
{
    /// <summary>The resource prefix of the OpenVR driver's files.</summary>
    internal const string Prefix = "HIDMaestro.OpenVr.";

    /// <summary>The resources a build must embed to carry the OpenVR driver.</summary>
    internal static readonly IReadOnlyList<string> RequiredResources =
        [Prefix + "driver.vrdrivermanifest", Prefix + "bin.win64.driver_hidmaestro.dll"];
}
