namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// One keyboard's layout recipe, a base layout, series overlays, then the concrete edits for
/// models the family does not cover.
/// </summary>
internal sealed class KeyboardLayoutRecipe
{
    public KeyboardLayoutRecipe(string family, string name, string source, KeyboardSize size,
        uint[] defaultValues,
        (KeyboardLayout Core, KeyboardLed[] Keys)[] regionalOverlay,
        KeyboardLed[][] edits,
        KeyboardLayout[] layouts)
    {
        Family = family;
        Name = name;
        Source = source;
        Size = size;
        DefaultValues = defaultValues;
        RegionalOverlay = regionalOverlay;
        Edits = edits;
        Layouts = layouts;
    }

    public string Family { get; }
    public string Name { get; }
    public string Source { get; }
    public KeyboardSize Size { get; }
    public uint[] DefaultValues { get; }
    public (KeyboardLayout Core, KeyboardLed[] Keys)[] RegionalOverlay { get; }
    public KeyboardLed[][] Edits { get; }
    public KeyboardLayout[] Layouts { get; }

    /// <summary>Builds the layout for one of the layouts the keyboard ships with.</summary>
    public KeyboardLayoutManager Build(KeyboardLayout layout)
    {
        // A new manager is made on every call, so one build never carries edits over into another.
        KeyboardLayoutManager manager = new(layout, Size, DefaultValues, RegionalOverlay);
        // Edits run in array order after the regional overlay, so each edit sees the columns that
        // earlier inserts and removals have already shifted.
        foreach (KeyboardLed[] edit in Edits)
        {
            manager.ChangeKeys(edit);
        }
        return manager;
    }
}
