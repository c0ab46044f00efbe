using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>What a keyboard held before the program took it over: backups kept, saved and loaded.</summary>
public sealed class PeripheralLightingTests
{
    [Fact]
    public void Backup_IsSavedAndLoaded_AndCountsAsPersistedOnlyOnceSaved()
    {
        KeyboardProfileBackups.ResetForTest();
        var contents = new byte[] { 0x01, 0x02, 0x03, 0xFF };
        KeyboardProfileBackups.Take("kbd:1", 2, contents);
        contents[0] = 0x55; // later writes to the caller's array do not reach the backup

        Assert.False(KeyboardProfileBackups.IsPersisted("kbd:1"));
        var saved = KeyboardProfileBackups.SaveRegistry(out var version);
        KeyboardProfileBackups.Persisted(version);
        Assert.True(KeyboardProfileBackups.IsPersisted("kbd:1"));
        Assert.Equal(("kbd:1", 2, "010203FF"), Assert.Single(saved));

        KeyboardProfileBackups.ResetForTest();
        Assert.Null(KeyboardProfileBackups.Get("kbd:1"));
        KeyboardProfileBackups.LoadRegistry(saved);

        var backup = KeyboardProfileBackups.Get("kbd:1");
        Assert.NotNull(backup);
        Assert.Equal((byte)2, backup!.Value.Profile);
        Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0xFF }, backup.Value.Contents);
        Assert.True(KeyboardProfileBackups.IsPersisted("kbd:1"));
    }

    [Fact]
    public void Load_SkipsEntriesThatAreNotBackups()
    {
        KeyboardProfileBackups.ResetForTest();

        KeyboardProfileBackups.LoadRegistry(new[]
        {
            ("short", 1, "0102"),      // under three bytes
            ("odd", 1, "010203F"),     // not whole bytes
            ("profile", 256, "010203"), // profile beyond a byte
            (" good ", 3, "0A0B0C"),
        });

        Assert.Null(KeyboardProfileBackups.Get("short"));
        Assert.Null(KeyboardProfileBackups.Get("odd"));
        Assert.Null(KeyboardProfileBackups.Get("profile"));
        Assert.Equal((byte)3, KeyboardProfileBackups.Get("GOOD")!.Value.Profile);
    }

    [Fact]
    public void Persisted_ANewerChange_IsNotMarkedSavedByAnOlderSave()
    {
        KeyboardProfileBackups.ResetForTest();
        KeyboardProfileBackups.Take("a", 1, new byte[] { 1, 2, 3 });
        KeyboardProfileBackups.SaveRegistry(out var older);
        KeyboardProfileBackups.Take("a", 1, new byte[] { 4, 5, 6 });

        KeyboardProfileBackups.Persisted(older);

        Assert.False(KeyboardProfileBackups.IsPersisted("a"));
    }
}
