/*
 * Record struct pairing an LED name and place with its row and column byte.
 */
namespace PadForge.Common.Input.Peripherals;

internal readonly record struct AnneKeyroxLed(string Name, int Place, byte Row, byte Col);
