using System;
using System.Collections.Generic;

namespace HIDMaestro.Internal;

/// <summary>
/// The scratch one keyboard/mouse device reuses across <see cref="KeyboardMousePacker"/> calls, so
/// packing a frame allocates nothing once the buffers have grown. A frame returned by the packer
/// lives in these buffers and is overwritten by the next call of the same kind.
/// </summary>
internal sealed class KeyboardMouseBuffers
{
    /// <summary>The keyboard, consumer and extra-button frames; sized by the packer.</summary>
    public byte[]? Keyboard;
    public byte[]? Consumer;
    public byte[]? Extra;

    /// <summary>The neutral frame <see cref="KeyboardMousePacker.ReleaseOf"/> builds.</summary>
    public byte[]? Release;

    /// <summary>The mouse motion frames, reused by index, and the list one call returns.</summary>
    public readonly List<byte[]> Motion = new();
    public readonly List<byte[]> Frames = new();

    /// <summary>Distinct usages, those left for the array fields, those one array field takes,
    /// and which usages a variable field kept; each holds at least <see cref="Reserve"/>'s count.</summary>
    public uint[] Usages = [];
    public uint[] Rest = [];
    public uint[] Fits = [];
    public bool[] Flags = [];

    /// <summary>Grows the usage arrays to hold <paramref name="count"/> entries.</summary>
    public void Reserve(int count)
    {
        if (Usages.Length >= count) return;
        Usages = new uint[count];
        Rest = new uint[count];
        Fits = new uint[count];
        Flags = new bool[count];
    }
}
