using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input;
using PadForge.Engine.Common;

namespace PadForge.Services
{
    // Per-entry snapshot of <see cref="HandheldButtonRegistry.Entry"/> for settings XML.
    // Only user-defined entries are persisted; built-ins ship as defaults and are
    // re-applied at startup, so anything serialized here represents an addition or a
    // rebind of an existing built-in.
    public class HandheldButtonData
    {
        [System.Xml.Serialization.XmlAttribute] public string Name { get; set; }
        /// <summary>
        /// Defaults to -1, so an entry saved without a Button attribute loads as -1 rather than as
        /// button 0.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute] public int Button { get; set; } = -1;

        /// <summary>
        /// Comma-separated VK list, e.g. "162,164,65" (MYASUS's Ctrl+Alt+A family).
        /// Same string format Windows HotKey's virtual key chord uses; the
        /// interceptor / monitor normalise Left/Right Ctrl/Alt presses to the
        /// generic VK on the target side, so storing the generic VK here keeps
        /// the entry working for users with the opposite-hand variant.
        /// Empty / null when this entry matches a HID report instead.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute] public string Keys { get; set; }

        // ---- HID-scan fields (only meaningful when Keys is empty) ----

        [System.Xml.Serialization.XmlAttribute] public string Collection { get; set; }
        [System.Xml.Serialization.XmlAttribute] public byte ReportId { get; set; }
        [System.Xml.Serialization.XmlAttribute] public int ByteIndex { get; set; }
        [System.Xml.Serialization.XmlAttribute] public byte Mask { get; set; }
        [System.Xml.Serialization.XmlAttribute] public byte Value { get; set; }
        /// <summary>
        /// Stored as a plain int; ToEntry reads any value other than Level's as Toggle, so an
        /// unknown number never fails the load.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute] public int Kind { get; set; }  // 0=Toggle, 1=Level

        // ---- WMI fields (only meaningful when Keys is empty and HID is empty) ----

        [System.Xml.Serialization.XmlAttribute] public string WmiClass { get; set; }
        [System.Xml.Serialization.XmlAttribute] public string WmiProperty { get; set; }
        [System.Xml.Serialization.XmlAttribute] public string WmiValue { get; set; }

        /// <summary>
        /// String fields are nulled when the entry lacks that source, so XmlSerializer omits those
        /// attributes, while the HID byte fields are always written. A chord of 162, 164, 65 is
        /// saved as "162,164,65".
        /// </summary>
        public static HandheldButtonData From(HandheldButtonRegistry.Entry e) => new HandheldButtonData
        {
            Name = e.Name,
            Button = e.Button,
            Keys = e.HasChord ? string.Join(",", e.Keys) : null,
            Collection = e.HasReport ? e.Collection : null,
            ReportId = e.ReportId,
            ByteIndex = e.ByteIndex,
            Mask = e.Mask,
            Value = e.Value,
            Kind = (int)e.ValueKind,
            WmiClass = e.HasWmi ? e.WmiClass : null,
            WmiProperty = e.HasWmi ? e.WmiProperty : null,
            WmiValue = e.HasWmi ? e.WmiValue : null,
        };

        public HandheldButtonRegistry.Entry ToEntry()
        {
            int[]? chord = null;
            if (!string.IsNullOrWhiteSpace(Keys))
            {
                // Tolerate trailing/leading whitespace and skip non-numeric
                // tokens rather than throwing — settings on disk should never
                // be able to corrupt PadForge's settings load.
                var list = new List<int>();
                // Empty and whitespace-only tokens are dropped before parsing, so " 162, x,,65 "
                // yields 162 and 65.
                foreach (var tok in Keys.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                if (int.TryParse(tok, out int vk)) list.Add(vk);
                // If no token parses, the chord stays null, as with an absent Keys attribute,
                // rather than becoming an empty array.
                if (list.Count > 0) chord = list.ToArray();
            }

            // Blank Collection, WmiClass and WmiProperty come back as null, but a missing WmiValue
            // becomes an empty string.
            return new HandheldButtonRegistry.Entry
            {
                Name = Name,
                Button = Button,
                Keys = chord,
                Collection = string.IsNullOrWhiteSpace(Collection) ? null : Collection,
                ReportId = ReportId,
                ByteIndex = ByteIndex,
                Mask = Mask,
                Value = Value,
                ValueKind = Kind == (int)VendorButtonKind.Level ? VendorButtonKind.Level : VendorButtonKind.Toggle,
                WmiClass = string.IsNullOrWhiteSpace(WmiClass) ? null : WmiClass,
                WmiProperty = string.IsNullOrWhiteSpace(WmiProperty) ? null : WmiProperty,
                WmiValue = WmiValue ?? string.Empty,
            };
        }
    }
}
