/*
 * A five-field value record; equality compares every field, which MouseCollectionDeclaresBuzz
 * relies on.
 */
namespace PadForge.Common.Input.Peripherals
{
    internal readonly record struct TouchSenseValueCap(byte ReportId, ushort UsagePage, ushort Usage,
                                                       ushort BitSize, ushort ReportCount);
}
