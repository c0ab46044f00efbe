using System;
using PadForge.Engine;

namespace PadForge.Common.Input.WinUsbKeyboards
{
    /// <summary>
    /// The input row of a keyboard PadForge reads over WinUSB. Its identity comes from the interface
    /// path alone, so a takeover entry names the row before the row is open.
    /// </summary>
    internal sealed partial class WinUsbKeyboardDevice
    {
        /// <summary>
        /// Built from the upper-cased path, so the same interface path in another letter case keeps
        /// one identity. A null path hashes the same as an empty one.
        /// </summary>
        public static Guid IdentityFor(string interfacePath)
            => SdlKeyboardWrapper.BuildGuid("pfwinusbkeyboard:" + (interfacePath ?? string.Empty).ToUpperInvariant());
    }
}
