/*
 * Pins down small contracts the engine relies on, each checked directly with no engine running. A
 * ring pool of input states resets a state only when the ring comes back to it. CopyInto copies
 * values into the target's own arrays. A window turns relative motion into per-second rates and
 * drops readings older than the window. Synthetic device ids are hashed from a path into the upper
 * half of the 32-bit range.
 */
using PadForge.Engine;
using PadForge.Engine.Common;
using PadForge.ViewModels;

namespace PadForge.Tests;

public class InputContractsTests
{
    [Fact]
    public void Pool_hands_out_cleared_states_in_a_ring_and_keeps_recent_ones_untouched()
    {
        // With three states in the ring, the fourth Next returns the first state again, so a
        // reader may keep a state for two further calls before it is reset.
        var pool = new CustomInputStatePool(3);
        CustomInputState first = pool.Next();
        first.Buttons[7] = true;
        first.Axis[2] = 40000;
        first.Povs[0] = 9000;
        first.MouseRawDX = 5;

        CustomInputState second = pool.Next();
        CustomInputState third = pool.Next();
        Assert.NotSame(first, second);
        Assert.NotSame(second, third);
        // Still held by its reader: the two handed out after it did not touch it.
        Assert.True(first.Buttons[7]);
        Assert.Equal(40000, first.Axis[2]);

        // The ring comes round, and the reused state is back at rest.
        CustomInputState fourth = pool.Next();
        Assert.Same(first, fourth);
        Assert.False(fourth.Buttons[7]);
        Assert.Equal(0, fourth.Axis[2]);
        // A hat at rest reads -1, not 0, so a reset hat differs from one that was set to 0.
        Assert.Equal(-1, fourth.Povs[0]);
        Assert.Equal(0, fourth.MouseRawDX);
    }

    [Fact]
    public void CopyInto_copies_every_value_and_leaves_the_source_its_own_arrays()
    {
        var source = new CustomInputState();
        source.Buttons[255] = true;
        source.Axis[23] = 65535;
        source.Povs[3] = 27000;
        source.MouseRawDY = -3;
        source.Gyro[1] = 1.5f;
        source.TouchDown[1] = true;
        source.TouchX[1] = 0.25f;

        var copy = new CustomInputState();
        source.CopyInto(copy);
        // Zeroing the source after the copy shows the copy has its own Axis array: it still reads
        // 65535.
        source.Axis[23] = 0;

        Assert.True(copy.Buttons[255]);
        Assert.Equal(65535, copy.Axis[23]);
        Assert.Equal(27000, copy.Povs[3]);
        Assert.Equal(-3, copy.MouseRawDY);
        Assert.Equal(1.5f, copy.Gyro[1]);
        Assert.True(copy.TouchDown[1]);
        Assert.Equal(0.25f, copy.TouchX[1]);
    }

    [Fact]
    public void Velocity_window_reads_counts_per_second_and_forgets_motion_older_than_the_window()
    {
        // A clock of 1000 ticks a second: one tick is one millisecond.
        var window = new RelativeVelocityWindow(1000);
        // 10 counts every 10 ms for 100 ms is 1000 counts a second.
        for (int t = 0; t < 100; t += 10)
            window.Add(t, 10, -5, 0);
        // The sums below hold 100 counts, not the 110 that were added, so the reading at t=0 has
        // left a 100 ms window. 100 counts over 0.1 s gives the 1000 a second read back, -50 gives
        // -500, and the 2 scroll counts give 20.
        window.Add(100, 10, -5, 2);
        window.CountsPerSecond(out float x, out float y, out float scroll);
        Assert.Equal(1000f, x);
        Assert.Equal(-500f, y);
        Assert.Equal(20f, scroll);

        float sumX = 0, sumY = 0, wheel = 0;
        window.WindowSums(ref sumX, ref sumY, ref wheel);
        Assert.Equal(100f, sumX);
        Assert.Equal(2f, wheel);

        // The pointer stops: once a window of quiet readings has passed, the speed is zero.
        for (int t = 110; t <= 200; t += 10)
            window.Add(t, 0, 0, 0);
        window.CountsPerSecond(out x, out y, out scroll);
        Assert.Equal(0f, x);
        Assert.Equal(0f, scroll);
    }

    [Fact]
    public void Synthetic_instance_ids_are_stable_per_path_and_never_meet_sdl_ids()
    {
        // Repeated calls with one path give one id, a change of case gives another, and an id at
        // or above 0x8000_0000 is kept apart from SDL's own instance ids.
        uint chat = SyntheticInstanceId.From("twitch://chat");
        Assert.Equal(chat, SyntheticInstanceId.From("twitch://chat"));
        Assert.NotEqual(chat, SyntheticInstanceId.From("twitch://chaT"));
        Assert.True(chat >= 0x8000_0000u);
        Assert.Equal(SyntheticInstanceId.From(""), SyntheticInstanceId.From(null));
    }
}
