/*
 * Holds one entry of RazerDirectRow.Fallbacks: a fallback kind paired with a column count.
 */
using System.Text.Json.Serialization;

namespace PadForge.Common.Input.Peripherals;

internal readonly record struct RazerFallback(RazerFallbackKind Kind, byte Columns);
