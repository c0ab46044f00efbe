namespace PadForge.Models2D;

/// <summary>
/// One PNG layer of a controller display, drawn over the base controller image at the
/// recorded canvas-coordinate position.
/// </summary>
/// <param name="ImageFile">Overlay PNG filename.</param>
/// <param name="TargetName">Input target this layer corresponds to (e.g. "LeftThumbRing").</param>
/// <param name="ElementType">How the element participates in the runtime model.</param>
/// <param name="X">Left edge in canvas units.</param>
/// <param name="Y">Top edge in canvas units.</param>
/// <param name="Width">Overlay width in canvas units.</param>
/// <param name="Height">Overlay height in canvas units.</param>
/// <param name="HitPath">Optional hit-test outline as space-separated "x,y" points, relative to the overlay bounds.</param>
public record OverlayElement(
    string ImageFile,
    string TargetName,
    OverlayElementType ElementType,
    double X,
    double Y,
    double Width,
    double Height,
    string HitPath = null);
