namespace PadForge.Engine;

/// <summary>One axis, button or hat of a device, as the device legend and the mapping pickers list it.</summary>
public sealed class DeviceObjectItem
{
    public string Name { get; set; } = string.Empty;
    public DeviceObjectTypeFlags ObjectType { get; set; }

    /// <summary>One of the <see cref="ObjectGuid"/> values.</summary>
    public Guid ObjectTypeGuid { get; set; }

    /// <summary>The object's index among the objects of its kind: the index into the state's Axis, Buttons or Povs.</summary>
    public int InputIndex { get; set; }

    /// <summary>Byte offset of the object in the device's state, four bytes a slot.</summary>
    public int Offset { get; set; }

    public bool IsButton => (ObjectType & DeviceObjectTypeFlags.Button) != 0;
    public bool IsAxis => (ObjectType & DeviceObjectTypeFlags.Axis) != 0;
    public bool IsPov => (ObjectType & DeviceObjectTypeFlags.PointOfViewController) != 0;

    public override string ToString() => Name;
}
