namespace PadForge.Engine;

/// <summary>The layout a user gives a controller read raw: which of its axis slots are triggers.</summary>
public readonly struct CustomControllerLayout
{
    public CustomControllerLayout(int[] triggerSlots) => TriggerSlots = triggerSlots;

    /// <summary>The raw axis slots that are triggers, in order: the first is the left trigger.</summary>
    public int[]? TriggerSlots { get; }

    public bool IsTriggerSlot(int axis) => TriggerSlots != null && Array.IndexOf(TriggerSlots, axis) >= 0;
}
