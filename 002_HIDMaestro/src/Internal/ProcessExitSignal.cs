using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace HIDMaestro.Internal;

/// <summary>
/// Records process teardown from managed code: raised when the default load context, or the
/// isolated load context this assembly was loaded into, starts unloading.
/// </summary>
internal static class ProcessExitSignal
{
    /// <summary>
    /// The flag only goes from false to true. It is volatile so a value set on the unloading thread
    /// is seen by any thread reading Raised.
    /// </summary>
    private static volatile bool s_raised;

    internal static bool Raised => s_raised;

    // Runs once when the module loads. Subscribes to the default context's unloading, and also
    // to this assembly's own context when that is an isolated one.
    [ModuleInitializer]
    internal static void Subscribe()
    {
        AssemblyLoadContext.Default.Unloading += OnDefaultUnloading;
        AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(ProcessExitSignal).Assembly);

        // Null or the default context needs no second subscription.
        if (context != null && !ReferenceEquals(context, AssemblyLoadContext.Default))
        {
            context.Unloading += OnOwnUnloading;
        }
    }

    private static void OnDefaultUnloading(AssemblyLoadContext context) => s_raised = true;

    // Raised for the isolated context; the default context's handler is detached so the signal is
    // not raised a second time.
    private static void OnOwnUnloading(AssemblyLoadContext context)
    {
        s_raised = true;
        // Once the own context starts unloading, the default context's handler is detached.
        AssemblyLoadContext.Default.Unloading -= OnDefaultUnloading;
    }
}
