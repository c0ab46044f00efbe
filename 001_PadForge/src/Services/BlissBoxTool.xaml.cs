using System.Xml.Serialization;

namespace PadForge.Services;

public class BlissBoxPortData
{
    /// <summary>Screen mode of the pad on this port.</summary>
    [XmlElement]
    public DreamcastScreenMode ScreenMode { get; set; }

    /// <summary>The user picture for this port.</summary>
    [XmlElement]
    public string Picture { get; set; }

    /// <summary>Whether native arrow mode is on for this port.</summary>
    [XmlElement]
    public bool NativeArrows { get; set; }

    /// <summary>The adapter's picture, as a data line.</summary>
    [XmlElement]
    public string AdapterPicture { get; set; }

    /// <summary>True when this per-pad entry carries nothing worth saving (screen mode
    /// on Adapter, no pictures, no native arrows), so it is omitted from the per-pad list.</summary>
    [XmlIgnore]
    internal bool IsEmpty => ScreenMode == DreamcastScreenMode.Adapter
        && string.IsNullOrEmpty(Picture) && !NativeArrows && string.IsNullOrEmpty(AdapterPicture);

    /// <summary>A per-pad list, cleaned for saving: entries without a valid device id are
    /// dropped, duplicate devices keep their first entry, pictures that do not decode are
    /// cleared, and empty entries are left out.</summary>
    internal static List<BlissBoxPortData> Normalize(BlissBoxPortData[] ports)
    {
        var result = new List<BlissBoxPortData>();
        // Null input gives an empty list, never null.
        if (ports == null)
            return result;
        var seen = new HashSet<Guid>();
        foreach (var port in ports)
        {
            if (port == null || !Guid.TryParse(port.Device, out var id))
                continue;
            // An unknown mode value reads as Adapter.
            if (!Enum.IsDefined(typeof(DreamcastScreenMode), port.ScreenMode))
                port.ScreenMode = DreamcastScreenMode.Adapter;
            if (!string.IsNullOrEmpty(port.AdapterPicture) && !DreamcastScreenService.TryDecode(port.AdapterPicture, out _))
                port.AdapterPicture = null;
            if (!string.IsNullOrEmpty(port.Picture) && !DreamcastScreenService.TryDecode(port.Picture, out _))
                port.Picture = null;
            // IsEmpty is checked after the pictures are cleaned, so an entry holding only an
            // undecodable picture is dropped. Because it is checked before the duplicate test, an
            // empty entry never claims its device, and a later entry for that device can still be
            // kept.
            if (port.IsEmpty || !seen.Add(id))
                continue;
            // Entries are changed in place. The id is rewritten in the hyphenated form, so braced
            // or upper-case spellings come out alike.
            port.Device = id.ToString("D");
            result.Add(port);
        }
        return result;
    }

    /// <summary>Copies of the entries that have an adapter picture, holding only the device
    /// and that picture; null when there is none at all.</summary>
    internal static BlissBoxPortData[] KeepAdapterPictures(IEnumerable<BlissBoxPortData> ports)
    {
        var keep = new List<BlissBoxPortData>();
        if (ports != null)
            foreach (var port in ports)
                if (port != null && !string.IsNullOrEmpty(port.AdapterPicture))
                    keep.Add(new BlissBoxPortData
                    {
                        Device = port.Device,
                        AdapterPicture = port.AdapterPicture,
                    });
        // Null rather than an empty array when no entry has an adapter picture.
        return keep.Count > 0 ? keep.ToArray() : null;
    }

    [XmlAttribute] public string Device { get; set; } = string.Empty;
}
