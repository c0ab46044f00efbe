using System.Runtime.InteropServices;

namespace PadForge.Engine.Common;

/// <summary>The loading that the vendor libraries' TryLoad share, with their reasons for a miss.</summary>
internal static class VendorLibrary
{
    /// <summary>Wraps the first of <paramref name="names"/> that loads; <paramref name="reason"/> is left as it was on success.</summary>
    public static T? TryLoadFirst<T>(string[] names, Func<nint, T> create, ref string reason) where T : class
    {
        if (!OperatingSystem.IsWindows())
        {
            reason = "platform";
            return null;
        }

        nint module = 0;
        foreach (string name in names)
        {
            if (NativeLibrary.TryLoad(name, typeof(VendorLibrary).Assembly, null, out module))
                break;
        }

        if (module == 0)
        {
            reason = "missing";
            return null;
        }

        return Wrap(module, create, ref reason);
    }

    /// <summary>Wraps <paramref name="module"/>, or frees it with <paramref name="reason"/> "exports" when an entry point is absent.</summary>
    public static T? Wrap<T>(nint module, Func<nint, T> create, ref string reason) where T : class
    {
        try
        {
            return create(module);
        }
        catch (EntryPointNotFoundException)
        {
            NativeLibrary.Free(module);
            reason = "exports";
            return null;
        }
    }

    public static T Export<T>(nint module, string name) where T : Delegate =>
        Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(module, name));
}
