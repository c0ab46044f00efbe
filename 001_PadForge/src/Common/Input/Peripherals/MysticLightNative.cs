/*
 * Locates and loads a vendor lighting SDK DLL at runtime and exposes its MLAPI functions through
 * IMysticLightNative. TryLoad first tries a copy beside the assembly. If that fails, it searches a
 * folder derived from a Windows service's registry ImagePath and accepts only files whose PE
 * header marks them as x64. Exports are bound to Cdecl delegates that marshal BSTR strings and
 * BSTR SAFEARRAYs, and the instance keeps the module handle and delegates as shared state. TryLoad
 * must succeed before any wrapper method is called, and Unload frees the module and clears every
 * delegate.
 */
using System;
using System.Runtime.InteropServices;

namespace PadForge.Common.Input.Peripherals
{
    internal sealed class MysticLightNative : IMysticLightNative
    {
        /// <summary>
        /// Handle of the loaded DLL. Zero means nothing is loaded, and both TryLoad and Unload test
        /// for that.
        /// </summary>
        private nint _module;
        private MysticLightNative.InitializeFn _initialize;
        private MysticLightNative.GetDeviceInfoFn _getDeviceInfo;
        private MysticLightNative.GetLedStyleFn _getLedStyle;
        private MysticLightNative.GetLedColorFn _getLedColor;
        private MysticLightNative.SetLedStyleFn _setLedStyle;
        private MysticLightNative.SetLedColorFn _setLedColor;
        /// <summary>
        /// MLAPI_Release has the same no-argument, int-returning shape as MLAPI_Initialize, so it
        /// reuses that delegate type. It stays null when the DLL lacks that export.
        /// </summary>
        private MysticLightNative.InitializeFn _release;

        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE whose ImagePath value names the service
        /// executable; ServiceFolder reads it.
        /// </summary>
        internal const string ServiceKey = "SYSTEM\\CurrentControlSet\\Services\\Mystic_Light_Service";

        /// <summary>
        /// Probed in this order within each search folder, so the x64-named file wins when both
        /// exist. The second name is still accepted only if its header says x64.
        /// </summary>
        internal static readonly string[] LibraryNames = new string[]
        {
            "MysticLight_SDK_x64.dll",
            "MysticLight_SDK.dll",
        };

        internal const string BundledName = "MysticLight_SDK_x64.dll";

        internal static bool Installed()
        {
            // FindLibrary accepts only x64 DLLs, so any other process architecture reports not
            // installed without touching the registry.
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
                return false;
            return MysticLightNative.ServiceFolder() != null;
        }

        internal static string FindLibrary()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
                return null;
            string serviceFolder = MysticLightNative.ServiceFolder();
            if (serviceFolder == null)
                return null;
            // The service folder is searched before its Lib subfolder, and the first candidate
            // that passes IsX64Library is returned.
            string[] folders = new string[2] { serviceFolder, System.IO.Path.Combine(serviceFolder, "Lib") };
            foreach (string folder in folders)
            {
                foreach (string libraryName in MysticLightNative.LibraryNames)
                {
                    string candidate = System.IO.Path.Combine(folder, libraryName);
                    if (MysticLightNative.IsX64Library(candidate))
                        return candidate;
                }
            }
            return null;
        }

        internal static string ServiceFolder()
        {
            try
            {
                // A missing key gives null, which flows through the null-conditional calls into
                // FolderOfImagePath and comes back null. Any registry exception also yields null.
                using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ServiceKey))
                    return MysticLightNative.FolderOfImagePath(registryKey?.GetValue("ImagePath")?.ToString());
            }
            catch
            {
                return null;
            }
        }

        internal static string FolderOfImagePath(string imagePath)
        {
            if (string.IsNullOrWhiteSpace(imagePath))
                return null;
            string trimmed = imagePath.Trim();
            string file;
            // Quoted form: the path ends at the closing quote, so "C:\Apps\Svc\svc.exe" -k gives
            // C:\Apps\Svc\svc.exe. An unclosed quote returns null.
            if (trimmed.StartsWith("\"", StringComparison.Ordinal))
            {
                int end = trimmed.IndexOf('"', 1);
                if (end < 0)
                    return null;
                file = trimmed.Substring(1, end - 1);
            }
            else
            {
                // Unquoted form: the text is cut just after the first .exe so trailing arguments
                // drop, so C:\Apps\svc.exe -k becomes C:\Apps\svc.exe. With no .exe, the whole
                // trimmed text is used.
                int end = trimmed.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                file = end < 0 ? trimmed : trimmed.Substring(0, end + 4);
            }
            // Variables such as %ProgramFiles% are expanded only after the path is isolated.
            // GetDirectoryName then strips the file name and returns null for a root path; any
            // exception it raises also yields null.
            string path = Environment.ExpandEnvironmentVariables(file);
            try
            {
                return System.IO.Path.GetDirectoryName(path);
            }
            catch
            {
                return null;
            }
        }

        internal static bool IsX64Library(string path)
        {
            try
            {
                if (!System.IO.File.Exists(path))
                    return false;
                using (System.IO.FileStream fileStream = System.IO.File.OpenRead(path))
                {
                    // The 64-byte DOS header must be read in full and start with the MZ bytes; a
                    // short read counts as failure.
                    byte[] buffer = new byte[64];
                    if (fileStream.Read(buffer, 0, buffer.Length) != buffer.Length || buffer[0] != 77 || buffer[1] != 90)
                        return false;
                    // Offset 60 of the DOS header holds the position of the PE header. That
                    // position must leave room for the 4-byte PE signature plus the 2-byte machine
                    // field.
                    int peOffset = BitConverter.ToInt32(buffer, 60);
                    if (peOffset <= 0 || peOffset > fileStream.Length - 6L)
                        return false;
                    fileStream.Position = peOffset;
                    byte[] signature = new byte[6];
                    // Only the PE\0\0 signature followed by machine value 34404, the x64 type, is
                    // accepted. Any I/O exception returns false.
                    return fileStream.Read(signature, 0, 6) == 6 && signature[0] == 80 && signature[1] == 69 && signature[2] == 0 && signature[3] == 0 && BitConverter.ToUInt16(signature, 4) == 34404;
                }
            }
            catch
            {
                return false;
            }
        }

        public bool TryLoad(out string detail)
        {
            // Checked before anything else, so a refusing gate returns false even when a module is
            // already loaded.
            if (PadForge.Engine.Common.VendorProgramGate.Refuses)
            {
                detail = "the test host loads no vendor library";
                return false;
            }
            // A repeated call reuses the existing handle and delegates and reports success without
            // reloading.
            if (this._module != IntPtr.Zero)
            {
                detail = "already loaded";
                return true;
            }
            MysticLightNative.LoadState state;
            // Label reported in detail when the bundled copy loads; it is replaced by the found
            // path on fallback.
            string library = "MysticLight_SDK_x64.dll (PadForge's copy)";
            state.module = IntPtr.Zero;
            if (RuntimeInformation.ProcessArchitecture == Architecture.X64)
            {
                try
                {
                    // Looks only in the assembly's own directory. Failure or an exception leaves
                    // the handle zero, which triggers the service folder search.
                    NativeLibrary.TryLoad(BundledName, typeof(MysticLightNative).Assembly, new DllImportSearchPath?(DllImportSearchPath.AssemblyDirectory), out state.module);
                }
                catch
                {
                    state.module = IntPtr.Zero;
                }
            }
            if (state.module == IntPtr.Zero)
            {
                library = MysticLightNative.FindLibrary();
                if (library == null)
                {
                    detail = "MysticLight_SDK not found";
                    return false;
                }
                if (!NativeLibrary.TryLoad(library, out state.module))
                {
                    detail = "LoadLibrary failed for " + library;
                    return false;
                }
            }
            // All six core exports are resolved into locals first, so the instance fields change
            // only once the whole set is present.
            MysticLightNative.InitializeFn initialize = MysticLightNative.GetExport<MysticLightNative.InitializeFn>("MLAPI_Initialize", ref state);
            MysticLightNative.GetDeviceInfoFn getDeviceInfo = MysticLightNative.GetExport<MysticLightNative.GetDeviceInfoFn>("MLAPI_GetDeviceInfo", ref state);
            MysticLightNative.GetLedStyleFn getLedStyle = MysticLightNative.GetExport<MysticLightNative.GetLedStyleFn>("MLAPI_GetLedStyle", ref state);
            MysticLightNative.GetLedColorFn getLedColor = MysticLightNative.GetExport<MysticLightNative.GetLedColorFn>("MLAPI_GetLedColor", ref state);
            MysticLightNative.SetLedStyleFn setLedStyle = MysticLightNative.GetExport<MysticLightNative.SetLedStyleFn>("MLAPI_SetLedStyle", ref state);
            MysticLightNative.SetLedColorFn setLedColor = MysticLightNative.GetExport<MysticLightNative.SetLedColorFn>("MLAPI_SetLedColor", ref state);
            if (initialize == null || getDeviceInfo == null || getLedStyle == null || getLedColor == null || setLedStyle == null || setLedColor == null)
            {
                // The module is freed here because no field holds its handle yet; the fields keep
                // their previous values.
                NativeLibrary.Free(state.module);
                detail = "required MLAPI exports missing in " + library;
                return false;
            }
            this._module = state.module;
            this._initialize = initialize;
            this._getDeviceInfo = getDeviceInfo;
            this._getLedStyle = getLedStyle;
            this._getLedColor = getLedColor;
            this._setLedStyle = setLedStyle;
            this._setLedColor = setLedColor;
            // Release is optional: it is bound only after the required set succeeds and may be
            // null.
            this._release = MysticLightNative.GetExport<MysticLightNative.InitializeFn>("MLAPI_Release", ref state);
            detail = library;
            return true;
        }

        /// <summary>
        /// TryLoad never calls MLAPI_Initialize itself; this wrapper does. Before a successful
        /// TryLoad, or after Unload, the delegate is null and the call throws
        /// NullReferenceException.
        /// </summary>
        public int Initialize() => this._initialize();

        /// <summary>
        /// Both arrays arrive as BSTR SAFEARRAYs that the marshaller converts to string arrays, so
        /// LED counts come back as text.
        /// </summary>
        public int GetDeviceInfo(out string[] types, out string[] ledCounts)
            => this._getDeviceInfo(out types, out ledCounts);

        public int GetLedStyle(string type, int index, out string style)
            => this._getLedStyle(type, index, out style);

        public int GetLedColor(string type, int index, out int r, out int g, out int b)
            => this._getLedColor(type, index, out r, out g, out b);

        public int SetLedStyle(string type, int index, string style)
            => this._setLedStyle(type, index, style);

        public int SetLedColor(string type, int index, int r, int g, int b)
            => this._setLedColor(type, index, r, g, b);

        /// <summary>
        /// Returns 0 without calling anything when the DLL exported no MLAPI_Release.
        /// </summary>
        public int Release() => this._release != null ? this._release() : 0;

        public void Unload()
        {
            // Fields are cleared before freeing, so a repeated Unload finds a zero handle and
            // returns early. Exceptions from Free are swallowed.
            nint module = this._module;
            this._module = IntPtr.Zero;
            this._initialize = null;
            this._getDeviceInfo = null;
            this._getLedStyle = null;
            this._getLedColor = null;
            this._setLedStyle = null;
            this._setLedColor = null;
            this._release = null;
            if (module == IntPtr.Zero)
                return;
            try
            {
                NativeLibrary.Free(module);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null when the export is absent, which TryLoad treats as missing. The state
        /// argument carries the module handle by reference.
        /// </summary>
        private static T GetExport<T>(string name, ref MysticLightNative.LoadState state) where T : Delegate
        {
            if (!NativeLibrary.TryGetExport(state.module, name, out nint address))
                return default(T);
            return Marshal.GetDelegateForFunctionPointer<T>(address);
        }

        [StructLayout(LayoutKind.Auto)]
        private struct LoadState
        {
            public IntPtr module;
        }

        /// <summary>
        /// Every delegate uses Cdecl and passes the SDK's int status code to callers unchanged.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int InitializeFn();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetDeviceInfoFn(
          [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] types,
          [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ledCounts);

        /// <summary>
        /// Strings cross as BSTRs in both directions, and the out style is converted back to a
        /// managed string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetLedStyleFn(
          [MarshalAs(UnmanagedType.BStr)] string type,
          int index,
          [MarshalAs(UnmanagedType.BStr)] out string style);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetLedColorFn(
          [MarshalAs(UnmanagedType.BStr)] string type,
          int index,
          out int r,
          out int g,
          out int b);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SetLedStyleFn(
          [MarshalAs(UnmanagedType.BStr)] string type,
          int index,
          [MarshalAs(UnmanagedType.BStr)] string style);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SetLedColorFn(
          [MarshalAs(UnmanagedType.BStr)] string type,
          int index,
          int r,
          int g,
          int b);
    }
}
