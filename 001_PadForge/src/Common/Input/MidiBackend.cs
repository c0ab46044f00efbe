namespace PadForge.Common.Input;

/// <summary>A MIDI API the inputs are read through.</summary>
internal interface IMidiBackend
{
    /// <summary>Opens the process's input session under <paramref name="name"/>; null when the API refuses.</summary>
    IMidiInputSession CreateInputSession(string name);

    /// <summary>The input endpoints a user can pick, by device id and name.</summary>
    List<(string DeviceId, string Name)> EnumerateNormalEndpoints();
}

/// <summary>The process's MIDI input session; disposing it closes every connection it opened.</summary>
internal interface IMidiInputSession : IDisposable
{
}

/// <summary>One open input endpoint of a session.</summary>
internal interface IMidiInputConnection
{
    /// <summary>Closes the endpoint.</summary>
    void Disconnect();
}
