using PadForge.Engine;

namespace PadForge.Common.Input.Twitch;

internal sealed partial class TwitchChatDevice
{
    /// <summary>Button 0's name in the device legend.</summary>
    internal const string AnyCommandName = "Any command";

    /// <summary>The chat row's InstanceGuid, the same for every instance.</summary>
    internal static readonly Guid Identity;

    private readonly CustomInputStatePool _statePool = new();
    private readonly TwitchChatClient? _client;
    private readonly ChatTurns _turns;
    private volatile bool _attached;
    private volatile bool _disposed;

    /// <summary>The channel read, normalised; empty reads nothing.</summary>
    public string Channel { get; }

    /// <summary>The settings version this row was built from; a newer one rebuilds it.</summary>
    public int ConfigVersion { get; }

    public string Name { get; }
    public string DevicePath { get; }
    public Guid InstanceGuid { get; }
    public Guid ProductGuid { get; }
    public uint SdlInstanceId { get; }
}
