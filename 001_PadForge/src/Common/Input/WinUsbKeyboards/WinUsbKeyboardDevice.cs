using System;
using System.Threading;
using PadForge.Engine;

namespace PadForge.Common.Input.WinUsbKeyboards
{
    /// <summary>
    /// The input row of a keyboard PadForge reads over WinUSB. Its identity comes from the interface
    /// path alone, so a takeover entry names the row before the row is open. Its keys are the
    /// keyboard row's: one button per Windows virtual-key code, so key <c>vk</c> maps as
    /// "Button vk" whichever keyboard it came from.
    /// </summary>
    internal sealed partial class WinUsbKeyboardDevice : WinUsbInputRow
    {
        /// <summary>
        /// Built from the upper-cased path, so the same interface path in another letter case keeps
        /// one identity. A null path hashes the same as an empty one.
        /// </summary>
        public static Guid IdentityFor(string interfacePath)
            => SdlKeyboardWrapper.BuildGuid("pfwinusbkeyboard:" + (interfacePath ?? string.Empty).ToUpperInvariant());

        /// <summary>The virtual key of each Keyboard page usage on the layout the row opened with; -1 for none.</summary>
        private readonly int[] _vkOf = new int[256];

        /// <summary>The keys the last report held, by virtual key; replaced whole by each report.</summary>
        private bool[] _held = new bool[CustomInputState.MaxButtons];

        /// <summary>The keyboard row's layout of keys and state, reading the keys this device holds.</summary>
        private readonly SdlKeyboardWrapper _keys;

        public WinUsbKeyboardDevice(WinUsbKeyboard keyboard, IKeyboardChannel channel, bool start = true)
            : base(keyboard, channel, "Keyboard", start)
        {
            IntPtr layout = KbmHidKeyMap.UiLayout();
            for (int usage = 0; usage < _vkOf.Length; usage++)
                _vkOf[usage] = KbmHidKeyMap.TargetOf(new KbmHidKeyMap.HidKey(HidKeyboardReports.KeyboardPage, (ushort)usage), layout);
            _keys = new SdlKeyboardWrapper(DevicePath, Name, vk => Volatile.Read(ref _held)[vk]);
            _keys.Open();
        }

        public override int NumAxes => 0;
        public override int NumButtons => _keys.NumButtons;
        public override int[]? SupportedButtonIndices => _keys.SupportedButtonIndices;
        public override int GetInputDeviceType() => (int)SdlDeviceType.Keyboard;
        public override DeviceObjectItem[] GetDeviceObjects() => _keys.GetDeviceObjects();
        public override CustomInputState? GetCurrentState(bool forceRaw = false) => IsAttached ? _keys.GetCurrentState() : null;

        /// <summary>
        /// The keys a report holds, by the fields of its report ID: a variable field's set elements,
        /// and the usages an array field's elements select. Either Shift, Ctrl or Alt also holds the
        /// plain key, as Windows' key state does. A report no field belongs to changes nothing.
        /// </summary>
        internal override void Feed(ReadOnlySpan<byte> report)
        {
            var reports = Channel.Reports;
            byte reportId = 0;
            if (reports.UsesReportIds)
            {
                if (report.IsEmpty) return;
                reportId = report[0];
                report = report[1..];
            }
            var held = new bool[CustomInputState.MaxButtons];
            bool matched = false;
            foreach (var field in reports.Fields)
            {
                if (field.ReportId != reportId) continue;
                matched = true;
                bool signed = field.LogicalMinimum < 0;
                for (int i = 0; i < field.Count; i++)
                {
                    int value = HidKeyboardReports.Extract(report, field.BitOffset + i * field.Size, field.Size, signed);
                    long index = field.IsVariable ? (value != 0 ? i : -1)
                        : value >= field.LogicalMinimum && value <= field.LogicalMaximum ? (long)value - field.LogicalMinimum : -1;
                    if (index < 0 || index >= field.Usages.Length) continue;
                    uint usage = field.Usages[index];
                    if (usage >> 16 == HidKeyboardReports.KeyboardPage && (usage & 0xFFFF) < 256 && _vkOf[usage & 0xFFFF] > 0)
                        held[_vkOf[usage & 0xFFFF]] = true;
                }
            }
            if (!matched) return;
            held[0x10] = held[0xA0] || held[0xA1];
            held[0x11] = held[0xA2] || held[0xA3];
            held[0x12] = held[0xA4] || held[0xA5];
            Volatile.Write(ref _held, held);
        }
    }
}
