using System.Security.Cryptography;
using System.Text;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// One configurable peripheral unit as a device-list row: an outputs-only <see cref="ISdlInputDevice"/>. It reads nothing, owns
/// nothing on the bus, and has no thread - its only job is to be a controller in the device list with an index number and an
/// instance GUID, so a peripheral unit is addressed, mapped and persisted exactly like every other output device.
/// </summary>
internal sealed partial class PeripheralUnitRow : ISdlInputDevice, IDisposable, IOutputOnlyRow
{
    /// <inheritdoc/>
    public OutputPath Unit => new(Family, Key);

    /// <summary>Builds the row for a unit; its identity comes from the unit's family and key.</summary>
    public PeripheralUnitRow(DirectUnit unit)
    {
        ArgumentNullException.ThrowIfNull(unit);

        Family = unit.Family;
        // A null key counts as empty, so the tag and GUIDs can still be built.
        Key = unit.Key ?? string.Empty;
        Name = NameFor(unit);

        // Identity comes only from family and key, with the key upper-cased invariantly. A rename
        // therefore keeps the GUIDs, and IdentityFor returns the same value as InstanceGuid. For
        // example, family 3 and key "ab12" give the tag "pfunit:3:AB12".
        string tag = IdentityTag(Family, Key);
        InstanceGuid = Md5Guid(tag);
        // The suffix keeps the product GUID apart from the instance GUID of the same unit.
        ProductGuid = Md5Guid(tag + "-product");
        // The "N" format gives 32 hex digits without hyphens.
        DevicePath = "lightunit://" + InstanceGuid.ToString("N");

        // Taken from the path, and so from family and key alone.
        SdlInstanceId = SyntheticInstanceId.From(DevicePath);
    }

    /// <summary>Takes up the unit's current name; true when it changed.</summary>
    internal bool Rename(DirectUnit unit)
    {
        // Only the display name changes; the GUIDs and path stay.
        string name = NameFor(unit);
        if (name == Name)
            return false;
        Name = name;
        return true;
    }

    /// <summary>The address the outputs map under.</summary>
    public static Guid IdentityFor(OutputFamily family, string key) => Md5Guid(IdentityTag(family, key));

    /// <summary>
    /// The tag a unit's GUIDs are hashed from.
    /// </summary>
    private static string IdentityTag(OutputFamily family, string key) =>
        "pfunit:" + ((int)family).ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + (key ?? string.Empty).ToUpperInvariant();

    /// <summary>The unit's own name, or one made from its family and IDs.</summary>
    public static string NameFor(DirectUnit unit) =>
        !string.IsNullOrWhiteSpace(unit.Name)
            ? unit.Name.Trim()
            : (unit.Family == OutputFamily.LampArrayUnit ? "LampArray" : "Device") +
              (unit.ProductId != 0 ? $" {unit.VendorId:X4}:{unit.ProductId:X4}" : $" {unit.VendorId:X4}");

    // ----- outputs only: no inputs -------------------------------------------

    public int NumAxes => 0;
    public int NumButtons => 0;
    public int RawButtonCount => 0;
    public int NumHats => 0;
    public int[] SupportedButtonIndices => [];
    public nint GamepadHandle => nint.Zero;

    public bool HasRumble => false;

    public bool HasRumbleTriggers => false;
    public bool HasHaptic => false;
    public bool HasGyro => false;
    public bool HasAccel => false;
    public bool HasTouchpad => false;
    public HapticEffectStrategy HapticStrategy => HapticEffectStrategy.None;
    public nint HapticHandle => nint.Zero;
    public uint HapticFeatures => 0;
    public int NumHapticAxes => 0;

    /// <summary>True until the row is disposed.</summary>
    public bool IsAttached => !_disposed;

    public ushort VendorId => 0x5046;   // "PF"
    public ushort ProductId => 0x4C55;  // "LU"

    public string SerialNumber => string.Empty;
    public string SdlGuid => string.Empty;

    public int GetInputDeviceType() => (int)PadDeviceType.GameController;

    public bool SetRumble(ushort low, ushort high, uint durationMs = uint.MaxValue) => false;
    public bool StopRumble() => false;
    public DeviceObjectItem[] GetDeviceObjects() => [];
    /// <summary>
    /// A pooled state with nothing set, since a row has no inputs. Null once disposed.
    /// </summary>
    public CustomInputState GetCurrentState(bool forceRaw = false) => _disposed ? null : _statePool.Next();

    // ----- lifetime -------------------------------------------------------------

    public void Dispose() => _disposed = true;

    /// <summary>A stable GUID from a string: MD5, the same recipe every synthetic device in PadForge uses.</summary>
    private static Guid Md5Guid(string identifier)
    {
        using var md5 = MD5.Create();
        // Same recipe as in GameTelemetryDevice, so a given string gives the same GUID in both.
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(identifier)));
    }
}
