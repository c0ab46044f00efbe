using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using PadForge.Common.Input.Peripherals;
using PadForge.Services;

namespace PadForge.Common.Input.WinUsbKeyboards
{
    /// <summary>
    /// One keyboard or mouse the user has handed over to the USB driver.
    /// </summary>
    public sealed class KeyboardTakeoverEntry
    {
        /// <summary>The <see cref="Kind"/> value that marks the entry as a mouse rather than a keyboard.</summary>
        public const string MouseKind = "Mouse";

        /// <summary>PnP device instance identifier of the node.</summary>
        [XmlAttribute]
        public string NodeId { get; set; }

        [XmlAttribute]
        public string BindId { get; set; }

        /// <summary>The roster row the device belongs to.</summary>
        [XmlAttribute]
        public string RowId { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public ushort VendorId { get; set; }

        [XmlAttribute]
        public ushort ProductId { get; set; }

        /// <summary><see cref="MouseKind"/>, or anything else for a keyboard.</summary>
        [XmlAttribute]
        public string Kind { get; set; }

        /// <summary>
        /// With DefaultValue(false), XmlSerializer omits the attribute when false.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Pending { get; set; }

        /// <summary>
        /// A null or unmatched Kind means a keyboard.
        /// </summary>
        [XmlIgnore]
        public bool IsMouse => string.Equals(Kind, MouseKind, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// An unparseable or missing RowId gives Guid.Empty.
        /// </summary>
        [XmlIgnore]
        public Guid Row => Guid.TryParse(RowId, out Guid row) ? row : Guid.Empty;
    }

    /// <summary>
    /// The current set of taken-over devices.
    ///
    /// <para>Every reader sees the same snapshot, replaced whole.</para>
    /// </summary>
    internal static class KeyboardTakeovers
    {
        /// <summary>
        /// Apply swaps the whole array and never mutates it in place. A foreach reads the field
        /// once, so a lookup runs over one consistent snapshot.
        /// </summary>
        private static volatile KeyboardTakeoverEntry[] s_entries = [];

        /// <summary>Publishes the roster, keeping only <see cref="IsValid">valid</see> entries, each copied.</summary>
        internal static void Apply(IEnumerable<KeyboardTakeoverEntry> entries)
        {
            KeyboardTakeoverEntry[] prepared;
            if (entries is not null)
                prepared = [.. entries.Where(IsValid).Select(Copy)];
            else
                prepared = [];

            s_entries = prepared;
        }

        /// <summary>
        /// This is the published array itself, shared by every reader, so neither it nor its
        /// entries may be modified.
        /// </summary>
        internal static IReadOnlyList<KeyboardTakeoverEntry> Current => s_entries;

        /// <summary>Whether any taken-over device belongs to <paramref name="rowId"/>.</summary>
        internal static bool IsTakenOver(Guid rowId)
        {
            // Entries with an empty row never pass IsValid, so this returns early.
            if (rowId == Guid.Empty) return false;

            foreach (KeyboardTakeoverEntry entry in s_entries)
                if (entry.Row == rowId)
                    return true;
            return false;
        }

        /// <summary>The taken-over device <paramref name="rowId"/> stands for, or null.</summary>
        internal static KeyboardTakeoverEntry ForRow(Guid rowId)
        {
            if (rowId == Guid.Empty) return null;

            foreach (KeyboardTakeoverEntry entry in s_entries)
                if (entry.Row == rowId)
                    return entry;
            return null;
        }

        /// <summary>The device an interface path names, or null.</summary>
        internal static KeyboardTakeoverEntry ForInterfacePath(string path)
        {
            return ForInterfacePath(s_entries, path);
        }

        internal static KeyboardTakeoverEntry ForInterfacePath(IEnumerable<KeyboardTakeoverEntry> entries, string path)
        {
            if (entries is null || string.IsNullOrEmpty(path)) return null;

            foreach (KeyboardTakeoverEntry entry in entries)
                if (entry is not null && VendorUsbDriverInstaller.NamesNode(new[] { path }, entry.NodeId))
                    return entry;
            return null;
        }

        /// <summary>The device whose node is <paramref name="nodeId"/>, or null.</summary>
        internal static KeyboardTakeoverEntry ForNode(IEnumerable<KeyboardTakeoverEntry> entries, string nodeId)
        {
            if (entries is null || string.IsNullOrEmpty(nodeId)) return null;

            foreach (KeyboardTakeoverEntry entry in entries)
                if (entry is not null && string.Equals(entry.NodeId, nodeId, StringComparison.OrdinalIgnoreCase))
                    return entry;
            return null;
        }

        /// <summary>
        /// RowId must parse to a non-empty Guid, and NodeId and BindId must not be blank.
        /// </summary>
        internal static bool IsValid(KeyboardTakeoverEntry entry)
        {
            return entry is not null
                && !string.IsNullOrWhiteSpace(entry.NodeId)
                && !string.IsNullOrWhiteSpace(entry.BindId)
                && entry.Row != Guid.Empty;
        }

        internal static KeyboardTakeoverEntry Copy(KeyboardTakeoverEntry entry)
        {
            return new KeyboardTakeoverEntry
            {
                NodeId = entry.NodeId,
                BindId = entry.BindId,
                RowId = entry.RowId,
                Name = entry.Name,
                VendorId = entry.VendorId,
                ProductId = entry.ProductId,
                Kind = entry.Kind,
                Pending = entry.Pending,
            };
        }
    }

    /// <summary>
    /// A keyboard or mouse with an open channel: the read pipe, and the parsed report descriptor the
    /// read is decoded against.
    /// </summary>
    internal interface IKeyboardChannel : IWinUsbChannel, IDisposable
    {
        /// <summary>
        /// Null for a channel opened as a mouse.
        /// </summary>
        HidKeyboardReports Reports { get; }

        /// <summary>The parsed pointer, or null for a device opened as a keyboard.</summary>
        HidMouseReports Pointer { get; }

        /// <summary>How many bytes a read needs.</summary>
        int ReadLength { get; }

        bool TryRead(Span<byte> report, out int length);

        /// <summary>How far one wheel report scrolls; one when the device declares no multiplier.</summary>
        public int WheelMultiplier => 1;
    }

    internal readonly record struct WinUsbKeyboard(string Path, ushort VendorId, ushort ProductId, Guid RowId, string Name, bool IsMouse = false);

    /// <summary>
    /// A mouse's input reports, decoded against its HID report descriptor: Generic Desktop X, Y and
    /// Wheel, and the first five buttons of the Button page.
    /// </summary>
    internal sealed class HidMouseReports
    {
        internal const ushort GenericDesktopPage = 0x01;
        internal const ushort ButtonPage = 0x09;

        /// <summary>
        /// A usage packs the page into the high 16 bits and the ID into the low 16 bits. Example: X
        /// is 0x0001_0030.
        /// </summary>
        internal const uint X = (uint)GenericDesktopPage << 16 | 0x30;
        internal const uint Y = (uint)GenericDesktopPage << 16 | 0x31;
        internal const uint Wheel = (uint)GenericDesktopPage << 16 | 0x38;
        internal const int Buttons = 5;

        private readonly HidKeyboardReports.Field[] _fields;

        private HidMouseReports(HidKeyboardReports.Field[] fields, bool usesReportIds,
            HidKeyboardReports.Shape shape)
        {
            _fields = fields;
            UsesReportIds = usesReportIds;
            LongestInputReport = shape.LongestInputReport;

            WheelMultiplierFeature = MultiplierOfTheWheel(shape);
        }

        /// <summary>Whether every report leads with a report ID byte.</summary>
        public bool UsesReportIds { get; }

        public int LongestInputReport { get; }

        /// <summary>The Resolution Multiplier feature that applies to the wheel, or null.</summary>
        internal HidKeyboardReports.Multiplier WheelMultiplierFeature { get; }

        internal IReadOnlyList<HidKeyboardReports.Field> Fields => _fields;

        /// <summary>
        /// Parses a descriptor as a pointer. Null unless some variable, relative field carries X or Y.
        /// </summary>
        internal static HidMouseReports Parse(ReadOnlySpan<byte> descriptor)
        {
            var fields = HidKeyboardReports.ParseFields(descriptor, CarriesPointer, out bool usesReportIds, out HidKeyboardReports.Shape shape);
            if (fields == null)
                return null;

            foreach (var field in fields)
            {
                // A pointer needs relative X or Y. A descriptor with only absolute coordinates
                // parses as no pointer.
                if (!field.IsVariable || !field.IsRelative)
                    continue;

                foreach (uint usage in field.Usages)
                    if (usage == X || usage == Y)
                        return new HidMouseReports(fields, usesReportIds, shape);
            }
            return null;
        }

        private static HidKeyboardReports.Multiplier MultiplierOfTheWheel(HidKeyboardReports.Shape shape)
        {
            HidKeyboardReports.Multiplier device = null;
            foreach (var multiplier in shape.Multipliers)
            {
                // A negative logical collection marks a multiplier that applies to the whole
                // device. The last matching multiplier in the list wins, whether device-wide or
                // inside a wheel collection.
                if (multiplier.LogicalCollection < 0)
                {
                    device = multiplier;
                    continue;
                }
                foreach (var collection in shape.WheelCollections)
                    if (Array.IndexOf(collection, multiplier.LogicalCollection) >= 0)
                        device = multiplier;
            }

            return device;
        }

        internal int EffectiveMultiplier(ReadOnlySpan<byte> featureReport)
        {
            var multiplier = WheelMultiplierFeature;
            if (multiplier is null)
                return 1;

            int range = multiplier.LogicalMaximum - multiplier.LogicalMinimum;
            // A zero logical range would divide by zero. A feature report shorter than the
            // declared length gives 1 rather than reading past its end.
            if (range == 0 || featureReport.Length < multiplier.ReportLength)
                return 1;

            // The leading report ID byte is skipped so the bit offset counts from the first data
            // byte, as in input reports.
            int value = HidKeyboardReports.Extract(
                UsesReportIds ? featureReport[1..] : featureReport,
                multiplier.BitOffset, multiplier.Size, multiplier.LogicalMinimum < 0);
            // Maps the logical value linearly onto the physical range. The long arithmetic keeps
            // the product from overflowing int before the division.
            long scaled = (long)(value - multiplier.LogicalMinimum)
                * (long)(multiplier.PhysicalMaximum - multiplier.PhysicalMinimum) / range
                + multiplier.PhysicalMinimum;

            // Multipliers of zero or beyond ±255 are treated as no multiplier. Example: logical
            // 0..1 and physical 1..8 with the feature reading 1 give (1 - 0) * (8 - 1) / 1 + 1 =
            // 8; reading 0 gives 1.
            return scaled is 0 || scaled is > 255 or < -255 ? 1 : (int)scaled;
        }

        /// <summary>
        /// Adds the report's motion and wheel to <paramref name="dx"/>, <paramref name="dy"/> and
        /// <paramref name="wheel"/> and updates <paramref name="buttons"/>. False when no field belongs
        /// to the report.
        /// </summary>
        internal bool Decode(ReadOnlySpan<byte> report, ref int dx, ref int dy, ref int wheel, ref int buttons)
        {
            if (report.Length == 0)
                return false;

            byte reportId = 0;
            ReadOnlySpan<byte> data = report;
            if (UsesReportIds)
            {
                reportId = report[0];
                data = report[1..];
            }

            bool matched = false;
            foreach (var field in _fields)
            {
                // Without report IDs reportId stays 0, so only fields with ID 0 match.
                if (field.ReportId != reportId)
                    continue;

                matched = true;
                if (field.IsVariable)
                    ReadVariable(field, data, ref dx, ref dy, ref wheel, ref buttons);
                else
                    ReadArray(field, data, ref buttons);
            }
            return matched;
        }

        private static void ReadVariable(HidKeyboardReports.Field field, ReadOnlySpan<byte> data,
            ref int dx, ref int dy, ref int wheel, ref int buttons)
        {
            // A negative logical minimum marks the field as two's complement. Example: an 8-bit
            // field with minimum -127 reads 0xFF as -1.
            bool signed = field.LogicalMinimum < 0;
            for (int i = 0; i < field.Count; i++)
            {
                uint usage = field.Usages[i];
                // Each element sits Size bits after the previous one. Example: two 8-bit fields at
                // offset 8 put the second at bit 16.
                int value = HidKeyboardReports.Extract(data, field.BitOffset + i * field.Size, field.Size, signed);
                int bit = ButtonBit(usage);
                if (bit >= 0)
                {
                    // A variable button is a level, not an event: zero clears the bit, so every
                    // report restates the state.
                    if (value != 0)
                        buttons |= bit;
                    else
                        buttons &= ~bit;
                }
                else if (field.IsRelative)
                {
                    if (usage == X)
                        dx += value;
                    else if (usage == Y)
                        dy += value;
                    else if (usage == Wheel)
                        wheel += value;
                }
            }
        }

        private static void ReadArray(HidKeyboardReports.Field field, ReadOnlySpan<byte> data, ref int buttons)
        {
            int mask = 0;
            foreach (uint usage in field.Usages)
            {
                int bit = ButtonBit(usage);
                if (bit >= 0)
                    mask |= bit;
            }
            // An array with no usable button usages leaves the button state untouched.
            if (mask == 0)
                return;

            bool signed = field.LogicalMinimum < 0;
            int pressed = 0;
            for (int i = 0; i < field.Count; i++)
            {
                int value = HidKeyboardReports.Extract(data, field.BitOffset + i * field.Size, field.Size, signed);
                // The array value is an index into Usages, offset by LogicalMinimum. Out-of-range
                // values, such as an empty slot below the minimum, are ignored. The long
                // subtraction cannot overflow. Example: minimum 1, usages Button 1 to 3, value 2
                // gives Usages[1], Button 2, bit 0x02.
                if (value >= field.LogicalMinimum && value <= field.LogicalMaximum
                    && (long)value - field.LogicalMinimum < field.Usages.Length)
                {
                    int bit = ButtonBit(field.Usages[value - field.LogicalMinimum]);
                    if (bit >= 0)
                        pressed |= bit;
                }
            }
            // Only the buttons this array can report are cleared. Buttons carried by other fields
            // keep their state.
            buttons = (buttons & ~mask) | pressed;
        }

        /// <summary>The button mask bit for a Button page usage 1 to <see cref="Buttons"/>, or -1.</summary>
        private static int ButtonBit(uint usage)
        {
            if (usage >> 16 != ButtonPage)
                return -1;

            uint button = usage & 0xFFFF;
            if (button < 1 || button > Buttons)
                return -1;

            // Button 1 maps to 0x01 and button 5 to 0x10. Higher buttons are dropped.
            return 1 << (int)(button - 1);
        }

        /// <summary>
        /// This is the field filter passed to ParseFields. Any Button page usage, X, Y or Wheel
        /// qualifies.
        /// </summary>
        private static bool CarriesPointer(uint[] usages)
        {
            foreach (var usage in usages)
                if (usage >> 16 == ButtonPage
                    || usage == X || usage == Y || usage == Wheel)
                    return true;
            return false;
        }
    }

    /// <summary>The USB control requests and descriptor parsing a HID channel needs.</summary>
    internal static class WinUsbKeyboardProtocol
    {
        public const int MaxReportDescriptor = 4096;

        /// <summary>HID class SET_IDLE with duration 0, addressed to the interface.</summary>
        public static byte[] SetIdleSetup(byte interfaceNumber)
        {
            // The first byte selects a class request to the interface, the second is SET_IDLE, and
            // wValue 0 sets duration 0 for all report IDs.
            return new byte[] { 0x21, 0x0A, 0x00, 0x00, interfaceNumber, 0x00, 0x00, 0x00 };
        }

        /// <summary>Standard GET_DESCRIPTOR for the interface's HID report descriptor.</summary>
        public static byte[] ReportDescriptorSetup(byte interfaceNumber, int length)
        {
            // This is a standard device-to-host request to the interface. Byte 3 is descriptor
            // type 0x22, and wLength is little-endian in the last two bytes.
            return new byte[] { 0x81, 0x06, 0x00, 0x22, interfaceNumber, 0x00, (byte)length, (byte)(length >> 8) };
        }

        /// <summary>HID class GET_REPORT for a feature report.</summary>
        public static byte[] GetFeatureSetup(byte interfaceNumber, byte reportId, int length)
        {
            // This is a class device-to-host GET_REPORT. wValue holds report type 3 (feature) in
            // its high byte and the report ID in its low byte.
            return new byte[] { 0xA1, 0x01, reportId, 0x03, interfaceNumber, 0x00, (byte)length, (byte)(length >> 8) };
        }

        /// <summary>
        /// The report descriptor length the HID descriptor of <paramref name="interfaceNumber"/>
        /// (alternate setting 0) declares, or 0 when the configuration does not say.
        /// </summary>
        public static int ReportDescriptorLength(ReadOnlySpan<byte> configuration, byte interfaceNumber)
        {
            bool inInterface = false;
            int offset = 0;
            while (offset + 2 <= configuration.Length)
            {
                int length = configuration[offset];
                // A length under 2 would never advance the offset, and a length past the end would
                // overrun, so both end the walk with 0.
                if (length < 2 || offset + length > configuration.Length)
                    return 0;

                byte type = configuration[offset + 1];
                // An interface descriptor holds the interface number in byte 2 and the alternate
                // setting in byte 3. Any later interface descriptor resets the match, so only the
                // HID descriptor that follows the wanted interface counts.
                if (type == 0x04 && length >= 4)
                {
                    // Interface descriptor.
                    inInterface = configuration[offset + 2] == interfaceNumber && configuration[offset + 3] == 0;
                }
                else if (type == 0x21 && inInterface && length >= 6)
                {
                    // HID descriptor: a list of (type, length) pairs from byte 6.
                    int count = configuration[offset + 5];
                    // Each entry is 3 bytes: a type, then a little-endian length. The loop never
                    // reads past this descriptor's own length.
                    for (int i = 0; i < count && 6 + 3 * i + 3 <= length; i++)
                    {
                        int entry = offset + 6 + 3 * i;
                        // Type 0x22 is the report descriptor. Example: the entry 22 3F 00 declares
                        // 63 bytes.
                        if (configuration[entry] == 0x22)
                        {
                            int size = configuration[entry + 1] | configuration[entry + 2] << 8;
                            // A declared size of 0 or above 4096 makes Open fail rather than
                            // allocate it.
                            if (size <= 0 || size > MaxReportDescriptor)
                                return 0;
                            return size;
                        }
                    }
                    return 0;
                }
                offset += length;
            }
            return 0;
        }
    }

    /// <summary>
    /// A HID keyboard or mouse interface read as a WinUSB channel.
    ///
    /// <para>
    /// What the report means is read from its report descriptor, fetched from the device when the
    /// channel opens.
    /// </para>
    /// </summary>
    internal sealed class WinUsbKeyboardChannel : IKeyboardChannel
    {
        internal const byte HidInterfaceClass = 0x03;
        internal const byte ControlPipe = 0x00;

        /// <summary>Milliseconds a control request waits.</summary>
        internal const int ControlTimeoutMs = 1000;
        /// <summary>Milliseconds a read on the interrupt pipe waits.</summary>
        internal const int ReadTimeoutMs = 100;
        internal const int MaxConfigurationLength = 512;

        /// <summary>
        /// Consecutive failed reads after which the channel gives up, and the pause after each one so
        /// that a failing read does not spin.
        /// </summary>
        internal const int MaxReadFaults = 500;
        internal const int ReadFaultPauseMs = 2;

        /// <summary>Read length when the pipe reports no packet size, and the cap on a packet size.</summary>
        internal const int DefaultReadLength = 64;
        internal const int MaxReadLength = 1024;

        /// <summary>The most a report descriptor's longest input report may size the buffer to.</summary>
        internal const int MaxReportLength = 4096;

        /// <summary>What a read reports when the pipe's <see cref="ReadTimeoutMs"/> ran out with no report.</summary>
        internal const int ErrorSemTimeout = 121;

        private readonly IKeyboardUsb _usb;
        private readonly byte _inPipe;
        private readonly int _maxReadFaults;
        private readonly int _readFaultPauseMs;

        private readonly byte[] _readBuffer;
        private int _closed;
        private bool _freed; // guarded by _closeLock; set once the handles have been freed
        private int _readFaults; // consecutive; reset by a good read
        private readonly object _closeLock = new object();
        private readonly object _readLock = new object();

        private WinUsbKeyboardChannel(string path, IKeyboardUsb usb, byte interfaceNumber, byte inPipe,
            int readLength, HidKeyboardReports reports, HidMouseReports pointer, int wheelMultiplier,
            int maxReadFaults, int readFaultPauseMs)
        {
            WheelMultiplier = wheelMultiplier;
            Path = path;
            _usb = usb;
            InterfaceNumber = interfaceNumber;
            _inPipe = inPipe;
            _readBuffer = new byte[readLength];
            Reports = reports;
            Pointer = pointer;
            _maxReadFaults = maxReadFaults;
            _readFaultPauseMs = readFaultPauseMs;
        }

        public string Path { get; }

        public bool IsOpen => Volatile.Read(in _closed) == 0;

        internal byte InterfaceNumber { get; }
        public HidKeyboardReports Reports { get; }
        public HidMouseReports Pointer { get; }
        public int ReadLength => _readBuffer.Length;

        public int WheelMultiplier { get; }

        public static WinUsbKeyboardChannel Open(string path, bool mouse = false)
        {
            if (RealTouchSenseAccess.Refused) return null;

            return Open(path, (IKeyboardUsb)WinUsbTouchSenseUsb.Open(path),
                maxReadFaults: MaxReadFaults, readFaultPauseMs: ReadFaultPauseMs, mouse: mouse);
        }

        internal static WinUsbKeyboardChannel Open(string path, IKeyboardUsb usb,
            int maxReadFaults = MaxReadFaults, int readFaultPauseMs = ReadFaultPauseMs, bool mouse = false)
        {
            if (usb == null)
                return null;

            WinUsbKeyboardChannel channel = null;
            try
            {
                usb.SetTimeout(0, ControlTimeoutMs);

                if (!usb.DescribeInterface(out byte number, out byte inClass, out byte inPipe, out ushort packet))
                    return null;
                if (inClass != HidInterfaceClass)
                    return null;
                // Pipe 0 is the control pipe, so 0 means no interrupt-in pipe was found.
                if (inPipe == 0)
                    return null;

                byte[] configuration = new byte[MaxConfigurationLength];
                int configurationLength = usb.ReadConfiguration(configuration);
                if (configurationLength <= 0 || configurationLength > configuration.Length)
                    return null;

                // wTotalLength may be longer than the first read; read the whole configuration then.
                if (configurationLength >= 4)
                {
                    // wTotalLength is little-endian in bytes 2 and 3. If the second read fails or
                    // is no longer, the first read is kept, and the HID descriptor may then not be
                    // found.
                    int total = configuration[2] | configuration[3] << 8;
                    if (total > configurationLength)
                    {
                        byte[] whole = new byte[total];
                        int wholeLength = usb.ReadConfiguration(whole);
                        if (wholeLength > configurationLength && wholeLength <= whole.Length)
                        {
                            configuration = whole;
                            configurationLength = wholeLength;
                        }
                    }
                }

                int descriptorLength = WinUsbKeyboardProtocol.ReportDescriptorLength(
                    configuration.AsSpan(0, configurationLength), number);
                if (descriptorLength == 0)
                    return null;

                byte[] descriptor = new byte[descriptorLength];
                if (!usb.ControlIn(WinUsbKeyboardProtocol.ReportDescriptorSetup(number, descriptorLength),
                        descriptor, out int descriptorRead) || descriptorRead != descriptorLength)
                    return null;

                // Only one parser runs. A mouse gets a pointer and no keyboard reports, and the
                // reverse for a keyboard.
                var reports = mouse
                    ? null : HidKeyboardReports.Parse(descriptor);
                var pointer = mouse
                    ? HidMouseReports.Parse(descriptor) : null;
                if (reports == null && pointer == null)
                {
                    return null;
                }

                // The result is not checked: a refused SET_IDLE does not stop the device reporting.
                usb.ControlOut(WinUsbKeyboardProtocol.SetIdleSetup(number), []);

                usb.SetTimeout(inPipe, ReadTimeoutMs);

                int readLength = packet == 0 ? DefaultReadLength : Math.Min((int)packet, MaxReadLength);
                // The check above guarantees pointer is non-null whenever reports is null.
                int longest = reports?.LongestInputReport ?? pointer.LongestInputReport;
                // The buffer holds at least one packet and the longest input report, capped at
                // 4096. Example: packet 8 and longest 20 give 20; packet 64 and longest 5000 give
                // 4096.
                int buffer = Math.Max(readLength, Math.Min(longest, MaxReportLength));
                channel = new WinUsbKeyboardChannel(path, usb, number, inPipe,
                    buffer, reports, pointer, ReadWheelMultiplier(usb, number, pointer),
                    maxReadFaults, readFaultPauseMs);
                return channel;
            }
            catch
            {
                return null;
            }
            finally
            {
                // Every failure path, including exceptions, disposes usb. On success the channel
                // owns it.
                if (channel == null)
                {
                    try { usb.Dispose(); } catch { }
                }
            }
        }

        /// <summary>
        /// Reads the wheel's Resolution Multiplier feature report and scales it through its physical
        /// range. One when the pointer declares none or the request fails.
        /// </summary>
        private static int ReadWheelMultiplier(IKeyboardUsb usb, byte number, HidMouseReports pointer)
        {
            var multiplier = pointer?.WheelMultiplierFeature;
            if (multiplier == null)
                return 1;

            byte[] report = new byte[multiplier.ReportLength];
            // A short read is still passed on; EffectiveMultiplier returns 1 when it is too short.
            return usb.ControlIn(WinUsbKeyboardProtocol.GetFeatureSetup(number, multiplier.ReportId, report.Length),
                report, out int read) ? pointer.EffectiveMultiplier(report.AsSpan(0, read)) : 1;
        }

        /// <summary>
        /// Reads the next report into <paramref name="report"/>. Returns false once the channel is closed,
        /// the device is gone, or too many reads in a row have failed.
        /// </summary>
        public bool TryRead(Span<byte> report, out int length)
        {
            length = 0;
            // _readBuffer is shared by every read on the channel, so reads are serialized.
            lock (_readLock)
            {
                // Dispose may have run between the caller's check and here.
                if (!IsOpen)
                    return false;

                int read;
                int err;
                try
                {
                    read = _usb.ReadPipe(_inPipe, _readBuffer, out err);
                }
                catch
                {
                    // A throwing read ends reading without counting as a fault.
                    return false;
                }

                // A read that timed out found an idle device: no data, and no fault.
                if (read < 0 && err == ErrorSemTimeout)
                    return true;

                if (read >= 0)
                {
                    _readFaults = 0;
                    // The copy is clamped to both the buffer and the caller's span. A longer
                    // report is truncated.
                    length = Math.Min(Math.Min(read, _readBuffer.Length), report.Length);
                    _readBuffer.AsSpan(0, length).CopyTo(report);
                    return true;
                }

                // A gone device stops at once. Other failures stop only after the configured count
                // in a row. With the defaults that is 500 failures, each followed by a 2 ms pause,
                // so at least 1 s of sleeping.
                if (TouchSenseChannel.IsGone(err) || ++_readFaults >= _maxReadFaults)
                    return false; // caller stops the thread
            }

            // A failed read returns at once, so pause before the caller reads again.
            if (_readFaultPauseMs > 0)
                Thread.Sleep(_readFaultPauseMs);
            // This can return true with length 0. Callers must treat it as no data, not as an
            // empty report.
            return IsOpen;
        }

        public void Dispose()
        {
            // The handles are freed only once no read is using them.
            lock (_closeLock)
            {
                // Repeated Dispose calls do nothing after the first.
                if (_freed)
                    return;

                Volatile.Write(ref _closed, 1);

                // CancelIo is called before taking _readLock, because a read in progress holds
                // that lock while it waits on the pipe.
                try { _usb.CancelIo(); } catch { }
                // Taking the read lock waits for any in-flight read before the handles are freed.
                lock (_readLock)
                    try { _usb.Dispose(); } catch { }
                _freed = true;
            }
        }
    }
}
