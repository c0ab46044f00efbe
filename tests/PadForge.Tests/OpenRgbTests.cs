/*
 * Runs the OpenRGB client against SdkServer, a loopback TCP server on a free port. The server
 * parses 16-byte "ORGB" headers, answers a version request, the client name, a controller count
 * and one keyboard's data, records every packet and signals when LED (id 1050) or mode (id 1101)
 * packets arrive. The tests drive a session by hand, and run OpenRgbBackend against a link table
 * until it sets Direct mode, fills the LEDs and restores the old mode on stop. They also feed
 * hand-built controller blocks to ReadController. The server thread appends to Received while
 * tests read it, so both sides lock that list.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>
/// The OpenRGB client against a small SDK server on the loopback address: the protocol
/// handshake, reading a controller, and sending its LEDs.
/// </summary>
[Collection("PeripheralOutputs")]
public sealed class OpenRgbTests
{
    /// <summary>A one-controller SDK server speaking protocol version 5 on a port of its own.</summary>
    /// <summary>Writes SDK fields little-endian: 16- and 32-bit numbers, and strings with their length and closing zero.</summary>
    private sealed class SdkWriter
    {
        /// <summary>
        /// SdkWriter gathers the bytes in the order of its calls; callers read Bytes once they
        /// finish.
        /// </summary>
        public readonly List<byte> Bytes = [];
        /// <summary>
        /// Writes only the low 16 bits of v, low byte first.
        /// </summary>
        public void U16(int v) { Bytes.Add((byte)v); Bytes.Add((byte)(v >> 8)); }
        public void U(uint v) { Bytes.Add((byte)v); Bytes.Add((byte)(v >> 8)); Bytes.Add((byte)(v >> 16)); Bytes.Add((byte)(v >> 24)); }
        /// <summary>
        /// The length counts the appended zero, so S("K") writes 02 00 4B 00.
        /// </summary>
        public void S(string s) { var t = Encoding.UTF8.GetBytes(s + "\0"); U16(t.Length); Bytes.AddRange(t); }
    }

    internal sealed class SdkServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port; Port reads the chosen one back once
        /// Start has run.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly Thread _thread;
        public readonly List<(uint Device, uint Id, byte[] Data)> Received = new();
        /// <summary>
        /// The server thread sets these two events so a test can wait for the first LED or mode
        /// packet instead of polling.
        /// </summary>
        public readonly ManualResetEventSlim LedsArrived = new();
        public readonly ManualResetEventSlim ModeArrived = new();
        public string ClientName = "";
        /// <summary>Where the listed keyboard says it sits, as OpenRGB's location field reads.</summary>
        public string Location = "HID: /dev/test";

        public SdkServer()
        {
            _listener.Start();
            // A background thread cannot keep the test process alive while it is blocked in
            // accept.
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Serves one client at a time; once Stop runs, AcceptTcpClient throws, and the catch ends
        /// the loop quietly.
        /// </summary>
        private void Serve()
        {
            try
            {
                while (true)
                    using (var client = _listener.AcceptTcpClient())
                        Talk(client.GetStream());
            }
            catch (Exception) { }
        }

        private void Talk(NetworkStream stream)
        {
            try
            {
                // Header layout: the 4-byte "ORGB" magic, then the device index, packet id and
                // payload length as little-endian 32-bit numbers. The loop runs until the client
                // closes.
                var header = new byte[16];
                while (ReadAll(stream, header))
                {
                    // A failed assert here throws on the server thread, where the catch swallows
                    // it; the conversation ends without failing the test directly.
                    Assert.Equal("ORGB", Encoding.ASCII.GetString(header, 0, 4));
                    var device = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4));
                    var id = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(8));
                    var data = new byte[BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(12))];
                    if (!ReadAll(stream, data)) return;
                    // Every packet is logged before any reply, including the ones that get no
                    // answer.
                    lock (Received) Received.Add((device, id, data));
                    // Id 40 is answered with 5, the version the session later reports. Id 50
                    // stores the client name without its zero, 0 reports one controller, and 1
                    // returns the keyboard block. Ids 1050 and 1101 only set their events.
                    switch (id)
                    {
                        case 40: Reply(stream, 0, 40, U32(5)); break;
                        case 50: ClientName = Encoding.UTF8.GetString(data).TrimEnd('\0'); break;
                        case 0: Reply(stream, 0, 0, U32(1)); break;
                        case 1: Reply(stream, device, 1, Controller(Location)); break;
                        case 1050: LedsArrived.Set(); break;
                        case 1101: ModeArrived.Set(); break;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Read may return fewer bytes than asked for, so this loops until the buffer is full, or
        /// returns false if the stream ends first.
        /// </summary>
        private static bool ReadAll(NetworkStream stream, byte[] buffer)
        {
            for (var at = 0; at < buffer.Length;)
            {
                var n = stream.Read(buffer, at, buffer.Length - at);
                if (n <= 0) return false;
                at += n;
            }
            return true;
        }

        /// <summary>
        /// Puts the same 16-byte header in front of the payload that Talk expects on incoming
        /// packets.
        /// </summary>
        private static void Reply(NetworkStream stream, uint device, uint id, byte[] data)
        {
            var packet = new byte[16 + data.Length];
            Encoding.ASCII.GetBytes("ORGB").CopyTo(packet, 0);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(4), device);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(8), id);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(12), (uint)data.Length);
            data.CopyTo(packet, 16);
            stream.Write(packet);
        }

        private static byte[] U32(uint v) { var b = new byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); return b; }

        /// <summary>A version-5 controller block: a keyboard with one direct mode, one zone, three LEDs.</summary>
        private static byte[] Controller(string location)
        {
            var w = new SdkWriter();
            // Local aliases keep the block's layout readable as one call per field.
            var U16 = w.U16; var U = w.U; var S = w.S;
            // This placeholder is overwritten at the end with the whole block's size, its own four
            // bytes included.
            U(0); // the block's length, set below
            U(5); // keyboard
            S("Test Keyboard"); S("Maker"); S("A keyboard"); S("1.0"); S("SN1"); S(location);
            U16(2); U(0); // two modes, the first active
            // The Static mode carries one colour, 0x000080; the Direct mode on the next line
            // carries none.
            S("Static"); U(1); U(0x20); U(0); U(0); U(0); U(0); U(1); U(1); U(0); U(0); U(0); U(2); U16(1); U(0x000080);
            S("Direct"); U(0); U(0x20); U(0); U(0); U(0); U(0); U(0); U(0); U(0); U(0); U(0); U(1); U16(0); // name, value, flags, speeds, brightnesses, colour counts, speed, brightness, direction, colour mode
            U16(1); S("Keys"); U(1); U(3); U(3); U(3); U16(0); U16(0); U(0); // one linear zone of 3
            U16(3); S("Key: A"); U(0); S("Key: B"); U(0); S("Key: C"); U(0); // names and values
            // Three LED colours, all zero.
            U16(3); U(0); U(0); U(0);
            U16(0); U(0); // no alternate names, no flags
            var block = w.Bytes.ToArray();
            BinaryPrimitives.WriteUInt32LittleEndian(block, (uint)block.Length);
            return block;
        }

        public void Dispose()
        {
            // Stopping the listener breaks the blocked accept, so Join can return; the wait is
            // capped at two seconds.
            _listener.Stop();
            _thread.Join(2000);
        }
    }

    [Fact]
    public void Session_OverLoopback_ReadsTheControllerAndSendsItsLeds()
    {
        using var server = new SdkServer();
        var address = new OpenRgbServerAddress(IPAddress.Loopback, server.Port);

        // Connect is given a 2000 ms timeout; Begin does the handshake, and the version 5 comes
        // from the server's reply to id 40.
        using var session = OpenRgbSession.Begin(OpenRgbTcpLink.Connect(address, 2000));
        Assert.NotNull(session);
        Assert.Equal(5u, session!.Version);

        var controllers = session.ReadControllers();
        Assert.NotNull(controllers);
        var keyboard = Assert.Single(controllers!);
        Assert.Equal("Test Keyboard", keyboard.Name);
        Assert.Equal(OpenRgbProtocol.DeviceKeyboard, keyboard.Type);
        Assert.Equal(new[] { "Key: A", "Key: B", "Key: C" }, keyboard.Leds);
        Assert.Equal(new[] { "Static", "Direct" }, keyboard.Modes.Select(m => m.Name));
        Assert.Equal(3u, Assert.Single(keyboard.Zones).LedsCount);

        // ToRgbColor takes 0xRRGGBB values, so 0xFF0000 goes out as the bytes FF 00 00 00.
        var colors = new[] { 0xFF0000, 0x00FF00, 0x0000FF }.Select(OpenRgbProtocol.ToRgbColor).ToArray();
        Assert.True(session.UpdateLeds(0, colors));
        // The server records packets on its own thread, so the test waits on the event before
        // reading Received.
        Assert.True(server.LedsArrived.Wait(2000));

        Assert.Equal("PadForge", server.ClientName);
        (uint device, uint id, byte[] data) leds;
        // Once LedsArrived is set, the last packet logged is the LED update.
        lock (server.Received) leds = server.Received.Last();
        // The LED update goes to device 0 with id 1050. Its payload size of 18 is 4 bytes for the
        // size, 2 for the count and 3 colours of 4 bytes each.
        Assert.Equal((0u, 1050u), (leds.device, leds.id));
        // Block size 18, three colours, each red-green-blue-pad: OpenRGB's RGBColor byte order.
        Assert.Equal(new byte[] { 18, 0, 0, 0, 3, 0, 0xFF, 0, 0, 0, 0, 0xFF, 0, 0, 0, 0, 0xFF, 0 }, leds.data);
    }

    /// <summary>
    /// Copies the packets with one id under the same lock the server thread adds under, so the
    /// caller can iterate the copy safely.
    /// </summary>
    internal static List<(uint Device, uint Id, byte[] Data)> Sent(SdkServer server, uint id)
    {
        lock (server.Received) return server.Received.Where(p => p.Id == id).ToList();
    }

    private static bool WaitFor(Func<bool> done, int ms = 5000) => TouchSenseTests.WaitFor(done, ms);

    [Fact]
    public void Backend_LightsALinkedController_InDirectMode_AndHandsItBackOnStop()
    {
        // PeripheralOutputs, LearnedKeyMaps and the backend's carried state are all static, so
        // they are cleared before the test and PeripheralOutputs again at its end.
        PeripheralOutputs.ResetForTest();
        LearnedKeyMaps.ResetForTest();
        OpenRgbBackend.ForgetCarriedForTest();
        using var server = new SdkServer();
        var row = Guid.NewGuid();
        // The path uses the same location string the server reports for its keyboard, which is how
        // the link reaches controller 0.
        var path = new OutputPath(OutputFamily.OpenRgbDevice, "HID: /dev/test");
        PeripheralOutputs.SetLinks(new LinkTable(new[] { new DeviceLinks { Device = row, Lighting = new[] { path } } }));
        // The row colour 0xFF8000 is expected on every LED as FF 80 00 00.
        PeripheralOutputs.SetLight(row, new PeripheralOutputs.RowLight(0xFF8000));

        // The backend gets no connect hook, an empty container for every device, an always-true
        // run check, the loopback server as its address and a 20 ms idle tick, so the test's waits
        // stay short.
        var backend = new OpenRgbBackend(connect: null, containerOf: _ => Guid.Empty, ticks: null, runs: () => true,
            address: () => new OpenRgbServerAddress(IPAddress.Loopback, server.Port), idleTickMs: 20);
        try
        {
            backend.Start();
            // Direct mode first, then every LED in the row's colour (RGBColor bytes: red, green, blue, pad).
            Assert.True(WaitFor(() => Sent(server, 1050).Count > 0), "leds");
            var mode = Sent(server, 1101).First();
            Assert.Equal(0u, mode.Device);
            // Bytes 4 to 7 of the mode packet hold the mode index; 1 is Direct in the served list.
            Assert.Equal(1u, BinaryPrimitives.ReadUInt32LittleEndian(mode.Data.AsSpan(4)));
            Assert.Equal(new byte[] { 18, 0, 0, 0, 3, 0, 0xFF, 0x80, 0, 0, 0xFF, 0x80, 0, 0, 0xFF, 0x80, 0, 0 },
                Sent(server, 1050)[0].Data);
            // Once the keyboard is linked, the backend's snapshot lists exactly one unit.
            Assert.True(WaitFor(() => backend.Snapshot.Units.Count == 1), "listed");
        }
        finally { backend.Stop(); }

        // Let go: the mode the controller had (Static, index 0) is set again.
        Assert.True(WaitFor(() => Sent(server, 1101).Count >= 2), "hand back");
        // Index 0 is Static, the mode the served block marks active, so stopping must send it
        // back.
        Assert.Equal(0u, BinaryPrimitives.ReadUInt32LittleEndian(Sent(server, 1101).Last().Data.AsSpan(4)));
        PeripheralOutputs.ResetForTest();
    }

    [Fact]
    public void Controller_WhoseMatrixSizeDisagreesWithItsCells_IsRefused()
    {
        var w = new SdkWriter();
        var U16 = w.U16; var U = w.U; var S = w.S;
        // A version 5 header: the length placeholder, type 5 and six one-letter strings;
        // ReadController gets the raw bytes, so the length is never patched.
        U(0); U(5); S("K"); S("V"); S("D"); S("1"); S("S"); S("L");
        // No modes, with active mode 0.
        U16(0); U(0);
        // A matrix zone announcing 2x2 cells (24 bytes) in a 40-byte matrix field.
        U16(1); S("Z"); U(2); U(4); U(4); U(4); U16(40); U(2); U(2); U(0); U(1); U(2); U(3);
        U16(0); U(0);
        U16(0); U16(0); U16(0); U(0);

        // The mismatch must refuse the whole controller, giving null, rather than yielding a
        // controller with a broken zone.
        Assert.Null(OpenRgbProtocol.ReadController(w.Bytes.ToArray(), 5));
    }

    [Fact]
    public void MatrixZone_TwoRowsOfThree_PlacesEachLedInItsRowAndColumn()
    {
        var w = new SdkWriter();
        var U16 = w.U16; var U = w.U; var S = w.S;
        U(0); U(5); S("K"); S("V"); S("D"); S("1"); S("S"); S("L");
        U16(0); U(0);
        // A matrix zone of 6 LEDs, 2 rows (height, sent first) by 3 columns (width), cells row by row.
        U16(1); S("Z"); U(2); U(6); U(6); U(6); U16(32); U(2); U(3); U(0); U(1); U(2); U(3); U(4); U(5);
        U16(0); U(0);
        // Six LEDs named "Key: A" to "Key: F", each with value 0.
        U16(6); foreach (var key in "ABCDEF") { S("Key: " + key); U(0); }
        // Six zero colours, one for each LED.
        U16(6); for (var i = 0; i < 6; i++) U(0);
        U16(0); U(0);

        // Map places each LED of the parsed controller by its matrix cell.
        var map = OpenRgbDevices.Map(OpenRgbProtocol.ReadController(w.Bytes.ToArray(), 5));

        // Key D is LED 3, the first cell of the second row.
        Assert.Equal((0, 1), (map.Lights[3].X, map.Lights[3].Y));
        // The cells run row by row, 0 1 2 over 3 4 5, so LED 5 sits in column 2 of row 1.
        Assert.Equal((2, 1), (map.Lights[5].X, map.Lights[5].Y));
    }

    [Fact]
    public void Session_WhenTheServerCloses_DoesNotBegin()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The closer accepts one connection and drops it at once, so the handshake meets an end of
        // stream instead of a reply.
        var closer = new Thread(() => { try { listener.AcceptTcpClient().Dispose(); } catch (Exception) { } }) { IsBackground = true };
        closer.Start();

        var session = OpenRgbSession.Begin(OpenRgbTcpLink.Connect(new OpenRgbServerAddress(IPAddress.Loopback, port), 2000));

        closer.Join(2000);
        listener.Stop();
        // A server that closes makes Begin return null rather than a half-open session.
        Assert.Null(session);
    }
}
