/*
 * Maps keyboard profile id strings to physical key layouts and supplies fixed key-cap labels for
 * display. A case-insensitive dictionary, built lazily on first use, pairs each id with a Family
 * holding a family name, one of the static LayoutKey arrays below, an approximate flag and a
 * legend style. For and ProfileIds are the only readers of that dictionary, and either one
 * triggers the build. FixedLegend works on single keys and never touches the table; it returns a
 * label only for layer tokens, a few Mac-only ids and five shared ids, and returns null for every
 * other key.
 */
using System;
using System.Collections.Generic;

namespace PadForge.Views
{
    /// <summary>
    /// Its only mutable state is the lazily created dictionary. The layout arrays are readonly
    /// fields, but that fixes only the references: an element assigned through any of them changes
    /// what every profile sharing that array sees.
    /// </summary>
    internal static class KeyboardFamilies
    {
        /// <summary>
        /// Lets each BuildTable row give just a family string and an array unless it also needs
        /// approximate = true or Mac legends. The array reference is passed into Family as is, so
        /// every profile mapped to, say, FullsizeAnsi holds the same array instance. Each call
        /// still creates a new Family, so two profiles in one family never share a Family object
        /// and do not compare equal by reference.
        /// </summary>
        private static Family F(string name, LayoutKey[] keys, bool approximate = false, Legends legends = Legends.Pc)
            => new Family(name, keys, approximate, legends);

        /// <summary>
        /// Runs once, when s_byProfile is first read, and returns the finished table. In every row
        /// the family string repeats the array's field name exactly, but nothing links the two, so
        /// renaming an array field leaves the string unchanged. Each layout array declared in this
        /// class is referenced by at least one row.
        /// </summary>
        private static Dictionary<string, Family> BuildTable()
        {
            // OrdinalIgnoreCase makes lookups ignore letter case, so an id written in capitals
            // finds the same row. The initializer assigns through the indexer rather than calling
            // Add, so a repeated id, or two ids that differ only in case, does not throw. Instead
            // the later row silently replaces the earlier one and the table ends up one entry
            // shorter. Within each family, the rows that pass true for approximate come after
            // those that do not.
            return new Dictionary<string, Family>(StringComparer.OrdinalIgnoreCase)
            {
                ["cherry-g83-rs6000"] = F("FullsizeAnsi", FullsizeAnsi),
                ["cherry-kc-6000-slim"] = F("FullsizeAnsi", FullsizeAnsi),
                ["cherry-strait-3"] = F("FullsizeAnsi", FullsizeAnsi),
                ["cooler-master-ck352"] = F("FullsizeAnsi", FullsizeAnsi),
                ["corsair-k55-rgb-pro-xt"] = F("FullsizeAnsi", FullsizeAnsi),
                ["corsair-k70-rgb-mk2-low-profile"] = F("FullsizeAnsi", FullsizeAnsi),
                ["corsair-k70-rgb-rapidfire"] = F("FullsizeAnsi", FullsizeAnsi),
                ["corsair-k95-rgb-platinum-xt"] = F("FullsizeAnsi", FullsizeAnsi),
                ["corsair-strafe-rgb"] = F("FullsizeAnsi", FullsizeAnsi),
                ["genius-imperator"] = F("FullsizeAnsi", FullsizeAnsi),
                ["hyperx-alloy-elite-rgb"] = F("FullsizeAnsi", FullsizeAnsi),
                ["lenovo-ultraslim-wireless-combo"] = F("FullsizeAnsi", FullsizeAnsi),
                ["logitech-bolt-receiver-keyboard"] = F("FullsizeAnsi", FullsizeAnsi),
                ["logitech-g710"] = F("FullsizeAnsi", FullsizeAnsi),
                ["logitech-g810"] = F("FullsizeAnsi", FullsizeAnsi),
                ["logitech-g815"] = F("FullsizeAnsi", FullsizeAnsi),
                ["logitech-unifying-receiver-keyboard"] = F("FullsizeAnsi", FullsizeAnsi),
                ["logitech-usb-receiver-c52e-keyboard"] = F("FullsizeAnsi", FullsizeAnsi),
                ["microsoft-wired-keyboard-600"] = F("FullsizeAnsi", FullsizeAnsi),
                ["razer-blackwidow-v4-pro"] = F("FullsizeAnsi", FullsizeAnsi),
                ["razer-blackwidow-v4-x"] = F("FullsizeAnsi", FullsizeAnsi),
                ["razer-cynosa-chroma-pro"] = F("FullsizeAnsi", FullsizeAnsi),
                ["razer-deathstalker-v2-pro"] = F("FullsizeAnsi", FullsizeAnsi),
                ["razer-huntsman-v3-pro"] = F("FullsizeAnsi", FullsizeAnsi),
                ["razer-ornata-v3"] = F("FullsizeAnsi", FullsizeAnsi),
                ["razer-pro-type-ultra"] = F("FullsizeAnsi", FullsizeAnsi),
                ["realforce-rgb"] = F("FullsizeAnsi", FullsizeAnsi),
                ["microsoft-natural-ergonomic-4000"] = F("FullsizeAnsi", FullsizeAnsi, true),
                ["apple-keyboard-a1243"] = F("FullsizeAnsi", FullsizeAnsi, true, Legends.Mac),
                ["apple-magic-keyboard-touch-id-numeric"] = F("FullsizeAnsi", FullsizeAnsi, true, Legends.Mac),
                ["ducky-dk2108"] = F("FullsizeExtended", FullsizeExtended),
                ["realforce-108us"] = F("FullsizeExtended", FullsizeExtended),
                ["varmilo-ma109c"] = F("FullsizeExtended", FullsizeExtended),
                ["hp-usb-keyboard"] = F("FullsizeIso", FullsizeIso),
                ["8bitdo-retro-mechanical-keyboard"] = F("Tkl", Tkl),
                ["drevo-blademaster-te"] = F("Tkl", Tkl),
                ["truly-ergonomic-cleave"] = F("Tkl", Tkl, true),
                ["glorious-gmmk-pro"] = F("SeventyFive", SeventyFive),
                ["apple-magic-keyboard-a1644"] = F("SeventyFive", SeventyFive, true, Legends.Mac),
                ["apple-wireless-keyboard"] = F("SeventyFive", SeventyFive, true, Legends.Mac),
                ["lenovo-thinkpad-compact-bluetooth-keyboard"] = F("SeventyFive", SeventyFive, true),
                ["microsoft-designer-keyboard"] = F("SeventyFive", SeventyFive, true),
                ["raspberry-pi-400-keyboard"] = F("SeventyFive", SeventyFive, true),
                ["razer-blackwidow-v3-mini"] = F("SixtyFive", SixtyFive),
                ["royuan-gamakay-lk67"] = F("SixtyFiveBlocker", SixtyFiveBlocker),
                ["obins-anne-pro-2"] = F("Sixty", Sixty),
                ["hhkb-classic"] = F("Hhkb", Hhkb),
                ["hhkb-professional"] = F("Hhkb", Hhkb),
                ["hhkb-studio"] = F("Hhkb", Hhkb),
                ["hhkb-professional-jp"] = F("HhkbJis", HhkbJis),
                ["keychron-q6"] = F("KeychronQ6", KeychronQ6),
            };
        }

        /// <summary>
        /// Resolves a profile id to its Family or to null, so callers must test for null rather
        /// than expect an exception for unknown ids.
        /// </summary>
        internal static Family For(string profileId)
        {
            // IsNullOrEmpty short-circuits the rest of the condition. A null or empty id therefore
            // returns null without building the table and without reaching TryGetValue, which
            // throws ArgumentNullException for a null key. An id that differs from a row only in
            // letter case still hits; any other unknown id misses and returns null.
            if (string.IsNullOrEmpty(profileId) || !s_byProfile.Value.TryGetValue(profileId, out var family))
                return null;
            // Equal ids always get the same Family instance back, because the table is built only
            // once and never altered. Different ids that map to one family get different Family
            // objects.
            return family;
        }

        /// <summary>
        /// Reading this property also builds the table if it has not been built yet. It exposes the
        /// dictionary's own key collection, not a copy. Nothing in this class changes the
        /// dictionary after BuildTable, so the set stays fixed. Keys keep the casing written in
        /// BuildTable, and Dictionary does not promise any enumeration order.
        /// </summary>
        internal static IReadOnlyCollection<string> ProfileIds => s_byProfile.Value.Keys;

        /// <summary>
        /// Picks a label from the key's Usage, Token, Page and Id plus the requested style, without
        /// consulting the profile table. There are three kinds of result: a label, an empty string
        /// for a zero-usage key that is not a layer key, or null meaning this method has no fixed
        /// label. Callers can tell the last two apart. The checks run in this order: zero usage,
        /// then page, then the Mac-only ids, then the ids labelled the same under both styles.
        /// </summary>
        internal static string FixedLegend(in LayoutKey key, Legends legends)
        {
            // Zero usage is tested before Page and Id. A token key therefore never reaches the
            // switches below, whatever its Page or Id holds.
            if (key.Usage == 0)
            {
                // A key counts as a layer key only when its token starts with the exact text MO(.
                // The comparison is ordinal, so a lower-case mo( does not match. A null token, or
                // any other token, produces an empty string rather than null. Of the tokens in the
                // arrays below, MO(1) and MO(WIN_FN) pass this test; KC_NO, RM_NEXT and the
                // underscore runs do not.
                if (key.Token == null || !key.Token.StartsWith("MO(", StringComparison.Ordinal))
                    return "";
                // All layer tokens get the same label whatever their argument, so MO(1) and
                // MO(WIN_FN) both read Fn, and the legend style plays no part.
                return "Fn";
            }
            // A nonzero-usage key on any page other than 7 gets null here, before the legend style
            // is read. Mac legends therefore never reach such keys.
            if (key.Page != 7)
                return null;

            // Mac legends only add labels; they never hide the shared ones. A Mac key whose Id has
            // no case in the first switch falls through to the second. So Id 137 gives ¥ under
            // both styles, while Id 227 gives ⌘ under Mac and null under Pc, because the second
            // switch has no case for it. Every value other than Mac, including an undefined cast
            // value of the enum, skips this block.
            if (legends == Legends.Mac)
            {
                // Every case returns immediately, so at most one label comes from this switch. An
                // unmatched Id leaves the switch without returning and continues to the shared
                // switch.
                switch (key.Id)
                {
                    // The cases are stacked so one return serves two Ids: 224 and 228 both give ⌃,
                    // 226 and 230 both give ⌥, and 227 and 231 both give ⌘.
                    case 224:
                    case 228:
                        return "⌃";
                    case 226:
                    case 230:
                        return "⌥";
                    case 227:
                    case 231:
                        return "⌘";
                    // Id 42 gives ⌫ and Id 40 gives ↩ only under Mac legends. Under Pc they reach
                    // the second switch, which has no case for them, so they return null.
                    case 42:
                        return "⌫";
                    case 40:
                        return "↩";
                }
            }

            // Reached by Pc keys on page 7 and by Mac keys whose Id was not matched above. Ids 135
            // to 139 each return their own label under either style. Apart from Fn and the empty
            // string, these are the only labels Pc legends can produce here.
            switch (key.Id)
            {
                case 135:
                    return "ろ";
                case 136:
                    return "かな";
                case 137:
                    return "¥";
                case 138:
                    return "変換";
                case 139:
                    return "無変換";
                // Every other page-7 Id gets null. Under Pc legends that includes the Ids that
                // only the Mac switch handles.
                default:
                    return null;
            }
        }

        /// <summary>
        /// This field is declared before the layout arrays, and static field initializers run in
        /// textual order. Calling BuildTable directly here would therefore store null for every
        /// family's Keys. Lazy delays the call until the first Value read, which only For and
        /// ProfileIds perform, and by then type initialization has filled the arrays. The default
        /// Lazy constructor is thread-safe, so concurrent first calls still run BuildTable once. An
        /// exception thrown by BuildTable would be cached and rethrown on every later read.
        /// </summary>
        private static readonly Lazy<Dictionary<string, Family>> s_byProfile =
            new Lazy<Dictionary<string, Family>>(BuildTable);

        /// <summary>
        /// Reading each LayoutKey's first four arguments as x, y, width and height in key units, as
        /// the spacing bears out: rows sit at y 0 and then at 1.25 to 5.25, a quarter unit lower.
        /// Keys usually start where the previous one ends, but there are gaps; in the top row 0 + 1
        /// = 1, yet the next key starts at 2. Every main-block row ends at 15, for example 12.75 +
        /// 2.25 = 15, and further blocks start at 15.25 and 18.5. Two 2-high keys at x 21.5 cover
        /// rows 3.25 and 5.25, which therefore stop at 20.5 + 1 = 21.5. There are 104 entries.
        /// </summary>
        internal static readonly LayoutKey[] FullsizeAnsi =
        {
            new LayoutKey(0, 0, 1, 1, 458793),
            new LayoutKey(2, 0, 1, 1, 458810),
            new LayoutKey(3, 0, 1, 1, 458811),
            new LayoutKey(4, 0, 1, 1, 458812),
            new LayoutKey(5, 0, 1, 1, 458813),
            new LayoutKey(6.5, 0, 1, 1, 458814),
            new LayoutKey(7.5, 0, 1, 1, 458815),
            new LayoutKey(8.5, 0, 1, 1, 458816),
            new LayoutKey(9.5, 0, 1, 1, 458817),
            new LayoutKey(11, 0, 1, 1, 458818),
            new LayoutKey(12, 0, 1, 1, 458819),
            new LayoutKey(13, 0, 1, 1, 458820),
            new LayoutKey(14, 0, 1, 1, 458821),
            new LayoutKey(15.25, 0, 1, 1, 458822),
            new LayoutKey(16.25, 0, 1, 1, 458823),
            new LayoutKey(17.25, 0, 1, 1, 458824),
            new LayoutKey(0, 1.25, 1, 1, 458805),
            new LayoutKey(1, 1.25, 1, 1, 458782),
            new LayoutKey(2, 1.25, 1, 1, 458783),
            new LayoutKey(3, 1.25, 1, 1, 458784),
            new LayoutKey(4, 1.25, 1, 1, 458785),
            new LayoutKey(5, 1.25, 1, 1, 458786),
            new LayoutKey(6, 1.25, 1, 1, 458787),
            new LayoutKey(7, 1.25, 1, 1, 458788),
            new LayoutKey(8, 1.25, 1, 1, 458789),
            new LayoutKey(9, 1.25, 1, 1, 458790),
            new LayoutKey(10, 1.25, 1, 1, 458791),
            new LayoutKey(11, 1.25, 1, 1, 458797),
            new LayoutKey(12, 1.25, 1, 1, 458798),
            new LayoutKey(13, 1.25, 2, 1, 458794),
            new LayoutKey(15.25, 1.25, 1, 1, 458825),
            new LayoutKey(16.25, 1.25, 1, 1, 458826),
            new LayoutKey(17.25, 1.25, 1, 1, 458827),
            new LayoutKey(18.5, 1.25, 1, 1, 458835),
            new LayoutKey(19.5, 1.25, 1, 1, 458836),
            new LayoutKey(20.5, 1.25, 1, 1, 458837),
            new LayoutKey(21.5, 1.25, 1, 1, 458838),
            new LayoutKey(0, 2.25, 1.5, 1, 458795),
            new LayoutKey(1.5, 2.25, 1, 1, 458772),
            new LayoutKey(2.5, 2.25, 1, 1, 458778),
            new LayoutKey(3.5, 2.25, 1, 1, 458760),
            new LayoutKey(4.5, 2.25, 1, 1, 458773),
            new LayoutKey(5.5, 2.25, 1, 1, 458775),
            new LayoutKey(6.5, 2.25, 1, 1, 458780),
            new LayoutKey(7.5, 2.25, 1, 1, 458776),
            new LayoutKey(8.5, 2.25, 1, 1, 458764),
            new LayoutKey(9.5, 2.25, 1, 1, 458770),
            new LayoutKey(10.5, 2.25, 1, 1, 458771),
            new LayoutKey(11.5, 2.25, 1, 1, 458799),
            new LayoutKey(12.5, 2.25, 1, 1, 458800),
            new LayoutKey(13.5, 2.25, 1.5, 1, 458801),
            new LayoutKey(15.25, 2.25, 1, 1, 458828),
            new LayoutKey(16.25, 2.25, 1, 1, 458829),
            new LayoutKey(17.25, 2.25, 1, 1, 458830),
            new LayoutKey(18.5, 2.25, 1, 1, 458847),
            new LayoutKey(19.5, 2.25, 1, 1, 458848),
            new LayoutKey(20.5, 2.25, 1, 1, 458849),
            new LayoutKey(21.5, 2.25, 1, 2, 458839),
            new LayoutKey(0, 3.25, 1.75, 1, 458809),
            new LayoutKey(1.75, 3.25, 1, 1, 458756),
            new LayoutKey(2.75, 3.25, 1, 1, 458774),
            new LayoutKey(3.75, 3.25, 1, 1, 458759),
            new LayoutKey(4.75, 3.25, 1, 1, 458761),
            new LayoutKey(5.75, 3.25, 1, 1, 458762),
            new LayoutKey(6.75, 3.25, 1, 1, 458763),
            new LayoutKey(7.75, 3.25, 1, 1, 458765),
            new LayoutKey(8.75, 3.25, 1, 1, 458766),
            new LayoutKey(9.75, 3.25, 1, 1, 458767),
            new LayoutKey(10.75, 3.25, 1, 1, 458803),
            new LayoutKey(11.75, 3.25, 1, 1, 458804),
            new LayoutKey(12.75, 3.25, 2.25, 1, 458792),
            new LayoutKey(18.5, 3.25, 1, 1, 458844),
            new LayoutKey(19.5, 3.25, 1, 1, 458845),
            new LayoutKey(20.5, 3.25, 1, 1, 458846),
            new LayoutKey(0, 4.25, 2.25, 1, 458977),
            new LayoutKey(2.25, 4.25, 1, 1, 458781),
            new LayoutKey(3.25, 4.25, 1, 1, 458779),
            new LayoutKey(4.25, 4.25, 1, 1, 458758),
            new LayoutKey(5.25, 4.25, 1, 1, 458777),
            new LayoutKey(6.25, 4.25, 1, 1, 458757),
            new LayoutKey(7.25, 4.25, 1, 1, 458769),
            new LayoutKey(8.25, 4.25, 1, 1, 458768),
            new LayoutKey(9.25, 4.25, 1, 1, 458806),
            new LayoutKey(10.25, 4.25, 1, 1, 458807),
            new LayoutKey(11.25, 4.25, 1, 1, 458808),
            new LayoutKey(12.25, 4.25, 2.75, 1, 458981),
            new LayoutKey(16.25, 4.25, 1, 1, 458834),
            new LayoutKey(18.5, 4.25, 1, 1, 458841),
            new LayoutKey(19.5, 4.25, 1, 1, 458842),
            new LayoutKey(20.5, 4.25, 1, 1, 458843),
            new LayoutKey(21.5, 4.25, 1, 2, 458840),
            new LayoutKey(0, 5.25, 1.25, 1, 458976),
            new LayoutKey(1.25, 5.25, 1.25, 1, 458979),
            new LayoutKey(2.5, 5.25, 1.25, 1, 458978),
            new LayoutKey(3.75, 5.25, 6.25, 1, 458796),
            new LayoutKey(10, 5.25, 1.25, 1, 458982),
            new LayoutKey(11.25, 5.25, 1.25, 1, 458983),
            new LayoutKey(12.5, 5.25, 1.25, 1, 458853),
            new LayoutKey(13.75, 5.25, 1.25, 1, 458980),
            new LayoutKey(15.25, 5.25, 1, 1, 458832),
            new LayoutKey(16.25, 5.25, 1, 1, 458833),
            new LayoutKey(17.25, 5.25, 1, 1, 458831),
            new LayoutKey(18.5, 5.25, 2, 1, 458850),
            new LayoutKey(20.5, 5.25, 1, 1, 458851),
        };

        /// <summary>
        /// Differs from FullsizeAnsi in three places. The 1.5-wide key ending row 2.25 is not
        /// present. Value 458792, 2.25 wide in row 3.25 of FullsizeAnsi, becomes a key at x 13.75,
        /// y 2.25, 1.25 wide and 2 high, ending at 13.75 + 1.25 = 15 and spanning two rows. Row
        /// 3.25 gains a 1-wide key at 12.75 that ends where the tall key starts. Row 4.25 starts
        /// with a 1.25-wide key plus an extra 1-wide key, so 1.25 + 1 = 2.25 still lines up. The
        /// tall key is listed with row 3.25, out of y order. There are 105 entries.
        /// </summary>
        internal static readonly LayoutKey[] FullsizeIso =
        {
            new LayoutKey(0, 0, 1, 1, 458793),
            new LayoutKey(2, 0, 1, 1, 458810),
            new LayoutKey(3, 0, 1, 1, 458811),
            new LayoutKey(4, 0, 1, 1, 458812),
            new LayoutKey(5, 0, 1, 1, 458813),
            new LayoutKey(6.5, 0, 1, 1, 458814),
            new LayoutKey(7.5, 0, 1, 1, 458815),
            new LayoutKey(8.5, 0, 1, 1, 458816),
            new LayoutKey(9.5, 0, 1, 1, 458817),
            new LayoutKey(11, 0, 1, 1, 458818),
            new LayoutKey(12, 0, 1, 1, 458819),
            new LayoutKey(13, 0, 1, 1, 458820),
            new LayoutKey(14, 0, 1, 1, 458821),
            new LayoutKey(15.25, 0, 1, 1, 458822),
            new LayoutKey(16.25, 0, 1, 1, 458823),
            new LayoutKey(17.25, 0, 1, 1, 458824),
            new LayoutKey(0, 1.25, 1, 1, 458805),
            new LayoutKey(1, 1.25, 1, 1, 458782),
            new LayoutKey(2, 1.25, 1, 1, 458783),
            new LayoutKey(3, 1.25, 1, 1, 458784),
            new LayoutKey(4, 1.25, 1, 1, 458785),
            new LayoutKey(5, 1.25, 1, 1, 458786),
            new LayoutKey(6, 1.25, 1, 1, 458787),
            new LayoutKey(7, 1.25, 1, 1, 458788),
            new LayoutKey(8, 1.25, 1, 1, 458789),
            new LayoutKey(9, 1.25, 1, 1, 458790),
            new LayoutKey(10, 1.25, 1, 1, 458791),
            new LayoutKey(11, 1.25, 1, 1, 458797),
            new LayoutKey(12, 1.25, 1, 1, 458798),
            new LayoutKey(13, 1.25, 2, 1, 458794),
            new LayoutKey(15.25, 1.25, 1, 1, 458825),
            new LayoutKey(16.25, 1.25, 1, 1, 458826),
            new LayoutKey(17.25, 1.25, 1, 1, 458827),
            new LayoutKey(18.5, 1.25, 1, 1, 458835),
            new LayoutKey(19.5, 1.25, 1, 1, 458836),
            new LayoutKey(20.5, 1.25, 1, 1, 458837),
            new LayoutKey(21.5, 1.25, 1, 1, 458838),
            new LayoutKey(0, 2.25, 1.5, 1, 458795),
            new LayoutKey(1.5, 2.25, 1, 1, 458772),
            new LayoutKey(2.5, 2.25, 1, 1, 458778),
            new LayoutKey(3.5, 2.25, 1, 1, 458760),
            new LayoutKey(4.5, 2.25, 1, 1, 458773),
            new LayoutKey(5.5, 2.25, 1, 1, 458775),
            new LayoutKey(6.5, 2.25, 1, 1, 458780),
            new LayoutKey(7.5, 2.25, 1, 1, 458776),
            new LayoutKey(8.5, 2.25, 1, 1, 458764),
            new LayoutKey(9.5, 2.25, 1, 1, 458770),
            new LayoutKey(10.5, 2.25, 1, 1, 458771),
            new LayoutKey(11.5, 2.25, 1, 1, 458799),
            new LayoutKey(12.5, 2.25, 1, 1, 458800),
            new LayoutKey(15.25, 2.25, 1, 1, 458828),
            new LayoutKey(16.25, 2.25, 1, 1, 458829),
            new LayoutKey(17.25, 2.25, 1, 1, 458830),
            new LayoutKey(18.5, 2.25, 1, 1, 458847),
            new LayoutKey(19.5, 2.25, 1, 1, 458848),
            new LayoutKey(20.5, 2.25, 1, 1, 458849),
            new LayoutKey(21.5, 2.25, 1, 2, 458839),
            new LayoutKey(0, 3.25, 1.75, 1, 458809),
            new LayoutKey(1.75, 3.25, 1, 1, 458756),
            new LayoutKey(2.75, 3.25, 1, 1, 458774),
            new LayoutKey(3.75, 3.25, 1, 1, 458759),
            new LayoutKey(4.75, 3.25, 1, 1, 458761),
            new LayoutKey(5.75, 3.25, 1, 1, 458762),
            new LayoutKey(6.75, 3.25, 1, 1, 458763),
            new LayoutKey(7.75, 3.25, 1, 1, 458765),
            new LayoutKey(8.75, 3.25, 1, 1, 458766),
            new LayoutKey(9.75, 3.25, 1, 1, 458767),
            new LayoutKey(10.75, 3.25, 1, 1, 458803),
            new LayoutKey(11.75, 3.25, 1, 1, 458804),
            new LayoutKey(12.75, 3.25, 1, 1, 458802),
            new LayoutKey(13.75, 2.25, 1.25, 2, 458792),
            new LayoutKey(18.5, 3.25, 1, 1, 458844),
            new LayoutKey(19.5, 3.25, 1, 1, 458845),
            new LayoutKey(20.5, 3.25, 1, 1, 458846),
            new LayoutKey(0, 4.25, 1.25, 1, 458977),
            new LayoutKey(1.25, 4.25, 1, 1, 458852),
            new LayoutKey(2.25, 4.25, 1, 1, 458781),
            new LayoutKey(3.25, 4.25, 1, 1, 458779),
            new LayoutKey(4.25, 4.25, 1, 1, 458758),
            new LayoutKey(5.25, 4.25, 1, 1, 458777),
            new LayoutKey(6.25, 4.25, 1, 1, 458757),
            new LayoutKey(7.25, 4.25, 1, 1, 458769),
            new LayoutKey(8.25, 4.25, 1, 1, 458768),
            new LayoutKey(9.25, 4.25, 1, 1, 458806),
            new LayoutKey(10.25, 4.25, 1, 1, 458807),
            new LayoutKey(11.25, 4.25, 1, 1, 458808),
            new LayoutKey(12.25, 4.25, 2.75, 1, 458981),
            new LayoutKey(16.25, 4.25, 1, 1, 458834),
            new LayoutKey(18.5, 4.25, 1, 1, 458841),
            new LayoutKey(19.5, 4.25, 1, 1, 458842),
            new LayoutKey(20.5, 4.25, 1, 1, 458843),
            new LayoutKey(21.5, 4.25, 1, 2, 458840),
            new LayoutKey(0, 5.25, 1.25, 1, 458976),
            new LayoutKey(1.25, 5.25, 1.25, 1, 458979),
            new LayoutKey(2.5, 5.25, 1.25, 1, 458978),
            new LayoutKey(3.75, 5.25, 6.25, 1, 458796),
            new LayoutKey(10, 5.25, 1.25, 1, 458982),
            new LayoutKey(11.25, 5.25, 1.25, 1, 458983),
            new LayoutKey(12.5, 5.25, 1.25, 1, 458853),
            new LayoutKey(13.75, 5.25, 1.25, 1, 458980),
            new LayoutKey(15.25, 5.25, 1, 1, 458832),
            new LayoutKey(16.25, 5.25, 1, 1, 458833),
            new LayoutKey(17.25, 5.25, 1, 1, 458831),
            new LayoutKey(18.5, 5.25, 2, 1, 458850),
            new LayoutKey(20.5, 5.25, 1, 1, 458851),
        };

        /// <summary>
        /// Identical to FullsizeAnsi in values, positions and order, plus four 1-wide keys on the
        /// top row at x 18.5, 19.5, 20.5 and 21.5, above the four-column block. Their values lie
        /// outside the 458xxx range that every other entry in this array uses. The top row now ends
        /// at 21.5 + 1 = 22.5, the same right edge as the rows below, giving 108 entries.
        /// </summary>
        internal static readonly LayoutKey[] FullsizeExtended =
        {
            new LayoutKey(0, 0, 1, 1, 458793),
            new LayoutKey(2, 0, 1, 1, 458810),
            new LayoutKey(3, 0, 1, 1, 458811),
            new LayoutKey(4, 0, 1, 1, 458812),
            new LayoutKey(5, 0, 1, 1, 458813),
            new LayoutKey(6.5, 0, 1, 1, 458814),
            new LayoutKey(7.5, 0, 1, 1, 458815),
            new LayoutKey(8.5, 0, 1, 1, 458816),
            new LayoutKey(9.5, 0, 1, 1, 458817),
            new LayoutKey(11, 0, 1, 1, 458818),
            new LayoutKey(12, 0, 1, 1, 458819),
            new LayoutKey(13, 0, 1, 1, 458820),
            new LayoutKey(14, 0, 1, 1, 458821),
            new LayoutKey(15.25, 0, 1, 1, 458822),
            new LayoutKey(16.25, 0, 1, 1, 458823),
            new LayoutKey(17.25, 0, 1, 1, 458824),
            new LayoutKey(18.5, 0, 1, 1, 786834),
            new LayoutKey(19.5, 0, 1, 1, 786658),
            new LayoutKey(20.5, 0, 1, 1, 786666),
            new LayoutKey(21.5, 0, 1, 1, 786665),
            new LayoutKey(0, 1.25, 1, 1, 458805),
            new LayoutKey(1, 1.25, 1, 1, 458782),
            new LayoutKey(2, 1.25, 1, 1, 458783),
            new LayoutKey(3, 1.25, 1, 1, 458784),
            new LayoutKey(4, 1.25, 1, 1, 458785),
            new LayoutKey(5, 1.25, 1, 1, 458786),
            new LayoutKey(6, 1.25, 1, 1, 458787),
            new LayoutKey(7, 1.25, 1, 1, 458788),
            new LayoutKey(8, 1.25, 1, 1, 458789),
            new LayoutKey(9, 1.25, 1, 1, 458790),
            new LayoutKey(10, 1.25, 1, 1, 458791),
            new LayoutKey(11, 1.25, 1, 1, 458797),
            new LayoutKey(12, 1.25, 1, 1, 458798),
            new LayoutKey(13, 1.25, 2, 1, 458794),
            new LayoutKey(15.25, 1.25, 1, 1, 458825),
            new LayoutKey(16.25, 1.25, 1, 1, 458826),
            new LayoutKey(17.25, 1.25, 1, 1, 458827),
            new LayoutKey(18.5, 1.25, 1, 1, 458835),
            new LayoutKey(19.5, 1.25, 1, 1, 458836),
            new LayoutKey(20.5, 1.25, 1, 1, 458837),
            new LayoutKey(21.5, 1.25, 1, 1, 458838),
            new LayoutKey(0, 2.25, 1.5, 1, 458795),
            new LayoutKey(1.5, 2.25, 1, 1, 458772),
            new LayoutKey(2.5, 2.25, 1, 1, 458778),
            new LayoutKey(3.5, 2.25, 1, 1, 458760),
            new LayoutKey(4.5, 2.25, 1, 1, 458773),
            new LayoutKey(5.5, 2.25, 1, 1, 458775),
            new LayoutKey(6.5, 2.25, 1, 1, 458780),
            new LayoutKey(7.5, 2.25, 1, 1, 458776),
            new LayoutKey(8.5, 2.25, 1, 1, 458764),
            new LayoutKey(9.5, 2.25, 1, 1, 458770),
            new LayoutKey(10.5, 2.25, 1, 1, 458771),
            new LayoutKey(11.5, 2.25, 1, 1, 458799),
            new LayoutKey(12.5, 2.25, 1, 1, 458800),
            new LayoutKey(13.5, 2.25, 1.5, 1, 458801),
            new LayoutKey(15.25, 2.25, 1, 1, 458828),
            new LayoutKey(16.25, 2.25, 1, 1, 458829),
            new LayoutKey(17.25, 2.25, 1, 1, 458830),
            new LayoutKey(18.5, 2.25, 1, 1, 458847),
            new LayoutKey(19.5, 2.25, 1, 1, 458848),
            new LayoutKey(20.5, 2.25, 1, 1, 458849),
            new LayoutKey(21.5, 2.25, 1, 2, 458839),
            new LayoutKey(0, 3.25, 1.75, 1, 458809),
            new LayoutKey(1.75, 3.25, 1, 1, 458756),
            new LayoutKey(2.75, 3.25, 1, 1, 458774),
            new LayoutKey(3.75, 3.25, 1, 1, 458759),
            new LayoutKey(4.75, 3.25, 1, 1, 458761),
            new LayoutKey(5.75, 3.25, 1, 1, 458762),
            new LayoutKey(6.75, 3.25, 1, 1, 458763),
            new LayoutKey(7.75, 3.25, 1, 1, 458765),
            new LayoutKey(8.75, 3.25, 1, 1, 458766),
            new LayoutKey(9.75, 3.25, 1, 1, 458767),
            new LayoutKey(10.75, 3.25, 1, 1, 458803),
            new LayoutKey(11.75, 3.25, 1, 1, 458804),
            new LayoutKey(12.75, 3.25, 2.25, 1, 458792),
            new LayoutKey(18.5, 3.25, 1, 1, 458844),
            new LayoutKey(19.5, 3.25, 1, 1, 458845),
            new LayoutKey(20.5, 3.25, 1, 1, 458846),
            new LayoutKey(0, 4.25, 2.25, 1, 458977),
            new LayoutKey(2.25, 4.25, 1, 1, 458781),
            new LayoutKey(3.25, 4.25, 1, 1, 458779),
            new LayoutKey(4.25, 4.25, 1, 1, 458758),
            new LayoutKey(5.25, 4.25, 1, 1, 458777),
            new LayoutKey(6.25, 4.25, 1, 1, 458757),
            new LayoutKey(7.25, 4.25, 1, 1, 458769),
            new LayoutKey(8.25, 4.25, 1, 1, 458768),
            new LayoutKey(9.25, 4.25, 1, 1, 458806),
            new LayoutKey(10.25, 4.25, 1, 1, 458807),
            new LayoutKey(11.25, 4.25, 1, 1, 458808),
            new LayoutKey(12.25, 4.25, 2.75, 1, 458981),
            new LayoutKey(16.25, 4.25, 1, 1, 458834),
            new LayoutKey(18.5, 4.25, 1, 1, 458841),
            new LayoutKey(19.5, 4.25, 1, 1, 458842),
            new LayoutKey(20.5, 4.25, 1, 1, 458843),
            new LayoutKey(21.5, 4.25, 1, 2, 458840),
            new LayoutKey(0, 5.25, 1.25, 1, 458976),
            new LayoutKey(1.25, 5.25, 1.25, 1, 458979),
            new LayoutKey(2.5, 5.25, 1.25, 1, 458978),
            new LayoutKey(3.75, 5.25, 6.25, 1, 458796),
            new LayoutKey(10, 5.25, 1.25, 1, 458982),
            new LayoutKey(11.25, 5.25, 1.25, 1, 458983),
            new LayoutKey(12.5, 5.25, 1.25, 1, 458853),
            new LayoutKey(13.75, 5.25, 1.25, 1, 458980),
            new LayoutKey(15.25, 5.25, 1, 1, 458832),
            new LayoutKey(16.25, 5.25, 1, 1, 458833),
            new LayoutKey(17.25, 5.25, 1, 1, 458831),
            new LayoutKey(18.5, 5.25, 2, 1, 458850),
            new LayoutKey(20.5, 5.25, 1, 1, 458851),
        };

        /// <summary>
        /// FullsizeAnsi with the four-column block at x 18.5 and beyond removed from every row,
        /// which drops 17 entries and leaves 87. All other keys keep their FullsizeAnsi positions.
        /// The right edge is therefore 17.25 + 1 = 18.25, and the quarter-unit gaps between y 0 and
        /// 1.25 and between x 15 and 15.25 remain. Several BuildTable rows share this array, one of
        /// them flagged approximate.
        /// </summary>
        internal static readonly LayoutKey[] Tkl =
        {
            new LayoutKey(0, 0, 1, 1, 458793),
            new LayoutKey(2, 0, 1, 1, 458810),
            new LayoutKey(3, 0, 1, 1, 458811),
            new LayoutKey(4, 0, 1, 1, 458812),
            new LayoutKey(5, 0, 1, 1, 458813),
            new LayoutKey(6.5, 0, 1, 1, 458814),
            new LayoutKey(7.5, 0, 1, 1, 458815),
            new LayoutKey(8.5, 0, 1, 1, 458816),
            new LayoutKey(9.5, 0, 1, 1, 458817),
            new LayoutKey(11, 0, 1, 1, 458818),
            new LayoutKey(12, 0, 1, 1, 458819),
            new LayoutKey(13, 0, 1, 1, 458820),
            new LayoutKey(14, 0, 1, 1, 458821),
            new LayoutKey(15.25, 0, 1, 1, 458822),
            new LayoutKey(16.25, 0, 1, 1, 458823),
            new LayoutKey(17.25, 0, 1, 1, 458824),
            new LayoutKey(0, 1.25, 1, 1, 458805),
            new LayoutKey(1, 1.25, 1, 1, 458782),
            new LayoutKey(2, 1.25, 1, 1, 458783),
            new LayoutKey(3, 1.25, 1, 1, 458784),
            new LayoutKey(4, 1.25, 1, 1, 458785),
            new LayoutKey(5, 1.25, 1, 1, 458786),
            new LayoutKey(6, 1.25, 1, 1, 458787),
            new LayoutKey(7, 1.25, 1, 1, 458788),
            new LayoutKey(8, 1.25, 1, 1, 458789),
            new LayoutKey(9, 1.25, 1, 1, 458790),
            new LayoutKey(10, 1.25, 1, 1, 458791),
            new LayoutKey(11, 1.25, 1, 1, 458797),
            new LayoutKey(12, 1.25, 1, 1, 458798),
            new LayoutKey(13, 1.25, 2, 1, 458794),
            new LayoutKey(15.25, 1.25, 1, 1, 458825),
            new LayoutKey(16.25, 1.25, 1, 1, 458826),
            new LayoutKey(17.25, 1.25, 1, 1, 458827),
            new LayoutKey(0, 2.25, 1.5, 1, 458795),
            new LayoutKey(1.5, 2.25, 1, 1, 458772),
            new LayoutKey(2.5, 2.25, 1, 1, 458778),
            new LayoutKey(3.5, 2.25, 1, 1, 458760),
            new LayoutKey(4.5, 2.25, 1, 1, 458773),
            new LayoutKey(5.5, 2.25, 1, 1, 458775),
            new LayoutKey(6.5, 2.25, 1, 1, 458780),
            new LayoutKey(7.5, 2.25, 1, 1, 458776),
            new LayoutKey(8.5, 2.25, 1, 1, 458764),
            new LayoutKey(9.5, 2.25, 1, 1, 458770),
            new LayoutKey(10.5, 2.25, 1, 1, 458771),
            new LayoutKey(11.5, 2.25, 1, 1, 458799),
            new LayoutKey(12.5, 2.25, 1, 1, 458800),
            new LayoutKey(13.5, 2.25, 1.5, 1, 458801),
            new LayoutKey(15.25, 2.25, 1, 1, 458828),
            new LayoutKey(16.25, 2.25, 1, 1, 458829),
            new LayoutKey(17.25, 2.25, 1, 1, 458830),
            new LayoutKey(0, 3.25, 1.75, 1, 458809),
            new LayoutKey(1.75, 3.25, 1, 1, 458756),
            new LayoutKey(2.75, 3.25, 1, 1, 458774),
            new LayoutKey(3.75, 3.25, 1, 1, 458759),
            new LayoutKey(4.75, 3.25, 1, 1, 458761),
            new LayoutKey(5.75, 3.25, 1, 1, 458762),
            new LayoutKey(6.75, 3.25, 1, 1, 458763),
            new LayoutKey(7.75, 3.25, 1, 1, 458765),
            new LayoutKey(8.75, 3.25, 1, 1, 458766),
            new LayoutKey(9.75, 3.25, 1, 1, 458767),
            new LayoutKey(10.75, 3.25, 1, 1, 458803),
            new LayoutKey(11.75, 3.25, 1, 1, 458804),
            new LayoutKey(12.75, 3.25, 2.25, 1, 458792),
            new LayoutKey(0, 4.25, 2.25, 1, 458977),
            new LayoutKey(2.25, 4.25, 1, 1, 458781),
            new LayoutKey(3.25, 4.25, 1, 1, 458779),
            new LayoutKey(4.25, 4.25, 1, 1, 458758),
            new LayoutKey(5.25, 4.25, 1, 1, 458777),
            new LayoutKey(6.25, 4.25, 1, 1, 458757),
            new LayoutKey(7.25, 4.25, 1, 1, 458769),
            new LayoutKey(8.25, 4.25, 1, 1, 458768),
            new LayoutKey(9.25, 4.25, 1, 1, 458806),
            new LayoutKey(10.25, 4.25, 1, 1, 458807),
            new LayoutKey(11.25, 4.25, 1, 1, 458808),
            new LayoutKey(12.25, 4.25, 2.75, 1, 458981),
            new LayoutKey(16.25, 4.25, 1, 1, 458834),
            new LayoutKey(0, 5.25, 1.25, 1, 458976),
            new LayoutKey(1.25, 5.25, 1.25, 1, 458979),
            new LayoutKey(2.5, 5.25, 1.25, 1, 458978),
            new LayoutKey(3.75, 5.25, 6.25, 1, 458796),
            new LayoutKey(10, 5.25, 1.25, 1, 458982),
            new LayoutKey(11.25, 5.25, 1.25, 1, 458983),
            new LayoutKey(12.5, 5.25, 1.25, 1, 458853),
            new LayoutKey(13.75, 5.25, 1.25, 1, 458980),
            new LayoutKey(15.25, 5.25, 1, 1, 458832),
            new LayoutKey(16.25, 5.25, 1, 1, 458833),
            new LayoutKey(17.25, 5.25, 1, 1, 458831),
        };

        /// <summary>
        /// Rows sit at whole-unit y values 0 to 5 with no quarter-unit offset, and the top row
        /// packs 16 keys from 0 to 16 with no gaps. A column at x 15 holds a key in every row, so
        /// each row ends at 16. The top row keeps 458822 and 458824 but not 458823, which
        /// FullsizeAnsi places between them. Row 4 shrinks the wide right key to 1.75 so that 12.25
        /// + 1.75 = 14 meets the key at 14. Row 5 uses 1-wide keys from 10 to 16. There are 84
        /// entries.
        /// </summary>
        internal static readonly LayoutKey[] SeventyFive =
        {
            new LayoutKey(0, 0, 1, 1, 458793),
            new LayoutKey(1, 0, 1, 1, 458810),
            new LayoutKey(2, 0, 1, 1, 458811),
            new LayoutKey(3, 0, 1, 1, 458812),
            new LayoutKey(4, 0, 1, 1, 458813),
            new LayoutKey(5, 0, 1, 1, 458814),
            new LayoutKey(6, 0, 1, 1, 458815),
            new LayoutKey(7, 0, 1, 1, 458816),
            new LayoutKey(8, 0, 1, 1, 458817),
            new LayoutKey(9, 0, 1, 1, 458818),
            new LayoutKey(10, 0, 1, 1, 458819),
            new LayoutKey(11, 0, 1, 1, 458820),
            new LayoutKey(12, 0, 1, 1, 458821),
            new LayoutKey(13, 0, 1, 1, 458822),
            new LayoutKey(14, 0, 1, 1, 458824),
            new LayoutKey(15, 0, 1, 1, 458828),
            new LayoutKey(0, 1, 1, 1, 458805),
            new LayoutKey(1, 1, 1, 1, 458782),
            new LayoutKey(2, 1, 1, 1, 458783),
            new LayoutKey(3, 1, 1, 1, 458784),
            new LayoutKey(4, 1, 1, 1, 458785),
            new LayoutKey(5, 1, 1, 1, 458786),
            new LayoutKey(6, 1, 1, 1, 458787),
            new LayoutKey(7, 1, 1, 1, 458788),
            new LayoutKey(8, 1, 1, 1, 458789),
            new LayoutKey(9, 1, 1, 1, 458790),
            new LayoutKey(10, 1, 1, 1, 458791),
            new LayoutKey(11, 1, 1, 1, 458797),
            new LayoutKey(12, 1, 1, 1, 458798),
            new LayoutKey(13, 1, 2, 1, 458794),
            new LayoutKey(15, 1, 1, 1, 458826),
            new LayoutKey(0, 2, 1.5, 1, 458795),
            new LayoutKey(1.5, 2, 1, 1, 458772),
            new LayoutKey(2.5, 2, 1, 1, 458778),
            new LayoutKey(3.5, 2, 1, 1, 458760),
            new LayoutKey(4.5, 2, 1, 1, 458773),
            new LayoutKey(5.5, 2, 1, 1, 458775),
            new LayoutKey(6.5, 2, 1, 1, 458780),
            new LayoutKey(7.5, 2, 1, 1, 458776),
            new LayoutKey(8.5, 2, 1, 1, 458764),
            new LayoutKey(9.5, 2, 1, 1, 458770),
            new LayoutKey(10.5, 2, 1, 1, 458771),
            new LayoutKey(11.5, 2, 1, 1, 458799),
            new LayoutKey(12.5, 2, 1, 1, 458800),
            new LayoutKey(13.5, 2, 1.5, 1, 458801),
            new LayoutKey(15, 2, 1, 1, 458827),
            new LayoutKey(0, 3, 1.75, 1, 458809),
            new LayoutKey(1.75, 3, 1, 1, 458756),
            new LayoutKey(2.75, 3, 1, 1, 458774),
            new LayoutKey(3.75, 3, 1, 1, 458759),
            new LayoutKey(4.75, 3, 1, 1, 458761),
            new LayoutKey(5.75, 3, 1, 1, 458762),
            new LayoutKey(6.75, 3, 1, 1, 458763),
            new LayoutKey(7.75, 3, 1, 1, 458765),
            new LayoutKey(8.75, 3, 1, 1, 458766),
            new LayoutKey(9.75, 3, 1, 1, 458767),
            new LayoutKey(10.75, 3, 1, 1, 458803),
            new LayoutKey(11.75, 3, 1, 1, 458804),
            new LayoutKey(12.75, 3, 2.25, 1, 458792),
            new LayoutKey(15, 3, 1, 1, 458830),
            new LayoutKey(0, 4, 2.25, 1, 458977),
            new LayoutKey(2.25, 4, 1, 1, 458781),
            new LayoutKey(3.25, 4, 1, 1, 458779),
            new LayoutKey(4.25, 4, 1, 1, 458758),
            new LayoutKey(5.25, 4, 1, 1, 458777),
            new LayoutKey(6.25, 4, 1, 1, 458757),
            new LayoutKey(7.25, 4, 1, 1, 458769),
            new LayoutKey(8.25, 4, 1, 1, 458768),
            new LayoutKey(9.25, 4, 1, 1, 458806),
            new LayoutKey(10.25, 4, 1, 1, 458807),
            new LayoutKey(11.25, 4, 1, 1, 458808),
            new LayoutKey(12.25, 4, 1.75, 1, 458981),
            new LayoutKey(14, 4, 1, 1, 458834),
            new LayoutKey(15, 4, 1, 1, 458829),
            new LayoutKey(0, 5, 1.25, 1, 458976),
            new LayoutKey(1.25, 5, 1.25, 1, 458979),
            new LayoutKey(2.5, 5, 1.25, 1, 458978),
            new LayoutKey(3.75, 5, 6.25, 1, 458796),
            new LayoutKey(10, 5, 1, 1, 458982),
            new LayoutKey(11, 5, 1, 1, 458983),
            new LayoutKey(12, 5, 1, 1, 458980),
            new LayoutKey(13, 5, 1, 1, 458832),
            new LayoutKey(14, 5, 1, 1, 458833),
            new LayoutKey(15, 5, 1, 1, 458831),
        };

        /// <summary>
        /// SeventyFive without its top row, moved up one unit so the rows run from y 0 to 4. Row 0
        /// starts with 458793, SeventyFive's top-left value, where SeventyFive's number row has
        /// 458805. The bottom row matches SeventyFive's except at x 11, where the key has a zero
        /// value and the MO(1) token, which passes FixedLegend's MO( test. As a result, 458983
        /// appears nowhere in this array. There are 68 entries, and every row still ends at 16.
        /// </summary>
        internal static readonly LayoutKey[] SixtyFive =
        {
            new LayoutKey(0, 0, 1, 1, 458793),
            new LayoutKey(1, 0, 1, 1, 458782),
            new LayoutKey(2, 0, 1, 1, 458783),
            new LayoutKey(3, 0, 1, 1, 458784),
            new LayoutKey(4, 0, 1, 1, 458785),
            new LayoutKey(5, 0, 1, 1, 458786),
            new LayoutKey(6, 0, 1, 1, 458787),
            new LayoutKey(7, 0, 1, 1, 458788),
            new LayoutKey(8, 0, 1, 1, 458789),
            new LayoutKey(9, 0, 1, 1, 458790),
            new LayoutKey(10, 0, 1, 1, 458791),
            new LayoutKey(11, 0, 1, 1, 458797),
            new LayoutKey(12, 0, 1, 1, 458798),
            new LayoutKey(13, 0, 2, 1, 458794),
            new LayoutKey(15, 0, 1, 1, 458826),
            new LayoutKey(0, 1, 1.5, 1, 458795),
            new LayoutKey(1.5, 1, 1, 1, 458772),
            new LayoutKey(2.5, 1, 1, 1, 458778),
            new LayoutKey(3.5, 1, 1, 1, 458760),
            new LayoutKey(4.5, 1, 1, 1, 458773),
            new LayoutKey(5.5, 1, 1, 1, 458775),
            new LayoutKey(6.5, 1, 1, 1, 458780),
            new LayoutKey(7.5, 1, 1, 1, 458776),
            new LayoutKey(8.5, 1, 1, 1, 458764),
            new LayoutKey(9.5, 1, 1, 1, 458770),
            new LayoutKey(10.5, 1, 1, 1, 458771),
            new LayoutKey(11.5, 1, 1, 1, 458799),
            new LayoutKey(12.5, 1, 1, 1, 458800),
            new LayoutKey(13.5, 1, 1.5, 1, 458801),
            new LayoutKey(15, 1, 1, 1, 458827),
            new LayoutKey(0, 2, 1.75, 1, 458809),
            new LayoutKey(1.75, 2, 1, 1, 458756),
            new LayoutKey(2.75, 2, 1, 1, 458774),
            new LayoutKey(3.75, 2, 1, 1, 458759),
            new LayoutKey(4.75, 2, 1, 1, 458761),
            new LayoutKey(5.75, 2, 1, 1, 458762),
            new LayoutKey(6.75, 2, 1, 1, 458763),
            new LayoutKey(7.75, 2, 1, 1, 458765),
            new LayoutKey(8.75, 2, 1, 1, 458766),
            new LayoutKey(9.75, 2, 1, 1, 458767),
            new LayoutKey(10.75, 2, 1, 1, 458803),
            new LayoutKey(11.75, 2, 1, 1, 458804),
            new LayoutKey(12.75, 2, 2.25, 1, 458792),
            new LayoutKey(15, 2, 1, 1, 458830),
            new LayoutKey(0, 3, 2.25, 1, 458977),
            new LayoutKey(2.25, 3, 1, 1, 458781),
            new LayoutKey(3.25, 3, 1, 1, 458779),
            new LayoutKey(4.25, 3, 1, 1, 458758),
            new LayoutKey(5.25, 3, 1, 1, 458777),
            new LayoutKey(6.25, 3, 1, 1, 458757),
            new LayoutKey(7.25, 3, 1, 1, 458769),
            new LayoutKey(8.25, 3, 1, 1, 458768),
            new LayoutKey(9.25, 3, 1, 1, 458806),
            new LayoutKey(10.25, 3, 1, 1, 458807),
            new LayoutKey(11.25, 3, 1, 1, 458808),
            new LayoutKey(12.25, 3, 1.75, 1, 458981),
            new LayoutKey(14, 3, 1, 1, 458834),
            new LayoutKey(15, 3, 1, 1, 458829),
            new LayoutKey(0, 4, 1.25, 1, 458976),
            new LayoutKey(1.25, 4, 1.25, 1, 458979),
            new LayoutKey(2.5, 4, 1.25, 1, 458978),
            new LayoutKey(3.75, 4, 6.25, 1, 458796),
            new LayoutKey(10, 4, 1, 1, 458982),
            new LayoutKey(11, 4, 1, 1, 0, "MO(1)"),
            new LayoutKey(12, 4, 1, 1, 458980),
            new LayoutKey(13, 4, 1, 1, 458832),
            new LayoutKey(14, 4, 1, 1, 458833),
            new LayoutKey(15, 4, 1, 1, 458831),
        };

        /// <summary>
        /// Rows 0 to 3 are identical to SixtyFive. On the bottom row, after the 6.25-wide key, a
        /// 1.25-wide key sits at 10 and the MO(1) token key is 1.25 wide at 11.25. That ends at
        /// 11.25 + 1.25 = 12.5, leaving half a unit empty before the three 1-wide keys at 13, 14
        /// and 15. SixtyFive's 458980 key has no counterpart here, leaving 67 entries.
        /// </summary>
        internal static readonly LayoutKey[] SixtyFiveBlocker =
        {
            new LayoutKey(0, 0, 1, 1, 458793),
            new LayoutKey(1, 0, 1, 1, 458782),
            new LayoutKey(2, 0, 1, 1, 458783),
            new LayoutKey(3, 0, 1, 1, 458784),
            new LayoutKey(4, 0, 1, 1, 458785),
            new LayoutKey(5, 0, 1, 1, 458786),
            new LayoutKey(6, 0, 1, 1, 458787),
            new LayoutKey(7, 0, 1, 1, 458788),
            new LayoutKey(8, 0, 1, 1, 458789),
            new LayoutKey(9, 0, 1, 1, 458790),
            new LayoutKey(10, 0, 1, 1, 458791),
            new LayoutKey(11, 0, 1, 1, 458797),
            new LayoutKey(12, 0, 1, 1, 458798),
            new LayoutKey(13, 0, 2, 1, 458794),
            new LayoutKey(15, 0, 1, 1, 458826),
            new LayoutKey(0, 1, 1.5, 1, 458795),
            new LayoutKey(1.5, 1, 1, 1, 458772),
            new LayoutKey(2.5, 1, 1, 1, 458778),
            new LayoutKey(3.5, 1, 1, 1, 458760),
            new LayoutKey(4.5, 1, 1, 1, 458773),
            new LayoutKey(5.5, 1, 1, 1, 458775),
            new LayoutKey(6.5, 1, 1, 1, 458780),
            new LayoutKey(7.5, 1, 1, 1, 458776),
            new LayoutKey(8.5, 1, 1, 1, 458764),
            new LayoutKey(9.5, 1, 1, 1, 458770),
            new LayoutKey(10.5, 1, 1, 1, 458771),
            new LayoutKey(11.5, 1, 1, 1, 458799),
            new LayoutKey(12.5, 1, 1, 1, 458800),
            new LayoutKey(13.5, 1, 1.5, 1, 458801),
            new LayoutKey(15, 1, 1, 1, 458827),
            new LayoutKey(0, 2, 1.75, 1, 458809),
            new LayoutKey(1.75, 2, 1, 1, 458756),
            new LayoutKey(2.75, 2, 1, 1, 458774),
            new LayoutKey(3.75, 2, 1, 1, 458759),
            new LayoutKey(4.75, 2, 1, 1, 458761),
            new LayoutKey(5.75, 2, 1, 1, 458762),
            new LayoutKey(6.75, 2, 1, 1, 458763),
            new LayoutKey(7.75, 2, 1, 1, 458765),
            new LayoutKey(8.75, 2, 1, 1, 458766),
            new LayoutKey(9.75, 2, 1, 1, 458767),
            new LayoutKey(10.75, 2, 1, 1, 458803),
            new LayoutKey(11.75, 2, 1, 1, 458804),
            new LayoutKey(12.75, 2, 2.25, 1, 458792),
            new LayoutKey(15, 2, 1, 1, 458830),
            new LayoutKey(0, 3, 2.25, 1, 458977),
            new LayoutKey(2.25, 3, 1, 1, 458781),
            new LayoutKey(3.25, 3, 1, 1, 458779),
            new LayoutKey(4.25, 3, 1, 1, 458758),
            new LayoutKey(5.25, 3, 1, 1, 458777),
            new LayoutKey(6.25, 3, 1, 1, 458757),
            new LayoutKey(7.25, 3, 1, 1, 458769),
            new LayoutKey(8.25, 3, 1, 1, 458768),
            new LayoutKey(9.25, 3, 1, 1, 458806),
            new LayoutKey(10.25, 3, 1, 1, 458807),
            new LayoutKey(11.25, 3, 1, 1, 458808),
            new LayoutKey(12.25, 3, 1.75, 1, 458981),
            new LayoutKey(14, 3, 1, 1, 458834),
            new LayoutKey(15, 3, 1, 1, 458829),
            new LayoutKey(0, 4, 1.25, 1, 458976),
            new LayoutKey(1.25, 4, 1.25, 1, 458979),
            new LayoutKey(2.5, 4, 1.25, 1, 458978),
            new LayoutKey(3.75, 4, 6.25, 1, 458796),
            new LayoutKey(10, 4, 1.25, 1, 458982),
            new LayoutKey(11.25, 4, 1.25, 1, 0, "MO(1)"),
            new LayoutKey(13, 4, 1, 1, 458832),
            new LayoutKey(14, 4, 1, 1, 458833),
            new LayoutKey(15, 4, 1, 1, 458831),
        };

        /// <summary>
        /// Five rows at y 0 to 4 with no right-hand column, each ending at 15, for example 12.25 +
        /// 2.75 = 15 and 13.75 + 1.25 = 15. Unlike SixtyFive, row 0 begins with 458805, 458793 does
        /// not appear at all, and there is no token key. The bottom row keeps four 1.25-wide keys
        /// after the 6.25-wide one. There are 61 entries, used by a single profile.
        /// </summary>
        internal static readonly LayoutKey[] Sixty =
        {
            new LayoutKey(0, 0, 1, 1, 458805),
            new LayoutKey(1, 0, 1, 1, 458782),
            new LayoutKey(2, 0, 1, 1, 458783),
            new LayoutKey(3, 0, 1, 1, 458784),
            new LayoutKey(4, 0, 1, 1, 458785),
            new LayoutKey(5, 0, 1, 1, 458786),
            new LayoutKey(6, 0, 1, 1, 458787),
            new LayoutKey(7, 0, 1, 1, 458788),
            new LayoutKey(8, 0, 1, 1, 458789),
            new LayoutKey(9, 0, 1, 1, 458790),
            new LayoutKey(10, 0, 1, 1, 458791),
            new LayoutKey(11, 0, 1, 1, 458797),
            new LayoutKey(12, 0, 1, 1, 458798),
            new LayoutKey(13, 0, 2, 1, 458794),
            new LayoutKey(0, 1, 1.5, 1, 458795),
            new LayoutKey(1.5, 1, 1, 1, 458772),
            new LayoutKey(2.5, 1, 1, 1, 458778),
            new LayoutKey(3.5, 1, 1, 1, 458760),
            new LayoutKey(4.5, 1, 1, 1, 458773),
            new LayoutKey(5.5, 1, 1, 1, 458775),
            new LayoutKey(6.5, 1, 1, 1, 458780),
            new LayoutKey(7.5, 1, 1, 1, 458776),
            new LayoutKey(8.5, 1, 1, 1, 458764),
            new LayoutKey(9.5, 1, 1, 1, 458770),
            new LayoutKey(10.5, 1, 1, 1, 458771),
            new LayoutKey(11.5, 1, 1, 1, 458799),
            new LayoutKey(12.5, 1, 1, 1, 458800),
            new LayoutKey(13.5, 1, 1.5, 1, 458801),
            new LayoutKey(0, 2, 1.75, 1, 458809),
            new LayoutKey(1.75, 2, 1, 1, 458756),
            new LayoutKey(2.75, 2, 1, 1, 458774),
            new LayoutKey(3.75, 2, 1, 1, 458759),
            new LayoutKey(4.75, 2, 1, 1, 458761),
            new LayoutKey(5.75, 2, 1, 1, 458762),
            new LayoutKey(6.75, 2, 1, 1, 458763),
            new LayoutKey(7.75, 2, 1, 1, 458765),
            new LayoutKey(8.75, 2, 1, 1, 458766),
            new LayoutKey(9.75, 2, 1, 1, 458767),
            new LayoutKey(10.75, 2, 1, 1, 458803),
            new LayoutKey(11.75, 2, 1, 1, 458804),
            new LayoutKey(12.75, 2, 2.25, 1, 458792),
            new LayoutKey(0, 3, 2.25, 1, 458977),
            new LayoutKey(2.25, 3, 1, 1, 458781),
            new LayoutKey(3.25, 3, 1, 1, 458779),
            new LayoutKey(4.25, 3, 1, 1, 458758),
            new LayoutKey(5.25, 3, 1, 1, 458777),
            new LayoutKey(6.25, 3, 1, 1, 458757),
            new LayoutKey(7.25, 3, 1, 1, 458769),
            new LayoutKey(8.25, 3, 1, 1, 458768),
            new LayoutKey(9.25, 3, 1, 1, 458806),
            new LayoutKey(10.25, 3, 1, 1, 458807),
            new LayoutKey(11.25, 3, 1, 1, 458808),
            new LayoutKey(12.25, 3, 2.75, 1, 458981),
            new LayoutKey(0, 4, 1.25, 1, 458976),
            new LayoutKey(1.25, 4, 1.25, 1, 458979),
            new LayoutKey(2.5, 4, 1.25, 1, 458978),
            new LayoutKey(3.75, 4, 6.25, 1, 458796),
            new LayoutKey(10, 4, 1.25, 1, 458982),
            new LayoutKey(11.25, 4, 1.25, 1, 458983),
            new LayoutKey(12.5, 4, 1.25, 1, 458853),
            new LayoutKey(13.75, 4, 1.25, 1, 458980),
        };

        /// <summary>
        /// Five rows with a right edge at 15. Row 0 holds fifteen 1-wide keys ending with 458801
        /// and 458805, values FullsizeAnsi puts at the end of row 2.25 and the start of row 1.25.
        /// Row 2 starts with 458976, which other arrays place at the bottom-left corner, and row 3
        /// ends with the MO(1) token key at 14. The bottom row runs only from 1.5 to 12.5 + 1 =
        /// 13.5, leaving 1.5 units empty at each end. Its outer pairs are swapped relative to
        /// FullsizeAnsi: 458978 comes before 458979, and 458983 before 458982. There are 60
        /// entries.
        /// </summary>
        internal static readonly LayoutKey[] Hhkb =
        {
            new LayoutKey(0, 0, 1, 1, 458793),
            new LayoutKey(1, 0, 1, 1, 458782),
            new LayoutKey(2, 0, 1, 1, 458783),
            new LayoutKey(3, 0, 1, 1, 458784),
            new LayoutKey(4, 0, 1, 1, 458785),
            new LayoutKey(5, 0, 1, 1, 458786),
            new LayoutKey(6, 0, 1, 1, 458787),
            new LayoutKey(7, 0, 1, 1, 458788),
            new LayoutKey(8, 0, 1, 1, 458789),
            new LayoutKey(9, 0, 1, 1, 458790),
            new LayoutKey(10, 0, 1, 1, 458791),
            new LayoutKey(11, 0, 1, 1, 458797),
            new LayoutKey(12, 0, 1, 1, 458798),
            new LayoutKey(13, 0, 1, 1, 458801),
            new LayoutKey(14, 0, 1, 1, 458805),
            new LayoutKey(0, 1, 1.5, 1, 458795),
            new LayoutKey(1.5, 1, 1, 1, 458772),
            new LayoutKey(2.5, 1, 1, 1, 458778),
            new LayoutKey(3.5, 1, 1, 1, 458760),
            new LayoutKey(4.5, 1, 1, 1, 458773),
            new LayoutKey(5.5, 1, 1, 1, 458775),
            new LayoutKey(6.5, 1, 1, 1, 458780),
            new LayoutKey(7.5, 1, 1, 1, 458776),
            new LayoutKey(8.5, 1, 1, 1, 458764),
            new LayoutKey(9.5, 1, 1, 1, 458770),
            new LayoutKey(10.5, 1, 1, 1, 458771),
            new LayoutKey(11.5, 1, 1, 1, 458799),
            new LayoutKey(12.5, 1, 1, 1, 458800),
            new LayoutKey(13.5, 1, 1.5, 1, 458794),
            new LayoutKey(0, 2, 1.75, 1, 458976),
            new LayoutKey(1.75, 2, 1, 1, 458756),
            new LayoutKey(2.75, 2, 1, 1, 458774),
            new LayoutKey(3.75, 2, 1, 1, 458759),
            new LayoutKey(4.75, 2, 1, 1, 458761),
            new LayoutKey(5.75, 2, 1, 1, 458762),
            new LayoutKey(6.75, 2, 1, 1, 458763),
            new LayoutKey(7.75, 2, 1, 1, 458765),
            new LayoutKey(8.75, 2, 1, 1, 458766),
            new LayoutKey(9.75, 2, 1, 1, 458767),
            new LayoutKey(10.75, 2, 1, 1, 458803),
            new LayoutKey(11.75, 2, 1, 1, 458804),
            new LayoutKey(12.75, 2, 2.25, 1, 458792),
            new LayoutKey(0, 3, 2.25, 1, 458977),
            new LayoutKey(2.25, 3, 1, 1, 458781),
            new LayoutKey(3.25, 3, 1, 1, 458779),
            new LayoutKey(4.25, 3, 1, 1, 458758),
            new LayoutKey(5.25, 3, 1, 1, 458777),
            new LayoutKey(6.25, 3, 1, 1, 458757),
            new LayoutKey(7.25, 3, 1, 1, 458769),
            new LayoutKey(8.25, 3, 1, 1, 458768),
            new LayoutKey(9.25, 3, 1, 1, 458806),
            new LayoutKey(10.25, 3, 1, 1, 458807),
            new LayoutKey(11.25, 3, 1, 1, 458808),
            new LayoutKey(12.25, 3, 1.75, 1, 458981),
            new LayoutKey(14, 3, 1, 1, 0, "MO(1)"),
            new LayoutKey(1.5, 4, 1, 1, 458978),
            new LayoutKey(2.5, 4, 1.5, 1, 458979),
            new LayoutKey(4, 4, 7, 1, 458796),
            new LayoutKey(11, 4, 1.5, 1, 458983),
            new LayoutKey(12.5, 4, 1, 1, 458982),
        };

        /// <summary>
        /// The right edge is again 15. A 1.25-wide, 2-high key at x 13.75, y 1 spans rows 1 and 2
        /// and is listed among the row 2 entries. Before it, row 1 stops at 12.5 + 1 = 13.5 and row
        /// 2 at 12.75 + 1 = 13.75. The bottom row has two MO(1) token keys, at 0 and 10.75, each
        /// followed by a quarter-unit gap (1 to 1.25 and 11.75 to 12), and a 2.5-wide key from 5.25
        /// to 7.75. Values 458887 to 458891 appear only in this array, which has 69 entries.
        /// </summary>
        internal static readonly LayoutKey[] HhkbJis =
        {
            new LayoutKey(0, 0, 1, 1, 458793),
            new LayoutKey(1, 0, 1, 1, 458782),
            new LayoutKey(2, 0, 1, 1, 458783),
            new LayoutKey(3, 0, 1, 1, 458784),
            new LayoutKey(4, 0, 1, 1, 458785),
            new LayoutKey(5, 0, 1, 1, 458786),
            new LayoutKey(6, 0, 1, 1, 458787),
            new LayoutKey(7, 0, 1, 1, 458788),
            new LayoutKey(8, 0, 1, 1, 458789),
            new LayoutKey(9, 0, 1, 1, 458790),
            new LayoutKey(10, 0, 1, 1, 458791),
            new LayoutKey(11, 0, 1, 1, 458797),
            new LayoutKey(12, 0, 1, 1, 458798),
            new LayoutKey(13, 0, 1, 1, 458889),
            new LayoutKey(14, 0, 1, 1, 458794),
            new LayoutKey(0, 1, 1.5, 1, 458795),
            new LayoutKey(1.5, 1, 1, 1, 458772),
            new LayoutKey(2.5, 1, 1, 1, 458778),
            new LayoutKey(3.5, 1, 1, 1, 458760),
            new LayoutKey(4.5, 1, 1, 1, 458773),
            new LayoutKey(5.5, 1, 1, 1, 458775),
            new LayoutKey(6.5, 1, 1, 1, 458780),
            new LayoutKey(7.5, 1, 1, 1, 458776),
            new LayoutKey(8.5, 1, 1, 1, 458764),
            new LayoutKey(9.5, 1, 1, 1, 458770),
            new LayoutKey(10.5, 1, 1, 1, 458771),
            new LayoutKey(11.5, 1, 1, 1, 458799),
            new LayoutKey(12.5, 1, 1, 1, 458800),
            new LayoutKey(0, 2, 1.75, 1, 458976),
            new LayoutKey(1.75, 2, 1, 1, 458756),
            new LayoutKey(2.75, 2, 1, 1, 458774),
            new LayoutKey(3.75, 2, 1, 1, 458759),
            new LayoutKey(4.75, 2, 1, 1, 458761),
            new LayoutKey(5.75, 2, 1, 1, 458762),
            new LayoutKey(6.75, 2, 1, 1, 458763),
            new LayoutKey(7.75, 2, 1, 1, 458765),
            new LayoutKey(8.75, 2, 1, 1, 458766),
            new LayoutKey(9.75, 2, 1, 1, 458767),
            new LayoutKey(10.75, 2, 1, 1, 458803),
            new LayoutKey(11.75, 2, 1, 1, 458804),
            new LayoutKey(12.75, 2, 1, 1, 458801),
            new LayoutKey(13.75, 1, 1.25, 2, 458792),
            new LayoutKey(0, 3, 2, 1, 458977),
            new LayoutKey(2, 3, 1, 1, 458781),
            new LayoutKey(3, 3, 1, 1, 458779),
            new LayoutKey(4, 3, 1, 1, 458758),
            new LayoutKey(5, 3, 1, 1, 458777),
            new LayoutKey(6, 3, 1, 1, 458757),
            new LayoutKey(7, 3, 1, 1, 458769),
            new LayoutKey(8, 3, 1, 1, 458768),
            new LayoutKey(9, 3, 1, 1, 458806),
            new LayoutKey(10, 3, 1, 1, 458807),
            new LayoutKey(11, 3, 1, 1, 458808),
            new LayoutKey(12, 3, 1, 1, 458887),
            new LayoutKey(13, 3, 1, 1, 458834),
            new LayoutKey(14, 3, 1, 1, 458981),
            new LayoutKey(0, 4, 1, 1, 0, "MO(1)"),
            new LayoutKey(1.25, 4, 1, 1, 458805),
            new LayoutKey(2.25, 4, 1, 1, 458979),
            new LayoutKey(3.25, 4, 1, 1, 458978),
            new LayoutKey(4.25, 4, 1, 1, 458891),
            new LayoutKey(5.25, 4, 2.5, 1, 458796),
            new LayoutKey(7.75, 4, 1, 1, 458890),
            new LayoutKey(8.75, 4, 1, 1, 458888),
            new LayoutKey(9.75, 4, 1, 1, 458982),
            new LayoutKey(10.75, 4, 1, 1, 0, "MO(1)"),
            new LayoutKey(12, 4, 1, 1, 458832),
            new LayoutKey(13, 4, 1, 1, 458833),
            new LayoutKey(14, 4, 1, 1, 458831),
        };

        /// <summary>
        /// Same positions as FullsizeExtended, 108 entries. The six top-row keys from x 16.25
        /// onward hold zero values with tokens: KC_NO, RM_NEXT and four underscore runs, none of
        /// which pass FixedLegend's MO( test. The bottom-row key at 12.5 holds MO(WIN_FN), which
        /// does pass it. The two 2-high keys at x 21.5 are listed out of y order, one after the row
        /// 3.25 block and one as the last entry. Code that needs keys in row order must sort by y.
        /// </summary>
        internal static readonly LayoutKey[] KeychronQ6 =
        {
            new LayoutKey(0, 0, 1, 1, 458793),
            new LayoutKey(2, 0, 1, 1, 458810),
            new LayoutKey(3, 0, 1, 1, 458811),
            new LayoutKey(4, 0, 1, 1, 458812),
            new LayoutKey(5, 0, 1, 1, 458813),
            new LayoutKey(6.5, 0, 1, 1, 458814),
            new LayoutKey(7.5, 0, 1, 1, 458815),
            new LayoutKey(8.5, 0, 1, 1, 458816),
            new LayoutKey(9.5, 0, 1, 1, 458817),
            new LayoutKey(11, 0, 1, 1, 458818),
            new LayoutKey(12, 0, 1, 1, 458819),
            new LayoutKey(13, 0, 1, 1, 458820),
            new LayoutKey(14, 0, 1, 1, 458821),
            new LayoutKey(15.25, 0, 1, 1, 458822),
            new LayoutKey(16.25, 0, 1, 1, 0, "KC_NO"),
            new LayoutKey(17.25, 0, 1, 1, 0, "RM_NEXT"),
            new LayoutKey(18.5, 0, 1, 1, 0, "_______"),
            new LayoutKey(19.5, 0, 1, 1, 0, "_______"),
            new LayoutKey(20.5, 0, 1, 1, 0, "_______"),
            new LayoutKey(21.5, 0, 1, 1, 0, "_______"),
            new LayoutKey(0, 1.25, 1, 1, 458805),
            new LayoutKey(1, 1.25, 1, 1, 458782),
            new LayoutKey(2, 1.25, 1, 1, 458783),
            new LayoutKey(3, 1.25, 1, 1, 458784),
            new LayoutKey(4, 1.25, 1, 1, 458785),
            new LayoutKey(5, 1.25, 1, 1, 458786),
            new LayoutKey(6, 1.25, 1, 1, 458787),
            new LayoutKey(7, 1.25, 1, 1, 458788),
            new LayoutKey(8, 1.25, 1, 1, 458789),
            new LayoutKey(9, 1.25, 1, 1, 458790),
            new LayoutKey(10, 1.25, 1, 1, 458791),
            new LayoutKey(11, 1.25, 1, 1, 458797),
            new LayoutKey(12, 1.25, 1, 1, 458798),
            new LayoutKey(13, 1.25, 2, 1, 458794),
            new LayoutKey(15.25, 1.25, 1, 1, 458825),
            new LayoutKey(16.25, 1.25, 1, 1, 458826),
            new LayoutKey(17.25, 1.25, 1, 1, 458827),
            new LayoutKey(18.5, 1.25, 1, 1, 458835),
            new LayoutKey(19.5, 1.25, 1, 1, 458836),
            new LayoutKey(20.5, 1.25, 1, 1, 458837),
            new LayoutKey(21.5, 1.25, 1, 1, 458838),
            new LayoutKey(0, 2.25, 1.5, 1, 458795),
            new LayoutKey(1.5, 2.25, 1, 1, 458772),
            new LayoutKey(2.5, 2.25, 1, 1, 458778),
            new LayoutKey(3.5, 2.25, 1, 1, 458760),
            new LayoutKey(4.5, 2.25, 1, 1, 458773),
            new LayoutKey(5.5, 2.25, 1, 1, 458775),
            new LayoutKey(6.5, 2.25, 1, 1, 458780),
            new LayoutKey(7.5, 2.25, 1, 1, 458776),
            new LayoutKey(8.5, 2.25, 1, 1, 458764),
            new LayoutKey(9.5, 2.25, 1, 1, 458770),
            new LayoutKey(10.5, 2.25, 1, 1, 458771),
            new LayoutKey(11.5, 2.25, 1, 1, 458799),
            new LayoutKey(12.5, 2.25, 1, 1, 458800),
            new LayoutKey(13.5, 2.25, 1.5, 1, 458801),
            new LayoutKey(15.25, 2.25, 1, 1, 458828),
            new LayoutKey(16.25, 2.25, 1, 1, 458829),
            new LayoutKey(17.25, 2.25, 1, 1, 458830),
            new LayoutKey(18.5, 2.25, 1, 1, 458847),
            new LayoutKey(19.5, 2.25, 1, 1, 458848),
            new LayoutKey(20.5, 2.25, 1, 1, 458849),
            new LayoutKey(0, 3.25, 1.75, 1, 458809),
            new LayoutKey(1.75, 3.25, 1, 1, 458756),
            new LayoutKey(2.75, 3.25, 1, 1, 458774),
            new LayoutKey(3.75, 3.25, 1, 1, 458759),
            new LayoutKey(4.75, 3.25, 1, 1, 458761),
            new LayoutKey(5.75, 3.25, 1, 1, 458762),
            new LayoutKey(6.75, 3.25, 1, 1, 458763),
            new LayoutKey(7.75, 3.25, 1, 1, 458765),
            new LayoutKey(8.75, 3.25, 1, 1, 458766),
            new LayoutKey(9.75, 3.25, 1, 1, 458767),
            new LayoutKey(10.75, 3.25, 1, 1, 458803),
            new LayoutKey(11.75, 3.25, 1, 1, 458804),
            new LayoutKey(12.75, 3.25, 2.25, 1, 458792),
            new LayoutKey(18.5, 3.25, 1, 1, 458844),
            new LayoutKey(19.5, 3.25, 1, 1, 458845),
            new LayoutKey(20.5, 3.25, 1, 1, 458846),
            new LayoutKey(21.5, 2.25, 1, 2, 458839),
            new LayoutKey(0, 4.25, 2.25, 1, 458977),
            new LayoutKey(2.25, 4.25, 1, 1, 458781),
            new LayoutKey(3.25, 4.25, 1, 1, 458779),
            new LayoutKey(4.25, 4.25, 1, 1, 458758),
            new LayoutKey(5.25, 4.25, 1, 1, 458777),
            new LayoutKey(6.25, 4.25, 1, 1, 458757),
            new LayoutKey(7.25, 4.25, 1, 1, 458769),
            new LayoutKey(8.25, 4.25, 1, 1, 458768),
            new LayoutKey(9.25, 4.25, 1, 1, 458806),
            new LayoutKey(10.25, 4.25, 1, 1, 458807),
            new LayoutKey(11.25, 4.25, 1, 1, 458808),
            new LayoutKey(12.25, 4.25, 2.75, 1, 458981),
            new LayoutKey(16.25, 4.25, 1, 1, 458834),
            new LayoutKey(18.5, 4.25, 1, 1, 458841),
            new LayoutKey(19.5, 4.25, 1, 1, 458842),
            new LayoutKey(20.5, 4.25, 1, 1, 458843),
            new LayoutKey(0, 5.25, 1.25, 1, 458976),
            new LayoutKey(1.25, 5.25, 1.25, 1, 458979),
            new LayoutKey(2.5, 5.25, 1.25, 1, 458978),
            new LayoutKey(3.75, 5.25, 6.25, 1, 458796),
            new LayoutKey(10, 5.25, 1.25, 1, 458982),
            new LayoutKey(11.25, 5.25, 1.25, 1, 458983),
            new LayoutKey(12.5, 5.25, 1.25, 1, 0, "MO(WIN_FN)"),
            new LayoutKey(13.75, 5.25, 1.25, 1, 458980),
            new LayoutKey(15.25, 5.25, 1, 1, 458832),
            new LayoutKey(16.25, 5.25, 1, 1, 458833),
            new LayoutKey(17.25, 5.25, 1, 1, 458831),
            new LayoutKey(18.5, 5.25, 2, 1, 458850),
            new LayoutKey(20.5, 5.25, 1, 1, 458851),
            new LayoutKey(21.5, 4.25, 1, 2, 458840),
        };

        /// <summary>
        /// Bundles a family name, its key array, the approximate flag and the legend style; in this
        /// class only F creates one. The properties are get-only, but Keys hands out the shared
        /// array itself, so writing an element through it affects every Family built from that
        /// array. Approximate and Legends carry the BuildTable row's values through unchanged.
        /// </summary>
        internal sealed class Family
        {
            /// <summary>
            /// Stores each argument as given, with no null or range checks. A null name or keys
            /// array would be kept and would only show up when a caller reads it.
            /// </summary>
            public Family(string name, LayoutKey[] keys, bool approximate, KeyboardFamilies.Legends legends)
            {
                Name = name;
                // Keeps the caller's array reference rather than taking a copy, so this Family and
                // the static layout field share one array.
                Keys = keys;
                Approximate = approximate;
                Legends = legends;
            }

            /// <summary>
            /// Several profiles share each name, so Name identifies a layout family, not a profile.
            /// The profile id exists only as the dictionary key and is not stored on the Family.
            /// </summary>
            public string Name { get; }
            /// <summary>
            /// Elements come in the declaration order of the static array, not sorted by position.
            /// In FullsizeIso, HhkbJis and KeychronQ6 a 2-high key appears out of y order.
            /// </summary>
            public LayoutKey[] Keys { get; }
            /// <summary>
            /// True only for BuildTable rows that pass true, since F defaults this argument to
            /// false.
            /// </summary>
            public bool Approximate { get; }
            /// <summary>
            /// The type is qualified with the enclosing class name because the property and the
            /// enum share the name Legends. A value of this type is what FixedLegend takes as its
            /// style argument.
            /// </summary>
            public KeyboardFamilies.Legends Legends { get; }
        }

        /// <summary>
        /// Selects which label set FixedLegend may return. Pc is 0, so default(Legends) and F's
        /// default both mean Pc. FixedLegend compares only against Mac, so any other value, even
        /// one not declared here, behaves as Pc.
        /// </summary>
        internal enum Legends
        {
            Pc = 0,
            /// <summary>
            /// The only value that enables the symbols in FixedLegend's first switch. Every
            /// BuildTable row that selects it also sets approximate to true.
            /// </summary>
            Mac = 1,
        }
    }
}
