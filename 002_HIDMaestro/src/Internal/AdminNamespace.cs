namespace HIDMaestro.Internal;

/// <summary>
/// Names the machine-wide kernel objects every program using HIDMaestro shares (the deploy and
/// uninstall locks): one name per object in the global namespace, so programs in every session
/// meet on the same object.
/// </summary>
internal static class AdminNamespace
{
    /// <summary>The prefix of every shared object's name.</summary>
    internal const string Prefix = "Global\\HIDMaestro.";

    /// <summary>The full name of the shared object <paramref name="objectName"/>.</summary>
    internal static string Name(string objectName) => Prefix + objectName;
}
