using System;
using System.Collections.Generic;

namespace HIDMaestro.Internal;

/// <summary>
/// A USB device's configuration descriptor as the USB/IP backend serves it, with its endpoints
/// read out: the protocol compiler checks the endpoints a profile names against it.
/// </summary>
internal sealed class UsbDescriptorSet
{
    /// <summary>One endpoint descriptor, with the interface it belongs to.</summary>
    internal readonly record struct EndpointInfo(byte Address, int InterfaceNumber, int TransferType, bool IsIn,
        int MaxPacketSize, byte Interval);

    /// <summary>The whole configuration descriptor, its interfaces and endpoints included.</summary>
    public byte[] ConfigurationDescriptor { get; }

    /// <summary>The USB/IP speed: 1 low, 2 full, 3 high, 5 super.</summary>
    public uint Speed { get; }

    /// <summary>The first interface of class HID (3); -1 when there is none.</summary>
    public int HidInterfaceNumber { get; }

    /// <summary>The endpoints by address (bit 7 set for IN).</summary>
    public IReadOnlyDictionary<byte, EndpointInfo> Endpoints { get; }

    public UsbDescriptorSet(byte[] configurationDescriptor, uint speed)
    {
        ConfigurationDescriptor = configurationDescriptor;
        Speed = speed;
        HidInterfaceNumber = -1;
        var endpoints = new Dictionary<byte, EndpointInfo>();
        int iface = -1;
        // Each descriptor starts with its length and type; a zero length or one running past
        // the end stops the walk.
        for (int at = 0; at + 2 <= configurationDescriptor.Length;)
        {
            int length = configurationDescriptor[at];
            if (length < 2 || at + length > configurationDescriptor.Length) break;
            ReadOnlySpan<byte> d = configurationDescriptor.AsSpan(at, length);
            if (d[1] == 0x04 && length >= 9)
            {
                iface = d[2];
                if (d[5] == 0x03 && HidInterfaceNumber < 0) HidInterfaceNumber = iface;
            }
            else if (d[1] == 0x05 && length >= 7)
            {
                endpoints[d[2]] = new EndpointInfo(d[2], iface, d[3] & 0x03, (d[2] & 0x80) != 0,
                    d[4] | (d[5] << 8), d[6]);
            }
            at += length;
        }
        Endpoints = endpoints;
    }
}
