namespace HIDMaestro.Internal;

/// <summary>
/// One look at the machine: every owner record and every HIDMaestro device group, each group
/// attributed to the owner that holds it. Every program keeps an owner record, so a group no
/// record lists is a v1.12.0 program's: live while that program holds its index, dead otherwise.
/// While another program runs, such a group cannot be told from one of its devices whose record
/// names no readable token, so it counts as live then and nothing removes it.
/// </summary>
internal sealed class OwnerCensus
{
    /// <summary>Whose a device group is.</summary>
    internal enum Owner
    {
        /// <summary>This process's.</summary>
        Self,
        /// <summary>Another running program's.</summary>
        Live,
        /// <summary>A program's that has exited.</summary>
        Dead,
        /// <summary>A program's that keeps no owner record (v1.12.0), still running.</summary>
        Legacy,
        /// <summary>A program's that kept no owner record and has exited.</summary>
        DeadLegacy,
    }

    /// <summary>The devnodes of one controller: its key (the identity token, or "#" and the
    /// instance id for a device no identity names), its index (-1 when unknown), its owner and the
    /// record that lists it.</summary>
    internal sealed class DeviceGroup
    {
        public required string Key { get; init; }
        public int ControllerIndex { get; init; } = -1;
        public Owner Owner { get; init; }
        public MachineClaims.OwnerRecord? Record { get; init; }
        public IReadOnlyList<string> InstanceIds { get; init; } = [];
    }

    public IReadOnlyList<MachineClaims.OwnerRecord> Records { get; }
    public IReadOnlyList<DeviceGroup> Devices { get; }

    internal OwnerCensus(IReadOnlyList<MachineClaims.OwnerRecord> records, IReadOnlyList<DeviceGroup> devices)
    {
        Records = records;
        Devices = devices;
    }

    /// <summary>The records whose program has exited.</summary>
    public IEnumerable<MachineClaims.OwnerRecord> DeadRecords => Records.Where(r => !r.Live);

    /// <summary>True when no dead owner left a record or a device.</summary>
    public bool NothingToReclaim =>
        !DeadRecords.Any() && !Devices.Any(d => d.Owner is Owner.Dead or Owner.DeadLegacy);

    /// <summary>Takes the census now.</summary>
    internal static OwnerCensus Take()
    {
        var records = MachineClaims.ReadRecords();
        bool othersRun = records.Any(r => r.Live && !r.Self);
        var groups = new List<DeviceGroup>();
        foreach (var device in DeviceManager.HmDevices())
        {
            var record = device.Token == null ? null : records.FirstOrDefault(r =>
                r.Controllers.Any(c => string.Equals(c.Token, device.Token, StringComparison.OrdinalIgnoreCase)));
            Owner owner = record != null
                ? record.Self ? Owner.Self : record.Live ? Owner.Live : Owner.Dead
                : othersRun || LegacyOwnerRuns(device.ControllerIndex, device.InstanceIds) ? Owner.Legacy : Owner.DeadLegacy;
            groups.Add(new DeviceGroup
            {
                Key = device.Token ?? "#" + device.InstanceIds[0],
                ControllerIndex = device.ControllerIndex,
                Owner = owner,
                Record = record,
                InstanceIds = device.InstanceIds,
            });
        }
        return new OwnerCensus(records, groups);
    }

    /// <summary>Whether a program that keeps no owner record holds <paramref name="index"/> now:
    /// it holds the index claim while no record of a live program lists the index.</summary>
    internal static bool LegacyOwnerRuns(int index, IReadOnlyList<string> instanceIds)
    {
        if (index < 0) return false;
        if (!MachineClaims.IsHeld(MachineClaims.IndexPipeName(index))) return false;
        return !MachineClaims.ReadRecords().Any(r => r.Live && r.Controllers.Any(c => c.TransportIndex == index));
    }

    /// <summary>The GameInput table keys (<see cref="GameInputMapping.KeyName"/>) of the devices
    /// the live owners of the census still use.</summary>
    internal static HashSet<string> GameInputKeysInUse(OwnerCensus census)
    {
        var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var group in census.Devices.Where(d => d.Owner is Owner.Self or Owner.Live or Owner.Legacy))
            foreach (var id in group.InstanceIds)
                if (DeviceManager.VidPidOf(id) is (ushort vid, ushort pid))
                    keys.Add(GameInputMapping.KeyName(vid, pid));
        return keys;
    }
}
