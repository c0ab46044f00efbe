using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;

namespace HIDMaestro.Internal.Usbip;

/// <summary>
/// The controller's GET_REPORT(Feature) answers, built from the profile's
/// feature stubs. A SET_REPORT(Feature) on a message report is kept, and a
/// later GET is answered by the entry whose message matches the kept bytes.
/// An entry with pages answers them in order and then repeats the last.
///
/// One instance per controller, with its own lock. ToBlob packs the table
/// for the driver.
/// </summary>
internal sealed class FeatureStubTable
{
    internal const int MaxEntries = 64;
    internal const int MaxData = 64;
    internal const int MaxPages = 16;
    internal const int MaxOnReports = 4;
    internal const int MaxArena = 64 * 64 * 4;
    internal const int MaxMessage = 8;
    internal const int MaxSizes = 4;
    internal const int MaxSeed = 4;

    // The blob ToBlob writes for the driver.
    internal const uint BlobFormat = 4;
    internal const int BlobHeader = 16;
    internal const int BlobEntry = 16;

    /// <summary>
    /// The flags are written as byte 1 of each blob entry, so their bit values are part of the blob
    /// format.
    /// </summary>
    internal const byte FlagMessage = 0x01;
    internal const byte FlagParam = 0x02;
    internal const byte FlagEcho = 0x04;
    internal const byte FlagReplyHead = 0x08;
    internal const byte FlagNotify = 0x10;

    internal sealed class Entry
    {
        public byte Id;
        public byte Flags;
        public int OnSlot;
        public int At;
        public int ParamAt;
        public byte ParamValue;
        public int Size;
        public int MinLength;
        // Patches whose value is read from a file, applied at answer time.
        public AnswerPatchSpec[] FilePatches;
        public byte[] CrcSeed;
        public byte[] Value = Array.Empty<byte>();
        public byte[][] Pages = Array.Empty<byte[]>();
        public byte[] Sizes = Array.Empty<byte>();
        /// <summary>
        /// Page is the index of the next page to answer. Only message entries advance it, and
        /// OnSetFeature resets it.
        /// </summary>
        public int Page;

        public bool IsMessage => (Flags & FlagMessage) != 0;
        public bool HasParam => (Flags & FlagParam) != 0;
        public bool Echo => (Flags & FlagEcho) != 0;
        public bool ReplyHead => (Flags & FlagReplyHead) != 0;
        public bool Notify => (Flags & FlagNotify) != 0;
    }

    // One report after normalisation, before strings become bytes. Held by From
    // and by the startup check, so the defect is caught where the profile loads
    // and not the first time its controller starts. Index is the entry's
    // position in the spec, which is what an error names.
    internal sealed class Normal
    {
        public int Index;
        public byte Id;
        public byte[] Message;
        public byte OnReport;
        public int At;
        public int ParamAt = -1;
        public byte ParamValue;
        public bool Echo;
        public bool ReplyHead;
        public bool Notify;
        public int Size;
        public int MinLength;
        public byte[] CrcSeed;
        public List<byte[]> Pages = new List<byte[]>();
        public byte[] Sizes = Array.Empty<byte>();
        public List<AnswerPatchSpec> Patches = new List<AnswerPatchSpec>();
    }

    private readonly Entry[] _entries;
    private readonly byte[] _onReports;
    private readonly byte[][] _kept;
    private readonly int[] _keptLength;
    // One per controller, never rolled: per-session randomness has to survive
    // re-init or it stops being per-session.
    private readonly ValueSources.Values _values;
    /// <summary>
    /// One answer buffer per table, shared by every Lookup; Answer returns a view of it.
    /// </summary>
    private readonly byte[] _scratch = new byte[MaxData];
    private readonly object _lock = new();
    private readonly bool _usesReportIds;

    // The profile's own rows, for the tests, so every case is asserted against
    // the profile's bytes, not a copy.
    internal IReadOnlyList<Entry> Entries => _entries;
    internal IReadOnlyList<byte> OnReports => _onReports;

    private FeatureStubTable(Entry[] entries, byte[] onReports, ValueSources.Values values, bool usesReportIds)
    {
        _entries = entries;
        _onReports = onReports;
        _values = values;
        _usesReportIds = usesReportIds;
        _kept = new byte[onReports.Length][];
        // One kept buffer of MaxData bytes per message report slot, allocated here so a SET never
        // allocates.
        for (int i = 0; i < _kept.Length; i++) _kept[i] = new byte[MaxData];
        _keptLength = new int[onReports.Length];
    }

    public static FeatureStubTable From(ControllerProfile profile, int index, string serial, int serialVariant)
        => From(profile, index, serial, ValueSources.ReadFile, serialVariant);

    // The reader is a parameter: the tests give a table canned bytes instead
    // of a file, and production reads whatever the model's path names off the
    // disk when the controller is built.
    internal static FeatureStubTable From(ControllerProfile profile, int index, string serial,
        ValueSources.FileReader files, int? serialVariant = null)
    {
        var model = profile.Resolved.Model;
        var spec = model.FeatureStubs;
        // With no stubs the caller gets null, not an empty table.
        if (spec?.Reports == null || spec.Reports.Count == 0) return null;
        List<Normal> normal;
        // Through the profile, not the model: a remap that changed an ID changed
        // which reports are feature, and the stub names those by ID.
        var map = profile.GetOrBuildReportMap();
        try
        {
            // Validate runs first because Normalize assumes its checks held, for example that
            // sizes fit in a byte.
            Validate(spec, model.ValueSources, profile.RequiresUsbipBackend);
            normal = Normalize(spec, map, usbip: profile.RequiresUsbipBackend);
        }
        catch (ProfileDefectException e)
        {
            throw new InvalidOperationException(
                $"Profile '{profile.Id}': {e.JsonPath}: {e.Reason}", e);
        }

        // Without a serial variant the controller's index stands in.
        var values = new ValueSources.Values(index, serial, serialVariant ?? index, model.ValueSources, files);
        var onReports = new List<byte>();
        var entries = new Entry[normal.Count];
        for (int k = 0; k < normal.Count; k++)
        {
            var n = normal[k];
            var e = new Entry
            {
                Id = n.Id, Size = n.Size, MinLength = n.MinLength, Sizes = n.Sizes,
                CrcSeed = n.CrcSeed,
            };
            if (n.Message != null)
            {
                // Slots are given in first-seen order, and entries on the same report share one
                // kept buffer. This order is also the order of the report IDs in the blob header.
                int s = onReports.IndexOf(n.OnReport);
                if (s < 0) { s = onReports.Count; onReports.Add(n.OnReport); }
                e.OnSlot = s;
                e.At = n.At;
                e.Value = n.Message;
                e.Flags |= FlagMessage;
                if (n.ParamAt >= 0)
                {
                    e.Flags |= FlagParam;
                    e.ParamAt = n.ParamAt;
                    e.ParamValue = n.ParamValue;
                }
            }
            if (n.Echo) e.Flags |= FlagEcho;
            if (n.ReplyHead) e.Flags |= FlagReplyHead;
            if (n.Notify) e.Flags |= FlagNotify;
            // An echo entry gets no pages and no file patches; its answer comes from the kept SET.
            if (!n.Echo)
            {
            List<AnswerPatchSpec> fileTail = null;
            e.Pages = new byte[n.Pages.Count][];
            for (int p = 0; p < n.Pages.Count; p++)
            {
                // Each page is padded with zeros to the answer size, so a short page or empty data
                // still answers Size bytes.
                var page = new byte[n.Size];
                n.Pages[p].CopyTo(page, 0);
                foreach (var pa in n.Patches)
                {
                    if (ValueSources.ReadsFile(pa))
                    {
                        // File values are applied at answer time, so they are
                        // collected once, on the first page.
                        if (p == 0) (fileTail ??= new List<AnswerPatchSpec>()).Add(pa);
                    }
                    else ValueSources.Apply(page, pa, values);
                }
                // The CRC is written after the fixed patches so it covers them. File patches come
                // later, which is why Validate refuses them alongside a CRC.
                if (n.CrcSeed != null) WriteCrc(page, n.CrcSeed);
                e.Pages[p] = page;
            }
            e.FilePatches = fileTail?.ToArray();
            }
            entries[k] = e;
        }
        return new FeatureStubTable(entries, onReports.ToArray(), values, map.UsesReportIds);
    }

    // A CRC-32 over the seed and then the answer's bytes, without its last four
    // bytes - the field's own place, written little-endian.
    internal static void WriteCrc(Span<byte> answer, ReadOnlySpan<byte> seed)
    {
        // This is the reflected CRC-32 with polynomial 0xEDB88320, start value 0xFFFFFFFF and a
        // final inversion, with the seed fed in first. For an 8-byte answer, the sum covers the
        // seed and bytes 0 to 3 and is written to bytes 4 to 7. Validate requires answers of five
        // bytes or more.
        uint crc = 0xFFFFFFFFu;
        foreach (var s in seed) crc = CrcByte(crc, s);
        for (int i = 0; i < answer.Length - 4; i++) crc = CrcByte(crc, answer[i]);
        BinaryPrimitives.WriteUInt32LittleEndian(answer.Slice(answer.Length - 4), ~crc);
    }

    private static uint CrcByte(uint crc, byte b)
    {
        crc ^= b;
        for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        return crc;
    }

    // Everything the table could be asked to do that the driver would clip,
    // overwrite or read past, caught where the mistake is. A missing table
    // still has its value sources checked.
    internal static void Validate(FeatureStubSpec spec,
        Dictionary<string, ValueSourceSpec> sources, bool usbip)
    {
        if (spec == null)
        {
            ValueSources.Validate(sources, spec, usbip);
            return;
        }
        if (spec.Match != null && spec.Match is not "lastMessage" and not "reportId")
            throw new ProfileDefectException("$.featureStubs.match",
                $"\"{spec.Match}\" is not lastMessage or reportId.");
        if (spec.Match == null && spec.MessageByte != 0)
            throw new ProfileDefectException("$.featureStubs.messageByte",
                "goes with the table-level match of earlier releases. Give each entry its message.");
        if (spec.MessageByte is < 0 or >= MaxData)
            throw new ProfileDefectException("$.featureStubs.messageByte",
                $"{spec.MessageByte} is not an offset inside a report.");
        if (spec.Reports == null) throw new ProfileDefectException("$.featureStubs.reports", "is null.");
        if (spec.Reports.Count > MaxEntries)
            throw new ProfileDefectException("$.featureStubs.reports",
                $"{spec.Reports.Count} answers, past the {MaxEntries} the driver holds.");
        int taken = 0;
        var messageChannels = new HashSet<byte>();
        for (int i = 0; i < spec.Reports.Count; i++)
        {
            var r = spec.Reports[i] ?? throw new ProfileDefectException($"$.featureStubs.reports[{i}]", "is null.");
            string at = $"$.featureStubs.reports[{i}]";
            Hex(r.Id, at + ".id");
            var data = HexBytes(r.Data, at + ".data");
            if (r.Size is < 0 or > MaxData)
                throw new ProfileDefectException(at + ".size", $"{r.Size} is not a size from 1 to {MaxData}.");
            var sizes = r.Sizes ?? new List<int>();
            if (sizes.Count > MaxSizes)
                throw new ProfileDefectException(at + ".sizes",
                    $"{sizes.Count} sizes, past the {MaxSizes} the driver holds.");
            foreach (var s in sizes)
                if (s is < 1 or > MaxData)
                    throw new ProfileDefectException(at + ".sizes", $"{s} is not a size from 1 to {MaxData}.");
            if (sizes.Distinct().Count() != sizes.Count)
                throw new ProfileDefectException(at + ".sizes", "names a size twice.");
            // The answer size is the largest of sizes, else size, else the data's length. When all
            // of these are zero, the first page's length sets it below.
            int reportSize = sizes.Count > 0
                ? Math.Max(sizes.Max(), r.Size) : r.Size > 0 ? r.Size : data.Length;
            if (sizes.Count > 0 && r.Size > 0 && r.Size != sizes.Max())
                throw new ProfileDefectException(at + ".size", $"{r.Size} is not the largest of sizes, {sizes.Max()}.");
            var pages = r.Pages ?? new List<string>();
            if (r.Pages != null && (r.Data != null || r.Echo))
                throw new ProfileDefectException(at + ".pages",
                    "an entry gives its answer as data, as pages or by echo, one of the three.");
            if (r.Echo && r.Data != null)
                throw new ProfileDefectException(at + ".echo",
                    "an echoed answer is the bytes the host wrote, so it takes no data.");
            if (pages.Count > MaxPages)
                throw new ProfileDefectException(at + ".pages",
                    $"{pages.Count} pages, past the {MaxPages} the driver holds.");
            for (int p = 0; p < pages.Count; p++)
            {
                var page = HexBytes(pages[p], $"{at}.pages[{p}]");
                if (reportSize == 0) reportSize = page.Length;
                if (page.Length > reportSize)
                    throw new ProfileDefectException($"{at}.pages[{p}]", $"{page.Length} bytes exceed the {reportSize}-byte report size.");
            }
            if (reportSize is < 1 or > MaxData)
                throw new ProfileDefectException(at + ".size",
                    $"the answer is {reportSize} bytes, not 1 to {MaxData}.");
            if (data.Length > reportSize)
                throw new ProfileDefectException(at + ".data",
                    $"{data.Length} bytes of data exceed the declared {reportSize}-byte report size.");
            if (r.MinLength is int min && (min < 0 || min > reportSize))
                throw new ProfileDefectException(at + ".minLength",
                    $"{min} is not 0 to the answer's {reportSize} bytes.");
            // With sizes, the smallest request is the smallest size, so a minLength as well would
            // conflict.
            if (r.MinLength is not null && sizes.Count > 0)
                throw new ProfileDefectException(at + ".minLength",
                    "sizes sets the smallest request itself.");
            if (r.ReplyHead is not (null or "requestReportId"))
                throw new ProfileDefectException(at + ".replyHead",
                    $"\"{r.ReplyHead}\" is not a value it takes. The one value is \"requestReportId\".");

            // This entry's own message, or the form where the table's match is
            // the message.
            bool trailer = spec.Match == "lastMessage" && r.Message == null;
            var m = r.Message;
            if (m != null)
            {
                if (spec.Match == "lastMessage")
                    throw new ProfileDefectException(at + ".message",
                        "the table-level lastMessage form makes the message the id. Give the table no match, or the entry no message.");
                byte channel = Hex(m.OnReport, at + ".message.onReport");
                var value = HexBytes(m.Value, at + ".message.value");
                if (value.Length is < 1 or > MaxMessage)
                    throw new ProfileDefectException(at + ".message.value",
                        $"a message is 1 to {MaxMessage} bytes, not {value.Length}.");
                if (m.At < 0 || m.At + value.Length > MaxData)
                    throw new ProfileDefectException(at + ".message.at",
                        $"{m.At} puts the message outside a SET's {MaxData} bytes.");
                messageChannels.Add(channel);
                taken += value.Length;
            }
            else if (trailer)
            {
                // The table-level form has a single channel, the lowest feature report, and that
                // report is not known without the descriptor. 0xFF is its key in this set, so it
                // counts once however many entries use it, and its message is the one id byte.
                messageChannels.Add(0xFF);
                taken++;
            }
            if (r.Param != null)
            {
                if (m == null && !trailer)
                    throw new ProfileDefectException(at + ".param",
                        "a parameter belongs to a message. Give the entry its message.");
                if (r.Param.Value is < 0 or > 0xFF)
                    throw new ProfileDefectException(at + ".param.value", $"{r.Param.Value} is not a byte.");
                int paramAt = r.Param.At ?? (m != null ? m.At + 2 : spec.MessageByte + 2);
                if (paramAt is < 0 or >= MaxData)
                    throw new ProfileDefectException(at + ".param.at",
                        $"{paramAt} is not an offset inside a SET's {MaxData} bytes.");
            }
            if (pages.Count > 0 && m == null && !trailer)
                throw new ProfileDefectException(at + ".pages",
                    "pages follow a SET, so they belong to a message entry.");
            if (r.Echo && m == null && !trailer)
                throw new ProfileDefectException(at + ".echo",
                    "an echo answers the SET a message entry follows. Give the entry its message.");
            if (r.Crc32 != null)
            {
                int seed = HexBytes(r.Crc32.Seed, at + ".crc32.seed").Length;
                if (seed is < 1 or > MaxSeed)
                    throw new ProfileDefectException(at + ".crc32.seed",
                        $"a seed is 1 to {MaxSeed} bytes.");
                if (reportSize < 5)
                    throw new ProfileDefectException(at + ".crc32",
                        "a CRC-32 needs an answer of five bytes or more.");
                if (r.Echo)
                    throw new ProfileDefectException(at + ".crc32",
                        "an echoed answer is the bytes the host wrote, so it takes no CRC.");
                if (sizes.Count > 0)
                    throw new ProfileDefectException(at + ".crc32",
                        "a CRC ends one size of answer, so it takes no sizes.");
                // A value read from a file is applied at answer time, after the
                // page's CRC was computed, so the two would disagree.
                if (r.Patch != null && r.Patch.Any(p => p != null && ValueSources.ReadsFile(p)))
                    throw new ProfileDefectException(at + ".crc32",
                        "a value read from a file changes after the CRC is computed.");
            }
            if (r.Patch != null && pages.Count > 0)
                throw new ProfileDefectException(at + ".patch", "a patch writes over data, so it takes no pages.");
            int pageSlots = r.Echo ? 0 : Math.Max(1, pages.Count);
            // This counts arena bytes the way ToBlob lays them: the message, the sizes, then one
            // reportSize block per page. Data alone counts as one page and an echo as none. For
            // example, two 8-byte pages with a 2-byte message and no sizes take 18 bytes.
            taken += sizes.Count + pageSlots * reportSize;
        }
        // Four is both the number of kept slots and the number of header bytes, 12 to 15, that
        // ToBlob fills with the message report IDs.
        if (messageChannels.Count > MaxOnReports)
            throw new ProfileDefectException("$.featureStubs.reports",
                $"{messageChannels.Count} reports carry messages, past the {MaxOnReports} the driver keeps.");
        // The whole blob must fit the largest one the driver takes: 16 + 64 * 16 + 16384 = 17424
        // bytes. This sum matches what ToBlob allocates for the same entries.
        if (BlobHeader + spec.Reports.Count * BlobEntry + taken > BlobHeader + MaxEntries * BlobEntry + MaxArena)
            throw new ProfileDefectException("$.featureStubs.reports",
                $"the answers take {taken} bytes, past the {MaxArena} the driver holds.");

        // A file a behaviour reads is an error the moment no reader is wired,
        // for any descriptor, and only for these entries: a profile without
        // stubs keeps the behaviour instead, and the device that served it must
        // not start refusing.
        ValueSources.Validate(sources, spec, usbip);
    }

    /// <summary>
    /// Checks the normalised entries against the descriptor. When taken is set, an undeclared ID
    /// becomes a note instead of an error. A PID report, or a message past its report's bytes, is
    /// an error either way.
    /// </summary>
    internal static List<Normal> ValidateAgainst(ControllerProfile p, FeatureStubSpec spec, bool taken, List<string> notes)
    {
        var map = p.GetOrBuildReportMap();
        var normal = Normalize(spec, map, usbip: p.RequiresUsbipBackend);
        // The PID feature reports are the driver's, not the stub table's.
        var pidIds = PidReportIds(map);
        foreach (var n in normal)
        {
            string at = $"$.featureStubs.reports[{n.Index}]";
            if (!DeclaresFeature(map, n.Id))
            {
                // Without report IDs only report 0 is asked; with them, only a
                // declared feature report. HidClass refuses any other GET before
                // the driver's IOCTL, so such an entry is kept but never served.
                string why = map.UsesReportIds
                    ? $"answers report 0x{n.Id:X2}, which the descriptor does not declare as a feature report"
                    : $"answers report 0x{n.Id:X2}, and a descriptor without report IDs is asked only on report 0";
                if (!taken) throw new ProfileDefectException(at + ".id", why + ".");
                notes.Add($"{at}: {why}. HidClass refuses that GET before the driver sees it, " +
                    "so the answer is kept and never served.");
            }
            if (pidIds.Contains(n.Id))
                throw new ProfileDefectException(at + ".id",
                    $"0x{n.Id:X2} is a report of the PID block, which the driver answers.");
            if (n.Message != null)
            {
                if (!DeclaresFeature(map, n.OnReport))
                {
                    string why = $"message.onReport 0x{n.OnReport:X2} is not a feature report the descriptor declares";
                    if (!taken) throw new ProfileDefectException(at + ".message.onReport", why + ".");
                    notes.Add($"{at}: {why}, so no SET arrives on it and the entry never answers.");
                    // The size checks below need a declared report, so after its note this entry
                    // skips them.
                    continue;
                }
                int size = FeatureSize(map, n.OnReport);
                if (n.At + n.Message.Length > size)
                    throw new ProfileDefectException(at + ".message.at",
                        $"the message's bytes {n.At} to {n.At + n.Message.Length - 1} are not inside report 0x{n.OnReport:X2}'s {size} bytes.");
                if (n.ParamAt >= size)
                    throw new ProfileDefectException(at + ".param.at",
                        $"{n.ParamAt} is not inside report 0x{n.OnReport:X2}'s {size} bytes.");
            }
        }
        return normal;
    }

    /// <summary>
    /// With report IDs, 0 is never a declared ID; without them, only 0 is.
    /// </summary>
    private static bool DeclaresFeature(HidReportMap map, byte id)
        => map.UsesReportIds ? id != 0 && map.Find(HidReportKind.Feature, id) != null
                             : id == 0 && map.Find(HidReportKind.Feature, 0) != null;

    private static int FeatureSize(HidReportMap map, byte id)
        => map.Find(HidReportKind.Feature, id)?.FrameBytes ?? 0;

    // The report IDs with a field on the PID page (0x0F), by its usage page,
    // one of its usages or its collection.
    private static HashSet<byte> PidReportIds(HidReportMap map)
    {
        var ids = new HashSet<byte>();
        foreach (var rep in map.Reports)
        {
            foreach (var f in rep.Fields)
            {
                bool pid = f.UsagePage == 0x0F ||
                    f.Usages.Any(u => HidField.PageOf(u.Min) == 0x0F) ||
                    (f.Collection >= 0 && f.Collection < map.Collections.Count
                     && map.Collections[f.Collection].UsagePage == 0x0F);
                if (!pid) continue;
                // The first PID field decides for its report. Report 0 is never added, so without
                // report IDs no entry is refused as PID.
                if (rep.ReportId == 0) break;
                ids.Add(rep.ReportId);
                break;
            }
        }
        return ids;
    }

    // The spec's reports with their hex parsed and every answer size resolved;
    // no checks beyond the parse.
    internal static List<Normal> Normalize(FeatureStubSpec spec, HidReportMap map, bool usbip)
    {
        bool trailer = spec.Match == "lastMessage";
        byte trailerId = 0;
        if (trailer && map.UsesReportIds)
        {
            // The lowest declared feature report ID carries the messages.
            byte id = map.Reports.Where(r => r.Kind == HidReportKind.Feature && r.ReportId != 0)
                .Select(r => r.ReportId).OrderBy(b => b).FirstOrDefault();
            // Report 0 is filtered out, so the 0 that FirstOrDefault yields means no feature
            // report was found. Without report IDs the channel stays report 0.
            if (id == 0)
                throw new ProfileDefectException("$.featureStubs.match",
                    "lastMessage needs a feature report for its channel, and the descriptor declares none.");
            trailerId = id;
        }

        var normal = new List<Normal>();
        for (int i = 0; i < spec.Reports.Count; i++)
        {
            var r = spec.Reports[i];
            string at = $"$.featureStubs.reports[{i}]";
            // When the profile leaves Notify unset, it is on for the USB/IP backend and off
            // otherwise.
            var n = new Normal { Index = i, Echo = r.Echo, ReplyHead = r.ReplyHead != null, Notify = r.Notify ?? usbip };
            byte id = Hex(r.Id, at + ".id");
            if (trailer && r.Message == null)
            {
                n.Id = trailerId;
                // In the table-level form the entry's id becomes its one-byte message, and the
                // entry answers on the channel report. A GET there is answered by whichever
                // entry's id the last SET wrote at MessageByte.
                n.Message = new[] { id };
                n.OnReport = trailerId;
                n.At = spec.MessageByte;
                // When the message sits past byte 0, the answer's first byte takes the request's
                // report ID.
                n.ReplyHead |= spec.MessageByte > 0;
            }
            else
            {
                n.Id = id;
                if (r.Message != null)
                {
                    n.Message = HexBytes(r.Message.Value, at + ".message.value");
                    n.OnReport = Hex(r.Message.OnReport, at + ".message.onReport");
                    n.At = r.Message.At;
                }
            }
            if (r.Param != null)
            {
                // n.At is already resolved here, to MessageByte in the table-level form, so this
                // matches the default Validate checked. A message at 1 puts the parameter at 3.
                n.ParamAt = r.Param.At ?? n.At + 2;
                n.ParamValue = (byte)r.Param.Value;
            }
            var data = HexBytes(r.Data, at + ".data");
            var sizes = r.Sizes ?? new List<int>();
            if (r.Pages != null)
            {
                foreach (var p in r.Pages) n.Pages.Add(HexBytes(p, at + ".pages"));
            }
            else if (!r.Echo) n.Pages.Add(data);
            int longest = n.Pages.Count == 0 ? 0 : n.Pages.Max(x => x.Length);
            n.Size = sizes.Count > 0 ? sizes.Max() : r.Size > 0 ? r.Size : Math.Max(data.Length, longest);
            n.Sizes = sizes.OrderByDescending(s => s).Select(s => (byte)s).ToArray();
            // With sizes, the smallest size is the shortest request answered.
            n.MinLength = sizes.Count > 0 ? sizes.Min() : r.MinLength ?? 0;
            n.CrcSeed = r.Crc32 == null ? null : HexBytes(r.Crc32.Seed, at + ".crc32.seed");
            if (r.Patch != null) n.Patches.AddRange(r.Patch);
            normal.Add(n);
        }
        return normal;
    }

    private static byte Hex(string s, string at)
    {
        // Only parse failures become a profile defect; any other exception passes through.
        try { return ReportIds.Parse(s); }
        catch (Exception e) when (e is FormatException or OverflowException)
        { throw new ProfileDefectException(at, $"\"{s}\" is not a hex byte."); }
    }

    private static byte[] HexBytes(string s, string at)
    {
        if (string.IsNullOrEmpty(s)) return Array.Empty<byte>();
        // Spaces are stripped so the hex may be grouped. An odd digit count or a non-hex character
        // raises FormatException.
        try { return Convert.FromHexString(s.Replace(" ", "")); }
        catch (FormatException) { throw new ProfileDefectException(at, "is not whole hex bytes."); }
    }

    /// <summary>
    /// The keep half: a SET_REPORT(Feature) on a message report becomes the bytes
    /// a later GET is matched against, and the entries on that report start
    /// their pages over.
    /// </summary>
    public void OnSetFeature(byte reportId, ReadOnlySpan<byte> data)
    {
        int slot = Array.IndexOf(_onReports, _usesReportIds ? reportId : (byte)0);
        // Reports that no entry listens on are dropped without touching the kept bytes. _onReports
        // never changes after construction, so this lookup needs no lock.
        if (slot < 0) return;
        lock (_lock)
        {
            // Only the first 64 bytes of a longer SET are kept. Bytes past length stay in the
            // buffer from earlier SETs, but every read is bounded by _keptLength.
            int length = Math.Min(data.Length, MaxData);
            data.Slice(0, length).CopyTo(_kept[slot]);
            _keptLength[slot] = length;
            foreach (var e in _entries)
                if (e.IsMessage && e.OnSlot == slot) e.Page = 0;
        }
    }

    /// <summary>
    /// Lays the answer to a GET of the given report into the scratch buffer and
    /// returns its length: -1 when no entry answers, -2 when the request is too
    /// short.
    /// </summary>
    public int Lookup(byte reportId, int requested, out bool notify)
    {
        notify = false;
        lock (_lock)
        {
        var entry = Find(_usesReportIds ? reportId : (byte)0);
        if (entry == null) return -1;
        // A declared size list answers with the largest size the request can
        // hold; a request smaller than all of them is too short.
        int len;
        if (entry.Sizes.Length > 0)
        {
            len = -2;
            // Normalize sorts sizes largest first, so the first size that fits is the largest one.
            // With sizes 64, 32 and 8, a request of 40 answers 32 bytes and a request of 4 gets
            // -2.
            foreach (byte v in entry.Sizes)
                if (v <= requested) { len = v; break; }
            if (len < 0) return -2;
        }
        else
        {
            if (requested < entry.MinLength) return -2;
            len = Math.Min(entry.Size, requested);
        }
        // The answer is laid out at the full entry.Size even when fewer bytes are returned, so a
        // trailing CRC and the page copy stay whole. The caller reads only the first len bytes.
        var answer = _scratch.AsSpan(0, entry.Size);
        if (entry.Echo)
        {
            // Cleared first so a SET shorter than the answer leaves zeros, not bytes from the
            // previous answer.
            answer.Clear();
            int n = Math.Min(_keptLength[entry.OnSlot], entry.Size);
            _kept[entry.OnSlot].AsSpan(0, n).CopyTo(answer);
        }
        else
        {
            // The clamp holds the last page once Page has reached it. Plain entries never advance,
            // so they always answer their one page.
            entry.Pages[Math.Min(entry.Page, entry.Pages.Length - 1)].CopyTo(answer);
            // A message entry answers its pages in order and then keeps the
            // last; the next SET starts it over.
            if (entry.IsMessage && entry.Pages.Length > 1 && entry.Page < entry.Pages.Length - 1) entry.Page++;
            if (entry.FilePatches != null)
                foreach (var fp in entry.FilePatches) ValueSources.Apply(answer, fp, _values);
        }
        // The request's report ID goes over the first byte, whichever way the
        // answer was made.
        if (entry.ReplyHead && entry.Size > 0) answer[0] = reportId;
        notify = entry.Notify;
        return len;
        }
    }

    /// <summary>
    /// The bytes laid down by the last Lookup. Valid only until the next Lookup.
    /// </summary>
    public ReadOnlySpan<byte> Answer(int length) => _scratch.AsSpan(0, length);

    // A message entry whose bytes are in the kept SET at their offset and whose
    // parameter matches wins at once; otherwise the first matching message
    // entry without a parameter; otherwise the first plain entry with that id.
    private Entry Find(byte reportId)
    {
        Entry plain = null, fallback = null;
        foreach (var e in _entries)
        {
            if (e.Id != reportId) continue;
            if (!e.IsMessage) { plain ??= e; continue; }
            int len = _keptLength[e.OnSlot];
            var kept = _kept[e.OnSlot];
            // The kept SET must reach past the message's last byte. A shorter SET never matches,
            // even when its prefix agrees.
            if (len >= e.At + e.Value.Length
                && _kept[e.OnSlot].AsSpan(e.At, e.Value.Length).SequenceEqual(e.Value))
            {
                if (!e.HasParam) fallback ??= e;
                else if (e.ParamAt < len && kept[e.ParamAt] == e.ParamValue) return e;
            }
        }
        // With no matching message, the first plain entry with this id answers. With none, Lookup
        // returns -1.
        return fallback ?? plain;
    }

    internal byte[] ToBlob()
    {
        int entryBytes = 0;
        foreach (var e in _entries)
            entryBytes += e.Value.Length + e.Sizes.Length + e.Pages.Length * e.Size;
        var blob = new byte[BlobHeader + _entries.Length * BlobEntry + entryBytes];
        var s = blob.AsSpan();
        // Header layout: total length, format, entry count, message report count at byte 10, and
        // their IDs at bytes 12 to 15. Byte 11 stays zero.
        BinaryPrimitives.WriteUInt32LittleEndian(s, (uint)blob.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(s[4..], BlobFormat);
        BinaryPrimitives.WriteUInt16LittleEndian(s[8..], (ushort)_entries.Length);
        s[10] = (byte)_onReports.Length;
        _onReports.CopyTo(s[12..]);
        int d = 0, data = BlobHeader + _entries.Length * BlobEntry;
        for (int k = 0; k < _entries.Length; k++)
        {
            var e = _entries[k];
            var h = s.Slice(BlobHeader + k * BlobEntry, BlobEntry);
            // Validation keeps At, ParamAt and Size at 64 or less, pages at 16 and sizes at 4, so
            // these byte casts never truncate. ParamAt is 0 on entries without a parameter.
            h[0] = e.Id; h[1] = e.Flags; h[2] = (byte)e.OnSlot;
            h[3] = (byte)e.At; h[4] = (byte)e.Value.Length; h[5] = (byte)e.ParamAt;
            h[6] = e.ParamValue; h[7] = (byte)e.Pages.Length; h[8] = (byte)e.Size;
            h[9] = (byte)e.MinLength; h[10] = (byte)e.Sizes.Length;
            // The offset counts from the start of the data area, which follows all entry headers.
            // The arena bound in Validate keeps it within 16 bits.
            BinaryPrimitives.WriteUInt16LittleEndian(h[12..], (ushort)d);
            // Each entry's data is its message, then its sizes, then its pages of Size bytes each,
            // the same order Validate counted.
            e.Value.CopyTo(s[(data + d)..]); d += e.Value.Length;
            e.Sizes.CopyTo(s[(data + d)..]); d += e.Sizes.Length;
            foreach (var page in e.Pages) { page.CopyTo(s[(data + d)..]); d += page.Length; }
        }
        return blob;
    }

    internal static byte[] EmptyBlob()
    {
        var b = new byte[BlobHeader];
        // The empty blob is only the header: length 16, the format, zero entries and no message
        // reports.
        BinaryPrimitives.WriteUInt32LittleEndian(b, BlobHeader);
        BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(4), BlobFormat);
        return b;
    }
}
