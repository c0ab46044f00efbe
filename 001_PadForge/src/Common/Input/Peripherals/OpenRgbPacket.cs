namespace PadForge.Common.Input.Peripherals;

// One received packet. Kept so the reader can hand back the header and the body together;
// the rest of the client never sees a partial read.
internal sealed record OpenRgbPacket(uint Device, uint Id, byte[] Data);
