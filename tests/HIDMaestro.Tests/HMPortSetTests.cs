/*
 * Drives a hub profile's per-port blocks through a controller built on a recording device. Each
 * published input report is read back, and output reports are fed in through the device's owner.
 * The Hub text is parsed by Load and opened with HMControllerTests.Open. Its ports are then
 * connected, submitted to and disconnected in turn, and each step is checked against the last
 * report written. A second test checks which connection names, raw lengths and output names a port
 * refuses. It also checks that a profile with output ports but no input ports loads, yet cannot be
 * opened.
 */
using HIDMaestro;
using HIDMaestro.Internal;

namespace HIDMaestro.Tests;

public class HMPortSetTests
{
    // A two-port hub: input report 0x20 of 6 data bytes, output report 0x21 of 6; each port's
    // block is 3 bytes from byte 1, its status byte first.
    private const string Hub = """
        {
          "id": "two-port-hub", "name": "Two-port hub", "type": "gamepad", "vendorId": "0x1209", "productId": "0x0003",
          "descriptor": "06 00 FF 09 01 A1 01 85 20 09 01 15 00 26 FF 00 75 08 95 06 81 02 85 21 09 02 95 06 91 02 C0",
          "extendedReport": { "reportId": "0x20", "size": 7, "ports": {
            "count": 2, "offset": 1, "stride": 3,
            "status": { "byte": 0, "connections": [ { "name": "empty", "value": "0x00" }, { "name": "pad", "value": "0x01" }, { "name": "wheel", "value": "0x02" } ] },
            "fields": [ { "byte": 1, "type": "uint8-axis", "semantic": "leftStickX" } ] } },
          "extendedOutputReport": { "reportId": "0x21", "size": 7, "ports": {
            "count": 2, "offset": 1, "stride": 3,
            "fields": [ { "byte": 0, "type": "uint8", "semantic": "rumble" } ] } }
        }
        """;

    private static HMProfile Load(string text)
    {
        var db = ProfileDatabase.LoadTexts([("hub.json", text)], ModelRegistry.Empty);
        // Asserting no issues here makes a bad profile text fail at load rather than at a later,
        // less telling assertion.
        Assert.Empty(db.Issues);
        return new HMProfile(db.All[0]);
    }

    [Fact]
    public void HubPortsConnectCarryStateAndDisconnect()
    {
        var (controller, device) = HMControllerTests.Open(Load(Hub));
        var ports = controller.Ports;
        Assert.Equal(2, ports.Count);
        // The first publication shows both ports empty.
        Assert.Equal(new byte[] { 0x20, 0, 0, 0, 0, 0, 0 }, device.Inputs.Last());

        ports[0].Connect("pad", new HMGamepadState { LeftStickX = 1 });
        // Port 0's block is report bytes 1 to 3: status 0x01 for "pad", then the stick at full
        // right, 0xFF. Port 1's block, bytes 4 to 6, stays zero.
        Assert.Equal(new byte[] { 0x20, 0x01, 0xFF, 0, 0, 0, 0 }, device.Inputs.Last());
        Assert.True(ports[0].IsConnected);

        // A submit to an empty port plugs in its first connection.
        ports[1].SubmitState(new HMGamepadState());
        // Port 1 now shows status 0x01 and a centred stick, 0x80, while port 0 keeps the bytes
        // from its earlier Connect.
        Assert.Equal(new byte[] { 0x20, 0x01, 0xFF, 0, 0x01, 0x80, 0 }, device.Inputs.Last());
        Assert.Equal("pad", ports[1].Connection);

        ports[0].Disconnect();
        Assert.Equal(new byte[] { 0x20, 0, 0, 0, 0x01, 0x80, 0 }, device.Inputs.Last());
        Assert.False(ports[0].IsConnected);

        var changes = new List<(int Port, string Name, int Value)>();
        foreach (var port in ports)
            port.OutputChanged += (_, e) => changes.Add((e.Port.Number, e.Name, e.Value));
        // The 6 data bytes come without the id, so port 1's rumble is data byte 0 (report byte 1)
        // and port 2's is data byte 3 (report byte 4). Number counts ports from 1.
        device.Owner.OnOutput(HMOutputSource.OutputReport, 0x21, [7, 0, 0, 9, 0, 0]);
        Assert.Equal([(1, "rumble", 7), (2, "rumble", 9)], changes);
        Assert.Equal(9, ports[1].GetOutput("rumble"));
        // A reset puts every output back at rest, raising the change.
        device.Owner.OnDeviceReset();
        Assert.Equal(0, ports[0].GetOutput("rumble"));
        // Two changes came from the report, plus one more per port as each rumble, 7 and 9, drops
        // back to 0.
        Assert.Equal(4, changes.Count);
    }

    [Fact]
    public void PortsRefuseTheEmptyConnectionAWrongLengthAndUnknownNames()
    {
        var (controller, _) = HMControllerTests.Open(Load(Hub));
        var port = controller.Ports[0];
        Assert.Throws<ArgumentException>(() => port.Connect("empty", new HMGamepadState()));
        Assert.Throws<ArgumentException>(() => port.Connect("joystick"));
        Assert.Throws<ArgumentException>(() => port.SubmitRaw([1, 2, 3]));
        Assert.Throws<ArgumentException>(() => port.GetOutput("Rumble"));
        // Output ports without input ports are a profile defect the controller refuses.
        int from = Hub.IndexOf("\"extendedReport\"", StringComparison.Ordinal);
        string outputOnly = Hub.Remove(from, Hub.IndexOf("\"extendedOutputReport\"", StringComparison.Ordinal) - from);
        var db = ProfileDatabase.LoadTexts([("hub.json", outputOnly)], ModelRegistry.Empty);
        Assert.Empty(db.Issues);
        Assert.ThrowsAny<InvalidOperationException>(() => HMControllerTests.Open(new HMProfile(db.All[0])));
    }
}
