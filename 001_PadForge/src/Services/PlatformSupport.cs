using System.Runtime.InteropServices;

namespace PadForge.Services;

/// <summary>What the machine PadForge runs on is.</summary>
internal static class PlatformSupport
{
    /// <summary>Whether the machine's processor is ARM64 (also when PadForge runs emulated as x64).</summary>
    internal static bool IsArm64Machine => RuntimeInformation.OSArchitecture == Architecture.Arm64;
}
