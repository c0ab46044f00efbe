using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Nefarius.Utilities.DeviceManagement.PnP;

namespace PadForge.Common.Input.Peripherals;

/// <summary>A present serial port: the device instance behind it and its COM name.</summary>
internal sealed record ComPort(string InstanceId, string PortName);

/// <summary>The serial ports of the machine.</summary>
internal static class SerialControllers
{
    /// <summary>GUID_DEVINTERFACE_COMPORT.</summary>
    internal static readonly Guid ComPortInterface = new("86e0d1e0-8089-11d0-9ce4-08003e301f73");

    /// <summary>Every present COM port with a port name; empty where none can be read.</summary>
    internal static IReadOnlyList<ComPort> ListComPorts()
    {
        var ports = new List<ComPort>();
        if (!OperatingSystem.IsWindows()) return ports;
        try
        {
            for (var index = 0; Devcon.FindByInterfaceGuid(ComPortInterface, out var path, out var instanceId, index, true); index++)
            {
                var name = PortNameOf(instanceId);
                if (name != null) ports.Add(new ComPort(instanceId, name));
            }
        }
        catch (Exception) { }
        return ports;
    }

    /// <summary>
    /// The controller name of a serial protocol key, or null when the key names no protocol this
    /// build carries. No serial controller protocol is in the build, so every key is unnamed.
    /// </summary>
    internal static string? NameOf(string? protocol) => null;

    /// <summary>The port name a device instance was given (its Device Parameters' PortName).</summary>
    private static string? PortNameOf(string instanceId)
    {
        if (string.IsNullOrEmpty(instanceId)) return null;
        using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + instanceId + @"\Device Parameters");
        return key?.GetValue("PortName") as string;
    }
}
