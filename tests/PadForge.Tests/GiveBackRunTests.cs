using PadForge.Services;
using static PadForge.Services.GiveBackRun;

namespace PadForge.Tests;

/// <summary>
/// The give-back run the scheduled task starts, in its process mode, with every answer from the machine handed
/// in through its seams.
/// </summary>
public sealed class GiveBackRunTests
{
    private const string BindId = @"USB\VID_046D&PID_C33C&MI_00";
    private const string Task = @"PadForge\GiveBack 0123456789ABCDEF";

    /// <summary>A machine where the task stands, no app holds it, no update runs and HidHide is installed.</summary>
    private sealed class Machine
    {
        public readonly List<string> Deleted = new();
        public readonly List<string> Attempts = new();
        public int Waits;
        public bool TurnTaken = true;
        public Func<bool> AppHolds = () => false;
        public bool Updating;
        public bool HidHide = true;
        public Func<int, Attempt> Answer = _ => Attempt.Done;

        public Seams Seams()
        {
            return new Seams
            {
                AppHolds = _ => AppHolds(),
                TaskStands = t => !Deleted.Contains(t),
                UpdateInProgress = () => Updating,
                TakeHideOff = id => { Attempts.Add("hide " + id); return Answer(Attempts.Count); },
                RemovePackages = id => { Attempts.Add("package " + id); return Answer(Attempts.Count); },
                DeleteTask = Deleted.Add,
                HidHideInstalled = () => HidHide,
                Wait = (_, _) => Waits++,
                OneAtATime = _ => TurnTaken ? new MemoryStream() : null!,
            };
        }
    }

    private static string[] PackageRun => new[] { PackageSwitch, BindId, Task };

    [Fact]
    public void A_package_run_tries_until_the_binding_is_gone_then_deletes_its_task()
    {
        var machine = new Machine { Answer = n => n < 3 ? Attempt.TryAgain : Attempt.Done };

        Assert.True(IsRun(PackageRun));
        Assert.Equal(0, Run(PackageRun, machine.Seams()));
        Assert.Equal(new[] { "package " + BindId, "package " + BindId, "package " + BindId }, machine.Attempts);
        Assert.Equal(2, machine.Waits);
        Assert.Equal(new[] { Task }, machine.Deleted);
    }

    [Fact]
    public void A_touchpad_run_takes_the_hide_off_its_instance()
    {
        var machine = new Machine();
        string[] args = { TouchpadSwitch, @"HID\VID_054C&PID_0CE6&MI_03&COL02\8&1", Task };

        Assert.Equal(0, Run(args, machine.Seams()));
        Assert.Equal(new[] { @"hide HID\VID_054C&PID_0CE6&MI_03&COL02\8&1" }, machine.Attempts);
        Assert.Equal(new[] { Task }, machine.Deleted);
    }

    [Fact]
    public void Only_exactly_a_switch_an_id_and_a_task_is_a_run()
    {
        Assert.False(IsRun(new[] { PackageSwitch, BindId }));
        Assert.False(IsRun(new[] { "--minimized", BindId, Task }));
        Assert.False(IsRun(Array.Empty<string>()));
    }

    [Fact]
    public void A_run_steps_down_without_touching_the_device_when_an_app_holds_the_task_or_another_run_has_the_turn()
    {
        var held = new Machine { AppHolds = () => true };
        Assert.Equal(0, Run(PackageRun, held.Seams()));
        Assert.Empty(held.Attempts);
        Assert.Empty(held.Deleted);

        var turnless = new Machine { TurnTaken = false };
        Assert.Equal(0, Run(PackageRun, turnless.Seams()));
        Assert.Empty(turnless.Attempts);
    }

    [Fact]
    public void A_run_gives_way_to_an_update_and_to_an_app_that_takes_the_task_between_tries()
    {
        var updating = new Machine { Updating = true };
        Assert.Equal(1, Run(PackageRun, updating.Seams()));
        Assert.Empty(updating.Attempts);

        var machine = new Machine();
        machine.Answer = _ =>
        {
            machine.AppHolds = () => true;
            return Attempt.TryAgain;
        };
        Assert.Equal(0, Run(PackageRun, machine.Seams()));
        Assert.Single(machine.Attempts);
        Assert.Empty(machine.Deleted);
    }

    [Fact]
    public void Nothing_answering_ends_the_run_on_its_last_try_only_without_HidHide()
    {
        var withHidHide = new Machine { Answer = _ => Attempt.NothingAnswers };
        Assert.Equal(1, Run(PackageRun, withHidHide.Seams()));
        Assert.Equal(Tries, withHidHide.Attempts.Count);
        Assert.Equal(Tries - 1, withHidHide.Waits);
        Assert.Empty(withHidHide.Deleted);

        var without = new Machine { Answer = _ => Attempt.NothingAnswers, HidHide = false };
        Assert.Equal(0, Run(PackageRun, without.Seams()));
        Assert.Equal(Tries, without.Attempts.Count);
        Assert.Equal(new[] { Task }, without.Deleted);
    }

    [Fact]
    public void A_throwing_try_ends_the_run_as_a_failure_unless_an_app_holds_the_task()
    {
        var machine = new Machine { Answer = _ => throw new InvalidOperationException("bus gone") };
        Assert.Equal(1, Run(PackageRun, machine.Seams()));
        Assert.Empty(machine.Deleted);

        int asked = 0;
        var yielding = new Machine { Answer = _ => throw new InvalidOperationException("bus gone") };
        yielding.AppHolds = () => ++asked > 1;
        Assert.Equal(0, Run(PackageRun, yielding.Seams()));
    }
}
