using PadForge.Engine;

namespace PadForge.Services;

/// <summary>
/// A virtual-pad slot that was deleted: its controller type and the position
/// it held in its group.
/// </summary>
public readonly record struct SlotDeletionInfo(VirtualControllerType Type, int OldGroupPosition);
