/*
 * Record holding a plugin name and per-key arrays: names, indexes, X, Y and optional Usages.
 */
namespace PadForge.Common.Input.Peripherals;

internal sealed record PluginKeyTable(string Plugin, string[] Names, int[] Indexes, byte[] X, byte[] Y, ushort[] Usages = null);
