using System;
using PadForge.Common;
using PadForge.Engine;
using PadForge.Resources.Strings;

namespace PadForge.Services;

/// <summary>
/// Describes a built-in "starter" profile shown in the gallery: a ready-made mapping the
/// user can apply as a new profile, with a localized name and description.
/// </summary>
public sealed class StarterProfileInfo
{
    /// <summary>
    /// Stored as delegates rather than strings, so every read of Name or Description goes through
    /// the current Strings.Instance.
    /// </summary>
    private readonly Func<Strings, string> _name;
    private readonly Func<Strings, string> _description;
    /// <summary>
    /// Invoked on every Build call, and its result goes straight to the caller.
    /// </summary>
    private readonly Func<ProfileData> _build;

    /// <summary>
    /// Arguments are stored unchecked, so a null delegate only fails once Name, Description or
    /// Build is used.
    /// </summary>
    internal StarterProfileInfo(string key, VirtualControllerType outputType,
        Func<ProfileData> build, Func<Strings, string> name, Func<Strings, string> description)
    {
        Key = key;
        OutputType = outputType;
        _build = build;
        _name = name;
        _description = description;
    }

    /// <summary>Stable identifier for this starter.</summary>
    public string Key { get; }

    /// <summary>The virtual device type this profile is designed for.</summary>
    public VirtualControllerType OutputType { get; }

    /// <summary>Localized display name, resolved at call time so a language switch flows through.</summary>
    public string Name => _name(Strings.Instance);

    /// <summary>Localized one-line description, resolved at call time.</summary>
    public string Description => _description(Strings.Instance);

    /// <summary>Short badge label naming the output the starter targets, for the gallery.</summary>
    public string OutputLabel =>
        OutputType == VirtualControllerType.KeyboardMouse
            ? Strings.Instance.Starter_OutputKeyboardMouse
            : Strings.Instance.Starter_OutputGamepad;

    /// <summary>Builds a fresh, unsaved profile equivalent to this starter.</summary>
    public ProfileData Build() => _build();
}
