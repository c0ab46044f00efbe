using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace HIDMaestro.Internal.Programs;

/// A set of device layouts that are handled together.
internal sealed record ProgramSet(ValidProgram[] Layouts)
{
    /// The layouts' hashes, joined in order.
    public string Key => string.Join("|", Layouts.Select(l => l.Hash));

    /// "Set" followed by the first 16 hex digits of the key's SHA-256.
    public string TypeName => "Set" + Convert.ToHexString(
        SHA256.HashData(Encoding.UTF8.GetBytes(Key)))[..16];
}
