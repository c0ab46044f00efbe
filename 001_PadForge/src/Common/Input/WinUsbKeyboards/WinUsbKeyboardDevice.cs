using System;
using System.Security.Cryptography;
using System.Text;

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
            => Md5Guid("pfwinusbkeyboard:" + (interfacePath ?? string.Empty).ToUpperInvariant());

        private static Guid Md5Guid(string identifier)
        {
            using var md5 = MD5.Create();
            return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(identifier)));
        }
    }
}
