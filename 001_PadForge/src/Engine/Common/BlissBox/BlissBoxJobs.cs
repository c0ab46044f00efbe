namespace PadForge.Engine.Common.BlissBox;

/// <summary>What the Devices page can do with a Bliss-Box port.</summary>
public enum BlissBoxAction
{
    /// <summary>Set the port's player number.</summary>
    Player,
    /// <summary>Choose what the Dreamcast controller's screen shows.</summary>
    DreamcastScreen,
    /// <summary>Read the N64 Controller Pak into a file.</summary>
    PakBackup,
    /// <summary>Write a file back to the N64 Controller Pak.</summary>
    PakRestore,
    /// <summary>Turn the port's native arrow mode on or off.</summary>
    NativeArrows,
}

/// <summary>Why a Bliss-Box job did not finish.</summary>
internal enum BlissBoxJobError
{
    None,
    /// <summary>The port's session closed before the job ran out.</summary>
    SessionClosed,
    /// <summary>The job needs another controller on the port.</summary>
    WrongController,
    /// <summary>No Controller Pak is inserted.</summary>
    NoPak,
    /// <summary>A Rumble Pak is inserted, not a Controller Pak.</summary>
    RumblePak,
    /// <summary>A block could not be read or written (<see cref="BlissBoxJobResult.Block"/>).</summary>
    BadBlock,
    /// <summary>Too many errors near a block; the job was stopped.</summary>
    TooManyErrors,
    /// <summary>The adapter's firmware is too old for the job.</summary>
    OldFirmware,
    /// <summary>The player number did not change.</summary>
    PlayerUnchanged,
    /// <summary>The adapter did not answer.</summary>
    NoReply,
}

/// <summary>How a job ended: its error (none when <see cref="Ok"/>), the block it stopped at, and the data it read.</summary>
internal sealed record BlissBoxJobResult(BlissBoxJobError Error, int Block = -1, byte[]? Data = null)
{
    public bool Ok => Error == BlissBoxJobError.None;
}

/// <summary>
/// A job for a Bliss-Box port, queued on its <see cref="BlissBoxSession"/> and run by the port's reader, which
/// ends it through <see cref="Finish"/>. <see cref="Completion"/> ends once, with the first result given.
/// </summary>
internal abstract class BlissBoxJob
{
    private readonly TaskCompletionSource<BlissBoxJobResult> _done =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>Ends with the job's result.</summary>
    public Task<BlissBoxJobResult> Completion => _done.Task;

    /// <summary>Ends the job; a job already ended keeps its first result.</summary>
    internal bool Finish(BlissBoxJobResult result) => _done.TrySetResult(result);
}

/// <summary>Gives the port another player number; the adapter picture, when there is one, goes along.</summary>
internal sealed class BlissBoxPlayerJob : BlissBoxJob
{
    public BlissBoxPlayerJob(int player, byte[]? adapterPicture)
    {
        Player = player;
        AdapterPicture = adapterPicture;
    }

    public int Player { get; }

    /// <summary>The decoded adapter picture the port shows, or null.</summary>
    public byte[]? AdapterPicture { get; }
}

/// <summary>Reads the whole Controller Pak; <see cref="BlissBoxJobResult.Data"/> holds its image.</summary>
internal sealed class BlissBoxPakBackupJob : BlissBoxJob
{
    public BlissBoxPakBackupJob(IProgress<double>? progress) => Progress = progress;

    /// <summary>Told the share done, 0 to 100.</summary>
    public IProgress<double>? Progress { get; }
}

/// <summary>Writes a whole Controller Pak image back.</summary>
internal sealed class BlissBoxPakRestoreJob : BlissBoxJob
{
    /// <summary>A Controller Pak holds 32 KiB.</summary>
    public const int ImageBytes = 32768;

    public BlissBoxPakRestoreJob(byte[] image, IProgress<double>? progress)
    {
        ArgumentNullException.ThrowIfNull(image);
        if (image.Length != ImageBytes)
            throw new ArgumentException($"A Controller Pak image is {ImageBytes} bytes.", nameof(image));
        Image = image;
        Progress = progress;
    }

    public byte[] Image { get; }

    /// <summary>Told the share done, 0 to 100.</summary>
    public IProgress<double>? Progress { get; }
}
