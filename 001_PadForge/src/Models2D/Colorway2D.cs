using System.Collections.Generic;

namespace PadForge.Models2D;

/// <summary>
/// One colorway of a controller display: a base image and the overlay image files it swaps in.
/// </summary>
/// <param name="Key">Stable key the colorway is saved under (e.g. "GlacierWhite").</param>
/// <param name="DisplayName">Name shown to the user (e.g. "Glacier White").</param>
/// <param name="BaseFile">The <c>*_base.png</c> file in the controller's folder this colorway draws.</param>
/// <param name="Substitutions">Stock overlay file name → the file name this colorway uses in its place.
/// An overlay not listed keeps its stock image.</param>
public record Colorway2D(
    string Key,
    string DisplayName,
    string BaseFile,
    IReadOnlyDictionary<string, string> Substitutions);
