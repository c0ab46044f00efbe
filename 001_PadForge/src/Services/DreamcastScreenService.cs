using System;
using PadForge.Common.Input;
using PadForge.Resources.Strings;

namespace PadForge.Services;

/// <summary>What a Dreamcast controller's screen (its VMU) shows while it sits on a Bliss-Box port.</summary>
public enum DreamcastScreenMode
{
    Adapter,
    ProfileName,
    ProfileNumber,
    ProfilePicture,
    Clock,
    PlayTime,
    Picture,
}

/// <summary>
/// The Dreamcast screen pictures: how a picture is kept as a data line, and the profile whose name the screen shows.
/// </summary>
internal static class DreamcastScreenService
{
    /// <summary>The VMU screen is 48 by 32 pixels, one bit each.</summary>
    internal const int Width = 48, Height = 32;

    /// <summary>Bytes in one picture: rows of <see cref="Width"/> / 8 bytes, top row first.</summary>
    internal const int PictureBytes = Width / 8 * Height;

    /// <summary>
    /// Decodes a picture data line (the picture's bytes in base64). False, with no picture, when the line is
    /// empty, is not base64, or does not hold exactly one picture.
    /// </summary>
    internal static bool TryDecode(string line, out byte[] picture)
    {
        picture = null;
        if (string.IsNullOrWhiteSpace(line)) return false;
        var bytes = new byte[PictureBytes];
        if (!Convert.TryFromBase64String(line.Trim(), bytes, out int written) || written != PictureBytes)
            return false;
        picture = bytes;
        return true;
    }

    /// <summary>The name of the active profile, or the default profile's name when none is active.</summary>
    internal static string ActiveProfileName()
    {
        string id = SettingsManager.ActiveProfileId;
        var profile = string.IsNullOrEmpty(id) ? null : SettingsManager.Profiles.Find(p => p.Id == id);
        return profile != null && !string.IsNullOrEmpty(profile.Name) ? profile.Name : Strings.Instance.Profile_Default;
    }
}
