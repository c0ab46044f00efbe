using System.Reflection;
using System.Runtime.InteropServices;

namespace HIDMaestro;

/// <summary>Which payloads this build of the package carries, decided by the resources embedded in the assembly at build time.</summary>
public static class HMBuildInfo
{
    /// <summary>The architectures carrying the driver host package, architecture-prefixed INFs and native service.</summary>
    public static IReadOnlyList<Architecture> DriverArchitectures => s_state.Value.Driver;

    /// <summary>The architectures carrying the USB/IP stack.</summary>
    public static IReadOnlyList<Architecture> UsbipArchitectures => s_state.Value.Usbip;

    /// <summary>Whether this build carries the OpenVR mirror driver.</summary>
    public static bool HasOpenVrDriver => s_state.Value.OpenVr;

    /// <summary>True when every payload, on every architecture, is carried.</summary>
    public static bool IsComplete =>
        s_built.All(a => DriverArchitectures.Contains(a)) &&
        s_built.All(a => UsbipArchitectures.Contains(a)) &&
        HasOpenVrDriver;

    /// <summary>Whether this build carries a payload for an architecture. Baked answer, not a file probe: it describes this build, never the
    /// machine it runs on.</summary>
    internal static bool Carries(HMPayload payload, Architecture architecture) => payload switch
    {
        HMPayload.Driver => DriverArchitectures.Contains(architecture),
        HMPayload.UsbipTransport => UsbipArchitectures.Contains(architecture),
        HMPayload.OpenVrDriver => HasOpenVrDriver,
        _ => throw new ArgumentOutOfRangeException(nameof(payload)),
    };

    /// <summary>Throws <see cref="HMPayloadMissingException"/> when this build carries no <paramref name="payload"/> for
    /// <paramref name="architecture"/>.</summary>
    /// <param name="need">A phrase for what needs the missing payload, put in front of the message; omit it for the plain description of the
    /// missing payload.</param>
    internal static void ThrowIfMissing(HMPayload payload, Architecture architecture, string? need = null)
    {
        // An unknown payload value never reaches the message below, because Carries throws
        // ArgumentOutOfRangeException first.
        if (Carries(payload, architecture)) return;

        // The trailing space separates the need phrase from the sentence that follows it.
        string prefix = need is null ? "" : need + " ";
        string clause = payload switch
        {
            HMPayload.Driver =>
                $"{prefix}This build of HIDMaestro.Core carries no UMDF2 driver for {architecture}{OnlyFor(DriverArchitectures)}. " +
                "Official releases carry it for X64 and Arm64, and a build made with HMSkipArm64 for X64 only.",
            HMPayload.UsbipTransport =>
                $"{prefix}This build of HIDMaestro.Core carries no USB/IP transport for {architecture}{OnlyFor(UsbipArchitectures)}. " +
                "Official releases carry it for X64 and Arm64. A build made with HMSkipUsbip carries none, " +
                "and one made with HMSkipArm64 none for Arm64.",
            _ =>
                $"{prefix}This build of HIDMaestro.Core carries no OpenVR driver. scripts\\build_all.cmd builds it with " +
                "scripts\\build_openvr.cmd before the SDK, and official releases carry it.",
        };

        // OpenVR carries no architecture, so the exception gets null for it; Carries ignores the
        // architecture for that payload too.
        throw new HMPayloadMissingException(clause, payload, payload == HMPayload.OpenVrDriver ? null : architecture);
    }

    /// <summary>The host's architecture, for the payloads that carry one.</summary>
    internal static void ThrowIfMissing(HMPayload payload, string? need = null) =>
        ThrowIfMissing(payload, RuntimeInformation.OSArchitecture, need);

    /// <summary>
    /// An empty list adds nothing rather than a dangling "only for". For example, [X64] gives ",
    /// only for X64".
    /// </summary>
    static string OnlyFor(IReadOnlyList<Architecture> archs) =>
        archs.Count == 0 ? "" : ", only for " + string.Join(" and ", archs);

    /// <summary>The build's verdict, read once from the assembly's manifest resource names.</summary>
    static readonly Lazy<State> s_state = new(Read);

    /// <summary>The full set of architectures - X64 and Arm64.</summary>
    static readonly Architecture[] s_built = [Architecture.X64, Architecture.Arm64];

    /// <summary>
    /// Runs once through s_state. The embedded resources are fixed at build time, so the result
    /// never changes within a process.
    /// </summary>
    static State Read()
    {
        // Reads the assembly that holds this class, not the calling one, so the answer is the same
        // whoever asks.
        Assembly buildAssembly = typeof(HMBuildInfo).Assembly;
        // Ordinal, so resource names must match exactly, case included.
        HashSet<string> names = new(buildAssembly.GetManifestResourceNames(), StringComparer.Ordinal);

        // An architecture counts only when every one of its resources is embedded; a partial set
        // leaves it out. The lists keep the order of s_built, so messages read "X64 and Arm64".
        return new State(
            Driver: Array.AsReadOnly(s_built.Where(a =>
                HIDMaestro.Internal.DriverBuilder.PayloadFor(a).All(p => names.Contains(p.Source)) &&
                names.Contains(HIDMaestro.Internal.DriverBuilder.NativePrefixFor(a) + "hmswd.exe")).ToArray()),
            Usbip: Array.AsReadOnly(s_built.Where(a =>
                HIDMaestro.Internal.Usbip.UsbipDriverInstaller.UdeResourcesFor(a).All(names.Contains)).ToArray()),
            OpenVr: HIDMaestro.Internal.VrDriverBuilder.RequiredResources.All(names.Contains));
    }

    sealed record State(
        IReadOnlyList<Architecture> Driver,
        IReadOnlyList<Architecture> Usbip,
        bool OpenVr);
}
