/*
 * Presents the keyboard as a button-only input device: each virtual-key code in the shared key
 * list becomes button vk, read fresh on every GetCurrentState call through a key-down function
 * that defaults to the system's async key state. Open and Dispose only flip flags, so states come
 * back only between the two. The row's identity comes from its path: an MD5-based instance GUID
 * and a synthetic instance id, while the product GUID is the same for every keyboard row.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace PadForge.Engine;

/// <summary>
/// The keyboard as an input device: one button per Windows virtual-key code, so key <c>vk</c> is
/// <c>Buttons[vk]</c> and maps as "Button vk". The row stands for every keyboard at once
/// (<see cref="AllKeyboardsPath"/>); keys are read with GetAsyncKeyState.
/// </summary>
public sealed partial class SdlKeyboardWrapper : ISdlInputDevice
{
    public const string AllKeyboardsPath = "aggregate://keyboards";

    /// <summary>
    /// Built once and shared by every instance; it serves both as SupportedButtonIndices and as the
    /// keys read each poll. The list holds 188 codes: 0x08..0xFE is 247 codes, less 59 skipped
    /// ones.
    /// </summary>
    private static readonly int[] s_keys = KeyCodes();
    private readonly CustomInputStatePool _statePool = new();
    private readonly Func<int, bool> _keyDown;
    private bool _opened;
    private bool _disposed;

    public SdlKeyboardWrapper() : this(AllKeyboardsPath, "Keyboard", null) { }

    /// <summary><paramref name="keyDown"/> answers whether a virtual key is held; null reads the system's key state.</summary>
    internal SdlKeyboardWrapper(string path, string name, Func<int, bool>? keyDown)
    {
        DevicePath = path;
        Name = name;
        InstanceGuid = BuildGuid(path);
        // Hashing a fixed string gives all keyboard rows one product GUID, whatever their path.
        ProductGuid = BuildGuid("Keyboard");
        SdlInstanceId = SyntheticInstanceId.From(path);
        // The short's high bit (0x8000) is set while the key is down.
        _keyDown = keyDown ?? (vk => (GetAsyncKeyState(vk) & 0x8000) != 0);
    }

    /// <summary>A keyboard or mouse row's GUID from its path: MD5, as every synthetic row's.</summary>
    public static Guid BuildGuid(string path)
    {
        using var md5 = MD5.Create();
        // MD5 yields 16 bytes, exactly what the Guid constructor takes; a null path hashes like an
        // empty one.
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(path ?? string.Empty)));
    }

    public string Name { get; }
    public string DevicePath { get; }
    public Guid InstanceGuid { get; }
    public Guid ProductGuid { get; }
    public uint SdlInstanceId { get; }
    public ushort VendorId => 0;
    public ushort ProductId => 0;
    public string SerialNumber => string.Empty;
    public string SdlGuid => string.Empty;

    public int NumAxes => 0;
    public int NumButtons => CustomInputState.MaxButtons;
    public int RawButtonCount => CustomInputState.MaxButtons;
    public int NumHats => 0;
    public int[]? SupportedButtonIndices => s_keys;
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
    /// <summary>
    /// True only after Open and before Dispose.
    /// </summary>
    public bool IsAttached => _opened && !_disposed;

    public int GetInputDeviceType() => (int)SdlDeviceType.Keyboard;

    public bool Open()
    {
        // A disposed keyboard cannot be opened again.
        if (_disposed)
            return false;
        // Opening needs no native handle, only the flag.
        _opened = true;
        return true;
    }

    public DeviceObjectItem[] GetDeviceObjects()
    {
        var items = new DeviceObjectItem[s_keys.Length];
        // One push-button item per listed key, with InputIndex equal to the virtual key so it
        // lines up with Buttons[vk].
        for (int i = 0; i < s_keys.Length; i++)
            items[i] = new DeviceObjectItem
            {
                Name = KeyName(s_keys[i]),
                ObjectType = DeviceObjectTypeFlags.PushButton,
                ObjectTypeGuid = ObjectGuid.Button,
                InputIndex = s_keys[i],
                Offset = s_keys[i] * 4,
            };
        return items;
    }

    public CustomInputState? GetCurrentState(bool forceRaw = false)
    {
        // Null when the row is not open or has been disposed.
        if (!IsAttached)
            return null;
        CustomInputState state = _statePool.Next();
        // Only the listed keys are written on each poll.
        foreach (int vk in s_keys)
            state.Buttons[vk] = _keyDown(vk);
        return state;
    }

    public bool SetRumble(ushort low, ushort high, uint durationMs = uint.MaxValue) => false;
    public bool StopRumble() => false;

    /// <summary>
    /// Only marks the flag; afterwards GetCurrentState returns null and Open returns false.
    /// </summary>
    public void Dispose() => _disposed = true;

    /// <summary>
    /// Keyboard virtual keys: 0x08 (Backspace) to 0xFE, less the codes Windows leaves unassigned or
    /// reserved and the mouse's own buttons below 0x08.
    /// </summary>
    private static int[] KeyCodes()
    {
        var keys = new List<int>();
        for (int vk = 0x08; vk <= 0xFE; vk++)
        {
            // These ranges are the unassigned and reserved codes the summary speaks of.
            if (vk is 0x0A or 0x0B or 0x0E or 0x0F or >= 0x3A and <= 0x40 or 0x5E or >= 0x88 and <= 0x8F
                or >= 0x97 and <= 0x9F or 0xB8 or 0xB9 or >= 0xC1 and <= 0xDA or 0xE0 or 0xE8)
                continue;
            keys.Add(vk);
        }
        return keys.ToArray();
    }

    /// <summary>The key's name for the device legend.</summary>
    internal static string KeyName(int vk) => vk switch
    {
        >= 0x30 and <= 0x39 or >= 0x41 and <= 0x5A => ((char)vk).ToString(),
        >= 0x60 and <= 0x69 => "Numpad " + (vk - 0x60),
        >= 0x70 and <= 0x87 => "F" + (vk - 0x6F),
        0x08 => "Backspace",
        0x09 => "Tab",
        0x0D => "Enter",
        0x10 => "Shift",
        0x11 => "Ctrl",
        0x12 => "Alt",
        0x13 => "Pause",
        0x14 => "Caps Lock",
        0x1B => "Esc",
        0x20 => "Space",
        0x21 => "Page Up",
        0x22 => "Page Down",
        0x23 => "End",
        0x24 => "Home",
        0x25 => "Left",
        0x26 => "Up",
        0x27 => "Right",
        0x28 => "Down",
        0x2C => "Print Screen",
        0x2D => "Insert",
        0x2E => "Delete",
        0x5B => "Left Windows",
        0x5C => "Right Windows",
        0x5D => "Menu",
        0x6A => "Numpad *",
        0x6B => "Numpad +",
        0x6D => "Numpad -",
        0x6E => "Numpad .",
        0x6F => "Numpad /",
        0x90 => "Num Lock",
        0x91 => "Scroll Lock",
        0xA0 => "Left Shift",
        0xA1 => "Right Shift",
        0xA2 => "Left Ctrl",
        0xA3 => "Right Ctrl",
        0xA4 => "Left Alt",
        0xA5 => "Right Alt",
        _ => $"Key 0x{vk:X2}",
    };

    /// <summary>
    /// LibraryImport generates the marshalling code at build time, which needs the partial method
    /// and the partial class.
    /// </summary>
    [LibraryImport("user32.dll")]
    private static partial short GetAsyncKeyState(int vKey);
}
