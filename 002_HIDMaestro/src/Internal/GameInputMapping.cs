using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace HIDMaestro.Internal;

/// <summary>
/// GameInput's per-device gamepad mapping tables (HKLM\...\GameInput\Devices\{VID}{PID}...\Gamepad,
/// each value a subkey named for the Gamepad struct member it fills).
/// </summary>
internal static class GameInputMapping
{
    internal const string SystemRoot = @"SYSTEM\CurrentControlSet\Control\GameInput\Devices";
    internal const string WindowsRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\GameInput\Devices";

    /// <summary>{VID ×4 uppercase hex}{PID ×4}00010005.</summary>
    internal static string KeyName(ushort vid, ushort pid) => $"{vid:X4}{pid:X4}00010005";

    /// <summary>Whether the mapping table applies to this profile: a built-in profile whose
    /// descriptor bytes have the measured gamepad shape (see HasMeasuredShape).</summary>
    internal static bool Applies(ControllerProfile profile)
    {
        if (!profile.BuiltInCode) return false;
        var d = profile.GetDescriptorBytes();
        return d != null && HasMeasuredShape(d);
    }

    /// <summary>The measured gamepad shape: exactly one top-level collection, a Generic Desktop
    /// Game Pad, a single report ID, at least 10 buttons, and Input data only on the Button and
    /// Generic Desktop pages with the Generic Desktop usages in the order X/Y, Z/Rz, Rx, Ry,
    /// Hat switch.</summary>
    internal static bool HasMeasuredShape(byte[] d)
    {
        // Five groups in Input order: X/Y, Z/Rz, Rx, Ry, Hat switch.
        uint[][] order = { new uint[] { 0x30, 0x31 }, new uint[] { 0x32, 0x35 },
                           new uint[] { 0x33 }, new uint[] { 0x34 }, new uint[] { 0x39 } };
        var map = HidReportMap.Parse(d);
        int tlcCount = map.Collections.Count;
        bool tlc0HidState = tlcCount > 0 && map.Collections[0].Is(0x01, 0x05);
        var ids = new HashSet<byte>();
        foreach (var r in map.Reports) ids.Add(r.ReportId);
        var orders = new List<uint[]>();
        int buttonTotal = 0;
        foreach (var report in map.Reports)
        {
            if (report.Kind != HidReportKind.Input) continue;
            foreach (var f in report.Fields)
            {
                if (f.Constant) continue;
                // Buttons add the field's Count, not its usage count, toward the minimum of 10.
                if (f.UsagePage == 0x09 && AllOnPage(f, 0x09)) buttonTotal += f.Count;
                else if (f.Usages.Length > 0 && AllOnPage(f, 0x01))
                {
                    var ids2 = new uint[f.UsageCount];
                    // IdOf drops the page, so the groups in `order` hold bare usage IDs.
                    for (int i = 0; i < ids2.Length; i++) ids2[i] = HidField.IdOf(f.UsageAt(i));
                    orders.Add(ids2);
                }
                else return false; // an Input datum outside Button/GD — no table applies
            }
        }
        // Checked after the scan because the scan can already have returned false on a stray Input
        // datum. The report-ID set counts every report kind, not only Input. No reports at all
        // still fails here, since buttonTotal stays 0.
        if (tlcCount != 1 || !tlc0HidState || ids.Count > 1 || buttonTotal < 10) return false;
        // Each Input field on the Generic Desktop page must match one group, in order. So there
        // must be exactly five such fields, e.g. one field holding X,Y and not two fields holding
        // X and Y.
        if (orders.Count != order.Length) return false;
        for (int i = 0; i < order.Length; i++)
            if (!orders[i].AsSpan().SequenceEqual(order[i])) return false;
        return true;
    }

    private static bool AllOnPage(HidField f, ushort page)
    {
        foreach (var r in f.Usages)
            if (HidField.PageOf(r.Min) != page || HidField.PageOf(r.Max) != page) return false;
        return true;
    }

    /// <summary>Whether a GameInput mapping table already exists for this VID/PID (whoever wrote it).</summary>
    internal static bool WindowsHasMapping(ushort vid, ushort pid)
    {
        try
        {
            // This reads WindowsRoot, a different root from the SystemRoot that WriteTable writes
            // and RemoveLegacyTables prunes. Any failure, including denied access, reports no
            // mapping.
            using var k = Registry.LocalMachine.OpenSubKey(WindowsRoot + @"\" + KeyName(vid, pid));
            return k != null;
        }
        catch { return false; }
    }

    /// <summary>The table as text in Dump's format, per Gamepad-member subkey.
    /// <paramref name="combinedTriggers"/> moves the trigger axes one index up.</summary>
    internal static string TableDump(bool combinedTriggers)
    {
        var sb = new System.Text.StringBuilder();
        var entries = new SortedDictionary<string, (string, RegistryValueKind, string)[]>(StringComparer.OrdinalIgnoreCase);
        Axis("LeftThumbstickX", 0, false);
        Axis("LeftThumbstickY", 1, true);
        Axis("RightThumbstickX", 2, false);
        Axis("RightThumbstickY", 3, true);
        // With combined triggers, LeftTrigger/RightTrigger use axes 5/6 instead of 4/5.
        Axis("LeftTrigger", combinedTriggers ? 5 : 4, false);
        Axis("RightTrigger", combinedTriggers ? 6 : 5, false);
        Button("A", 0); Button("B", 1); Button("X", 2); Button("Y", 3);
        Button("LeftShoulder", 4); Button("RightShoulder", 5);
        Button("View", 6); Button("Menu", 7); Button("LeftThumbstickButton", 8); Button("RightThumbstickButton", 9);
        DPad("DPadUp", "Up"); DPad("DPadDown", "Down"); DPad("DPadLeft", "Left"); DPad("DPadRight", "Right");
        void Axis(string n, int index, bool invert = false) => entries[n] = invert
            ? new[] { ("AxisIndex", RegistryValueKind.DWord, index.ToString()),
                      ("Invert", RegistryValueKind.DWord, "1") }
            : new[] { ("AxisIndex", RegistryValueKind.DWord, index.ToString()) };
        void Button(string n, int index) => entries[n] = new[] { ("ButtonIndex", RegistryValueKind.DWord, index.ToString()) };
        void DPad(string n, string position) => entries[n] = new[]
        {
            ("IncludeAdjacent", RegistryValueKind.DWord, "1"),
            ("SwitchIndex", RegistryValueKind.DWord, "0"),
            ("SwitchPosition", RegistryValueKind.String, position),
        };
        sb.Append("[Gamepad]\n");
        // This output must equal DumpInto's text for the device key character for character. The
        // subkey and value order use the same ignore-case comparer, the indents are the same, and
        // the value kinds print as "DWord" and "String". Any extra value or subkey in the registry
        // makes the comparison fail.
        foreach (var (name, vals) in entries)
        {
            sb.Append("  [").Append(name).Append("]\n");
            foreach (var (vn, vkind, vd) in vals.OrderBy(v => v.Item1, StringComparer.OrdinalIgnoreCase))
                sb.Append("    ").Append(vn).Append(" (").Append(vkind).Append(") = ").Append(vd).Append('\n');
        }
        return sb.ToString();
    }

    /// <summary>Create or overwrite a mapping table in the live registry (HKLM ...\Devices).</summary>
    internal static void WriteTable(ushort vid, ushort pid)
    {
        string gamepad = SystemRoot + @"\" + KeyName(vid, pid) + @"\Gamepad";
        // CreateSubKey opens an existing key, so named values are overwritten but other values
        // stay. For example, an old Invert on a non-inverted axis is kept, and the table then no
        // longer matches TableDump. Registry errors propagate to the caller.
        using var root = Registry.LocalMachine.CreateSubKey(gamepad);
        void Axis(string n, int index, bool invert = false)
        {
            using var k = root.CreateSubKey(n);
            k.SetValue("AxisIndex", index, RegistryValueKind.DWord);
            if (invert) k.SetValue("Invert", 1, RegistryValueKind.DWord);
        }
        void Button(string n, int index)
        {
            using var k = root.CreateSubKey(n);
            k.SetValue("ButtonIndex", index, RegistryValueKind.DWord);
        }
        void DPad(string n, string position)
        {
            using var k = root.CreateSubKey(n);
            k.SetValue("SwitchIndex", 0, RegistryValueKind.DWord);
            k.SetValue("SwitchPosition", position, RegistryValueKind.String);
            k.SetValue("IncludeAdjacent", 1, RegistryValueKind.DWord);
        }
        Axis("LeftThumbstickX", 0); Axis("LeftThumbstickY", 1, true);
        Axis("RightThumbstickX", 2); Axis("RightThumbstickY", 3, true);
        // The plain layout (triggers 4/5), matching TableDump(false).
        Axis("LeftTrigger", 4); Axis("RightTrigger", 5);
        Button("A", 0); Button("B", 1); Button("X", 2); Button("Y", 3);
        Button("LeftShoulder", 4); Button("RightShoulder", 5);
        Button("View", 6); Button("Menu", 7); Button("LeftThumbstickButton", 8); Button("RightThumbstickButton", 9);
        DPad("DPadUp", "Up"); DPad("DPadDown", "Down"); DPad("DPadLeft", "Left"); DPad("DPadRight", "Right");
    }

    /// <summary>Dump one device's whole table subtree (HKLM-relative path) as a sorted text block;
    /// null when the subtree doesn't exist or can't be read.</summary>
    internal static string Dump(string systemRelativePath)
    {
        try
        {
            using var k = Registry.LocalMachine.OpenSubKey(systemRelativePath);
            if (k == null) return null;
            var sb = new System.Text.StringBuilder();
            DumpInto(k, "", sb);
            return sb.ToString();
        }
        catch { return null; }
    }
    private static void DumpInto(RegistryKey k, string indent, System.Text.StringBuilder sb)
    {
        foreach (var n in Sorted(k.GetValueNames()))
        {
            var kind = k.GetValueKind(n);
            // Unexpanded, so ExpandString values compare as stored.
            object v = k.GetValue(n, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            // Binary values print as hex and multi-strings are joined with '|'. A null value
            // prints empty.
            string vs = v is byte[] b ? Convert.ToHexString(b)
                : v is string[] ms ? string.Join("|", ms) : v?.ToString() ?? "";
            sb.Append(indent).Append(n).Append(" (").Append(kind).Append(") = ").Append(vs).Append('\n');
        }
        foreach (var n in Sorted(k.GetSubKeyNames()))
        {
            sb.Append(indent).Append('[').Append(n).Append("]\n");
            using var sub = k.OpenSubKey(n);
            // OpenSubKey returns null for a subkey that has gone since enumeration; that subkey is
            // then skipped.
            if (sub != null) DumpInto(sub, indent + "  ", sb);
        }
    }
    /// <summary>
    /// Sorts in place and returns the same array.
    /// </summary>
    private static string[] Sorted(string[] a) { Array.Sort(a, StringComparer.OrdinalIgnoreCase); return a; }

    /// <summary>True iff the HKLM table directly under <paramref name="keyName"/> is one of the
    /// two fixed tables (plain or combined-trigger), compared by Dump() text.</summary>
    internal static bool IsLegacyTable(string keyName)
    {
        var d = Dump(SystemRoot + @"\" + keyName);
        return d != null && (d == TableDump(false) || d == TableDump(true));
    }

    /// <summary>Delete every legacy table (IsLegacyTable) whose key is not in
    /// <paramref name="heldKeys"/>; returns how many were removed.</summary>
    internal static int RemoveLegacyTables(System.Collections.Generic.ISet<string> heldKeys)
    {
        int removed = 0;
        try
        {
            // Writable access is needed for DeleteSubKeyTree. If the root cannot be opened, the
            // outer catch returns the count so far.
            using var k = Registry.LocalMachine.OpenSubKey(SystemRoot, writable: true);
            if (k == null) return 0;
            foreach (var n in k.GetSubKeyNames())
                if (!heldKeys.Contains(n) && IsLegacyTable(n))
                    try { k.DeleteSubKeyTree(n, throwOnMissingSubKey: false); removed++; } catch { }
        }
        catch { }
        return removed;
    }
}
