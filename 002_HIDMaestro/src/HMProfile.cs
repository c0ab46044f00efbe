using System.Collections.Generic;
using System.Linq;
using HIDMaestro.Internal;

namespace HIDMaestro;

/// <summary>
/// A controller profile: the device a virtual controller presents (its ids, HID report
/// descriptor and layout). The SDK's own catalog is <see cref="Catalog"/>.
/// </summary>
public sealed class HMProfile
{
    internal ControllerProfile Inner { get; }

    internal HMProfile(ControllerProfile inner) => Inner = inner;

    /// <summary>The profile's id, such as "xbox-360-wired".</summary>
    public string Id => Inner.Id;

    /// <summary>The name the device goes by.</summary>
    public string Name => Inner.Name ?? Inner.Id;

    /// <summary>What the device is: gamepad, keyboard, mouse, …</summary>
    public string? Type => Inner.Type;

    public ushort VendorId => Inner.VendorId;
    public ushort ProductId => Inner.ProductId;

    /// <summary>The layout description; null when the profile gives none.</summary>
    public HMLayout? Layout => Inner.Layout;

    /// <summary>A copy of the device's HID report descriptor.</summary>
    public byte[] GetDescriptorBytes() => Inner.GetDescriptorBytes();

    /// <summary>The profiles the SDK carries, in id order.</summary>
    public static IReadOnlyList<HMProfile> Catalog => ProfileDatabase.LoadEmbedded().Profiles;

    /// <summary>A catalog profile by id (any case); null when the catalog holds none.</summary>
    public static HMProfile? FromCatalog(string id) =>
        Catalog.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));

    public override string ToString() => Id;
}
