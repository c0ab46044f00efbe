/*
 * Converts a parsed reWASD profile into a PadForge profile plus an import report, through the
 * static Translate entry point. Translate refuses files whose schema major version is not 3 or
 * whose tables exceed fixed size limits. A private instance holds the JSON root, an ImportBuilder
 * that gathers layers, bindings, activators, macros, menus and report lines, and a set of lookup
 * tables filled by the early passes. The passes run in a fixed order: tables and shift redirects,
 * devices, layers, tuning, shift activators, virtual stick shapes, pad pass-through, hardware
 * remaps, mask mappings, radial menus and the lightbar, each later pass reading what earlier ones
 * stored. Where a construct has no PadForge counterpart, the code mostly leaves it out and records
 * a Skipped or Partial report entry instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Engine.Common.Mapping;
using PadForge.Engine.Menus;
using PadForge.Resources;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Common.ConfigImport
{
    /// <summary>
    /// Translates a reWASD profile (`&lt;Controller&gt;/&lt;Profile&gt;.rewasd`) into what PadForge
    /// can run. The original is plain JSON.
    /// </summary>
    /// <remarks>
    /// The file is read as a set of tables: masks (each holding the inputs that select it and an
    /// activator), commands (a numbered id referenced from macros), shifts, radial menus and the
    /// mappings joining them. A mapping resolves its own condition — which mask held under which
    /// shift — and everything shared hangs off those tables by id.
    /// </remarks>
    internal sealed class RewasdTranslator
    {
        #region Stick tuning

        /// <summary>A stick's **Advanced Stick Tuning**: the zone edges the mappings steer by, and
        /// the range and rotation the physical stick's reach is read across.</summary>
        private sealed class StickTuning
        {
            /// <summary>Diagonal zones are on, so a cardinal direction gives way to the diagonals.</summary>
            public bool EightWay;

            /// <summary>The per-axis range the sensitivity was measured against.</summary>
            public int RangeX = DefaultAxisRange;
            public int RangeY = DefaultAxisRange;

            /// <summary>Where a direction has to be for its mapping to fire, in percent.</summary>
            public int Low = DefaultLowZone, Med = DefaultMedZone, High = DefaultHighZone;

            /// <summary>The stick's rotation, in degrees.</summary>
            public double RotationDeg;

            /// <summary>The **Response Curve** fitted as a power law through the origin,
            /// `output = input ^ exponent`. Zero when none is fitted.</summary>
            public double CurveExponent;

            /// <summary>A zone's own y-edge when it differs from the x-edge; zero when the two are equal.</summary>
            public int LowY, MedY, HighY;

            /// <summary>
            /// Where a zone ends, along each axis.
            /// </summary>
            public System.ValueTuple<int, int> Edge(int zone)
            {
                // Zone 0 is low, 1 is medium, and any other index is high. A y-edge of zero falls
                // back to the x-edge, so Low 30 with LowY 0 gives (30, 30), while LowY 40 gives
                // (30, 40). RingZone, ZoneSector and ReadTuningScope all read edges through this
                // method.
                switch (zone)
                {
                    case 0: return (Low, LowY > 0 ? LowY : Low);
                    case 1: return (Med, MedY > 0 ? MedY : Med);
                    default: return (High, HighY > 0 ? HighY : High);
                }
            }
        }

        #endregion

        // Default zone edges, in percent of travel.
        private const int DefaultLowZone = 30;
        private const int DefaultMedZone = 66;
        private const int DefaultHighZone = 85;

        /// <summary>Travel, in percent, at which a trigger counts as pressed.</summary>
        private const int TriggerPressPercent = 12;

        /// <summary>The per-axis stick range used when a file gives none, or an invalid one.</summary>
        private const int DefaultAxisRange = 13573;
        /// <summary>
        /// The whole parsed document. Several passes re-enumerate its arrays (mappings, shifts,
        /// masks) directly rather than reading them from a cached copy.
        /// </summary>
        private readonly JsonElement _root;
        /// <summary>
        /// Receives every layer, binding, activator, macro, menu, curve and report line the passes
        /// produce. Translate calls Finish on it once, after all passes have run.
        /// </summary>
        private readonly ImportBuilder _b;
        /// <summary>
        /// Set by ReadDevices from the count of hardware entries named "gamepad": at least one, and
        /// more than one. BuildPassThrough only runs when the first flag is set.
        /// </summary>
        private bool _hasPhysicalPad, _twoPads;
        /// <summary>
        /// Counters filled by ReadHardwareMappings and LowerStickHardware. The unmap and remap
        /// totals decide whether consume advice is added for keyboards or mice. The move count
        /// feeds the mouse-movement report line.
        /// </summary>
        private int _keyboardUnmaps, _mouseUnmaps, _keyboardRemaps, _mouseRemaps, _mouseMoves;
        /// <summary>
        /// A side channel from CommandAction back to ParseSteps. ParseSteps clears it before each
        /// command step, and CommandAction sets it whenever it writes a report line for that
        /// command.
        /// </summary>
        private bool _noted;
        /// <summary>
        /// Set while gamepad inputs or stick remaps are resolved. ReportLeftovers reads these flags
        /// after every pass to add one summary line each.
        /// </summary>
        private bool _gyroAxesRead;
        private bool _touchDiagonalRead;

        #region Win32
        /// <summary>
        /// Called only by LowerRegion, with indices 0 and 1, to read the primary screen's width and
        /// height in pixels.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        #endregion

        /// <summary>
        /// Upper bounds that TooManyEntries checks before any table is built: entries per top-level
        /// table, shifts, and inputs per mask or shift set.
        /// </summary>
        private const int MaxTableEntries = 5000, MaxShifts = 64, MaxSetInputs = 4;

        /// <summary>
        /// Keyed by each mask's id; a missing id reads as 0. Because the indexer assigns, a later
        /// mask with a duplicate id replaces the earlier one.
        /// </summary>
        private readonly Dictionary<int, JsonElement> _masks = new();
        /// <summary>
        /// Command entries keyed by id, looked up by CommandAction and CommandName when a macro
        /// step names a command.
        /// </summary>
        private readonly Dictionary<int, JsonElement> _commands = new();
        /// <summary>
        /// Hardware device id to the device's "name" string, such as "gamepad". ClassOf consults
        /// this before any description or id heuristic.
        /// </summary>
        private readonly Dictionary<int, string> _deviceClass = new();
        /// <summary>
        /// The type of each live shift. Shifts redirected by _shiftAs are left out. CommandAction
        /// and RadialShiftOf read it to spot radial-menu layers.
        /// </summary>
        private readonly Dictionary<int, string> _shiftType = new();
        /// <summary>
        /// For each (shift, mask), every activator type used by mappings on that mask. TriggerFor
        /// uses it to tell whether a single press has double, triple or long siblings it must wait
        /// for.
        /// </summary>
        private readonly Dictionary<(int shift, int mask), HashSet<string>> _activatorTypes = new();
        /// <summary>
        /// Pairs of (shift id, ControlOf key) for inputs that hold or toggle a layer. LowerJump
        /// uses it to drop a jump back to the base made from those same inputs.
        /// </summary>
        private readonly HashSet<(int shift, string control)> _engagedBy = new();
        /// <summary>
        /// Stick tuning per shift. The key's second part is "left" or "right" for sticks, or
        /// "trigger:left" / "trigger:right" for trigger zone edges.
        /// </summary>
        private readonly Dictionary<(int shift, string stick), StickTuning> _tuning = new();
        /// <summary>
        /// The trigger's MappingSource per shift and side, carrying an inner dead zone when
        /// affectHardware is set. BindTrigger clones it for each binding.
        /// </summary>
        private readonly Dictionary<(int shift, string side), MappingSource> _triggerTuning = new();
        /// <summary>
        /// Keyed by layer name, with a stick descriptor as the value. It says which stick a radial
        /// menu opens on; when a layer has no entry, ReadRadialMenus uses the right stick.
        /// </summary>
        private readonly Dictionary<string, string> _radialHost = new(StringComparer.Ordinal);
        /// <summary>
        /// The unrotated per-axis sources that BindStick stored, keyed by (shift, control).
        /// ApplyHalfUnmap clones one when it rebinds a half axis.
        /// </summary>
        private readonly Dictionary<(int shift, string control), MappingSource> _stickSources = new();
        /// <summary>
        /// Filled by IndexRadialMappings: sector id to the masks that select it, and mask id to its
        /// mappings with their 1-based positions in the file.
        /// </summary>
        private readonly Dictionary<int, List<int>> _masksOfSector = new();
        private readonly Dictionary<int, List<(int index, JsonElement mapping)>> _mappingsOfMask = new();
        /// <summary>
        /// Each virtual gamepad element with its id, in file order, for ReadVirtualSticks.
        /// </summary>
        private readonly List<(JsonElement pad, int id)> _virtualPads = new();
        /// <summary>
        /// The id of the first listed virtual pad, or 1 when none is listed. Most bindings and
        /// macros use it as their target pad.
        /// </summary>
        private int _firstVirtualId = 1;
        /// <summary>
        /// Per shift, whether the gyro is read as tilt. GyroTilt falls back to the base entry for
        /// shifts that have none.
        /// </summary>
        private readonly Dictionary<int, bool> _gyroTilt = new();
        /// <summary>
        /// Shift ids redirected by FindPresetAndUnusedLayers: 0 means merged into the base, -1
        /// means unused. ShiftIdOf applies the redirect, and most passes skip a result below zero.
        /// </summary>
        private readonly Dictionary<int, int> _shiftAs = new();

        /// <summary>
        /// Private: only Translate creates an instance, so every instance is driven through the
        /// full sequence of passes.
        /// </summary>
        private RewasdTranslator(JsonElement root)
        {
            _root = root;
            _b = new ImportBuilder();
        }

        /// <summary>
        /// Returns either a refusal or a finished profile with its report and the input classes it
        /// reads.
        /// </summary>
        public static ForeignImportResult Translate(JsonElement root, string path)
        {
            // A root that is not an object is refused, as is one whose schemaVersion major part is
            // not 3. A missing or unreadable version gives 0 and is refused too.
            if (root.ValueKind != JsonValueKind.Object || SchemaMajor(root) != 3)
                return ForeignImportResult.Refuse(ForeignConfigKind.Rewasd, nameof(Strings.Import_Tr_RewasdOtherVersion));

            // Checks size before anything is indexed, so an oversized file costs only array length
            // reads.
            if (TooManyEntries(root))
                return ForeignImportResult.Refuse(ForeignConfigKind.Rewasd, nameof(Strings.Import_Tr_FileTooLarge));

            // The call order carries the dependencies. ReadTables sets the shift redirects that
            // every later ShiftIdOf reads. Device classes must exist before inputs resolve, and
            // tuning before pass-through. Layers must exist before virtual stick shapes.
            // Pass-through must come before hardware remaps, which remove its bindings. Mask
            // mappings record radial hosts through commands, and the radial menus read those hosts
            // afterwards.
            var t = new RewasdTranslator(root);
            t.ReadTables();
            t.ReadDevices();
            t.ReadShifts();
            t.ReadDeviceTuning();
            t.ReadShiftActivators();
            t.ReadVirtualSticks();
            t.BuildPassThrough();
            t.ReadHardwareMappings();
            t.ReadMaskMappings();
            t.ReadRadialMenus();
            t.ReadLed();
            t.ReportLeftovers();

            // The report title and the profile name both come from the same ProfileName lookup.
            t._b.Report.ConfigTitle = t.ProfileName(path);
            t._b.Report.SchemaVersion = 3;

            // Finish receives the profile name and the "|"-joined process filter from Executables.
            var profile = t._b.Finish(t.ProfileName(path), t.Executables());
            return new ForeignImportResult
            {
                Kind = ForeignConfigKind.Rewasd,
                Profile = profile,
                Report = t._b.Report,
                ReadsKeyboard = t._b.ReadsKeyboard,
                ReadsMouse = t._b.ReadsMouse,
                ReadsController = t._b.ReadsController,
                Runs = t._b.Runs,
                Starts = t._b.Starts,
            };
        }

        /// <summary>Counts long enough to know, without building the tables: nothing is read from a
        /// file with this many entries.</summary>
        private static bool TooManyEntries(JsonElement root)
        {
            // Each count reads as 0 when the property is missing or not an array. For example, a
            // file with 65 shifts, or one mask whose set lists five inputs, is refused as a whole.
            int Count(string name) => ArrayLength(root, name);
            return Count("shifts") > MaxShifts || Count("masks") > MaxTableEntries
                || Count("mappings") > MaxTableEntries || Count("commands") > MaxTableEntries
                || Count("radialMenuCircles") > MaxTableEntries || Count("radialMenuSectors") > MaxTableEntries
                || Arr(root, "masks").Any(m => ArrayLength(m, "set") > MaxSetInputs)
                || Arr(root, "shifts").Any(s => ArrayLength(s, "set") > MaxSetInputs || ArrayLength(s, "unheritableMasks") > MaxTableEntries);
        }

        #region JSON helpers

        /// <summary>
        /// An explicit JSON null counts as absent, and a non-object element reports false with a
        /// default value. Every helper below is built on this, so all of them treat null and
        /// missing alike.
        /// </summary>
        private static bool Has(JsonElement e, string name, out JsonElement value)
        {
            value = default;
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out value)
                && value.ValueKind != JsonValueKind.Null;
        }
        /// <summary>
        /// Only a JSON string yields text. A number such as 5 under the name gives null.
        /// </summary>
        private static string? Str(JsonElement e, string name)
            => Has(e, name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        /// <summary>
        /// Numbers are clamped to the int range and then truncated toward zero, so 3.7 gives 3 and
        /// 1e12 gives int.MaxValue. Strings must parse as invariant integers, so "42" gives 42 and
        /// "4.5" gives the fallback.
        /// </summary>
        private static int Int(JsonElement e, string name, int fallback = 0)
        {
            if (!Has(e, name, out var v)) return fallback;
            if (v.ValueKind == JsonValueKind.Number && v.TryGetDouble(out var d))
                return (int)Math.Clamp(d, int.MinValue, int.MaxValue);
            if (v.ValueKind == JsonValueKind.String && int.TryParse(v.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
                return i;
            return fallback;
        }
        /// <summary>
        /// Only a literal JSON true counts; the string "true" or the number 1 gives false.
        /// </summary>
        private static bool Flag(JsonElement e, string name)
            => Has(e, name, out var v) && v.ValueKind == JsonValueKind.True;
        /// <summary>
        /// Enumerates lazily and yields nothing for a missing or non-array property, so loops over
        /// optional tables simply run zero times.
        /// </summary>
        private static IEnumerable<JsonElement> Arr(JsonElement e, string name)
        {
            if (!Has(e, name, out var v) || v.ValueKind != JsonValueKind.Array)
                yield break;
            foreach (var x in v.EnumerateArray())
                yield return x;
        }
        /// <summary>
        /// 0 for a missing or non-array property, which keeps TooManyEntries from rejecting files
        /// that lack a table.
        /// </summary>
        private static int ArrayLength(JsonElement e, string name)
            => Has(e, name, out var v) && v.ValueKind == JsonValueKind.Array ? v.GetArrayLength() : 0;
        /// <summary>
        /// Property names in document order; nothing for a non-object element.
        /// </summary>
        private static IEnumerable<string> Names(JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Object) yield break;
            foreach (var p in e.EnumerateObject())
                yield return p.Name;
        }
        /// <summary>
        /// Unlike Int, this accepts only JSON numbers, never numeric strings. It clamps and
        /// truncates the same way.
        /// </summary>
        private static bool TryNumber(JsonElement v, out int value)
        {
            value = 0;
            if (v.ValueKind != JsonValueKind.Number || !v.TryGetDouble(out var d)) return false;
            value = (int)Math.Clamp(d, int.MinValue, int.MaxValue);
            return true;
        }

        /// <summary>`schemaVersion` may be a number or a dotted string such as `"3.2"`; only the
        /// major part counts.</summary>
        private static int SchemaMajor(JsonElement root)
        {
            // A missing version gives 0. A number such as 3.9 truncates to 3. Any other kind than
            // number or string gives 0.
            if (!Has(root, "schemaVersion", out var v)) return 0;

            if (v.ValueKind == JsonValueKind.Number && v.TryGetDouble(out var d)) return (int)d;
            if (v.ValueKind != JsonValueKind.String) return 0;

            // Only the text before the first dot is parsed, so "3.2" gives 3, "3" gives 3, and
            // "v3" gives 0.
            var s = v.GetString() ?? "";
            var dot = s.IndexOf('.');
            return int.TryParse(dot < 0 ? s : s[..dot], NumberStyles.Integer, CultureInfo.InvariantCulture, out var m) ? m : 0;
        }
        #endregion

        #region Profile and devices

        /// <summary>
        /// Uses the profile's app name or comment first, falling back to the file name, prefixed with
        /// the controller's folder when the file sits in a `Controller` folder.
        /// </summary>
        private string ProfileName(string path)
        {
            // The config's appName wins over its comment. Both are trimmed, and blank values fall
            // through to the file path.
            if (Has(_root, "config", out var cfg))
            {
                var name = Str(cfg, "appName");
                if (!string.IsNullOrWhiteSpace(name)) return name.Trim();
                var comment = Str(cfg, "comment");
                if (!string.IsNullOrWhiteSpace(comment)) return comment.Trim();
            }

            // Example: "X/Controller/Game.rewasd" has the directory "X/Controller", so the result
            // is "X - Game". A file outside a folder named Controller gives just "Game".
            var file = Path.GetFileNameWithoutExtension(path ?? "");
            var dir = Path.GetDirectoryName(path ?? "");
            if (!string.IsNullOrEmpty(dir) && string.Equals(Path.GetFileName(dir), "Controller", StringComparison.OrdinalIgnoreCase))
            {
                var named = Path.GetFileName(Path.GetDirectoryName(dir));
                if (!string.IsNullOrEmpty(named)) return named + " - " + file;
            }

            return file;
        }

        /// <summary>The file's process names, joined into the profile's executable filter.</summary>
        private string Executables()
        {
            // No config yields an empty filter. Non-string and blank entries are dropped, so
            // ["game.exe", "", "launcher.exe"] gives "game.exe|launcher.exe".
            if (!Has(_root, "config", out var cfg)) return "";
            var names = Arr(cfg, "processNames")
                .Where(n => n.ValueKind == JsonValueKind.String)
                .Select(n => n.GetString()).Where(n => !string.IsNullOrWhiteSpace(n));
            return string.Join("|", names);
        }

        /// <summary>
        /// Stores top-level masks and commands by id so mappings can find them later.
        /// </summary>
        private void ReadTables()
        {
            // A mask or command without an id is stored under 0.
            foreach (var m in Arr(_root, "masks")) _masks[Int(m, "id")] = m;
            foreach (var c in Arr(_root, "commands")) _commands[Int(c, "id")] = c;

            // Must run before the two loops below, because both go through _shiftAs: the type
            // table skips redirected shifts, and the activator keys use ShiftIdOf.
            FindPresetAndUnusedLayers();

            foreach (var s in Arr(_root, "shifts"))
                if (!_shiftAs.ContainsKey(Int(s, "id"))) _shiftType[Int(s, "id")] = Str(s, "type") ?? "default";

            // Per mask, the activator types its mappings use.
            foreach (var m in Arr(_root, "mappings"))
            {
                // Every mask reference creates an entry, even one without an activator, which
                // leaves an empty set. A present activator with no type counts as "single".
                if (!Has(m, "condition", out var cond) || !Has(cond, "mask", out var maskRef)) continue;
                var key = (ShiftIdOf(cond), Int(maskRef, "id"));
                if (!_activatorTypes.TryGetValue(key, out var set))
                    _activatorTypes[key] = set = new HashSet<string>(StringComparer.Ordinal);
                if (Has(maskRef, "activator", out var a)) set.Add(Str(a, "type") ?? "single");
            }
        }

        /// <summary>
        /// Reads the physical and virtual device lists: which ids are gamepads, keyboards or mice,
        /// and which virtual pads the profile declares.
        /// </summary>
        private void ReadDevices()
        {
            // Without a devices object no pad is declared and _hasPhysicalPad stays false, which
            // also stops BuildPassThrough.
            if (!Has(_root, "devices", out var devices)) return;

            var gamepads = 0;
            var convert = false;
            foreach (var h in Arr(devices, "hardware"))
            {
                var cls = Str(h, "name") ?? "";
                // Stored for every hardware entry, including a blank name. ClassOf ignores empty
                // names and falls back to its own heuristics.
                _deviceClass[Int(h, "id")] = cls;
                if (cls == "gamepad")
                {
                    gamepads++;
                    // Any one physical gamepad asking for conversion makes a virtual pad
                    // necessary.
                    convert |= Flag(h, "convertToVirtual");
                    if (Flag(h, "hidePhysicalGamepad"))
                        _b.Partial(nameof(Strings.Import_Tr_HideController), Strings.Instance.Import_Line_Controller);
                }
            }
            _hasPhysicalPad = gamepads > 0;
            _twoPads = gamepads > 1;

            // A pad is needed when a controller is converted, or when a mapping targets a gamepad
            // output or reads a gamepad condition.
            var needsVirtual = convert || FileUsesVirtualPad();
            var isKbm = false;

            if (Has(devices, "virtual", out var virt))
            {
                var first = true;
                foreach (var g in Arr(virt, "gamepads"))
                {
                    // A pad without an id is taken as 1, and one without a type as "360", which
                    // VirtualFor turns into an Xbox 360 pad.
                    var id = Int(g, "id", 1);
                    var type = Str(g, "type") ?? "360";
                    // Only the first listed pad sets _firstVirtualId and decides whether the
                    // profile is keyboard-and-mouse only. That decision also blocks the Xbox 360
                    // fallback below.
                    if (first) { _firstVirtualId = id; isKbm = type == "keyboardandmouse"; }
                    first = false;

                    // A pad is declared only when the file converts a controller or maps to gamepad
                    // output: one that maps nothing to a gamepad must not gain a pad.
                    if (needsVirtual && type != "keyboardandmouse")
                    {
                        var (pad, family) = VirtualFor(type);
                        _b.DeclarePad(id, pad, family);
                    }

                    // The udp flag turns on the DSU motion server for the whole profile and is
                    // reported as carried over.
                    if (Flag(g, "udp"))
                    {
                        _b.EnableDsu = true;
                        _b.Clean(type, "UDP server", "DSU motion server");
                    }
                    if (Flag(g, "external")) _b.Partial(nameof(Strings.Import_Tr_RemoteTarget), type);
                    var performance = Str(g, "performance");
                    if (!string.IsNullOrEmpty(performance) && performance != "normal")
                        _b.Partial(nameof(Strings.Import_Tr_ControllerSetting), type, extras: "performance");
                    if (Flag(g, "virtualUsbHub")) _b.Partial(nameof(Strings.Import_Tr_ControllerSetting), type, extras: "virtualUsbHub");

                    // Every pad is kept for ReadVirtualSticks, including keyboard-and-mouse ones
                    // and ones that were not declared.
                    _virtualPads.Add((g, id));
                }
            }

            // A pad is needed but none was declared: fall back to an Xbox 360 pad.
            if (needsVirtual && !_b.HasPad && !isKbm) _b.DeclarePad(1, VirtualControllerType.Xbox360, "xbox-360-wired");

            // Two physical pads are reported only when the mappings actually address two different
            // ones.
            if (_twoPads && MappingsTellPadsApart()) _b.Partial(nameof(Strings.Import_Tr_SharedControllers), Strings.Instance.Import_Line_Controller);
        }

        /// <summary>True once the masks and hardware conditions name two different physical pads.</summary>
        private bool MappingsTellPadsApart()
        {
            // Collects distinct gamepad-class device ids from mask inputs and hardware conditions.
            // Inputs on device 1 and 2 give true; inputs all on device 1 give false.
            var named = new HashSet<int>();
            void Note(JsonElement i)
            {
                var d = Int(i, "deviceId");
                if (ClassOf(d, Str(i, "description")) == "gamepad") named.Add(d);
            }

            foreach (var m in Arr(_root, "masks"))
                foreach (var i in Arr(m, "set")) Note(i);
            foreach (var m in Arr(_root, "mappings"))
            {
                if (Has(m, "condition", out var c) && Has(c, "hardware", out var h)) Note(h);
            }
            return named.Count > 1;
        }

        /// <summary>
        /// Any other type, including "360", maps to a wired Xbox 360 pad. The "ds3" type maps to
        /// the DualShock 4 controller type with its own family string, and "xboxonebt" maps to the
        /// Xbox 360 type.
        /// </summary>
        private static (VirtualControllerType, string) VirtualFor(string type) => type switch
        {
            "xboxonebt" => (VirtualControllerType.Xbox360, "xbox-one-s-bt"),
            "ds4" => (VirtualControllerType.DualShock4, "dualshock-4-v2"),
            "ds3" => (VirtualControllerType.DualShock4, "dualshock-3"),
            "nintendoswitchpro" => (VirtualControllerType.SwitchPro, "switch-pro"),
            _ => (VirtualControllerType.Xbox360, "xbox-360-wired"),
        };

        /// <summary>
        /// Stops at the first mapping with a gamepad macro step, or with a hardware condition whose
        /// device resolves to a gamepad.
        /// </summary>
        private bool FileUsesVirtualPad()
        {
            foreach (var m in Arr(_root, "mappings"))
            {
                foreach (var step in Arr(m, "macros")) if (Has(step, "gamepad", out _)) return true;
                if (Has(m, "condition", out var c) && Has(c, "hardware", out var h)
                    && ClassOf(Int(h, "deviceId"), Str(h, "description")) == "gamepad") return true;
            }
            return false;
        }

        /// <summary>
        /// Order of precedence: a non-empty class from the device table, then a description prefix
        /// ("DIK_" for keyboard, "MOUSE" or "Mouse" for mouse), then a fixed id table. For example,
        /// an unknown id 22 with no description is "mouse", while any id outside the table is
        /// "gamepad".
        /// </summary>
        private string ClassOf(int deviceId, string? description = null)
        {
            if (_deviceClass.TryGetValue(deviceId, out var known) && !string.IsNullOrEmpty(known)) return known;
            if (description is not null)
            {
                if (description.StartsWith("DIK_", StringComparison.Ordinal)) return "keyboard";
                if (description.StartsWith("MOUSE", StringComparison.OrdinalIgnoreCase)
                    || description.StartsWith("Mouse", StringComparison.Ordinal)) return "mouse";
            }
            return deviceId switch
            {
                11 or 21 => "keyboard",
                22 or 23 or 33 => "mouse",
                _ => "gamepad",
            };
        }
        #endregion

        #region Shifts

        /// <summary>The layer a file shift maps to: the base for 0, "ShiftN" otherwise.</summary>
        private static string LayerOf(int shift) => shift > 0 ? "Shift" + shift : "Base";

        /// <summary>`shiftId` as a condition names it, redirected where the shift was merged into the
        /// base (0) or marked unused (-1).</summary>
        private int ShiftIdOf(JsonElement e) => _shiftAs.TryGetValue(Int(e, "shiftId"), out var real) ? real : Int(e, "shiftId");

        /// <summary>A file's only shift, of <c>type: "default"</c>, that nothing opens but that
        /// conditions or inheritance exceptions refer to, is the base layer and is merged into it.
        /// A radial shift nothing opens is marked unused.</summary>
        private void FindPresetAndUnusedLayers()
        {
            // Decides redirects before anything else reads shifts. A lone default shift merges
            // into the base, and a radial shift that nothing opens becomes -1.
            var tops = Arr(_root, "shifts").ToList();

            // A shift "opens" when a mapping jumps to its id or when its own set lists inputs.
            var jumped = new HashSet<int>();
            bool Opens(JsonElement s) => jumped.Contains(Int(s, "id"))
                || (Has(s, "set", out var c) && c.ValueKind == JsonValueKind.Array && c.GetArrayLength() > 0);

            // The raw shift ids that mapping conditions name, before any redirect.
            var inline = new HashSet<int>();
            foreach (var m in Arr(_root, "mappings"))
            {
                if (Has(m, "jumpToLayer", out var j)) jumped.Add(Int(j, "layer"));
                if (Has(m, "condition", out var c)) inline.Add(Int(c, "shiftId"));
            }

            // Only applies when the file has exactly one shift and no condition names shift 0. The
            // lone shift then holds the base mappings under its own id.
            if (tops.Count == 1 && !inline.Contains(0))
            {
                var rec = tops[0];
                if ((Str(rec, "type") ?? "default") == "default" && !Opens(rec))
                {
                    var owned = Int(rec, "id");
                    // It merges only when something refers to it. For example, a lone default
                    // shift with id 1 that conditions name becomes 0, so its mappings land in
                    // "Base".
                    if (inline.Contains(owned) || Arr(rec, "unheritableMasks").Any()) _shiftAs[owned] = 0;
                }
            }

            // A radial shift nothing opens is unused.
            foreach (var s in tops)
            {
                // A radial shift already merged keeps its 0; otherwise it is marked -1 and its
                // mappings and tuning are skipped.
                if (Str(s, "type") != "radialMenu" || Opens(s)) continue;
                if (!_shiftAs.ContainsKey(Int(s, "id"))) _shiftAs[Int(s, "id")] = -1;
            }
        }

        /// <summary>
        /// Base-layer labels stay bare. A shift label is prefixed with the layer's display name, so
        /// "A" on a layer named "Aim" becomes "Aim / A".
        /// </summary>
        private string PathOf(int shift, string label)
            => shift > 0 ? _b.LayerName(LayerOf(shift)) + " / " + label : label;

        /// <summary>One file-level shift becomes one PadForge layer, with its unlock mode and the
        /// masks it does not inherit from the base. A jump held or toggled from a mask is noted as
        /// engaging its layer.</summary>
        private void ReadShifts()
        {
            // Creates one layer per live shift, then removes its non-inherited masks. A second
            // loop records which inputs hold or toggle a jump.
            foreach (var s in Arr(_root, "shifts"))
            {
                var id = Int(s, "id");
                if (_shiftAs.ContainsKey(id)) continue; // merged into the base, or unused
                var type = Str(s, "type") ?? "default";
                var name = Str(s, "description");
                var layer = LayerOf(id);
                // A blank description falls back to the localized layer-name format with the shift
                // id.
                _b.AddLayer(layer, string.IsNullOrWhiteSpace(name)
                    ? string.Format(CultureInfo.CurrentCulture, Strings.Instance.Import_LayerName_Format, id) : name.Trim());
                // "unlock" releases both keyboard and mouse, "unlockKeyboardOnly" only the
                // keyboard, and "unlockMouseOnly" only the mouse. Any other "unlock" type still
                // calls Unlock, with both flags false.
                if (type.StartsWith("unlock", StringComparison.Ordinal))
                {
                    bool k = type == "unlock" || type == "unlockKeyboardOnly";
                    bool m = type == "unlock" || type == "unlockMouseOnly";
                    _b.Unlock(layer, k, m);
                    if (k) _b.Clean(_b.LayerName(layer), type, Strings.Instance.Devices_AllKeyboardsMerged);
                    if (m) _b.Clean(_b.LayerName(layer), type, Strings.Instance.Devices_AllMiceMerged);
                }

                // Each non-inherited mask id is resolved to its inputs, and the layer's entry for
                // that ControlOf key is removed. Ids that are not numbers, unknown masks and
                // unresolvable inputs are passed over without a report. Tuning is not yet read at
                // this point, but ControlOf uses only control names, which do not depend on it.
                var kept = 0;
                foreach (var b in Arr(s, "unheritableMasks"))
                    if (TryNumber(b, out var m) && _masks.TryGetValue(m, out var mask) && Has(mask, "set", out var set)
                        && set.ValueKind == JsonValueKind.Array && InputsOf(set, id, out _) is { } inputs)
                    {
                        _b.Remove(layer, ControlOf(inputs));
                        kept++;
                    }
                if (kept > 0) _b.Clean(_b.LayerName(layer), string.Format(CultureInfo.InvariantCulture, "{0} x Do Not Inherit", kept), "NoInherit");
            }

            // Only jumps whose mask activator mode is hold_until_release or toggle count as
            // engaging. The recorded shift is the jump's raw target layer number, and the inputs
            // are resolved without a shift.
            foreach (var mapping in Arr(_root, "mappings"))
            {
                if (!Has(mapping, "jumpToLayer", out var jump) || !Has(mapping, "condition", out var cond)
                    || !Has(cond, "mask", out var maskRef) || !Has(maskRef, "activator", out var activator)) continue;
                var mode = Str(activator, "mode") ?? "";
                if (mode is not ("hold_until_release" or "toggle")) continue;
                if (_masks.TryGetValue(Int(maskRef, "id"), out var mask) && Has(mask, "set", out var set)
                    && set.ValueKind == JsonValueKind.Array && InputsOf(set, 0, out _) is { } inputs)
                    _engagedBy.Add((Int(jump, "layer"), ControlOf(inputs)));
            }
        }

        /// <summary>A shift with its own input set becomes a hold or toggle activator for its layer.</summary>
        private void ReadShiftActivators()
        {
            // A shift's own input set becomes the activator for its layer. Merged and unused
            // shifts, and shifts without a set array, are passed over.
            foreach (var s in Arr(_root, "shifts"))
            {
                var id = Int(s, "id");
                if (_shiftAs.ContainsKey(id)) continue; // merged into the base, or unused
                if (!Has(s, "set", out var set) || set.ValueKind != JsonValueKind.Array) continue;
                var type = Str(s, "type") ?? "default";
                var layer = LayerOf(id);
                // The first input with no counterpart makes the whole activator skip, with the
                // reason and input name that InputsOf gives.
                if (InputsOf(set, 0, out var missing, out var why) is not { } triggers)
                {
                    _b.Skipped(why, _b.LayerName(layer), missing, missing);
                    continue;
                }
                // An empty set resolves to an empty list and adds no activator.
                if (triggers.Count == 0) continue;

                // Only the "toggle" type toggles; every other shift type, including unlock and
                // radial types, becomes a hold.
                var mode = type == "toggle" ? "Toggle" : "Hold";
                var activator = ImportBuilder.ActivatorFor(triggers, mode, layer);
                _b.AddActivator(activator);
                // Recorded so that LowerJump can treat a jump back to the base from these same
                // inputs as already handled by releasing them.
                _engagedBy.Add((id, ControlOf(triggers)));
                _b.Clean(_b.LayerName(layer), LabelOf(triggers), activator.Mode);
                if (SetHasExtended(set)) _b.Partial(nameof(Strings.Import_Tr_ControllerSetting), _b.LayerName(layer), extras: "extended");
            }
        }

        /// <summary>Passes the physical pad's buttons, triggers and sticks — and its touchpad and
        /// motion where the virtual pad has them — straight through to the first virtual pad.</summary>
        private void BuildPassThrough()
        {
            // Needs both a declared virtual pad and a physical one. With either missing, nothing
            // is bound, and hardware remaps later find no pass-through to remove.
            if (!_b.HasPad || !_hasPhysicalPad) return;

            // Touch contacts use "gp:tp:" plus the target name as their control, so they never
            // collide with numbered button controls.
            void Tp(string target, string descriptor)
                => _b.Bind("Base", "gp:tp:" + target, target,
                    new MappingSource { Descriptor = descriptor }, _firstVirtualId);

            // The buttons in PadIdentity are bound one-to-one in the base layer, each under "gp:"
            // plus its reWASD id. Hardware remaps later remove them by that same key.
            foreach (var (buttonId, descriptor, target) in PadIdentity)
                _b.Bind("Base", "gp:" + buttonId, target, new MappingSource { Descriptor = descriptor }, _firstVirtualId);

            // Base triggers and sticks go through the same helpers the shift layers use, with the
            // base's tuning.
            BindTrigger(0, "left");
            BindTrigger(0, "right");
            BindStick(0, "left");
            BindStick(0, "right");

            // Touchpad pass-through needs both a DualShock 4 pad type and a declared "ds4" type.
            // The "ds3" type also yields a DualShock 4 pad, but it is excluded here.
            var type = _b.PadTypeOf(_firstVirtualId);
            // A DualShock 4 target also carries both touch contacts and the touchpad click.
            if (type == VirtualControllerType.DualShock4 && DeclaredVirtualType() == "ds4")
            {
                Tp("TouchpadX1", "Touchpad 0 Finger 0 X");
                Tp("TouchpadY1", "Touchpad 0 Finger 0 Y");
                Tp("TouchpadContact1", "Touchpad 0 Finger 0 Down");
                Tp("TouchpadX2", "Touchpad 0 Finger 1 X");
                Tp("TouchpadY2", "Touchpad 0 Finger 1 Y");
                Tp("TouchpadContact2", "Touchpad 0 Finger 1 Down");
                _b.Bind("Base", "gp:99", "TouchpadClick",
                    new MappingSource { Descriptor = "Touchpad 0 Click" }, _firstVirtualId);
            }

            // Targets with a motion sensor get the physical gyro and accelerometer.
            if (type is VirtualControllerType.DualShock4 or VirtualControllerType.SwitchPro)
            {
                _b.Bind("Base", "gp:motion:gyro", "MotionGyro",
                    new MappingSource { Descriptor = "Motion Gyro" }, _firstVirtualId);
                _b.Bind("Base", "gp:motion:accel", "MotionAccel",
                    new MappingSource { Descriptor = "Motion Accel" }, _firstVirtualId);
            }

            _b.Clean(Strings.Instance.Import_Line_Controller, Strings.Instance.Import_Line_Native);

            // Each shift that has its own stick tuning gets its own stick bindings, which replace
            // the base ones in that layer. The key test excludes the "trigger:" entries, which are
            // handled by the loop below.
            foreach (var ((shift, stick), _) in _tuning.Where(kv => kv.Key.shift != 0 && kv.Key.stick is "left" or "right").ToList())
                BindStick(shift, stick);

            // Likewise, a shift with its own trigger source gets its own trigger binding.
            foreach (var ((shift, side), _) in _triggerTuning.Where(kv => kv.Key.shift != 0).ToList())
                BindTrigger(shift, side);
        }

        /// <summary>The first virtual gamepad's declared type; empty when the file declares none.</summary>
        private string DeclaredVirtualType()
        {
            // Returns the first listed pad's type whether or not a pad was declared for it. A pad
            // without a type gives an empty string.
            if (Has(_root, "devices", out var devices) && Has(devices, "virtual", out var virt))
                foreach (var g in Arr(virt, "gamepads"))
                    return Str(g, "type") ?? "";
            return "";
        }

        /// <summary>Binds a physical trigger to the same virtual trigger, with the shift's trigger
        /// tuning (or the base's) when there is one.</summary>
        private void BindTrigger(int shift, string side)
        {
            // The source comes from the shift's own trigger tuning, then the base's, then a blank
            // one. It is cloned so that setting Descriptor does not change the stored tuning.
            var descriptor = side == "left" ? "Gamepad LeftTrigger" : "Gamepad RightTrigger";
            var target = side == "left" ? "LeftTrigger" : "RightTrigger";
            var source = _triggerTuning.TryGetValue((shift, side), out var t) ? t.Clone()
                : _triggerTuning.TryGetValue((0, side), out var b) ? b.Clone() : new MappingSource();
            source.Descriptor = descriptor;
            var layer = LayerOf(shift);
            // These controls match GamepadInput ids 51 and 55, so a later hardware remap of those
            // ids removes this binding.
            var control = side == "left" ? "gp:51" : "gp:55";
            // A shift layer first drops any binding it has for the control. The base layer is
            // bound once, during pass-through.
            if (shift != 0) _b.Remove(layer, control);
            _b.Bind(layer, control, target, source, _firstVirtualId);
        }

        /// <summary>
        /// Binds a stick split into the virtual X/Y axes it moves.
        /// </summary>
        private void BindStick(int shift, string stick)
        {
            // Binds both axes of one stick in a layer. With rotation, each output sums legs from
            // both physical axes; without it, each axis passes straight through.
            var side = stick == "left" ? "Left" : "Right";
            var axisX = "Gamepad " + side + "StickX";
            var axisY = "Gamepad " + side + "StickY";
            var outX = side + "ThumbAxisX";
            var outY = side + "ThumbAxisY";
            // One control per axis, such as "gp:stick:left:x". ApplyHalfUnmap and
            // LowerStickHardware remove and rebind under the same names.
            var xNeg = "gp:stick:" + stick + ":x";
            var yNeg = "gp:stick:" + stick + ":y";
            var st = TuningOf(shift, stick);
            var layer = LayerOf(shift);

            // A coefficient of 1 leaves Sensitivity unset. For example, 0.866 sets Sensitivity
            // 0.866, and -0.5 sets Sensitivity 0.5 with Invert. A fitted curve exponent is copied
            // onto every leg.
            MappingSource Make(string descriptor, double coeff)
            {
                var src = new MappingSource { Descriptor = descriptor };
                var magnitude = Math.Abs(coeff);
                if (magnitude != 1) src.Sensitivity = magnitude;
                if (coeff < 0) src.Invert = true; // a rotation leg with a negative cos or sin
                if (st.CurveExponent > 0) src.ParamCurveExponent = st.CurveExponent;
                return src;
            }

            // Legs with a coefficient near zero are not bound, which prunes the unused legs at
            // multiples of 90 degrees.
            void Leg(string control, string target, string descriptor, double coeff)
            {
                if (Math.Abs(coeff) < 0.001) return;
                _b.Bind(layer, control, target, Make(descriptor, coeff), _firstVirtualId);
            }

            // Shift layers first drop the base's stick bindings, so the rotated legs do not pile
            // onto them.
            if (shift != 0)
            {
                _b.Remove(layer, xNeg);
                _b.Remove(layer, yNeg);
            }
            // Worked example for a 90-degree rotation: theta is -90 degrees, so cos is 0 and sin
            // is -1. X out then takes physical Y at 1, Y out takes physical X inverted, and the
            // two zero legs are dropped. SumRow marks each output as a sum of its legs.
            if (st.RotationDeg != 0)
            {
                // A rotated stick is a rotation matrix: each output axis sums both physical axes.
                var theta = -st.RotationDeg * Math.PI / 180;
                // The angle is negated before cos and sin are taken, so a positive RotationDeg
                // turns the output the opposite way from theta.
                double cos = Math.Cos(theta), sin = Math.Sin(theta);
                Leg(xNeg, outX, axisX, cos); Leg(xNeg, outX, axisY, -sin);
                Leg(yNeg, outY, axisX, sin); Leg(yNeg, outY, axisY, cos);
                _b.SumRow(outX);
                _b.SumRow(outY);
            }
            else
            {
                // Kept so a later half-axis unmap can rebuild the remaining half from the same source.
                var legacyX = Make(axisX, 1);
                var legacyY = Make(axisY, 1);
                // Only unrotated sources are stored. A rotated stick leaves ApplyHalfUnmap to use
                // the base's stored source, or a plain descriptor.
                _stickSources[(shift, xNeg)] = legacyX;
                _stickSources[(shift, yNeg)] = legacyY;
                _b.Bind(layer, xNeg, outX, legacyX, _firstVirtualId);
                _b.Bind(layer, yNeg, outY, legacyY, _firstVirtualId);
            }
        }
        #endregion

        #region Inputs

        /// <summary>
        /// Picks the keyboard, mouse or gamepad table from ClassOf. Only the gamepad path reads
        /// shift-specific tuning.
        /// </summary>
        private ImportInput? ResolveInput(int deviceId, int buttonId, string? description, int shift = 0)
            => ClassOf(deviceId, description) switch
            {
                "keyboard" => KeyboardInput(buttonId),
                "mouse" => MouseInput(buttonId),
                _ => GamepadInput(buttonId, shift),
            };

        /// <summary>
        /// The scan code is turned into a virtual key through DirectInputKeys, and unknown codes
        /// return null. ReadsKeyboard is set only when a key actually resolves.
        /// </summary>
        private ImportInput? KeyboardInput(int scanCode)
        {
            if (!DirectInputKeys.TryGetVirtualKey(scanCode, out var vk)) return null;
            _b.ReadsKeyboard = true;
            return new ImportInput
            {
                Control = "kb:" + vk,
                Label = "Keyboard " + ImportOutput.KeyName(vk),
                Descriptor = "Button " + vk,
                DeviceGuid = ImportBuilder.AllKeyboardsGuid,
                IsKeyboard = true,
            };
        }

        /// <summary>
        /// Both local helpers set ReadsMouse, but only when a known id is resolved.
        /// </summary>
        private ImportInput? MouseInput(int id)
        {
            ImportInput Button(int raw, string label)
            {
                _b.ReadsMouse = true;
                return new ImportInput
                {
                    Control = "ms:" + id, Label = label, Descriptor = "Button " + raw,
                    DeviceGuid = ImportBuilder.AllMiceGuid, IsMouse = true,
                };
            }
            ImportInput Axis(int axis, bool lower, string label)
            {
                _b.ReadsMouse = true;
                return new ImportInput
                {
                    Control = "ms:" + id, Label = label, Descriptor = "Axis " + axis,
                    DeviceGuid = ImportBuilder.AllMiceGuid, HalfAxis = true, Invert = lower, IsMouse = true, IsAnalog = true,
                };
            }

            // The control keeps the reWASD id, while the descriptor uses PadForge's index, so id 3
            // gives "ms:3" with "Button 1". For axes, the lower half is the inverted one: 64 (Up)
            // is the lower half of Axis 1, and 171 (Wheel Up) is the upper half of Axis 2. Ids 143
            // and 144 repeat 66 and 67.
            return id switch
            {
                1 => Button(0, "Mouse Left"),
                2 => Button(2, "Mouse Right"),
                3 => Button(1, "Mouse Middle"),
                4 => Button(3, "Mouse X1"),
                5 => Button(4, "Mouse X2"),
                64 => Axis(1, true, "Mouse Up"),
                65 => Axis(1, false, "Mouse Down"),
                66 or 143 => Axis(0, true, "Mouse Left"),
                67 or 144 => Axis(0, false, "Mouse Right"),
                171 => Axis(2, false, "Wheel Up"),
                172 => Axis(2, true, "Wheel Down"),
                _ => null,
            };
        }

        /// <summary>
        /// Lookup order is the shift's own entry, then the base's (only for a non-zero shift), then
        /// fresh defaults. The defaults are not stored, so repeated misses each get a new object.
        /// </summary>
        private StickTuning TuningOf(int shift, string stick)
        {
            if (_tuning.TryGetValue((shift, stick), out var t)) return t;
            if (shift != 0 && _tuning.TryGetValue((0, stick), out t)) return t;
            return new StickTuning();
        }

        /// <summary>A reWASD gamepad input id as a PadForge input; null when PadForge has no counterpart.</summary>
        private ImportInput? GamepadInput(int id, int shift = 0)
        {
            // Local builders for each kind of gamepad input. All of them read tuning for the shift
            // passed in.
            ImportInput Btn(string descriptor, string label)
                => new ImportInput { Control = "gp:" + id, Label = label, Descriptor = descriptor };

            // A rotated stick is read as a ring sector instead of a half axis, so the rotation is
            // applied by moving the sector's center. DeadZone 1 leaves the zone limits to the
            // band.
            ImportInput Directional(string stick, string axis, bool lower, double bearing, double reach, int zone, bool banded, string label)
            {
                var t = TuningOf(shift, stick);
                var ring = "Gamepad " + (stick == "left" ? "Left" : "Right") + "StickRing";
                ImportInput input;
                if (t.RotationDeg != 0)
                    input = Ring(ring, 0, label);
                else
                    input = new ImportInput
                    {
                        Control = "gp:" + id, Label = label, Descriptor = axis,
                        HalfAxis = true, Invert = lower, IsAnalog = true,
                    };
                input.DeadZone = 1;
                // The bearing is moved back by the rotation and wrapped into 0-360. For example,
                // bearing 0 with rotation 30 gives ((-30 % 360) + 360) % 360 = 330, and bearing 90
                // gives 60.
                var center = Math.Round(((bearing - t.RotationDeg) % 360 + 360) % 360, 2);
                // A negative reach becomes 0, and both values are rounded to two decimals before
                // they are written into the band text.
                input.Band = ZoneSector(t, ring, center, Math.Round(Math.Max(reach, 0), 2), zone, banded);
                return input;
            }

            // Bearings follow the half-axis sign: up (lower Y) is 90, down 270, left (lower X)
            // 180, and right 0. Cardinal directions use zone 0 without a band, so they fire from
            // the low edge outward.
            ImportInput Dir(string axis, bool lower, string stick, string label)
            {
                var vertical = axis.EndsWith("Y", StringComparison.Ordinal);
                double bearing = vertical ? (lower ? 90 : 270) : (lower ? 180 : 0);
                return Directional(stick, axis, lower, bearing, CardinalReach(TuningOf(shift, stick), vertical), 0, false, label);
            }

            // For square edges (y equal to x at both this zone and the next), the input is a plain
            // ring magnitude from the edge up to the next edge. Otherwise a full circle sector
            // (center 0, half-width 180) carries the separate x and y edges.
            ImportInput RingZone(string stick, int zone, string label)
            {
                var t = TuningOf(shift, stick);
                var ring = "Gamepad " + (stick == "left" ? "Left" : "Right") + "StickRing";
                var (x, y) = t.Edge(zone);
                var (nextX, nextY) = zone >= 2 ? (0, 0) : t.Edge(zone + 1);
                // With default tuning, zone 0 gives a ring read from 30 up to 66. For zone 2 the
                // next edge is (0, 0), so only y == x decides.
                if (y == x && nextY == nextX)
                    return Ring(ring, x, label).Below(nextX);
                var input = Ring(ring, 1, label);
                input.Band = ZoneSector(t, ring, 0, 180, zone, zone < 2);
                return input;
            }

            ImportInput Trig(string descriptor, int zone, string label)
                => new ImportInput { Control = "gp:" + id, Label = label, Descriptor = descriptor, DeadZone = zone, IsAnalog = true };

            ImportInput Ring(string descriptor, int zone, string label)
                => new ImportInput { Control = "gp:" + id, Label = label, Descriptor = descriptor, DeadZone = zone, IsAnalog = true };

            // Ids 109-120 and 121-132 each hold twelve entries: index / 4 is the band (low,
            // medium, high), and index % 4 is the direction (Up, Down, Left, Right). For example,
            // id 114 is index 5: medium band, Down, on the Y axis upper half, at bearing 270.
            ImportInput ZoneDir(int index, string stick)
            {
                var band = index / 4;
                var direction = index % 4;
                var side = stick == "left" ? "Left" : "Right";
                var t = TuningOf(shift, stick);
                var vertical = direction <= 1;
                var lower = direction == 0 || direction == 2;
                double bearing = vertical ? (lower ? 90 : 270) : (lower ? 180 : 0);
                var zoneName = band switch { 0 => "low", 1 => "medium", _ => "high" };
                var directionName = direction switch { 0 => "Up", 1 => "Down", 2 => "Left", _ => "Right" };
                return Directional(stick, "Gamepad " + side + "Stick" + (vertical ? "Y" : "X"), lower, bearing,
                    CardinalReach(t, vertical), band, true, side + " stick " + zoneName + " zone " + directionName);
            }

            // A diagonal sits between the two cardinal reaches. If both reaches are 60 degrees,
            // offset = (90 - 60 + 60) / 2 = 45 and halfWidth = (60 + 60 - 90) / 2 = 15, so
            // Up-Right covers 30 to 60 degrees.
            ImportInput Diagonal(double bearing, string stick, string label)
            {
                var side = stick == "left" ? "Left" : "Right";
                var t = TuningOf(shift, stick);
                var reachX = Reach(t.RangeX);
                var reachY = Reach(t.RangeY);
                var offset = (90 - reachY + reachX) / 2;
                var halfWidth = (reachX + reachY - 90) / 2;
                var center = bearing switch
                {
                    45d => offset,
                    135d => 180 - offset,
                    225d => 180 + offset,
                    _ => 360 - offset,
                };
                // Bearings strictly between 0 and 180 (the two upward diagonals) read the lower,
                // inverted half of the Y axis.
                return Directional(stick, "Gamepad " + side + "StickY", bearing > 0 && bearing < 180, center, halfWidth, 0, false, label);
            }

            ImportInput Half(string descriptor, bool lower, string label)
                => new ImportInput { Control = "gp:" + id, Label = label, Descriptor = descriptor, HalfAxis = true, Invert = lower, IsAnalog = true };

            // Marks that a gyro roll or yaw axis was read as a direction, for the summary line in
            // ReportLeftovers.
            ImportInput Look(ImportInput input)
            {
                _gyroAxesRead = true;
                return input;
            }

            // A touchpad diagonal is the vertical D-pad button gated by the horizontal one, and it
            // flags a summary line for ReportLeftovers.
            ImportInput TouchDiagonal(int pad, string vertical, string horizontal, string label)
            {
                _touchDiagonalRead = true;
                var input = Btn("Touchpad " + pad + " DPad" + vertical, label);
                input.Gate = "Touchpad " + pad + " DPad" + horizontal;
                return input;
            }

            // Tilt and trigger tuning are resolved once, before the switch, for the shift passed
            // in.
            var tilt = GyroTilt(shift);
            var lt = TuningOf(shift, "trigger:left");
            var rt = TuningOf(shift, "trigger:right");

            // Several ids share a target: 12 and 13 are both Share, 14/29 and 15/30 are upper
            // paddles, and 16/31 and 17/32 reuse Paddle4 and Paddle3. Trigger zones 52-54 and
            // 56-58 start at their zone's edge and stop below the next one; with default tuning,
            // 52 fires from 30 below 66. Ids 72 and 73 exist only without tilt, and otherwise fall
            // to null.
            return id switch
            {
                1 => Btn("Gamepad ButtonA", "A"),
                2 => Btn("Gamepad ButtonB", "B"),
                3 => Btn("Gamepad ButtonX", "X"),
                4 => Btn("Gamepad ButtonY", "Y"),
                5 => Btn("Gamepad LeftShoulder", "LB"),
                6 => Btn("Gamepad RightShoulder", "RB"),
                7 => Btn("Gamepad ButtonBack", "Back"),
                8 => Btn("Gamepad ButtonStart", "Start"),
                9 => Btn("Gamepad LeftStick", "Left stick click"),
                10 => Btn("Gamepad RightStick", "Right stick click"),
                11 => Btn("Gamepad ButtonGuide", "Guide"),
                12 or 13 => Btn("Button 11", "Share"),
                14 or 29 => Btn("Gamepad Paddle2", "Left upper paddle"),
                15 or 30 => Btn("Gamepad Paddle1", "Right upper paddle"),
                16 => Btn("Gamepad Paddle4", "Left function button"),
                17 => Btn("Gamepad Paddle3", "Right function button"),
                31 => Btn("Gamepad Paddle4", "Left lower paddle"),
                32 => Btn("Gamepad Paddle3", "Right lower paddle"),
                33 => Btn("Gamepad DPadUp", "D-pad Up"),
                34 => Btn("Gamepad DPadDown", "D-pad Down"),
                35 => Btn("Gamepad DPadLeft", "D-pad Left"),
                36 => Btn("Gamepad DPadRight", "D-pad Right"),
                37 => RingZone("left", 0, "Left stick low zone"),
                38 => RingZone("left", 1, "Left stick medium zone"),
                39 => RingZone("left", 2, "Left stick high zone"),
                40 => Dir("Gamepad LeftStickY", true, "left", "Left stick Up"),
                41 => Dir("Gamepad LeftStickY", false, "left", "Left stick Down"),
                42 => Dir("Gamepad LeftStickX", true, "left", "Left stick Left"),
                43 => Dir("Gamepad LeftStickX", false, "left", "Left stick Right"),
                44 => RingZone("right", 0, "Right stick low zone"),
                45 => RingZone("right", 1, "Right stick medium zone"),
                46 => RingZone("right", 2, "Right stick high zone"),
                47 => Dir("Gamepad RightStickY", true, "right", "Right stick Up"),
                48 => Dir("Gamepad RightStickY", false, "right", "Right stick Down"),
                49 => Dir("Gamepad RightStickX", true, "right", "Right stick Left"),
                50 => Dir("Gamepad RightStickX", false, "right", "Right stick Right"),
                51 => Trig("Gamepad LeftTrigger", TriggerPressPercent, "Left trigger"),
                52 => Trig("Gamepad LeftTrigger", lt.Low, "Left trigger low zone").Below(lt.Med),
                53 => Trig("Gamepad LeftTrigger", lt.Med, "Left trigger medium zone").Below(lt.High),
                54 => Trig("Gamepad LeftTrigger", lt.High, "Left trigger high zone"),
                55 => Trig("Gamepad RightTrigger", TriggerPressPercent, "Right trigger"),
                56 => Trig("Gamepad RightTrigger", rt.Low, "Right trigger low zone").Below(rt.Med),
                57 => Trig("Gamepad RightTrigger", rt.Med, "Right trigger medium zone").Below(rt.High),
                58 => Trig("Gamepad RightTrigger", rt.High, "Right trigger high zone"),
                68 => tilt ? Half("Gyro Lean Y", false, "Tilt Up") : Half("Gyro Pitch", false, "Gyro Up"),
                69 => tilt ? Half("Gyro Lean Y", true, "Tilt Down") : Half("Gyro Pitch", true, "Gyro Down"),
                70 => tilt ? Half("Gyro Lean X", true, "Tilt Left") : Look(Half("Gyro Roll", true, "Gyro Left")),
                71 => tilt ? Half("Gyro Lean X", false, "Tilt Right") : Look(Half("Gyro Roll", false, "Gyro Right")),
                72 when !tilt => Look(Half("Gyro Yaw", false, "Gyro Lean Left")),
                73 when !tilt => Look(Half("Gyro Yaw", true, "Gyro Lean Right")),
                91 => Btn("Touchpad 0 DPadUp", "Left touchpad Up"),
                92 => Btn("Touchpad 0 DPadDown", "Left touchpad Down"),
                93 => Btn("Touchpad 0 DPadLeft", "Left touchpad Left"),
                94 => Btn("Touchpad 0 DPadRight", "Left touchpad Right"),
                95 => TouchDiagonal(0, "Up", "Left", "Left touchpad Up-Left"),
                96 => TouchDiagonal(0, "Up", "Right", "Left touchpad Up-Right"),
                97 => TouchDiagonal(0, "Down", "Left", "Left touchpad Down-Left"),
                98 => TouchDiagonal(0, "Down", "Right", "Left touchpad Down-Right"),
                99 => Btn("Touchpad 0 Click", "Left touchpad click"),
                100 => Btn("Touchpad 1 DPadUp", "Right touchpad Up"),
                101 => Btn("Touchpad 1 DPadDown", "Right touchpad Down"),
                102 => Btn("Touchpad 1 DPadLeft", "Right touchpad Left"),
                103 => Btn("Touchpad 1 DPadRight", "Right touchpad Right"),
                104 => TouchDiagonal(1, "Up", "Left", "Right touchpad Up-Left"),
                105 => TouchDiagonal(1, "Up", "Right", "Right touchpad Up-Right"),
                106 => TouchDiagonal(1, "Down", "Left", "Right touchpad Down-Left"),
                107 => TouchDiagonal(1, "Down", "Right", "Right touchpad Down-Right"),
                108 => Btn("Touchpad 1 Click", "Right touchpad click"),
                >= 109 and <= 120 => ZoneDir(id - 109, "left"),
                >= 121 and <= 132 => ZoneDir(id - 121, "right"),
                163 => Btn("Touchpad 0 Tap", "Left touchpad tap"),
                175 => Diagonal(135, "left", "Left stick Up-Left"),
                176 => Diagonal(45, "left", "Left stick Up-Right"),
                177 => Diagonal(225, "left", "Left stick Down-Left"),
                178 => Diagonal(315, "left", "Left stick Down-Right"),
                179 => Diagonal(135, "right", "Right stick Up-Left"),
                180 => Diagonal(45, "right", "Right stick Up-Right"),
                181 => Diagonal(225, "right", "Right stick Down-Left"),
                182 => Diagonal(315, "right", "Right stick Down-Right"),
                _ => null,
            };
        }

        /// <summary>
        /// For callers that need only the name of the failing input, not the reason.
        /// </summary>
        private List<ImportInput>? InputsOf(JsonElement set, int shift, out string? unknown)
            => InputsOf(set, shift, out unknown, out _);

        /// <summary>A mask's input set; null, with the input's name and the reason, when one of them
        /// has no PadForge counterpart.</summary>
        private List<ImportInput>? InputsOf(JsonElement set, int shift, out string? unknown, out string reason)
        {
            // The reason starts as the generic unknown-input key. Only gamepad inputs refine it,
            // through GamepadSkipReason.
            unknown = null;
            reason = "Import_Tr_UnknownInput";
            var inputs = new List<ImportInput>();
            foreach (var item in set.EnumerateArray())
            {
                var description = Str(item, "description");
                var deviceId = Int(item, "deviceId");
                var buttonId = Int(item, "buttonId");
                var input = ResolveInput(deviceId, buttonId, description, shift);
                // The first unresolved input ends the walk. Inputs already resolved are discarded,
                // so a mask either maps as a whole or not at all.
                if (input == null)
                {
                    // The failing input is named by its description, or by its button id as
                    // invariant text.
                    unknown = description ?? buttonId.ToString(CultureInfo.InvariantCulture);
                    if (ClassOf(deviceId, description) == "gamepad") reason = GamepadSkipReason(buttonId, shift);
                    return null;
                }
                inputs.Add(input);
            }
            // An empty set gives an empty list, which callers treat as nothing to map.
            return inputs;
        }

        /// <summary>
        /// Maps known ranges with no PadForge input to more specific report reasons. For example,
        /// 220 names the third stick, and 150 or 75 a gyro zone. 72 and 73 under tilt name tilt
        /// lean.
        /// </summary>
        private string GamepadSkipReason(int id, int shift) => id switch
        {
            >= 213 and <= 235 => "Import_Tr_ThirdStick",
            (>= 145 and <= 162) or (>= 74 and <= 76) => "Import_Tr_GyroZone",
            72 or 73 when GyroTilt(shift) => "Import_Tr_TiltLean",
            _ => "Import_Tr_UnknownInput",
        };

        /// <summary>
        /// True when any item in the set has an "extended" property, which is reported as a setting
        /// not carried over.
        /// </summary>
        private static bool SetHasExtended(JsonElement set)
            => set.ValueKind == JsonValueKind.Array && set.EnumerateArray().Any(i => Has(i, "extended", out _));

        /// <summary>
        /// Sorted by ordinal, so the key does not depend on input order: ["gp:2", "gp:1"] gives
        /// "gp:1+gp:2". _engagedBy, the unheritable removals and the macros all compare these keys.
        /// </summary>
        private static string ControlOf(IReadOnlyList<ImportInput> inputs)
            => string.Join("+", inputs.Select(i => i.Control).OrderBy(c => c, StringComparer.Ordinal));

        /// <summary>
        /// Keeps the file's order for display, unlike ControlOf.
        /// </summary>
        private static string LabelOf(IReadOnlyList<ImportInput> inputs)
            => string.Join(" + ", inputs.Select(i => i.Label));

        #endregion

        #region Mappings and macros

        /// <summary>
        /// Handles direct hardware-to-output mappings before mask-bound macro mappings are converted.
        /// </summary>
        private void ReadHardwareMappings()
        {
            // Unmaps of a stick's half axes are collected per axis and settled at the end.
            var halves = new Dictionary<(int shift, string stick, string axis), (bool neg, bool pos)>();

            // Only mappings that have both a hardware condition and a hardware target are read
            // here. Mask-conditioned mappings are left to ReadMaskMappings.
            foreach (var mapping in Arr(_root, "mappings"))
            {
                if (!Has(mapping, "condition", out var cond) || !Has(cond, "hardware", out var hw)
                    || !Has(mapping, "hardware", out var to)) continue;
                var shift = ShiftIdOf(cond);
                // Shift -1 marks an unused radial shift, so its remaps are dropped.
                if (shift < 0) continue; // an unused shift
                var layer = LayerOf(shift);
                var deviceId = Int(hw, "deviceId");
                var desc = Str(hw, "description");
                var cls = ClassOf(deviceId, desc);
                var unmap = Flag(to, "unmap");

                // Keyboard and mouse sources: unmaps become blocks, stick entries become axis
                // remaps, and buttons remap within their own class.
                if (cls != "gamepad")
                {
                    if (unmap)
                    {
                        // An unmapped mouse stick (movement) cannot be blocked here and is only
                        // counted for the report.
                        if (Has(hw, "stick", out _)) _mouseMoves++;
                        else
                        {
                            if (cls == "keyboard") _keyboardUnmaps++; else _mouseUnmaps++;
                            // A button unmap is counted even when its input fails to resolve. Only
                            // a resolved input gets a block binding in the layer.
                            var input = Has(hw, "buttonId", out _) ? ResolveInput(deviceId, Int(hw, "buttonId"), desc, shift) : null;
                            if (input is not null) _b.Block(input, "Block " + input.Label, layer);
                        }
                    }
                    else if (Has(hw, "stick", out _))
                        LowerStickHardware(hw, to, false, shift);
                    else
                    {
                        // The output class follows the source class: a keyboard source maps to a
                        // key output and a mouse source to a mouse button, so a key cannot be
                        // remapped to a mouse button here.
                        var input = Has(hw, "buttonId", out _) ? ResolveInput(deviceId, Int(hw, "buttonId"), desc, shift) : null;
                        var output = Has(to, "buttonId", out _)
                            ? (cls == "keyboard" ? KeyOutput(Int(to, "buttonId")) : MouseOutput(Int(to, "buttonId")))
                            : null;
                        // Either side failing to resolve skips the whole remap, named by the
                        // description or else the device class.
                        if (input is null || output is null) { _b.Skipped(nameof(Strings.Import_Tr_UnknownInput), PathOf(shift, desc ?? cls), desc ?? cls, desc ?? cls); continue; }
                        // Counts toward the consume advice given after the loop.
                        _b.Bind(layer, input, output, null, true);
                        _b.Clean(PathOf(shift, input.Label), output.Label, output.Target);
                        if (cls == "keyboard") _keyboardRemaps++; else _mouseRemaps++;
                    }
                    continue;
                }

                // Gamepad sticks, gyro and mouse axes go to LowerStickHardware with the unmap
                // flag.
                if (Has(hw, "stick", out _)) LowerStickHardware(hw, to, unmap, shift);
                else if (Has(hw, "trigger", out _))
                {
                    // The pass-through trigger binding is always removed first. An unmap leaves
                    // nothing bound, and a remap binds the same physical trigger descriptor to the
                    // target side's axis.
                    var side = Str(hw, "trigger");
                    var control = side == "left" ? "gp:51" : "gp:55";
                    var virtualTrigger = side == "left" ? "Left trigger" : "Right trigger";
                    _b.Remove(layer, control);
                    if (!unmap && Has(to, "trigger", out _))
                    {
                        var axis = Str(to, "trigger") == "left" ? "LeftTrigger" : "RightTrigger";
                        _b.Bind(layer, control, axis,
                            new MappingSource { Descriptor = side == "left" ? "Gamepad LeftTrigger" : "Gamepad RightTrigger" }, _firstVirtualId);
                    }
                    _b.Clean(PathOf(shift, virtualTrigger), unmap ? "Unmapped" : Str(to, "trigger") ?? "");
                }
                else
                {
                    // Plain buttons are remapped one-to-one, while stick directions are only noted
                    // here and settled after the loop.
                    var buttonId = Int(hw, "buttonId");
                    // Stick directions (40-43 left, 47-50 right: up, down, left, right) are half axes.
                    if (buttonId is (>= 40 and <= 43) or (>= 47 and <= 50))
                    {
                        var stick = buttonId <= 43 ? "left" : "right";
                        // The offset within each group orders the directions Up, Down, Left,
                        // Right. For example, 49 gives offset 2, which is the lower (negative)
                        // half of the right stick's x axis.
                        var direction = buttonId <= 43 ? buttonId - 40 : buttonId - 47;
                        var axis = direction <= 1 ? "y" : "x";
                        var negative = direction == 0 || direction == 2;
                        var key = (shift, stick, axis);
                        // A missing key leaves seen at (false, false), so the first half recorded
                        // keeps the other half unset.
                        halves.TryGetValue(key, out var seen);
                        halves[key] = negative ? (true, seen.pos) : (seen.neg, true);
                        continue;
                    }

                    // Uses the shift's tuning; ids with no counterpart are skipped with a specific
                    // reason when GamepadSkipReason knows one.
                    var input = GamepadInput(buttonId, shift);
                    if (input is null)
                    {
                        _b.Skipped(GamepadSkipReason(buttonId, shift), PathOf(shift, desc ?? buttonId.ToString(CultureInfo.InvariantCulture)), desc ?? "", desc ?? buttonId.ToString(CultureInfo.InvariantCulture));
                        continue;
                    }
                    // The layer's existing binding for this control, usually pass-through, is
                    // dropped before the unmap or remap takes its place.
                    _b.Remove(layer, input.Control);
                    if (unmap) _b.Clean(PathOf(shift, input.Label), "Unmapped");
                    else
                    {
                        // Only a target with a buttonId is looked up, and the output goes to the
                        // first virtual pad.
                        var output = Has(to, "buttonId", out _) ? PadOutput(Int(to, "buttonId"), _firstVirtualId, out var missing) : null;
                        if (output is null) _b.Skipped(nameof(Strings.Import_Tr_NoSuchPadButton), PathOf(shift, input.Label), Str(to, "description") ?? "", Str(to, "description") ?? "");
                        else { _b.Bind(layer, input, output); _b.Clean(PathOf(shift, input.Label), output.Label, output.Target); }
                    }
                }
            }

            // Settled after the loop, so an axis whose two halves were unmapped by separate
            // mappings is seen with both flags set and removed whole.
            foreach (var ((shift, stick, axis), (neg, pos)) in halves)
                ApplyHalfUnmap(shift, stick, axis, neg, pos);

            // An unmap or remap of a key or button needs the original consumed, which PadForge does per
            // class of device.
            if (_keyboardUnmaps + _keyboardRemaps > 0)
            {
                // Remapping a key or button also needs the original consumed. That advice is per
                // device class, so it names the merged all-keyboards or all-mice device.
                _b.AdviseConsume(ImportBuilder.AllKeyboardsGuid);
                _b.Partial(nameof(Strings.Import_Tr_ConsumeKeys), "Keyboard",
                    HardwareCount(_keyboardUnmaps, _keyboardRemaps), "", Strings.Instance.Devices_AllKeyboardsMerged);
            }
            if (_mouseUnmaps + _mouseRemaps > 0)
            {
                _b.AdviseConsume(ImportBuilder.AllMiceGuid);
                _b.Partial(nameof(Strings.Import_Tr_ConsumeKeys), "Mouse",
                    HardwareCount(_mouseUnmaps, _mouseRemaps), "", Strings.Instance.Devices_AllMiceMerged);
            }
            if (_mouseMoves > 0)
                _b.Partial(nameof(Strings.Import_Tr_MouseMovement), "Mouse", string.Format(CultureInfo.InvariantCulture, "{0} x Unmap", _mouseMoves));
        }

        /// <summary>
        /// Joins only the non-zero parts: (2, 1) gives "2 x Unmap, 1 x Remap", and (0, 3) gives "3
        /// x Remap".
        /// </summary>
        private static string HardwareCount(int unmaps, int remaps)
        {
            var parts = new List<string>(2);
            if (unmaps > 0) parts.Add(string.Format(CultureInfo.InvariantCulture, "{0} x Unmap", unmaps));
            if (remaps > 0) parts.Add(string.Format(CultureInfo.InvariantCulture, "{0} x Remap", remaps));
            return string.Join(", ", parts);
        }

        /// <summary>Unmapping both halves of one stick axis removes the axis; unmapping one half
        /// rebinds the axis as the other half alone, with its own source and tuning.</summary>
        private void ApplyHalfUnmap(int shift, string stick, string axis, bool lower, bool upper)
        {
            // The stick's full-axis binding is removed in any case. When only one half was
            // unmapped, the other half is rebound on its own.
            var side = stick == "left" ? "Left" : "Right";
            var negative = "gp:stick:" + stick + ":" + axis;
            var layer = LayerOf(shift);
            _b.Remove(layer, negative);
            var unmapped = side + " stick " + axis.ToUpperInvariant();
            if (lower && upper) { _b.Clean(PathOf(shift, unmapped), "Unmapped"); return; }
            // A rotated stick's half is rebuilt from the unrotated source, so the rotation is
            // reported as not carried over.
            if (TuningOf(shift, stick).RotationDeg != 0)
                _b.Partial(nameof(Strings.Import_Tr_ControllerSetting), PathOf(shift, unmapped), extras: "rotation");
            // Uses the shift's stored source, then the base's, then a plain descriptor for the
            // axis. A clone keeps the stored source unchanged.
            var legacy = _stickSources.TryGetValue((shift, negative), out var source) || _stickSources.TryGetValue((0, negative), out source)
                ? source.Clone()
                : new MappingSource { Descriptor = "Gamepad " + side + "Stick" + axis.ToUpperInvariant() };
            // The kept half is the opposite of the one unmapped. Unmapping only the lower (up or
            // left) half binds the upper half uninverted, while unmapping only the upper half
            // binds the lower half inverted.
            legacy.HalfAxis = true;
            legacy.Invert = upper;
            ImportBuilder.SetOutputDirection(legacy, upper);
            _b.Bind(layer, negative, side + "ThumbAxis" + axis.ToUpperInvariant(), legacy, _firstVirtualId);
            _b.Clean(PathOf(shift, unmapped), lower ? "Unmapped up or left" : "Unmapped down or right");
        }

        /// <summary>A stick, gyro or mouse axis mapped to another axis: a virtual stick, the mouse,
        /// or the virtual pad's motion.</summary>
        private void LowerStickHardware(JsonElement from, JsonElement to, bool unmap, int shift)
        {
            // An axis source, named by stick and axis, becomes an axis target: the mouse, a
            // virtual stick, or virtual motion. Other targets are skipped.
            var stick = Str(from, "stick") ?? "";
            var axisName = Str(from, "axis") ?? "x";
            var layer = LayerOf(shift);
            var what = stick + " " + axisName;
            // A mouse-move unmap is only counted. The "additional" stick has no PadForge
            // counterpart and is skipped before anything is removed.
            if (stick == "mouse" && unmap) { _mouseMoves++; return; }
            if (stick == "additional") { _b.Skipped(nameof(Strings.Import_Tr_ThirdStick), PathOf(shift, what), what, what); return; }

            // Same control naming as BindStick, so this replaces the pass-through axis in the
            // layer.
            var control = "gp:stick:" + stick + ":" + axisName;
            _b.Remove(layer, control);
            // An unmap stops here with the axis removed.
            if (unmap) { _b.Clean(PathOf(shift, what), "Unmapped"); return; }

            // Without a target stick the remap is skipped, although the original axis has already
            // been removed.
            if (!Has(to, "stick", out _)) { _b.Skipped(nameof(Strings.Import_Tr_UnknownOutput), PathOf(shift, what), what, what); return; }
            MappingSource source;
            switch (stick)
            {
                // With tilt, the gyro reads as lean on each axis; otherwise x reads as roll and y
                // as pitch. An x axis read as roll also flags the gyro summary line.
                case "gyro":
                {
                    var tilt = GyroTilt(shift);
                    if (!tilt && axisName == "x") _gyroAxesRead = true;
                    source = new MappingSource
                    {
                        Descriptor = tilt ? (axisName == "x" ? "Gyro Lean X" : "Gyro Lean Y")
                            : (axisName == "x" ? "Gyro Roll" : "Gyro Pitch"),
                    };
                    break;
                }
                case "mouse":
                    _b.ReadsMouse = true;
                    source = new MappingSource
                    {
                        Descriptor = axisName == "x" ? "Axis 0" : "Axis 1", DeviceGuid = ImportBuilder.AllMiceGuid,
                    };
                    break;
                default:
                    source = new MappingSource
                    {
                        Descriptor = "Gamepad " + (stick == "left" ? "Left" : "Right") + "Stick" + axisName.ToUpperInvariant(),
                    };
                    break;
            }
            // The target's inverted flag is the starting point, and the gyro rules below flip it.
            source.Invert = Flag(to, "inverted");
            var toStick = Str(to, "stick") ?? "";
            var toAxis = (Str(to, "axis") ?? "x").ToUpperInvariant();
            // Gyro's sign runs opposite to a stick's on its y axis, and on a natural x axis toward a
            // stick or the mouse.
            if (stick == "gyro" && axisName == "y" && toStick is "left" or "right") source.Invert = !source.Invert;
            // For example, gyro x read as roll toward the left stick with inverted false ends up
            // inverted. Gyro x read as lean is left as the file says.
            if (stick == "gyro" && axisName == "x" && source.Descriptor == "Gyro Roll"
                && toStick is "left" or "right" or "mouse") source.Invert = !source.Invert;

            // Mouse output goes to pad 0, with targets "KbmMouseX" or "KbmMouseY".
            if (toStick == "mouse")
            {
                _b.Bind(layer, control, "KbmMouse" + toAxis, source, 0);
            }
            else if (toStick is "left" or "right")
            {
                _b.Bind(layer, control, (toStick == "left" ? "Left" : "Right") + "ThumbAxis" + toAxis, source, _firstVirtualId);
            }
            else if (toStick == "gyro")
            {
                // Motion output exists only on a pad with a motion sensor.
                if (_b.PadTypeOf(_firstVirtualId) is not (VirtualControllerType.DualShock4 or VirtualControllerType.SwitchPro))
                { _b.Skipped(nameof(Strings.Import_Tr_MotionOutput), PathOf(shift, what), toStick); return; }
                // Gyro x drives motion yaw, and any other axis drives motion pitch.
                _b.Bind(layer, control, toAxis == "X" ? "MotionYaw" : "MotionPitch", source, _firstVirtualId);
            }
            else
            {
                _b.Skipped(nameof(Strings.Import_Tr_ThirdStick), PathOf(shift, what), toStick, toStick);
                return;
            }
            _b.Clean(PathOf(shift, what), toStick + " " + toAxis);
        }

        /// <summary>
        /// Returns null for a scan code with no virtual key, and callers report that as an unknown
        /// output.
        /// </summary>
        private static ImportOutput? KeyOutput(int scanCode)
            => DirectInputKeys.TryGetVirtualKey(scanCode, out var vk) ? ImportOutput.Key(vk) : null;
        /// <summary>
        /// Ids 1-5 map to mouse buttons 0-4 in order. This differs from MouseInput, where id 2
        /// reads button 2 and id 3 reads button 1.
        /// </summary>
        private static ImportOutput? MouseOutput(int id) => id switch
        {
            1 => ImportOutput.Mouse(0), 2 => ImportOutput.Mouse(1), 3 => ImportOutput.Mouse(2),
            4 => ImportOutput.Mouse(3), 5 => ImportOutput.Mouse(4), _ => null,
        };
        /// <summary>A reWASD gamepad output id as an output on the given pad; null, with the id as
        /// <paramref name="missing"/>, when PadForge has none.</summary>
        private ImportOutput? PadOutput(int id, int padId, out string? missing)
        {
            // Only the first virtual pad type decides whether id 12 exists: it is Share on a
            // Switch Pro and null elsewhere.
            missing = null;
            // Stick direction ids become half-axis outputs, where true marks the up or left half.
            // For example, 42 is the left half of LeftThumbAxisX.
            var output = id switch
            {
                1 => ImportOutput.Pad("ButtonA"),
                2 => ImportOutput.Pad("ButtonB"),
                3 => ImportOutput.Pad("ButtonX"),
                4 => ImportOutput.Pad("ButtonY"),
                5 => ImportOutput.Pad("LeftShoulder"),
                6 => ImportOutput.Pad("RightShoulder"),
                7 => ImportOutput.Pad("ButtonBack"),
                8 => ImportOutput.Pad("ButtonStart"),
                9 => ImportOutput.Pad("LeftThumbButton"),
                10 => ImportOutput.Pad("RightThumbButton"),
                11 => ImportOutput.Pad("ButtonGuide"),
                12 when DeclaredVirtualType() == "nintendoswitchpro" => ImportOutput.Pad("ButtonShare"),
                33 => ImportOutput.Pad("DPadUp"),
                34 => ImportOutput.Pad("DPadDown"),
                35 => ImportOutput.Pad("DPadLeft"),
                36 => ImportOutput.Pad("DPadRight"),
                40 => ImportOutput.Stick("LeftThumbAxisY", true),
                41 => ImportOutput.Stick("LeftThumbAxisY", false),
                42 => ImportOutput.Stick("LeftThumbAxisX", true),
                43 => ImportOutput.Stick("LeftThumbAxisX", false),
                47 => ImportOutput.Stick("RightThumbAxisY", true),
                48 => ImportOutput.Stick("RightThumbAxisY", false),
                49 => ImportOutput.Stick("RightThumbAxisX", true),
                50 => ImportOutput.Stick("RightThumbAxisX", false),
                51 => ImportOutput.Trigger("LeftTrigger"),
                55 => ImportOutput.Trigger("RightTrigger"),
                99 => ImportOutput.Pad("TouchpadClick"),
                _ => null,
            };
            // The returned output carries the given pad id, so macro steps can target a second
            // pad.
            if (output == null) { missing = id.ToString(CultureInfo.InvariantCulture); return null; }
            output.PadId = padId;
            return output;
        }
        /// <summary>Turns a mapping's macro list into steps; what has no PadForge counterpart is
        /// reported and left out.</summary>
        private List<Step> ParseSteps(JsonElement mapping, int shift, string path, IReadOnlyList<ImportInput> inputs, out bool notes)
        {
            // Each macro entry is read by its first known key in a fixed order: keyboard, mouse,
            // gamepad, pause, break, rumble, command. Unknown entries are skipped under their
            // first property name. A pause becomes a delay of at least 1 ms, and 100 ms when no
            // value is given. notes is set whenever a step added a Partial or command report line.
            notes = false;
            var steps = new List<Step>();
            foreach (var step in Arr(mapping, "macros"))
            {
                JsonElement part;
                // The action ("down", "up" and so on) and the pulsation flag are kept for the
                // lowering step to interpret.
                if (Has(step, "keyboard", out part))
                {
                    var output = KeyOutput(Int(part, "buttonId"));
                    if (output == null) { var d = Str(part, "description") ?? Int(part, "buttonId").ToString(CultureInfo.InvariantCulture); _b.Skipped(nameof(Strings.Import_Tr_UnknownOutput), path, d, d); continue; }
                    steps.Add(new Step { Output = output, Action = Str(part, "action"), Pulse = Flag(part, "pulsation") });
                }
                else if (Has(step, "mouse", out part))
                {
                    // A mouse step is a button, a move direction or a wheel direction. Directions
                    // "left" and "up" are the negative ones.
                    ImportOutput? output = null;
                    if (Has(part, "buttonId", out _)) output = MouseOutput(Int(part, "buttonId"));
                    else if (Has(part, "direction", out _))
                    {
                        // Any direction that is not "left" or "right" is taken as vertical, so an
                        // unknown direction string still produces a move.
                        var d = Str(part, "direction");
                        bool horizontal = d is "left" or "right", negative = d is "left" or "up";
                        output = ImportOutput.MouseMove(horizontal, negative);
                        // A move's speed or flick setting has no PadForge equivalent.
                        if (Has(part, "value", out _) || Flag(part, "flick")) { _b.Partial(nameof(Strings.Import_Tr_MoveSpeed), path, output.Label, output.Target); notes = true; }
                    }
                    else if (Has(part, "wheel", out _))
                    {
                        var w = Str(part, "wheel");
                        // The wheel is horizontal for "left" or "right", and negative for "left"
                        // or "up".
                        output = ImportOutput.MouseWheel(w is "left" or "right", w is "left" or "up");
                    }
                    if (output == null) { _b.Skipped(nameof(Strings.Import_Tr_UnknownOutput), path, "Mouse", "Mouse"); continue; }
                    steps.Add(new Step { Output = output, Action = Str(part, "action") });
                }
                else if (Has(step, "gamepad", out part))
                {
                    // The step's own "id" picks the target pad, so a macro can press a second
                    // virtual pad. Without an id it uses the first.
                    var buttonId = Int(part, "buttonId");
                    ImportOutput? output = PadOutput(buttonId, Int(part, "id", _firstVirtualId), out var missing);
                    if (output == null) { var d = Str(part, "description") ?? buttonId.ToString(CultureInfo.InvariantCulture); _b.Skipped(nameof(Strings.Import_Tr_NoSuchPadButton), path, d, d); continue; }
                    // Only stick outputs take a value, scaled against short.MaxValue: 16384 gives
                    // about 0.5. Values of zero or less, or full scale, leave the scale alone.
                    if (Has(part, "value", out _) && output.Kind is ImportOutputKind.StickX or ImportOutputKind.StickY)
                    {
                        var v = Int(part, "value", short.MaxValue);
                        if (v > 0 && v < short.MaxValue) output.Scale = v / (double)short.MaxValue;
                        // Relative only when "absolute" is explicitly false; a missing flag means
                        // absolute.
                        output.Relative = Has(part, "absolute", out var abs) && abs.ValueKind == JsonValueKind.False;
                    }
                    if (Flag(part, "compensation")) { _b.Partial(nameof(Strings.Import_Tr_ControllerSetting), path, output.Label, output.Target, "compensation"); notes = true; }
                    steps.Add(new Step { Output = output, Action = Str(part, "action"), Pulse = Flag(part, "pulsation") });
                }
                else if (Has(step, "pause", out part))
                    steps.Add(new Step { Kind = StepKind.Raw, Raw = new ActionData { Type = MacroActionType.Delay, DurationMs = Math.Max(1, Int(part, "value", 100)) } });
                else if (Has(step, "break", out part))
                    steps.Add(new Step { Kind = StepKind.Raw, Raw = new ActionData { Type = MacroActionType.ComboBreak } });
                else if (Has(step, "rumble", out part))
                {
                    // Each amplitude group present adds its own action, so a rumble step adds
                    // zero, one or two actions.
                    foreach (var raw in RumbleActions(part))
                        steps.Add(new Step { Kind = StepKind.Raw, Raw = raw });
                    if (Flag(part, "macro")) { _b.Partial(nameof(Strings.Import_Tr_ControllerSetting), path, "Rumble", extras: "macro"); notes = true; }
                }
                else if (Has(step, "command", out part))
                {
                    // Cleared before the call, so notes picks up only lines this command writes.
                    _noted = false;
                    var action = CommandAction(Int(part, "id"), shift, path, inputs);
                    notes |= _noted;
                    if (action != null)
                        steps.Add(new Step { Kind = StepKind.Raw, Raw = action, Label = CommandName(Int(part, "id")) });
                }
                else { var d = Names(step).FirstOrDefault() ?? ""; _b.Skipped(nameof(Strings.Import_Tr_UnknownOutput), path, d, d); }
            }
            return steps;
        }

        /// <summary>A rumble amplitude pair becomes one timed level per motor pair, held for the
        /// step's duration. Amplitudes are 0-100.</summary>
        private static IEnumerable<ActionData> RumbleActions(JsonElement r)
        {
            // Duration defaults to 100 ms with a minimum of 1. No amplitude means no actions.
            // Motor and trigger strengths are each clamped to 0-100, with missing values as 0.
            var duration = Math.Max(1, Int(r, "duration", 100));
            if (!Has(r, "amplitude", out var amp)) yield break;
            if (Has(amp, "motor", out var m))
                yield return new ActionData
                {
                    Type = MacroActionType.Rumble,
                    RumbleHoldMode = MacroRumbleHoldMode.Reactive,
                    RumbleStrengthLeft = Math.Clamp(Int(m, "left"), 0, 100),
                    RumbleStrengthRight = Math.Clamp(Int(m, "right"), 0, 100),
                    RumbleHoldMs = duration,
                    RumbleFadeMs = 0,
                };
            if (Has(amp, "trigger", out var tr))
                yield return new ActionData
                {
                    Type = MacroActionType.RumbleTrigger,
                    RumbleHoldMode = MacroRumbleHoldMode.Reactive,
                    RumbleStrengthLeft = Math.Clamp(Int(tr, "left"), 0, 100),
                    RumbleStrengthRight = Math.Clamp(Int(tr, "right"), 0, 100),
                    RumbleHoldMs = duration,
                    RumbleFadeMs = 0,
                };
        }

        /// <summary>
        /// An empty string when the command is unknown or has neither a description nor a name.
        /// </summary>
        private string CommandName(int id)
            => _commands.TryGetValue(id, out var c) ? Str(c, "description") ?? Str(c, "name") ?? "" : "";

        /// <summary>The action for a reWASD command; null, with a report line where one is due, when
        /// PadForge has no counterpart.</summary>
        private ActionData? CommandAction(int id, int shift, string path, IReadOnlyList<ImportInput> inputs)
        {
            // Each command type maps to one action, a shell run, or null. Null cases write their
            // own report line and set _noted.
            ActionData Gyro(MacroSetGyroEngagedMode mode) => new() { Type = MacroActionType.SetGyroEngaged, SetGyroEngagedMode = mode };
            ActionData Shortcut(SwitchProfileMode mode) => new() { Type = MacroActionType.ProfileShortcut, ProfileShortcutMode = mode };

            // An id missing from the commands table is reported as unknown.
            if (!_commands.TryGetValue(id, out var cmd))
            { _b.Skipped(nameof(Strings.Import_Tr_UnknownCommand), path, id.ToString(CultureInfo.InvariantCulture), id.ToString(CultureInfo.InvariantCulture)); _noted = true; return null; }

            // The display name falls back to the numeric type when the command has neither a
            // description nor a name.
            var type = Int(cmd, "type");
            var name = Str(cmd, "description") ?? Str(cmd, "name") ?? type.ToString(CultureInfo.InvariantCulture);
            switch (type)
            {
                case 1: return Shortcut(SwitchProfileMode.ToggleVCsDisabled);
                case 2: return new() { Type = MacroActionType.DisconnectController, DisconnectTarget = MacroDisconnectTarget.SlotDevices };
                case 3: return Shortcut(SwitchProfileMode.ToggleWindow);
                case 4: case 6: return Gyro(MacroSetGyroEngagedMode.Toggle);
                case 5: case 18: return new() { Type = MacroActionType.GyroRecenter };
                case 7: return _b.Run(name, "shutdown.exe", "/l");
                case 8: return _b.Run(name, "shutdown.exe", "/s /t 0");
                case 9: return _b.Run(name, "powershell.exe", "-NoProfile -WindowStyle Hidden -Command \"Add-Type -AssemblyName System.Windows.Forms; [System.Windows.Forms.Application]::SetSuspendState('Suspend', $false, $false)\"");
                case 11: return KeyPress(0x5B, 0x2C); // Win+PrintScreen
                case 12: return KeyPress(0xA4, 0x73); // Alt+F4
                case 13: return _b.Run(name, "shutdown.exe", "/h");
                case 15: return Gyro(MacroSetGyroEngagedMode.On);
                case 16: return Gyro(MacroSetGyroEngagedMode.Off);
                case 17: return _b.Run(name, "shutdown.exe", "/r /t 0");
                // Types 101-110 and 120 are crosshairs. Types 101-108 toggle overlays 1-8 (103
                // gives overlay 3), 120 toggles overlay 0, and 109 and 110 are skipped.
                case >= 101 and <= 110:
                case 120:
                    if (type != 120 && type - 100 > 8) { _b.Skipped(nameof(Strings.Import_Tr_NinthCrosshair), path, name); _noted = true; return null; }
                    _b.Partial(nameof(Strings.Import_Tr_Crosshair), path, name, nameof(MacroActionType.ToggleScreenOverlay));
                    _noted = true;
                    return new() { Type = MacroActionType.ToggleScreenOverlay, ScreenOverlayNumber = type == 120 ? 0 : type - 100 };
                // Radial menu commands: the radial itself is built from the file's circles; a command
                // in a radial layer only tells which stick opens it.
                case >= 130 and <= 137:
                    // These commands add no action. In a radialMenu shift, types 134-137 record
                    // the first input's stick as the menu host, and all types mark the command as
                    // noted.
                    if (inputs.Count > 0 && _shiftType.TryGetValue(shift, out var host) && host == "radialMenu")
                    {
                        if (type is >= 134 and <= 137) NoteRadialHost(shift, inputs[0]);
                        _noted = true;
                    }
                    return null;
                // Run a program.
                case >= 1000 and <= 1999:
                {
                    // The program path comes from params "path", then the first non-blank param
                    // value, then the command's name. A missing params object reads as no values
                    // at all.
                    Has(cmd, "params", out var ps);
                    var first = Names(ps).Select(n => Str(ps, n)).FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
                    var file = Str(ps, "path") ?? first ?? Str(cmd, "name") ?? name;
                    var args = Str(ps, "args") ?? Str(ps, "arguments") ?? "";
                    var workDir = Str(ps, "workdir") ?? Str(ps, "working_directory") ?? "";
                    // The file path is used both as the run's name and as its program.
                    return _b.Run(file, file, args, workDir, false);
                }
                default:
                    _b.Skipped(nameof(Strings.Import_Tr_UnknownCommand), path, name, name);
                    _noted = true;
                    return null;
            }
        }

        /// <summary>
        /// Each byte becomes its VirtualKey enum name in braces, so two keys give a key string like
        /// "{A}{B}".
        /// </summary>
        private static ActionData KeyPress(params byte[] vks)
            => new()
            {
                Type = MacroActionType.KeyPress,
                KeyString = string.Concat(vks.Select(v => "{" + ((VirtualKey)v).ToString() + "}")),
            };

        /// <summary>Records the stick a radial layer's menu opens on. A left stick replaces the
        /// default right one; a button opener is ignored.</summary>
        private void NoteRadialHost(int shift, ImportInput input)
        {
            // Either axis of a stick names that whole stick. Any other descriptor, such as a
            // button, leaves the host as it was.
            var host = input.Descriptor switch
            {
                "Gamepad LeftStickX" or "Gamepad LeftStickY" => "Gamepad LeftStick",
                "Gamepad RightStickX" or "Gamepad RightStickY" => "Gamepad RightStick",
                _ => null,
            };
            var layer = LayerOf(shift);
            if (host == null) return;
            // A left stick overrides a right one already recorded, but once left is set, a later
            // right does not replace it.
            if (!_radialHost.TryGetValue(layer, out var prior) || prior == "Gamepad RightStick")
                _radialHost[layer] = host;
        }

        #endregion

        #region Mask mappings

        /// <summary>Mappings whose condition is a mask: layer jumps, mouse regions and macros.</summary>
        private void ReadMaskMappings()
        {
            // Each mask-conditioned mapping can yield a jump, a mouse region and a macro at once,
            // all keyed by the same inputs.
            foreach (var mapping in Arr(_root, "mappings"))
            {
                if (!Has(mapping, "condition", out var cond) || !Has(cond, "mask", out var maskRef)) continue;
                var maskId = Int(maskRef, "id");
                var shift = ShiftIdOf(cond);
                if (shift < 0) continue;
                var layer = LayerOf(shift);
                // A missing activator leaves a default element. Str then gives null, so the type
                // becomes "single" and the mode "hold_until_release".
                Has(maskRef, "activator", out var activator);
                var type = Str(activator, "type") ?? "single";
                var mode = Str(activator, "mode") ?? "hold_until_release";

                // An unknown mask is reported under its id.
                if (!_masks.TryGetValue(maskId, out var mask))
                {
                    var id = maskId.ToString(CultureInfo.InvariantCulture);
                    _b.Skipped("Import_Tr_UnknownInput", PathOf(shift, id), "", id);
                    continue;
                }
                // Masks selected by radial sectors are lowered later by LowerSector, with menu
                // items as their inputs.
                if (Has(mask, "radialMenuSet", out _)) continue; // read with the radial menus
                if (Has(mask, "crosshairSet", out _))
                {
                    _b.Skipped("Import_Tr_Crosshair", PathOf(shift, Str(mask, "description") ?? "Crosshair"), "");
                    continue;
                }
                // A mask with no input set array is passed over silently.
                if (!Has(mask, "set", out var set) || set.ValueKind != JsonValueKind.Array) continue;

                // The first unresolved input skips the whole mapping with the reason InputsOf
                // gives. An empty set skips it silently.
                var inputs = InputsOf(set, shift, out var unknown, out var reason);
                if (inputs == null) { _b.Skipped(reason, PathOf(shift, unknown!), "", unknown!); continue; }
                if (inputs.Count == 0) continue;

                // Zones are applied before the label and the control key are built, but they
                // change only read bands and dead zones, not controls.
                ApplyZone(inputs, type, shift);
                var path = PathOf(shift, LabelOf(inputs));
                var description = Str(mapping, "description");
                if (SetHasExtended(set)) _b.Partial("Import_Tr_ControllerSetting", path, extras: "extended");
                if (Has(mapping, "jumpToLayer", out var jump))
                    LowerJump(jump, shift, maskId, inputs, type, mode, activator, path, description);
                if (Has(mapping, "mouseRegion", out var region))
                    LowerRegion(region, layer, inputs, path, description);
                if (Has(mapping, "macros", out _))
                    LowerMacros(mapping, shift, maskId, inputs, type, mode, activator, path, description);
            }
        }

        /// <summary>A zone activator narrows each analog input of the mask to that zone.</summary>
        private void ApplyZone(List<ImportInput> inputs, string type, int shift)
        {
            // Only the three zone activator types apply, and only to analog inputs of the mask.
            if (type is not ("zoneLow" or "zoneMed" or "zoneHigh")) return;

            foreach (var input in inputs.Where(i => i.IsAnalog))
            {
                // The side is guessed from "Left" in the descriptor, so anything without it counts
                // as right. Triggers read their zone edges from the "trigger:" tuning.
                var side = input.Descriptor.Contains("Left", StringComparison.Ordinal) ? "left" : "right";
                var t = TuningOf(shift, input.Descriptor.EndsWith("Trigger", StringComparison.Ordinal) ? "trigger:" + side : side);
                var zone = type == "zoneLow" ? 0 : type == "zoneMed" ? 1 : 2;
                // An input that already reads a sector, such as a rotated or banded stick
                // direction, has its band rebuilt for the zone around the same center and width.
                var read = BoundedReads.Parse(input.Band);
                if (read is not null && read.Kind == BoundedReadKind.Sector)
                    input.Band = ZoneSector(t, read.Inner, read.Center, read.HalfWidth, zone, true);
                else
                {
                    // Other analog inputs start at the zone's edge and stop below the next one.
                    // The high zone passes 0, the value ZoneSector also uses when there is no next
                    // edge.
                    input.DeadZone = zone switch { 0 => t.Low, 1 => t.Med, _ => t.High };
                    input.Below(zone switch { 0 => t.Med, 1 => t.High, _ => 0 });
                }
            }
        }

        /// <summary>
        /// Returns the first of the given names present under the activator's params, or null.
        /// </summary>
        private static string? ParamName(JsonElement activator, params string[] names)
        {
            if (Has(activator, "params", out var ps))
                foreach (var name in names)
                    if (Has(ps, name, out _)) return name;
            return null;
        }

        /// <summary>
        /// Falls back when params or the name is missing, or when the value is not a number or an
        /// integer string.
        /// </summary>
        private static int ParamInt(JsonElement activator, string name, int fallback)
            => Has(activator, "params", out var ps) ? Int(ps, name, fallback) : fallback;

        /// <summary>The trigger mode and timings for an activator type. A single press on a mask that
        /// also has a double, triple or long activator has to wait for them to be ruled out.</summary>
        private (MacroTriggerMode mode, int holdMs, int doubleMs, bool sibling) TriggerFor(string type, int shift, int maskId, JsonElement activator)
        {
            // Defaults are 300 ms for long, 442 ms for double, and the double value for triple.
            // The sibling flag tells LowerMacros that the press waits on other activators.
            var hold = ParamInt(activator, "longwaittime", 300);
            var dbl = ParamInt(activator, "doublewaittime", 442);
            var triple = ParamInt(activator, "triplewaittime", dbl);
            // A mask that no mapping referenced leaves an empty set, so a single press there stays
            // a plain OnPress.
            _activatorTypes.TryGetValue((shift, maskId), out var types);
            types ??= new HashSet<string>();

            // Explicit types map directly. Unknown types fall back to OnPress, and only "single"
            // goes on to the sibling checks.
            switch (type)
            {
                case "long": return (MacroTriggerMode.HoldForMs, hold, dbl, false);
                case "double": return (MacroTriggerMode.DoublePress, hold, dbl, false);
                case "triple": return (MacroTriggerMode.TriplePress, hold, triple, false);
                case "release": return (MacroTriggerMode.OnRelease, hold, dbl, false);
                case "start": return (MacroTriggerMode.OnPress, hold, dbl, false);
                case "single": break;
                default: return (MacroTriggerMode.OnPress, hold, dbl, false);
            }
            // Double or triple siblings turn the single into a SinglePress that waits out the
            // double window.
            if (types.Contains("double") || types.Contains("triple"))
                return (MacroTriggerMode.SinglePress, hold, dbl, true);
            // A long sibling makes a ShortPress, timed by that long mapping's own wait.
            if (types.Contains("long"))
                return (MacroTriggerMode.ShortPress, SiblingLongHold(shift, maskId, hold), dbl, true);
            return (MacroTriggerMode.OnPress, hold, dbl, false);
        }

        /// <summary>
        /// The first long activator on the same shift and mask, in file order, supplies the wait;
        /// without one, the fallback is used.
        /// </summary>
        private int SiblingLongHold(int shift, int maskId, int fallback)
        {
            foreach (var m in Arr(_root, "mappings"))
            {
                if (Has(m, "condition", out var cond) && Has(cond, "mask", out var maskRef) && ShiftIdOf(cond) == shift
                    && Int(maskRef, "id") == maskId && Has(maskRef, "activator", out var a) && Str(a, "type") == "long")
                    return ParamInt(a, "longwaittime", fallback);
            }
            return fallback;
        }

        /// <summary>A mask's macro list: a plain hold becomes direct bindings where it can, anything
        /// else a macro in the activator's mode.</summary>
        private void LowerMacros(JsonElement mapping, int shift, int maskId, List<ImportInput> inputs, string type, string mode, JsonElement activator, string path, string? description)
        {
            // Steps with no counterpart were already reported, and a mapping whose steps all
            // vanish adds nothing.
            var steps = ParseSteps(mapping, shift, path, inputs, out _);
            if (steps.Count == 0) return;

            // An activator delay becomes a leading delay action.
            var delay = ParamInt(activator, "delay", 0);
            if (delay > 0)
                steps.Insert(0, new Step { Kind = StepKind.Raw, Raw = new ActionData { Type = MacroActionType.Delay, DurationMs = delay } });

            var layer = LayerOf(shift);
            var control = ControlOf(inputs);
            // The label is the mapping's description, then the non-empty output and command labels
            // joined with ", ", then the input labels.
            var label = !string.IsNullOrWhiteSpace(description) ? description.Trim()
                : string.Join(", ", steps.Select(s => s.Kind == StepKind.Output ? s.Output.Label : s.Label).Where(l => !string.IsNullOrEmpty(l)));
            if (string.IsNullOrEmpty(label)) label = LabelOf(inputs);

            // The first pad output's pad id targets the macro. Keyboard and mouse outputs do not
            // count, and a result of 0 falls back to the first virtual pad.
            var padId = steps.Where(s => s.Kind == StepKind.Output && !s.Output.IsKbm).Select(s => s.Output.PadId).FirstOrDefault();
            if (padId == 0) padId = _firstVirtualId;

            // Zone types were already narrowed by ApplyZone and may use direct binding like single
            // presses.
            var zoned = type.StartsWith("zone", StringComparison.Ordinal);
            var (trigger, holdMs, doubleMs, sibling) = TriggerFor(type, shift, maskId, activator);
            // Plain means every step is an output, with no explicit action and no pulsing.
            var plain = steps.All(s => s.Kind == StepKind.Output && s.Action == null && !s.Pulse);

            ImportMacro Macro(MacroTriggerMode triggerMode, MacroRepeatMode repeat, IReadOnlyList<ActionData>? actions) => new ImportMacro
            {
                Name = label, Control = control, Layer = layer, Inputs = inputs, Mode = triggerMode,
                HoldMs = holdMs, DoublePressMs = doubleMs, Repeat = repeat, PadId = padId, Actions = actions,
            };

            // An activator whose params set "macro" is never bound directly.
            var macroFlag = Has(activator, "params", out var ps) && Flag(ps, "macro");
            var held = mode == "hold_until_release";
            // A direct binding needs a held mode, plain steps, no waiting siblings, no macro flag,
            // and a single, start or zone type. Anything else becomes a macro.
            var direct = held && plain && !sibling && !macroFlag && (type is "single" or "start" || zoned);

            // Outputs that have a binding row bind to the first input, with the other inputs as
            // extra conditions. CanRow keeps those extras to digital inputs of one device.
            if (direct && CanRow(inputs))
            {
                var rows = steps.Select(s => s.Output).Where(o => o.HasRow).ToList();
                var extra = inputs.Skip(1).ToList();
                foreach (var output in rows)
                    _b.Bind(layer, inputs[0], output, extra, false);

                var rest = steps.Select(s => s.Output).Where(o => !o.HasRow).ToList();
                // A relative stick output without a row becomes an OnPress macro that repeats an
                // Add(1) step with no delay until release.
                var relative = rest.Where(o => o.Relative).Select(o => o.Add(1)).ToArray();
                if (relative.Length > 0)
                {
                    var repeatMacro = Macro(MacroTriggerMode.OnPress, MacroRepeatMode.UntilRelease, relative);
                    repeatMacro.RepeatDelayMs = 0;
                    _b.AddMacro(repeatMacro);
                }
                // Absolute outputs without a row are pressed on the way in and released by the
                // paired macro on release.
                var pressed = rest.Where(o => !o.Relative).Select(o => o.Down()).ToArray();
                if (pressed.Length > 0)
                    _b.AddHoldPair(Macro(MacroTriggerMode.OnPress, MacroRepeatMode.Once, pressed), ImportBuilder.ReleaseOf(pressed));
                _b.Clean(path, label, string.Join(", ", steps.Select(s => s.Output.Target)));
                return;
            }

            // Pad buttons with PadBit 0 cannot be pressed from a macro, so they are reported and
            // removed before the macro is built.
            foreach (var s in steps.Where(s => s.Kind == StepKind.Output && s.Output.Kind == ImportOutputKind.PadButton && s.Output.PadBit == 0).ToList())
            {
                _b.Skipped("Import_Tr_MacroCannotPress", path, s.Output.Label, s.Output.Label);
                steps.Remove(s);
            }
            if (steps.Count == 0) return;

            // Tap actions are built once and used by the repeat, turbo, toggle and default modes;
            // the held path builds its own.
            var taps = TapActions(steps);
            // Held mode presses on activation and releases with the paired macro, in the trigger
            // mode TriggerFor chose.
            if (held)
            {
                LowerHeldSequence(steps, Macro(trigger, MacroRepeatMode.Once, null));
                _b.Clean(path, label, trigger.ToString());
                return;
            }

            // Repeat and turbo repeat the taps until release, replacing a plain OnPress with
            // WhileHeld or Turbo while keeping any timed trigger. Toggle goes to LowerToggle.
            // Other modes run the taps once.
            switch (mode)
            {
                case "repeat":
                    _b.AddMacro(Macro(trigger == MacroTriggerMode.OnPress ? MacroTriggerMode.WhileHeld : trigger, MacroRepeatMode.UntilRelease, taps));
                    _b.Clean(path, label, "Repeat");
                    return;
                case "turbo":
                    _b.AddMacro(Macro(trigger == MacroTriggerMode.OnPress ? MacroTriggerMode.Turbo : trigger, MacroRepeatMode.UntilRelease, taps));
                    _b.Clean(path, label, "Turbo");
                    return;
                case "toggle":
                    LowerToggle(steps, taps, Macro(trigger, MacroRepeatMode.Once, null), type, path, label);
                    return;
                default:
                    _b.AddMacro(Macro(trigger, MacroRepeatMode.Once, taps));
                    _b.Clean(path, label, trigger.ToString());
                    return;
            }
        }

        /// <summary>Whether a mask's inputs fit one binding row: a single input, or up to three
        /// buttons of the same device.</summary>
        private static bool CanRow(IReadOnlyList<ImportInput> inputs)
        {
            // Four or more inputs never fit a row. A single input always fits. Two or three must
            // all be digital, full-axis inputs on the same device guid and class as the first.
            if (inputs.Count > 3) return false;
            if (inputs.Count == 1) return true;
            var first = inputs[0];
            return inputs.All(i => !i.IsAnalog && !i.HalfAxis
                && string.Equals(i.DeviceGuid ?? "", first.DeviceGuid ?? "", StringComparison.OrdinalIgnoreCase)
                && i.IsKeyboard == first.IsKeyboard && i.IsMouse == first.IsMouse);
        }

        /// <summary>
        /// Raw steps pass through unchanged. "down" and "single_down" press, falling back to a 50
        /// ms tap. "up" releases when the output has a release. Anything else taps for 50 ms, or
        /// adds for 50 ms on a relative output.
        /// </summary>
        private static List<ActionData> TapActions(List<Step> steps)
        {
            var actions = new List<ActionData>();
            foreach (var step in steps)
            {
                if (step.Kind == StepKind.Raw) { actions.Add(step.Raw); continue; }
                switch (step.Action)
                {
                    case "down":
                    case "single_down":
                        actions.Add(step.Output.Down() ?? step.Output.Tap(50));
                        break;
                    case "up":
                        var up = step.Output.Up();
                        if (up != null) actions.Add(up);
                        break;
                    default:
                        actions.Add(step.Output.Relative ? step.Output.Add(50) : step.Output.Tap(50));
                        break;
                }
            }
            return actions;
        }

        /// <summary>A sequence held for as long as the mask is: presses on the way in, releases on
        /// the way out.</summary>
        private void LowerHeldSequence(List<Step> steps, ImportMacro press)
        {
            // Builds the press side of a hold pair. ReleaseOf derives the release side from the
            // same actions.
            var actions = new List<ActionData>();
            foreach (var step in steps)
            {
                if (step.Kind == StepKind.Raw) actions.Add(step.Raw);
                else if (step.Action == "up")
                {
                    var up = step.Output.Up();
                    if (up != null) actions.Add(up);
                }
                else if (step.Output.Relative)
                {
                    // A relative output adds 1 per repetition, and the press macro then repeats
                    // with no delay until release.
                    actions.Add(step.Output.Add(1));
                    press.RepeatDelayMs = 0;
                    press.Repeat = MacroRepeatMode.UntilRelease;
                }
                else
                {
                    // A pulsing step repeats the held macro; else it runs once a press (a command
                    // fires once), its presses held until the paired release.
                    if (step.Pulse) press.Repeat = MacroRepeatMode.UntilRelease;
                    actions.Add((step.Pulse ? step.Output.Pulse(100) : null) ?? step.Output.Down() ?? step.Output.Tap(50));
                }
            }
            // SinglePress and ShortPress macros end with a 50 ms delay action, added after every
            // step.
            if (press.Mode is MacroTriggerMode.SinglePress or MacroTriggerMode.ShortPress)
                actions.Add(new ActionData { Type = MacroActionType.Delay, DurationMs = 50 });
            press.Actions = actions;
            _b.AddHoldPair(press, ImportBuilder.ReleaseOf(actions));
        }

        /// <summary>
        /// Toggle lowering depends on whether every step is a plain output that can flip, and on
        /// whether the trigger is timed.
        /// </summary>
        private void LowerToggle(List<Step> steps, List<ActionData> tapSteps, ImportMacro macro, string type, string path, string label)
        {
            // Flip-based toggling needs every step to be an output without an action whose Flip
            // exists.
            var flips = steps.All(s => s.Kind == StepKind.Output && s.Action == null && s.Output.Flip() != null);
            var timed = type is "double" or "triple" or "long";
            // With a timed trigger, a second OnPress macro built from the release of the presses
            // releases them on the next press. The timed macro keeps its trigger and presses them.
            if (flips && timed)
            {
                // Press with the timed trigger, release on the next plain press.
                var down = steps.Select(s => s.Output.Down()).ToArray();
                _b.AddMacro(new ImportMacro
                {
                    Name = macro.Name, Control = macro.Control, Layer = macro.Layer, Inputs = macro.Inputs,
                    Mode = MacroTriggerMode.OnPress, PadId = macro.PadId, Actions = ImportBuilder.ReleaseOf(down),
                });
                macro.Actions = down;
                macro.Repeat = MacroRepeatMode.Once;
                _b.AddMacro(macro);
                _b.Clean(path, label, "Toggle");
                return;
            }

            if (flips)
            {
                // Untimed flips become a single run that flips each output.
                macro.Actions = steps.Select(s => s.Output.Flip()).ToArray();
                macro.Repeat = MacroRepeatMode.Once;
                _b.AddMacro(macro);
            }
            else
            {
                // Otherwise the tap steps run in a toggle repeat mode. A timed trigger uses
                // ToggleOnPress so the timing still picks the press, and a plain single becomes
                // the Toggle trigger.
                if (type == "single") macro.Mode = MacroTriggerMode.Toggle;
                macro.Repeat = timed ? MacroRepeatMode.ToggleOnPress : MacroRepeatMode.Toggle;
                macro.Actions = tapSteps;
                _b.AddMacro(macro);
            }
            _b.Clean(path, label, "Toggle");
        }

        /// <summary>A jump to another layer: a hold or toggle activator where PadForge has one, a
        /// layer-switch macro otherwise.</summary>
        private void LowerJump(JsonElement jump, int hostShift, int maskId, List<ImportInput> inputs, string type, string mode, JsonElement activator, string path, string? description)
        {
            // A jump from a mask becomes, in order of preference: nothing (when releasing the
            // inputs already returns to the base), a layer activator, or a SwitchLayer macro.
            var target = Int(jump, "layer");
            var targetLayer = LayerOf(target);
            var hostLayer = LayerOf(hostShift);
            var control = ControlOf(inputs);
            // The name is the description, or the localized "to layer" text naming the target. A
            // target of 0 uses the base tab's label.
            var name = string.IsNullOrWhiteSpace(description)
                ? string.Format(CultureInfo.CurrentCulture, Strings.Instance.Import_Line_ToLayer_Format,
                    target == 0 ? Strings.Instance.Pad_Shift_BaseTabLabel : _b.LayerName(targetLayer))
                : description.Trim();

            // Back to the base from the very inputs that hold this layer: releasing them already does it.
            if (target == 0 && hostShift != 0 && _engagedBy.Contains((hostShift, control)))
            {
                _b.Clean(path, name, "Hold");
                return;
            }

            // Only hold and toggle modes with these activator types become activators. Triple
            // presses, zones and other modes fall through to a macro.
            var hold = mode == "hold_until_release";
            var toggle = mode == "toggle";
            if (target != 0 && (hold || toggle) && type is "single" or "start" or "long" or "double" or "release")
            {
                var shiftActivator = ImportBuilder.ActivatorFor(inputs, hold ? "Hold" : "Toggle", targetLayer);
                // The activator takes the jump's delay and postpone flag. A long type replaces the
                // delay with the long wait, 300 ms when none is given.
                shiftActivator.DelayMs = Int(jump, "delay");
                shiftActivator.PostponeMapping = Flag(jump, "postpone");
                // A jump made from inside a shift is limited to that host layer.
                if (hostShift != 0) shiftActivator.HostLayerMask = hostLayer;
                if (type == "long") shiftActivator.DelayMs = ParamInt(activator, "longwaittime", 300);
                if (type == "double") shiftActivator.DoublePressMs = ParamInt(activator, "doublewaittime", 442);
                if (type == "release") shiftActivator.FireOnRelease = true;
                _b.AddActivator(shiftActivator);
                _b.Clean(path, name, shiftActivator.Mode);
                return;
            }

            // Any other jump is a macro in the host layer that switches to the target layer, timed
            // like a macro on the same mask.
            var (trigger, holdMs, doubleMs, _) = TriggerFor(type, hostShift, maskId, activator);
            _b.AddMacro(new ImportMacro
            {
                Name = name,
                Control = control,
                Layer = hostLayer,
                Inputs = inputs,
                Mode = trigger,
                HoldMs = holdMs,
                DoublePressMs = doubleMs,
                PadId = _firstVirtualId,
                Actions = new[] { new ActionData { Type = MacroActionType.SwitchLayer, SwitchLayerMask = targetLayer } },
            });
            _b.Clean(path, name, "SwitchLayer");
        }

        /// <summary>A mouse region becomes a cursor clamp held while the mask is, measured against
        /// the primary screen.</summary>
        private void LowerRegion(JsonElement region, string layer, List<ImportInput> inputs, string path, string? description)
        {
            // The region's size sets the insets, and its center's distance from the screen center
            // sets the offsets.
            var x1 = Int(region, "x1");
            var x2 = Int(region, "x2");
            var y1 = Int(region, "y1");
            var y2 = Int(region, "y2");
            var screenWidth = GetSystemMetrics(0);  // SM_CXSCREEN
            var screenHeight = GetSystemMetrics(1); // SM_CYSCREEN
            // A negative width counts as 0. For example, on a 1920 by 1080 screen, x1 = 460 and x2
            // = 1460 give insetX = (1920 - 1000) / 2 = 460.
            var insetX = Math.Max(0, (screenWidth - Math.Max(0, x2 - x1)) / 2);
            var insetY = Math.Max(0, (screenHeight - Math.Max(0, y2 - y1)) / 2);
            // The same region gives offsetX = (460 + 1460 - 1920) / 2 = 0, so a region centered on
            // the screen has no offset.
            var offsetX = (x1 + x2 - screenWidth) / 2;
            var offsetY = (y1 + y2 - screenHeight) / 2;

            ActionData Clamp(MacroLatchDirection latch) => new()
            {
                Type = MacroActionType.MouseLimitRegion,
                CursorClampMode = CursorClampMode.XAndY,
                CursorClampInsetX = insetX,
                CursorClampInsetY = insetY,
                CursorClampOffsetX = offsetX,
                CursorClampOffsetY = offsetY,
                LatchDirection = latch,
            };

            var name = string.IsNullOrWhiteSpace(description) ? "Mouse region" : description.Trim();
            // The clamp latches on when the inputs are pressed, and the paired release action
            // latches it off.
            _b.AddHoldPair(new ImportMacro
            {
                Name = name,
                Control = ControlOf(inputs),
                Layer = layer,
                Inputs = inputs,
                Mode = MacroTriggerMode.OnPress,
                PadId = _firstVirtualId,
                Actions = new[] { Clamp(MacroLatchDirection.On) },
            }, new[] { Clamp(MacroLatchDirection.Off) });
            _b.Clean(path, name, "MouseLimitRegion");
        }

        #endregion

        #region Radial menus

        /// <summary>Each top-level radial circle becomes one menu; nested circles are flattened into
        /// it, up to eight levels deep.</summary>
        private void ReadRadialMenus()
        {
            // Menu ids are handed out in file order, starting at 1, for each root circle that has
            // leaves.
            var circles = Arr(_root, "radialMenuCircles").ToList();
            if (circles.Count == 0) return;

            var circleById = new Dictionary<int, JsonElement>();
            // With duplicate circle ids, the first one is kept.
            foreach (var c in circles) circleById.TryAdd(Int(c, "id"), c);

            // The sector and mask indexes must exist before RadialShiftOf and LowerSector read
            // them.
            IndexRadialMappings();

            var sectors = new Dictionary<int, JsonElement>();
            foreach (var s in Arr(_root, "radialMenuSectors")) sectors[Int(s, "id")] = s;

            var menuId = 1;
            // Only circles without a parent sector start a menu. Child circles are reached only
            // through their parents' sectors.
            foreach (var circle in circles.Where(c => !Has(c, "parentSectorId", out _)))
            {
                var circleId = Int(circle, "id");
                var flattened = false;
                var leaves = new List<int>();
                // The visited set stops cycles. A child already walked, or one reached at depth 8,
                // is skipped, and its sector does not become a leaf either.
                var visited = new HashSet<int> { circleId };

                void Walk(JsonElement c, int depth)
                {
                    foreach (var entry in Arr(c, "sectors"))
                    {
                        if (!TryNumber(entry, out var sectorId)) continue;
                        if (sectors.TryGetValue(sectorId, out var sector) && Has(sector, "childCircleId", out _))
                        {
                            var childId = Int(sector, "childCircleId");
                            if (circleById.TryGetValue(childId, out var child))
                            {
                                if (depth >= 8 || !visited.Add(childId)) continue;
                                flattened = true;
                                Walk(child, depth + 1);
                                continue;
                            }
                        }
                        // A sector without a child circle, or whose child id is unknown, is a
                        // leaf, and each leaf becomes one menu item.
                        leaves.Add(sectorId);
                    }
                }

                Walk(circle, 0);
                // A root whose walk finds no leaves adds no menu and uses no menu id.
                if (leaves.Count == 0) continue;

                // The layer comes from the sectors' mappings. A menu whose shift resolves to -1
                // (unused) is dropped.
                var shift = RadialShiftOf(leaves);
                if (shift < 0) continue;
                var layer = LayerOf(shift);
                // The menu fires on release, opens on the host stick recorded for its layer (by
                // default the right stick), and has one cell per leaf.
                var menu = new MenuDefinitionEntry
                {
                    DeviceGuid = "",
                    MenuId = menuId,
                    Name = _b.LayerName(layer),
                    Kind = MenuKind.Radial,
                    HostDescriptor = _radialHost.TryGetValue(layer, out var host) ? host : "Gamepad RightStick",
                    LayerMask = layer,
                    FireType = MenuFireType.OnRelease,
                    CellCount = leaves.Count,
                    HasCenter = false,
                    ShowLabels = true,
                    LayerHoldsOpen = false,
                };
                // Items are numbered from 1 in leaf order and labeled by the sector's description,
                // or by the localized item format.
                for (var i = 0; i < leaves.Count; i++)
                {
                    sectors.TryGetValue(leaves[i], out var sector);
                    var text = sector.ValueKind == JsonValueKind.Object ? Str(sector, "description") : null;
                    menu.Items.Add(new MenuItemDefinition
                    {
                        Index = i + 1,
                        Label = string.IsNullOrWhiteSpace(text)
                            ? string.Format(CultureInfo.CurrentCulture, Strings.Instance.Import_MenuItem_Format, i + 1)
                            : text.Trim(),
                    });
                    // The same 1-based slot ties each item's label to the control of the mappings
                    // LowerSector builds.
                    LowerSector(circleId, leaves[i], menuId, i + 1, shift);
                }
                _b.AddMenu(menu);

                // A flattened menu is reported as partial. So is a file that uses the radial-apply
                // command (type 132). Otherwise the menu counts as clean.
                if (flattened)
                    _b.Partial("Import_Tr_RadialFlattened", _b.LayerName(layer), menu.Name, "Menu " + menuId);
                else if (FileNamesRadialApply())
                    _b.Partial("Import_Tr_RadialMenu", _b.LayerName(layer), menu.Name, "Menu " + menuId);
                else
                    _b.Clean(_b.LayerName(layer), menu.Name, "Menu " + menuId);
                menuId++;
            }
        }

        /// <summary>Which masks each radial sector selects, and which mappings (by position in the
        /// file) each mask drives.</summary>
        private void IndexRadialMappings()
        {
            // A mask can list several radial entries; each sector keeps a mask only once.
            foreach (var (maskId, mask) in _masks)
                foreach (var entry in Arr(mask, "radialMenuSet"))
                {
                    var sectorId = Int(entry, "sectorId");
                    if (!_masksOfSector.TryGetValue(sectorId, out var list))
                        _masksOfSector[sectorId] = list = new List<int>();
                    if (!list.Contains(maskId)) list.Add(maskId);
                }

            // Positions are 1-based and count every mapping, including ones with no mask, so they
            // match file order across masks.
            var index = 0;
            foreach (var mapping in Arr(_root, "mappings"))
            {
                index++;
                if (!Has(mapping, "condition", out var cond) || !Has(cond, "mask", out var maskRef)) continue;
                var id = Int(maskRef, "id");
                if (!_mappingsOfMask.TryGetValue(id, out var list))
                    _mappingsOfMask[id] = list = new List<(int index, JsonElement mapping)>();
                list.Add((index, mapping));
            }
        }

        /// <summary>
        /// True only when a type-132 command exists and some mapping's macro step names one.
        /// </summary>
        private bool FileNamesRadialApply()
            => _commands.Values.Any(c => Int(c, "type") == 132)
                && Arr(_root, "mappings").Any(m => Arr(m, "macros").Any(s =>
                    Has(s, "command", out var cmd) && _commands.TryGetValue(Int(cmd, "id"), out var c) && Int(c, "type") == 132));

        /// <summary>The shift of the first mapping any of the sectors drives; else the file's radial
        /// shift; else the base, or -1 when the radial shift is unused.</summary>
        private int RadialShiftOf(List<int> sectorIds)
        {
            // The earliest mapping wins, but only each mask's first mapping is compared, since
            // every list is in file order.
            var first = int.MaxValue;
            var shift = 0;
            foreach (var sectorId in sectorIds)
            {
                if (!_masksOfSector.TryGetValue(sectorId, out var masks)) continue;
                foreach (var maskId in masks)
                {
                    if (!_mappingsOfMask.TryGetValue(maskId, out var mappings)) continue;
                    var (index, mapping) = mappings[0];
                    if (index < first && Has(mapping, "condition", out var cond))
                    {
                        first = index;
                        shift = ShiftIdOf(cond);
                    }
                }
            }
            if (first != int.MaxValue) return shift;

            // Without any mappings, the first radialMenu entry in the type table is used, then -1
            // when any shift is unused, else the base.
            foreach (var (id, type) in _shiftType)
                if (type == "radialMenu") return id;
            return _shiftAs.ContainsValue(-1) ? -1 : 0;
        }

        /// <summary>
        /// Each mapping on each mask of the sector is lowered as a macro whose only input is the
        /// menu item.
        /// </summary>
        private void LowerSector(int circleId, int sectorId, int menuId, int slot, int shift)
        {
            if (!_masksOfSector.TryGetValue(sectorId, out var masks)) return;
            foreach (var maskId in masks)
            {
                if (!_mappingsOfMask.TryGetValue(maskId, out var mappings)) continue;
                // The control "menu:<menu>:<slot>" matches the item's position in its menu.
                var input = new ImportInput
                {
                    Control = "menu:" + menuId + ":" + slot,
                    Label = "Menu " + menuId + " item " + slot,
                    Descriptor = "Menu " + menuId + " Item " + slot,
                };
                foreach (var (_, mapping) in mappings)
                {
                    if (!Has(mapping, "condition", out var cond) || !Has(cond, "mask", out var maskRef)) continue;
                    Has(maskRef, "activator", out var activator);
                    var inputs = new List<ImportInput> { input };
                    var path = PathOf(shift, input.Label);
                    // The macro is built with shift 0, so it lands in the base layer, while the
                    // report path uses the menu's shift.
                    LowerMacros(mapping, 0, maskId, inputs, Str(activator, "type") ?? "single",
                        Str(activator, "mode") ?? "hold_until_release", activator, path, Str(mapping, "description"));
                }
            }
        }

        #endregion

        #region Tuning

        /// <summary>Per-device tuning: the gamepad's sticks, triggers and gyro per scope; for keyboards
        /// and mice only a note of what is not carried over.</summary>
        private void ReadDeviceTuning()
        {
            // Keyboards and mice only produce report lines here. Gamepads fill the tuning tables
            // for the base and for each live shift.
            if (!Has(_root, "devices", out var devices)) return;

            foreach (var hw in Arr(devices, "hardware"))
            {
                if (Str(hw, "name") != "gamepad")
                {
                    // The default scope is read first, then the shift scopes.
                    var scopes = Arr(hw, "shifts").ToList();
                    if (Has(hw, "default", out var defaultScope)) scopes.Insert(0, defaultScope);
                    foreach (var scope in scopes)
                        foreach (var key in Arr(scope, "actuationButtons").Concat(Arr(scope, "analogButtons")))
                            _b.Skipped("Import_Tr_AnalogActuation", KeyLabel(key), "");
                    if (Has(hw, "mouse", out _)
                        || (Has(hw, "default", out var def) && (Has(def, "stick", out _) || Has(def, "scrolls", out _))))
                        _b.Partial("Import_Tr_ControllerSetting", "Mouse", extras: "mouse");
                }
                else
                {
                    // Unused shifts are skipped; a merged shift's scope is read as the base.
                    if (Has(hw, "default", out var baseScope)) ReadTuningScope(baseScope, 0);
                    foreach (var scope in Arr(hw, "shifts"))
                    {
                        var shift = ShiftIdOf(scope);
                        if (shift >= 0) ReadTuningScope(scope, shift);
                    }
                }
            }
        }

        /// <summary>
        /// Reads sticks, triggers, analog keys, touchpads and vibration for one scope. Unread
        /// properties are reported through NoteLeftovers.
        /// </summary>
        private void ReadTuningScope(JsonElement scope, int shift)
        {
            string Scoped(string label) => PathOf(shift, label);

            foreach (var stick in Arr(scope, "sticks"))
            {
                var name = Str(stick, "name") ?? "";
                if (name == "gyro")
                {
                    // Gyro tilt is recorded per shift. Any gyro property other than name and tilt
                    // is reported.
                    _gyroTilt[shift] = Flag(stick, "tilt");
                    NoteLeftovers(stick, Scoped("Gyro"), "name", "tilt");
                    continue;
                }
                if (name is not ("left" or "right"))
                {
                    // Sticks other than left, right or gyro are reported only when they carry
                    // settings.
                    if (Names(stick).Any(n => n != "name"))
                        _b.Partial("Import_Tr_ControllerSetting", Scoped(name), extras: name);
                    continue;
                }

                if (Has(stick, "mouse", out _)) _b.Partial("Import_Tr_MoveSpeed", Scoped(StickLabel(name)));
                // These are the properties this method reads; any others on the stick are reported
                // as not carried over.
                NoteLeftovers(stick, Scoped(StickLabel(name)), "name", "sensitivity", "rotation", "zones", "curves", "mouse", "diagonalZones");

                var t = new StickTuning();
                // Each axis range falls back to the default when missing or outside 1-32768.
                if (Has(stick, "sensitivity", out var sensitivity))
                {
                    t.RangeX = AxisRange(sensitivity, "x");
                    t.RangeY = AxisRange(sensitivity, "y");
                }
                t.EightWay = Flag(stick, "diagonalZones");
                // A rotation outside -90 to 90 degrees is ignored and read as none.
                var rotation = Int(stick, "rotation");
                t.RotationDeg = rotation is >= -90 and <= 90 ? rotation : 0;

                foreach (var zone in Arr(stick, "zones"))
                {
                    // Unknown zone names are passed over. A zone without x keeps the current
                    // x-edge, and one without y uses x.
                    var index = Str(zone, "name") switch { "low" => 0, "med" => 1, "high" => 2, _ => -1 };
                    if (index < 0) continue;
                    var x = t.Edge(index).Item1;
                    // Edges arrive in raw stick units and become percent, for example 9830 gives
                    // 30.
                    if (Has(zone, "x", out _)) x = ZonePercent(Int(zone, "x"));
                    var y = Has(zone, "y", out _) ? ZonePercent(Int(zone, "y")) : x;
                    // A y-edge equal to x is stored as 0, which Edge treats as "same as x".
                    var yEdge = y == x ? 0 : y;
                    switch (index)
                    {
                        case 0: t.Low = x; t.LowY = yEdge; break;
                        case 1: t.Med = x; t.MedY = yEdge; break;
                        default: t.High = x; t.HighY = yEdge; break;
                    }
                }

                // Each direction falls back to the other when one is missing. Text curves go into
                // the profile only for the base layer, so shifts get a fitted exponent instead.
                if (Has(stick, "curves", out var curves) && Has(curves, "points", out var points))
                {
                    var side = name == "left" ? "Left" : "Right";
                    var horizontal = CurvePoints(points, "horizontal");
                    var vertical = CurvePoints(points, "vertical") ?? horizontal;
                    horizontal ??= vertical;
                    if (horizontal != null && shift == 0)
                    {
                        // The base layer's curve goes into the profile as drawn.
                        _b.Curves[side + "ThumbAxisX"] = horizontal;
                        _b.Curves[side + "ThumbAxisY"] = vertical!;
                        _b.Clean(Scoped(StickLabel(name)), "Curve");
                    }
                    else if (horizontal != null)
                    {
                        // A shift's curve is approximated by a power law.
                        t.CurveExponent = FitExponent(points, out _);
                        // The shift's fitted curve is reported as approximated.
                        _b.Partial("Import_Tr_ControllerSetting", Scoped(StickLabel(name)), "Curve", "", "curves");
                    }
                }

                // Stored even when nothing differs from the defaults, which makes BuildPassThrough
                // give the shift its own stick bindings.
                _tuning[(shift, name)] = t;
                if (t.RotationDeg != 0 || Arr(stick, "zones").Any())
                    _b.Clean(Scoped(StickLabel(name)), "Tuning");
            }

            // Trigger zones reuse StickTuning, and only the x-edges are used.
            foreach (var trigger in Arr(scope, "triggers"))
            {
                var name = Str(trigger, "name") ?? "";
                if (name is not ("left" or "right")) continue;
                var label = name == "left" ? "Left trigger" : "Right trigger";
                NoteLeftovers(trigger, Scoped(label), "name", "zones", "affectHardware");

                var affectsHardware = Flag(trigger, "affectHardware");
                var source = new MappingSource();
                var zones = new StickTuning();
                foreach (var zone in Arr(trigger, "zones"))
                {
                    // A zone reads x, falling back to y, and then to 0. ZonePercent raises 0 to 1.
                    var raw = Int(zone, "x", Int(zone, "y"));
                    var percent = ZonePercent(raw);
                    switch (Str(zone, "name"))
                    {
                        case "low":
                            zones.Low = percent;
                            if (affectsHardware)
                            {
                                // The low zone then also becomes the trigger's own dead zone.
                                source.ParamStickDeadZoneShape = 1;
                                // The raw value is taken as a fraction of 32767, so 3277 gives an
                                // inner dead zone of about 0.1. It is capped at 0.99.
                                source.ParamStickDeadZoneInner = Math.Clamp(raw / 32767d, 0d, 0.99);
                            }
                            break;
                        case "med":
                            zones.Med = percent;
                            break;
                        case "high":
                            zones.High = percent;
                            break;
                    }
                }
                // Both tables are written for every trigger, even one without zones, so the shift
                // gets its own trigger binding.
                _triggerTuning[(shift, name)] = source;
                _tuning[(shift, "trigger:" + name)] = zones;
                _b.Clean(Scoped(label), "Tuning");
            }

            // Analog key actuation has no counterpart and is skipped per key.
            foreach (var key in Arr(scope, "analogButtons"))
                _b.Skipped("Import_Tr_AnalogActuation", Scoped(KeyLabel(key)), "");

            // Touchpad id, mode and trackball friction are read as handled, and anything else is
            // reported.
            foreach (var touchpad in Arr(scope, "touchpads"))
                NoteLeftovers(touchpad, Scoped("Touchpad"), "id", "mode", "trackballFriction");

            // Any vibration entry is reported as not carried over.
            if (Arr(scope, "vibration").Any())
                _b.Partial("Import_Tr_ControllerSetting", Scoped("Vibration"), extras: "vibration");
        }

        /// <summary>
        /// Values below 1 or above 32768, and missing ones, fall back to the default range.
        /// </summary>
        private static int AxisRange(JsonElement range, string axis)
        {
            var value = Int(range, axis, DefaultAxisRange);
            return value < 1 || value > 32768 ? DefaultAxisRange : value;
        }

        /// <summary>
        /// Raw units to percent, clamped to 1-99: 9830 gives 30, 0 gives 1, and 32767 gives 99.
        /// </summary>
        private static int ZonePercent(int value)
            => (int)Math.Clamp(Math.Round(value * 100d / 32767d), 1d, 99d);

        /// <summary>A bounded read for one zone of a stick: the sector around <paramref name="center"/>
        /// from the zone's edge up to the next zone's, when banded.</summary>
        private static string ZoneSector(StickTuning t, string ring, double center, double halfWidth, int zone, bool banded)
        {
            // The band runs from this zone's edge to the next one's. It is left open when
            // unbanded, at the high zone, or when the next edge is not above this one or reaches
            // 100.
            var (x, y) = t.Edge(zone);
            int nextX, nextY;
            if (!banded || zone >= 2) { nextX = 0; nextY = 0; }
            else (nextX, nextY) = t.Edge(zone + 1);
            if (nextX <= x || nextX >= 100) nextX = nextY = 0;
            return BoundedReads.Sector(center, halfWidth, x, y, nextX, nextY, ring);
        }

        /// <summary>The angle, in degrees, a direction reaches on either side of its axis for a given
        /// axis range.</summary>
        private static double Reach(int range) => Math.Atan(32768d / range) * 180d / Math.PI;

        /// <summary>
        /// With diagonals on, a cardinal direction gives up the space the crossing axis's diagonal
        /// needs. If both reaches are 60 degrees, it spans min(60, 90 - 60) = 30 degrees on each
        /// side.
        /// </summary>
        private static double CardinalReach(StickTuning t, bool vertical)
        {
            var reach = Reach(vertical ? t.RangeY : t.RangeX);
            return !t.EightWay ? reach : Math.Min(reach, 90d - Reach(vertical ? t.RangeX : t.RangeY));
        }

        /// <summary>
        /// Used for report paths and labels only.
        /// </summary>
        private static string StickLabel(string name) => name == "left" ? "Left stick" : "Right stick";

        /// <summary>
        /// The shift's own setting wins. A shift without one uses the base's, and the base without
        /// one is not tilt.
        /// </summary>
        private bool GyroTilt(int shift)
            => _gyroTilt.TryGetValue(shift, out var tilt) ? tilt : shift != 0 && _gyroTilt.TryGetValue(0, out tilt) && tilt;

        /// <summary>
        /// Reports a key by its description, or its button id.
        /// </summary>
        private static string KeyLabel(JsonElement key)
            => Str(key, "description") ?? Int(key, "buttonId").ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Every virtual pad's default scope is read as the base, and each live shift scope as its
        /// shift.
        /// </summary>
        private void ReadVirtualSticks()
        {
            foreach (var (pad, padId) in _virtualPads)
            {
                if (Has(pad, "default", out var baseScope)) ReadVirtualScope(baseScope, 0, padId);
                foreach (var scope in Arr(pad, "shifts"))
                {
                    var shift = ShiftIdOf(scope);
                    if (shift >= 0) ReadVirtualScope(scope, shift, padId);
                }
            }
        }

        /// <summary>A virtual stick's deflection range becomes the output axis' shape; jitter and
        /// shaking are not carried over.</summary>
        private void ReadVirtualScope(JsonElement scope, int shift, int padId)
        {
            // Only stick deflection becomes an axis shape. Jitter and shaking are skipped, and any
            // other property is reported.
            var layer = LayerOf(shift);

            void Shape(string target, int initial, int max)
            {
                // Max is clamped to 1-32767 and initial to 0-max. For example, initial 3277 and
                // max 16384 give a dead zone of 0.2 and a scale of about 0.5.
                max = Math.Clamp(max, 1, 32767);
                initial = Math.Clamp(initial, 0, max);
                _b.StickShape(layer, target, Math.Min(0.99, (double)initial / max), max / 32767d, padId);
            }

            // A scope for a layer that was never created, such as a merged or unused shift, is
            // passed over.
            if (!_b.HasLayer(layer)) return;

            foreach (var stick in Arr(scope, "sticks"))
            {
                var name = Str(stick, "name") ?? "";
                var shaped = name is "left" or "right";
                bool IsDeflection(string n)
                    => shaped && n is "initialDeflection" or "initialDeflectionY" or "maxDeflection" or "maxDeflectionY";

                var path = PathOf(shift, shaped ? StickLabel(name) : name);
                var names = Names(stick).ToList();
                // One skip line for the stick when any jitter or shaking property is present.
                if (names.Any(IsJitterSetting))
                    _b.Skipped("Import_Tr_JitterShaking", path, "");
                // The Y values default to the X ones, and max deflection to full scale. Both axes
                // are shaped even when only one value is given.
                if (names.Any(IsDeflection))
                {
                    var initialX = Int(stick, "initialDeflection");
                    var initialY = Int(stick, "initialDeflectionY", initialX);
                    var maxX = Int(stick, "maxDeflection", 32767);
                    var maxY = Int(stick, "maxDeflectionY", maxX);
                    var side = name == "left" ? "Left" : "Right";
                    Shape(side + "ThumbAxisX", initialX, maxX);
                    Shape(side + "ThumbAxisY", initialY, maxY);
                    _b.Clean(path, "Deflection range", "AxisScale");
                }
                // Everything other than name, jitter and deflection is reported as not carried
                // over.
                var rest = names.Where(n => n != "name" && !IsJitterSetting(n) && !IsDeflection(n)).ToList();
                if (rest.Count > 0)
                    _b.Partial("Import_Tr_ControllerSetting", path, extras: string.Join(", ", rest));
            }
        }

        /// <summary>
        /// Matches any property starting with "jitter" or "shaking".
        /// </summary>
        private static bool IsJitterSetting(string n)
            => n.StartsWith("jitter", StringComparison.Ordinal) || n.StartsWith("shaking", StringComparison.Ordinal);

        /// <summary>
        /// Reports the element's property names that are not in the read list, for example "name,
        /// foo" minus "name" gives "foo".
        /// </summary>
        private void NoteLeftovers(JsonElement e, string path, params string[] read)
        {
            var left = Names(e).Where(n => !read.Contains(n)).ToList();
            if (left.Count > 0)
                _b.Partial("Import_Tr_ControllerSetting", path, extras: string.Join(", ", left));
        }

        /// <summary>
        /// Raw curve units to 0-1, capped at 1 but not clamped below.
        /// </summary>
        private static double CurveUnit(double raw) => Math.Min(1d, raw / 32767d);

        /// <summary>A curve's points as PadForge's `travel,value;...` text in 0-1 units, anchored at
        /// both ends; null when the curve has too few usable points.</summary>
        private static string? CurvePoints(JsonElement points, string side)
        {
            // Points with a negative coordinate are dropped and the rest are sorted by travel. The
            // text then starts at 0,0 and ends at travel 1 if the file does not.
            if (!Has(points, side, out var list) || list.ValueKind != JsonValueKind.Array) return null;

            var pts = list.EnumerateArray()
                .Select(p => (travel: (double)Int(p, "travel"), value: (double)Int(p, "value")))
                .Where(p => p.travel >= 0 && p.value >= 0)
                .OrderBy(p => p.travel)
                .ToList();

            static string Text(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

            // Fewer than two points, or a last point at zero travel or value, gives null, and the
            // other direction is used if present.
            if (pts.Count < 2 || pts[^1].travel <= 0 || pts[^1].value <= 0) return null;

            var parts = new List<string>(pts.Count + 2);
            // Example: (16384, 8192) and (32767, 32767) give "0,0;0.5,0.25;1,1". The last point
            // already reaches 1, so no end point is added.
            if (pts[0].travel > 0) parts.Add("0,0");
            foreach (var (travel, value) in pts)
                parts.Add(Text(CurveUnit(travel)) + "," + Text(CurveUnit(value)));
            // A curve ending short of full travel is extended flat at its last value.
            if (CurveUnit(pts[^1].travel) < 1) parts.Add("1," + Text(CurveUnit(pts[^1].value)));
            return string.Join(";", parts);
        }

        /// <summary>The power-law exponent that fits a curve best (least squares in log space);
        /// zero when no interior point is usable.</summary>
        private static double FitExponent(JsonElement points, out int count)
        {
            // The fit goes through the origin in log space: the exponent is Σ(ln x·ln y) / Σ(ln
            // x)². Horizontal points are used, or vertical ones when there are none.
            count = 0;
            if (!Has(points, "horizontal", out var list) && !Has(points, "vertical", out list)) return 0;
            if (list.ValueKind != JsonValueKind.Array) return 0;

            var pts = list.EnumerateArray()
                .Select(p => (travel: (double)Int(p, "travel"), value: (double)Int(p, "value")))
                .Where(p => p.travel > 0 && p.value > 0)
                .OrderBy(p => p.travel)
                .ToList();
            if (pts.Count == 0) return 0;

            double sumXY = 0, sumXX = 0;
            foreach (var (travel, value) in pts)
            {
                var x = CurveUnit(travel);
                var y = CurveUnit(value);
                // Points at full scale on either axis are left out.
                if (x >= 1 || y >= 1) continue;
                var lx = Math.Log(x);
                var ly = Math.Log(y);
                sumXY += lx * ly;
                sumXX += lx * lx;
                count++;
            }
            // Example: the single point (0.5, 0.25) gives ln values -0.693 and -1.386, so the
            // exponent is 2. Results are clamped to 0.2-8, and no usable point gives 0.
            return sumXX > 0 ? Math.Clamp(sumXY / sumXX, 0.2, 8d) : 0;
        }

        #endregion

        #region Lightbar and leftovers

        /// <summary>
        /// The default lightbar scope goes to the base, and each live shift scope to its layer.
        /// </summary>
        private void ReadLed()
        {
            if (!Has(_root, "config", out var cfg) || !Has(cfg, "led", out var led)) return;
            if (Has(led, "default", out var baseScope)) LowerLed(baseScope, 0);
            foreach (var scope in Arr(led, "shifts"))
            {
                var shift = ShiftIdOf(scope);
                if (shift >= 0) LowerLed(scope, shift);
            }
        }

        /// <summary>A lightbar scope becomes an always-on macro: a solid color, or a pattern built
        /// from timed color steps.</summary>
        private void LowerLed(JsonElement led, int shift)
        {
            // Channels are clamped to 0-255, and non-numeric ones are 0.
            static byte Channel(JsonElement v) => TryNumber(v, out var n) ? (byte)Math.Clamp(n, 0, 255) : (byte)0;

            var mode = Str(led, "mode") ?? "solid";
            var layer = LayerOf(shift);
            var path = PathOf(shift, "Lightbar");

            ActionData? color = null;
            // The first color array with at least three entries is used, and later ones are
            // ignored.
            foreach (var c in Arr(led, "colors"))
            {
                if (c.ValueKind == JsonValueKind.Array && c.GetArrayLength() >= 3)
                {
                    color = ImportBuilder.ProfileColor(Channel(c[0]), Channel(c[1]), Channel(c[2]));
                    break;
                }
            }

            // Patterns fall back to white when no color is given.
            byte r = 255, g = 255, b = 255;
            if (color != null)
            {
                r = color.LightbarR;
                g = color.LightbarG;
                b = color.LightbarB;
            }

            var actions = new List<ActionData>();
            // The breath, heartbeat, stroboscope and shimmer patterns are timed steps built from
            // the base color. The default (solid) mode adds the color only when one was given.
            switch (mode)
            {
                case "rainbow":
                    actions = ImportBuilder.RainbowPattern(6000, 1d);
                    break;
                case "breath":
                    actions.AddRange(ImportBuilder.LightStep((byte)(r / 4), (byte)(g / 4), (byte)(b / 4), 700, 0, 500));
                    actions.AddRange(ImportBuilder.LightStep((byte)(r / 2), (byte)(g / 2), (byte)(b / 2), 700, 0, 500));
                    actions.AddRange(ImportBuilder.LightStep(r, g, b, 200, 1500, 1700));
                    break;
                case "heartbeat":
                    actions.AddRange(ImportBuilder.LightStep(r, g, b, 60, 140, 200));
                    actions.AddRange(ImportBuilder.LightStep(r, g, b, 60, 240, 900));
                    break;
                case "stroboscope":
                    actions.AddRange(ImportBuilder.LightStep(r, g, b, 150, 0, 100));
                    actions.AddRange(ImportBuilder.LightStep(0, 0, 0, 150, 0, 100));
                    break;
                case "shimmer":
                    actions.AddRange(ImportBuilder.LightStep(r, g, b, 250, 0, 150));
                    actions.AddRange(ImportBuilder.LightStep((byte)(r * 3 / 4), (byte)(g * 3 / 4), (byte)(b * 3 / 4), 250, 0, 150));
                    break;
                default:
                    if (color != null) actions.Add(color);
                    break;
            }
            // A solid mode without a color adds no macro.
            if (actions.Count == 0) return;

            // An always-running macro in the scope's layer. A single action (a solid color) is
            // marked to run beside layers.
            _b.AddMacro(new ImportMacro
            {
                Name = "Lightbar",
                Control = "lightbar",
                RunsBesideLayers = actions.Count == 1,
                Layer = layer,
                Mode = MacroTriggerMode.Always,
                PadId = _firstVirtualId,
                Actions = actions,
            });
            _b.Clean(path, mode, "LightbarColor");
        }

        /// <summary>
        /// Summary lines that depend on flags or properties gathered over the whole file. A
        /// minTimeUnit other than 1 is reported.
        /// </summary>
        private void ReportLeftovers()
        {
            if (_gyroAxesRead) _b.Partial("Import_Tr_GyroAxes", "Gyro");
            if (_touchDiagonalRead) _b.Partial("Import_Tr_TouchpadDiagonal", "Touchpad");
            if (Arr(_root, "crosshairs").Any()) _b.Skipped("Import_Tr_Crosshair", "Crosshairs", "");
            if (Has(_root, "config", out var cfg) && Has(cfg, "minTimeUnit", out var unit) && TryNumber(unit, out var ms) && ms != 1)
                _b.Partial("Import_Tr_ControllerSetting", "Macros", extras: "minTimeUnit");
        }

        /// <summary>Physical gamepad buttons and the virtual outputs they pass straight through to.</summary>
        private static readonly (int id, string descriptor, string target)[] PadIdentity =
        {
            (1, "Gamepad ButtonA", "ButtonA"),
            (2, "Gamepad ButtonB", "ButtonB"),
            (3, "Gamepad ButtonX", "ButtonX"),
            (4, "Gamepad ButtonY", "ButtonY"),
            (5, "Gamepad LeftShoulder", "LeftShoulder"),
            (6, "Gamepad RightShoulder", "RightShoulder"),
            (7, "Gamepad ButtonBack", "ButtonBack"),
            (8, "Gamepad ButtonStart", "ButtonStart"),
            (9, "Gamepad LeftStick", "LeftThumbButton"),
            (10, "Gamepad RightStick", "RightThumbButton"),
            (11, "Gamepad ButtonGuide", "ButtonGuide"),
            (33, "Gamepad DPadUp", "DPadUp"),
            (34, "Gamepad DPadDown", "DPadDown"),
            (35, "Gamepad DPadLeft", "DPadLeft"),
            (36, "Gamepad DPadRight", "DPadRight"),
        };

        #endregion

        #region Steps

        /// <summary>
        /// One macro step. Output, Action and Pulse are read for Output steps, and Raw and Label
        /// for Raw steps.
        /// </summary>
        private sealed class Step
        {
            public StepKind Kind;
            public ImportOutput Output = null!;
            public string? Action;
            public bool Pulse;
            public ActionData Raw = null!;
            public string Label = "";
        }

        /// <summary>
        /// Output steps are lowered per action and mode; Raw steps carry a ready action through
        /// unchanged.
        /// </summary>
        private enum StepKind
        {
            Output = 0,
            Raw = 1,
        }

        #endregion
    }
}
