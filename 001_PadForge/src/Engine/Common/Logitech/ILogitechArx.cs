namespace PadForge.Engine.Common.Logitech;

/// <summary>
/// The Logitech Arx library as the Arx screen drives it: a session that publishes files (a page
/// and images) to the Arx Control app, points the page at one of them and reports events such as
/// a phone connecting. <see cref="LogitechArxLibrary"/> is the library itself.
/// </summary>
internal interface ILogitechArx
{
    /// <summary>Opens the session; <paramref name="onEvent"/> gets each event's type and value.</summary>
    bool Init(string identifier, string friendlyName, Action<uint, uint> onEvent);

    /// <summary>Publishes a file under a name with its MIME type.</summary>
    bool AddContent(byte[] content, string fileName, string mimeType);

    /// <summary>Publishes a BGRA image of the given size as a PNG under a name.</summary>
    bool AddImage(byte[] bgra, int width, int height, string fileName);

    /// <summary>Makes a published file the start page.</summary>
    bool SetIndex(string fileName);

    /// <summary>Sets a property of the page element with the given id.</summary>
    bool SetTagProperty(string tagId, string property, string value);

    /// <summary>The error code of the last failed call.</summary>
    int LastError { get; }

    /// <summary>Ends the session.</summary>
    void Shutdown();
}
