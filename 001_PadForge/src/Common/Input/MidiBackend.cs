namespace PadForge.Common.Input;

/// <summary>A MIDI API the inputs are read through and the MIDI slots send through.</summary>
internal interface IMidiBackend
{
    /// <summary>Opens the process's input session under <paramref name="name"/>; null when the API refuses.</summary>
    IMidiInputSession CreateInputSession(string name);

    /// <summary>The input endpoints a user can pick, by device id and name.</summary>
    List<(string DeviceId, string Name)> EnumerateNormalEndpoints();

    /// <summary>
    /// Opens the output port named <paramref name="name"/> for a MIDI slot; null when no port has
    /// that name. Throws <see cref="InvalidOperationException"/> when the port does not open.
    /// </summary>
    IMidiOutputPort? OpenOutput(string name);
}

/// <summary>An open output port of a MIDI slot; disposing it closes the port.</summary>
internal interface IMidiOutputPort : IDisposable
{
    /// <summary>Sends one MIDI 1.0 channel-voice message, given as its packet word (<see cref="MidiUmp.Midi1Word"/>).</summary>
    void Send(uint word);
}

/// <summary>The process's MIDI input session; disposing it closes every connection it opened.</summary>
internal interface IMidiInputSession : IDisposable
{
    /// <summary>
    /// Opens the input endpoint <paramref name="deviceId"/> (an id the backend enumerated); each MIDI 1.0
    /// channel-voice message it receives goes to <paramref name="received"/> as its packet word
    /// (<see cref="MidiUmp.Midi1Word"/>), on the API's thread. Null when the endpoint does not open.
    /// </summary>
    IMidiInputConnection? OpenEndpoint(string deviceId, Action<uint> received);
}

/// <summary>One open input endpoint of a session.</summary>
internal interface IMidiInputConnection
{
    /// <summary>Closes the endpoint.</summary>
    void Disconnect();
}
