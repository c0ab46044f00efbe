/*
 * Tests the per-pad adapter entries as they are saved and the port runtime that runs jobs.
 * Normalize turns a raw list into at most one valid entry per pad, KeepAdapterPictures carries
 * only adapter pictures forward, and DreamcastScreenService.TryDecode accepts a picture line only
 * when it decodes to exactly 192 bytes. The last test registers a port in the static
 * BlissBoxRuntime, so it unregisters in finally to keep later tests from finding it.
 */
using PadForge.Engine.Common.BlissBox;
using PadForge.Engine.Data;
using PadForge.Services;

namespace PadForge.Tests;

/// <summary>The Bliss-Box per-pad entries as they are cleaned for saving, and the Dreamcast picture lines they hold.</summary>
public sealed class BlissBoxTests
{
    /// <summary>
    /// 192 bytes counting 0 to 191, the one length TryDecode accepts, so a decoded byte at index n
    /// equals n.
    /// </summary>
    private static readonly string Picture = Convert.ToBase64String(Enumerable.Range(0, 192).Select(i => (byte)i).ToArray());
    private static readonly Guid Pad = Guid.Parse("0f8e51d2-3c44-4b7a-9e61-2d5c7a90b311");
    private static readonly Guid OtherPad = Guid.Parse("7a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c4d");

    [Fact]
    public void Normalize_keeps_one_clean_entry_per_pad_in_the_hyphenated_id_form()
    {
        var ports = new[]
        {
            new BlissBoxPortData { Device = Pad.ToString("B").ToUpperInvariant(), ScreenMode = DreamcastScreenMode.Clock, Picture = "not a picture" },
            new BlissBoxPortData { Device = Pad.ToString(), NativeArrows = true },
            new BlissBoxPortData { Device = "not-a-guid", NativeArrows = true },
            null!,
            new BlissBoxPortData { Device = OtherPad.ToString(), ScreenMode = (DreamcastScreenMode)99, AdapterPicture = Picture },
        };

        var kept = BlissBoxPortData.Normalize(ports);

        // The second Pad entry, the unparsable device and the null slot all drop out; the first
        // entry for a pad is the one kept.
        Assert.Equal(2, kept.Count);
        Assert.Equal(Pad.ToString("D"), kept[0].Device);
        Assert.Equal(DreamcastScreenMode.Clock, kept[0].ScreenMode);
        Assert.Null(kept[0].Picture);
        Assert.Equal(OtherPad.ToString("D"), kept[1].Device);
        // Mode 99 is not a defined value and comes back as Adapter.
        Assert.Equal(DreamcastScreenMode.Adapter, kept[1].ScreenMode);
        Assert.Equal(Picture, kept[1].AdapterPicture);
        Assert.Empty(BlissBoxPortData.Normalize(null!));
    }

    [Fact]
    public void An_entry_left_empty_by_cleaning_is_dropped_and_does_not_claim_its_pad()
    {
        var ports = new[]
        {
            new BlissBoxPortData { Device = Pad.ToString(), AdapterPicture = Convert.ToBase64String(new byte[191]) },
            new BlissBoxPortData { Device = Pad.ToString(), Picture = Picture, ScreenMode = DreamcastScreenMode.Picture },
        };

        var kept = BlissBoxPortData.Normalize(ports);

        var entry = Assert.Single(kept);
        Assert.Equal(DreamcastScreenMode.Picture, entry.ScreenMode);
        Assert.Equal(Picture, entry.Picture);
    }

    [Fact]
    public void Only_adapter_pictures_are_carried_over_and_none_gives_null()
    {
        var ports = new[]
        {
            new BlissBoxPortData { Device = Pad.ToString(), AdapterPicture = Picture, NativeArrows = true, Picture = Picture },
            new BlissBoxPortData { Device = OtherPad.ToString(), NativeArrows = true },
        };

        // Only the first entry has an adapter picture; the carried copy holds just the device and
        // that picture, with the other settings reset.
        var carried = Assert.Single(BlissBoxPortData.KeepAdapterPictures(ports));
        Assert.Equal(Pad.ToString(), carried.Device);
        Assert.Equal(Picture, carried.AdapterPicture);
        Assert.False(carried.NativeArrows);
        Assert.Null(carried.Picture);
        // With no adapter picture anywhere the result is null rather than an empty list.
        Assert.Null(BlissBoxPortData.KeepAdapterPictures(ports.Skip(1)));
    }

    [Fact]
    public void A_picture_line_decodes_only_to_exactly_one_screen()
    {
        Assert.True(DreamcastScreenService.TryDecode(Picture, out byte[] picture));
        Assert.Equal(192, picture.Length);
        // Index 191 holds 191, so the bytes come back in order.
        Assert.Equal(191, picture[191]);

        Assert.False(DreamcastScreenService.TryDecode(Convert.ToBase64String(new byte[193]), out picture));
        Assert.Null(picture);
        Assert.False(DreamcastScreenService.TryDecode("@@@", out _));
        Assert.False(DreamcastScreenService.TryDecode(null!, out _));
    }

    [Fact]
    public async Task A_port_runs_its_jobs_one_at_a_time_and_a_closed_session_ends_what_is_left()
    {
        var port = new BlissBoxPort(Pad, player: 1);
        BlissBoxRuntime.Register(port);
        try
        {
            Assert.Same(port, BlissBoxRuntime.Find(new UserDevice { InstanceGuid = Pad }));
            Assert.Null(BlissBoxRuntime.Find(new UserDevice { InstanceGuid = OtherPad }));

            var player = new BlissBoxPlayerJob(2, null);
            var backup = new BlissBoxPakBackupJob(null);
            port.Session.Enqueue(player);
            port.Session.Enqueue(backup);
            Assert.True(port.Session.Busy);

            Assert.True(port.Session.TryTake(out var first));
            Assert.Same(player, first);
            // The backup job stays queued while the taken player job is unfinished: a session
            // hands out one job at a time.
            Assert.False(port.Session.TryTake(out _));
            first!.Finish(new BlissBoxJobResult(BlissBoxJobError.None));
            Assert.True((await player.Completion).Ok);

            Assert.True(port.Session.TryTake(out var second));
            Assert.Same(backup, second);

            // The adapter brings the port back as the same device: the old port's session closes.
            BlissBoxRuntime.Register(new BlissBoxPort(Pad, player: 2));
            // The backup job was taken but never finished, so closing the session completes it
            // with SessionClosed.
            Assert.Equal(BlissBoxJobError.SessionClosed, (await backup.Completion).Error);
            var late = new BlissBoxPakBackupJob(null);
            port.Session.Enqueue(late);
            // A job enqueued on a closed session completes at once with SessionClosed instead of
            // waiting.
            Assert.Equal(BlissBoxJobError.SessionClosed, (await late.Completion).Error);
            Assert.False(port.Session.Busy);
        }
        finally
        {
            // Find now returns the replacement port registered above, so that is the one removed.
            BlissBoxRuntime.Unregister(BlissBoxRuntime.Find(new UserDevice { InstanceGuid = Pad })!);
        }
    }
}
