namespace HIDMaestro;

/// <summary>
/// Builds a host output report from named fields, using the profile's extendedOutputReport spec.
/// Stateless: it needs no device or controller.
/// </summary>
public static class HMOutputEncoder
{
    /// <summary>
    /// Encode <paramref name="fields"/> (name, value) into an output report by the profile's
    /// extendedOutputReport spec.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="profile"/> or <paramref name="fields"/> is null.</exception>
    /// <exception cref="InvalidOperationException"><paramref name="profile"/> declares no extendedOutputReport spec.</exception>
    public static byte[] Encode(HMProfile profile, IReadOnlyDictionary<string, object> fields)
    {
        // Both arguments are checked before the profile is read, so a null fields argument throws
        // even when the profile has no spec.
        if (profile == null)
            throw new ArgumentNullException(nameof(profile));
        if (fields == null)
            throw new ArgumentNullException(nameof(fields));
        var spec = profile.Inner.ExtendedOutputReport;
        if (spec == null)
            throw new InvalidOperationException(
                $"Profile '{profile.Id}' has no extendedOutputReport spec: nothing to encode against.");
        // Encoding depends only on the spec and the fields, so no device or controller is needed.
        return Internal.VendorBlobCodec.EncodeOutput(spec, fields, null);
    }
}
