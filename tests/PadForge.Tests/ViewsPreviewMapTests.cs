/*
 * Checks that NintendoPreviewMap.ToPreview turns a RawButtonN or RawAxisN target into a preview
 * element name through the given profile's table, and returns null otherwise.
 */
using PadForge.Models2D;

namespace PadForge.Tests;

public sealed class ViewsPreviewMapTests
{
    [Fact]
    public void ARawRecordingTarget_IsTranslatedThroughTheProfilesPreviewTable()
    {
        Assert.Equal("ButtonA", NintendoPreviewMap.ToPreview("RawButton1", "switch-pro"));
        Assert.Equal("ButtonShare", NintendoPreviewMap.ToPreview("RawButton13", "switch-pro-usb"));
        Assert.Equal("RightThumbAxisX", NintendoPreviewMap.ToPreview("RawAxis2", "switch-pro"));

        // Past the table, a profile without one, a malformed index and a target that is not raw.
        Assert.Null(NintendoPreviewMap.ToPreview("RawButton14", "switch-pro"));
        Assert.Null(NintendoPreviewMap.ToPreview("RawAxis4", "switch-pro"));
        // This profile has no table, so even a valid index gives null.
        Assert.Null(NintendoPreviewMap.ToPreview("RawButton1", "switch2-pro"));
        Assert.Null(NintendoPreviewMap.ToPreview("RawButton-1", "switch-pro"));
        Assert.Null(NintendoPreviewMap.ToPreview("RawButtonA", "switch-pro"));
        Assert.Null(NintendoPreviewMap.ToPreview("ButtonA", "switch-pro"));
    }
}
