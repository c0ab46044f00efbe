using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// What a key-lights view draws and edits: a device's light map, the lights picked, and the
/// colours the lights show in this layer and under it. Indexes are positions in <see cref="Map"/>.
/// </summary>
internal interface IKeyLightsSource : INotifyPropertyChanged
{
    /// <summary>The device's lights.</summary>
    LightMap Map { get; }

    /// <summary>The lights picked, in the order they were picked.</summary>
    IReadOnlyCollection<int> Selection { get; }

    /// <summary>The colour this layer gives a light; null where it gives none.</summary>
    int? OwnColorOf(int index);

    /// <summary>The colour the layer underneath gives a light; null where there is none.</summary>
    int? BaseColorOf(int index);

    /// <summary>What the layer underneath is called; empty when there is none.</summary>
    string BaseLayerName { get; }

    /// <summary>A light's place in the picking order, from 1; 0 when the order is not shown.</summary>
    int OrderOf(int index);

    /// <summary>A legend drawn on the light instead of its key's own; null for the key's own.</summary>
    string? LegendOf(int index);

    /// <summary>Whether pressing a key on the keyboard picks its light.</summary>
    bool PickByPressing { get; }

    /// <summary>Picks or drops the light of a pressed key; false when no light has that usage.</summary>
    bool TogglePressed(ushort usage);

    /// <summary>Picks or drops one light.</summary>
    void Toggle(int index);

    /// <summary>Replaces the lights picked.</summary>
    void SetSelection(IEnumerable<int> indexes);

    /// <summary>Raised when the lights' colours or the selection change.</summary>
    event Action LightsChanged;
}
