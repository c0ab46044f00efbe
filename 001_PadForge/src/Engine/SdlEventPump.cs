using SDL;
using static SDL.SDL3;

namespace PadForge.Engine;

/// <summary>
/// SDL's side of the engine: starts SDL's joystick, gamepad, haptic and sensor subsystems, and pumps
/// SDL's event queue. The main window's timer pumps it on the UI thread; the engine's poll brings the
/// devices' states up to date with <see cref="UpdateDevices"/> before it reads them.
/// </summary>
public static class SdlEventPump
{
    private const SDL_InitFlags Subsystems = SDL_InitFlags.SDL_INIT_JOYSTICK | SDL_InitFlags.SDL_INIT_GAMEPAD
        | SDL_InitFlags.SDL_INIT_HAPTIC | SDL_InitFlags.SDL_INIT_SENSOR;

    private static readonly object s_lock = new();
    private static bool s_initialized;
    private static bool s_allowBackgroundEvents = true;

    /// <summary>Raised by <see cref="Pump"/> when a joystick or gamepad was added or removed.</summary>
    public static event Action? DevicesChanged;

    public static bool IsInitialized => s_initialized;

    /// <summary>
    /// Whether devices keep reporting while PadForge's window is in the background (the Settings
    /// page's background polling, on by default); SDL follows a change at once.
    /// </summary>
    public static bool AllowBackgroundEvents
    {
        get => s_allowBackgroundEvents;
        set
        {
            s_allowBackgroundEvents = value;
            SDL_SetHint(SDL_HINT_JOYSTICK_ALLOW_BACKGROUND_EVENTS, value ? "1" : "0");
        }
    }

    /// <summary>
    /// Starts SDL's input subsystems; true once they run. Devices keep reporting while PadForge's
    /// window is in the background as <see cref="AllowBackgroundEvents"/> says. A missing native
    /// library throws <see cref="DllNotFoundException"/>.
    /// </summary>
    public static bool Initialize()
    {
        lock (s_lock)
        {
            if (s_initialized)
                return true;
            SDL_SetHint(SDL_HINT_JOYSTICK_ALLOW_BACKGROUND_EVENTS, s_allowBackgroundEvents ? "1" : "0");
            if (!SDL_Init(Subsystems))
            {
                SdlDiagLog.WriteLine("SDL: init failed: " + SDL_GetError());
                return false;
            }
            s_initialized = true;
            SdlDiagLog.WriteLine("SDL: started, version " + VersionText());
            return true;
        }
    }

    /// <summary>SDL's version as "major.minor.patch".</summary>
    public static string VersionText()
    {
        int v = SDL_GetVersion();
        return $"{SDL_VERSIONNUM_MAJOR(v)}.{SDL_VERSIONNUM_MINOR(v)}.{SDL_VERSIONNUM_MICRO(v)}";
    }

    /// <summary>
    /// Pumps and drains SDL's event queue. Returns how many joysticks or gamepads came or went, and raises
    /// <see cref="DevicesChanged"/> when any did. Does nothing before <see cref="Initialize"/>.
    /// </summary>
    public static unsafe int Pump()
    {
        if (!s_initialized)
            return 0;
        SDL_PumpEvents();
        int changes = 0;
        SDL_Event e;
        while (SDL_PollEvent(&e))
        {
            switch (e.Type)
            {
                case SDL_EventType.SDL_EVENT_JOYSTICK_ADDED:
                case SDL_EventType.SDL_EVENT_JOYSTICK_REMOVED:
                    changes++;
                    SdlDiagLog.WriteLine($"SDL: joystick {(e.Type == SDL_EventType.SDL_EVENT_JOYSTICK_ADDED ? "added" : "removed")}, instance {(uint)e.jdevice.which}");
                    break;
            }
        }
        if (changes > 0)
            DevicesChanged?.Invoke();
        return changes;
    }

    /// <summary>Brings every open joystick's state up to date; the engine calls this once a poll.</summary>
    public static void UpdateDevices()
    {
        if (s_initialized)
            SDL_UpdateJoysticks();
    }

    /// <summary>The instance ids of the joysticks SDL sees now.</summary>
    public static uint[] GetJoystickIds()
    {
        if (!s_initialized)
            return [];
        using var ids = SDL_GetJoysticks();
        if (ids == null)
            return [];
        var result = new uint[ids.Count];
        for (int i = 0; i < ids.Count; i++)
            result[i] = (uint)ids[i];
        return result;
    }

    /// <summary>Stops SDL's subsystems; the devices opened on them must be disposed first.</summary>
    public static void Shutdown()
    {
        lock (s_lock)
        {
            if (!s_initialized)
                return;
            SDL_QuitSubSystem(Subsystems);
            s_initialized = false;
        }
    }
}
