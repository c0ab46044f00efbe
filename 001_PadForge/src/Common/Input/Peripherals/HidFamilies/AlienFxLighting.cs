/*
 * Recognizes a lighting-capable HID collection by its vendor ID, usage and report lengths and
 * assigns one of seven protocol variants. For each vendor, product and variant it builds one
 * single-zone model and caches it under a lock. The model's Begin delegate runs any setup the
 * variant needs and returns a Session. Each Paint call takes one 24-bit colour and sends it to
 * every light through that variant's report sequence: output reports with ready polling for V2–V4,
 * feature reports for V5, and 65-byte output writes for V6–V8. The report builders are static and
 * keep no state.
 */
using static PadForge.Common.Input.Peripherals.LightMap;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// Alienware and OEM AlienFX keyboards, mice and lighting controllers.
/// </summary>
sealed class AlienFxLighting : IHidLightingFamily
{
    public string Name => "AlienFX";
    public HidLightingModel Match( HidCollectionInfo collection )
    {
        // ApiOf returns null for collections it does not recognize, so those are rejected before
        // the cache is touched.
        if( collection == null || ApiOf( collection ) is not Api api )
            return null;

        // For these three vendor IDs the model also sets Identify, which checks that the device's
        // product or manufacturer string contains the brand name. Darfon collections and the
        // brand's own vendor ID get no such check.
        bool identify = collection.VendorId is Microchip or Primax or Chicony;
        // The variant is part of the key because one vendor and product pair can expose
        // collections with different report lengths, and each length selects a different protocol.
        var key = (collection.VendorId, collection.ProductId, api);

        // Holding the lock across the lookup and the insert means concurrent Match calls for the
        // same key get the same model instance.
        lock( _models )
        {
            if( _models.TryGetValue( key, out HidLightingModel model ) )
                return model;

            ushort vendor = collection.VendorId;
            ushort product = collection.ProductId;

            return _models[ key ] = new HidLightingModel
            {
                Family = this,
                Name = vendor switch
                {
                    Darfon => "Alienware Laptop Keyboard",
                    Primax => "Alienware Mouse",
                    Chicony => "Alienware Keyboard",
                    _ => "Alienware Lighting"
                },
                Map = new LightMap(
                    new[] { new LightInfo( 0, LightKind.Zone, 0 ) { Zone = 1 } },
                    "alienfx-tools AlienFX_SDK.cpp" )
                {
                    // For example, vendor 0x0D62 and product 0x00AB format as "alienfx:0D62:00AB".
                    Product = $"alienfx:{vendor:X4}:{product:X4}"
                },
                Programs = new[] { VendorPrograms.AlienwareCommandCenter },
                RepaintMs = 100,
                Identify = identify ? NamesAlienware : null,
                Begin = ( io, wait ) => Begin( io, wait, api )
            };
        }
    }

    private readonly Dictionary<(ushort, ushort, Api), HidLightingModel> _models = new();

    internal enum Api { V2, V3, V4, V5, V6, V7, V8 }

    internal const ushort Alienware = 0x187C;
    internal const ushort Darfon = 0x0D62;
    internal const ushort Microchip = 0x0424;
    internal const ushort Primax = 0x0461;
    internal const ushort Chicony = 0x04F2;
    internal const int V4Lights = 26;
    internal const int V5Lights = 128;
    internal const int V7Lights = 4;
    internal const int V8Lights = 128;
    private const byte V5Bright = 0xFF;
    private const byte V6Bright = 0x64;
    private const byte V7Bright = 0x64;
    private const int ReadyPolls = 10;
    private const int ReadyWaitMs = 10;
    private const int V4ReadyPolls = 25;
    private const int V4ReadyWaitMs = 20;
    private const byte V2Ready = 0x10;
    private const byte V4Busy = 0x22;
    internal const int V5MinFeature = 8;

    /// <summary>
    /// As an example, the brand's own vendor ID with 34-byte output reports maps to V4. A Darfon
    /// collection maps to V5 only with usage 0xCC, no output report and a feature report of at
    /// least V5MinFeature bytes. Any other combination yields null.
    /// </summary>
    internal static Api? ApiOf( HidCollectionInfo c ) => c.VendorId switch
    {
        Darfon when c.Usage == 0xCC && c.OutputReportLength == 0 && c.FeatureReportLength >= V5MinFeature => Api.V5,
        Alienware => c.OutputReportLength switch
        {
            9 => Api.V2,
            12 => Api.V3,
            34 => Api.V4,
            65 => Api.V6,
            _ => (Api?)null
        },
        Microchip when c.OutputReportLength == 65 && c.ProductId != 0x274C => Api.V6,
        Primax when c.OutputReportLength == 65 => Api.V7,
        Chicony when c.OutputReportLength == 65 => Api.V8,
        _ => null
    };

    /// <summary>
    /// Null strings count as empty, and the match ignores case.
    /// </summary>
    internal static bool NamesAlienware( IHidReportChannel io ) =>
        (io.ProductString ?? "").Contains( "Alienware", StringComparison.OrdinalIgnoreCase ) ||
        (io.ManufacturerString ?? "").Contains( "Alienware", StringComparison.OrdinalIgnoreCase );

    /// <summary>
    /// Returns a zero-filled buffer with head copied to the start. Array.CopyTo throws if head is
    /// longer than length.
    /// </summary>
    private static byte[] Frame( int length, params byte[] head )
    {
        var frame = new byte[ length ];
        head.CopyTo( frame, 0 );
        return frame;
    }

    /// <summary>
    /// V2 packs two colour channels into one byte with 4 bits each. For example, rgb 0x12AB34 gives
    /// (0x10 | 0x0A) = 0x1A, then 0x34 &amp; 0xF0 = 0x30. V3 sends each channel as a full byte.
    /// </summary>
    internal static byte[] V1Color( Api api, int rgb )
    {
        byte red = (byte)( rgb >> 16 ), green = (byte)( rgb >> 8 ), blue = (byte)rgb;

        return api == Api.V2
            ? Frame( 9, 0x02, 0x03, 0x01, V5Bright, V5Bright, V5Bright, (byte)( ( red & 0xF0 ) | ( green >> 4 ) ), (byte)( blue & 0xF0 ), 0 )
            : Frame( 12, 0x02, 0x03, 0x01, V5Bright, V5Bright, V5Bright, red, green, blue, 0, 0, 0 );
    }

    /// <summary>
    /// With no input reader, the method waits a flat 100 ms (10 × 10). Otherwise it does up to 10
    /// rounds of sending a status request and reading report 2. It stops when byte 0 or byte 1
    /// holds the ready value, and it returns without error after a failed write or after the last
    /// round.
    /// </summary>
    private static void WaitV1Ready( IHidReportChannel io, Action<int> wait, int length )
    {
        if( io is not IHidInputReportReader reader )
        {
            wait?.Invoke( ReadyWaitMs * ReadyPolls );
            return;
        }

        // The buffer is at least length bytes, so input[1] is always in range.
        var input = new byte[ Math.Max( length, io.InputReportLength ) ];
        for( int i = 0; i < ReadyPolls; i++ )
        {
            if( !io.SetOutputReport( Frame( length, 0x02, 0x06 ) ) )
                return;
            if( reader.GetInputReport( 2, input ) && ( input[ 0 ] == V2Ready || input[ 1 ] == V2Ready ) )
                return;
            wait?.Invoke( ReadyWaitMs );
        }
    }

    /// <summary>
    /// The method polls input report 0 up to 25 times and waits 20 ms while byte 2 holds the busy
    /// value. A failed read or any other value ends the wait at once. With no reader, it waits 20
    /// ms once.
    /// </summary>
    private static void WaitV4Ready( IHidReportChannel io, Action<int> wait )
    {
        if( io is not IHidInputReportReader reader )
        {
            wait?.Invoke( V4ReadyWaitMs );
            return;
        }

        var input = new byte[ Math.Max( 34, io.InputReportLength ) ];
        for( int i = 0; i < V4ReadyPolls; i++ )
        {
            if( !reader.GetInputReport( 0, input ) || input[ 2 ] != V4Busy )
                return;
            wait?.Invoke( V4ReadyWaitMs );
        }
    }

    /// <summary>
    /// This is a 34-byte control frame; the type byte sits at index 4.
    /// </summary>
    internal static byte[] V4Control( byte type ) => Frame( 34, 0x00, 0x03, 0x21, 0x00, type, 0xFF, 0xFF );

    /// <summary>
    /// The colour goes in bytes 3–5 and the light count of 26 in byte 7. Light indices 0–25 then
    /// fill bytes 8–33, which is exactly the rest of the 34-byte frame.
    /// </summary>
    internal static byte[] V4Color( int rgb )
    {
        var report = Frame( 34, 0x00, 0x03, 0x27, (byte)( rgb >> 16 ), (byte)( rgb >> 8 ), (byte)rgb, 0x00, V4Lights );
        for( int i = 0; i < V4Lights; i++ )
            report[ 8 + i ] = (byte)i;
        return report;
    }

    /// <summary>
    /// Each light takes 4 bytes from offset 4: its 1-based index, then R, G and B. With length 64
    /// the slots run from 4 to 60, which is 15 lights per frame, so 128 lights need 9 frames. The
    /// length must be at least 8 (ApiOf enforces this) so that each frame holds at least one light.
    /// </summary>
    internal static List<byte[]> V5Picture( int length, int rgb )
    {
        var frames = new List<byte[]>();
        for( int first = 0; first < V5Lights; )
        {
            var picture = Frame( length, 0xCC, 0x8C, 0x02 );
            for( int offset = 4; offset + 3 < length && first < V5Lights; offset += 4, first++ )
            {
                picture[ offset ] = (byte)( first + 1 );
                picture[ offset + 1 ] = (byte)( rgb >> 16 );
                picture[ offset + 2 ] = (byte)( rgb >> 8 );
                picture[ offset + 3 ] = (byte)rgb;
            }
            frames.Add( picture );
        }
        return frames;
    }

    /// <summary>
    /// The 65-byte buffer is filled with 0xFF and selected bytes are overwritten. Byte 0x0E is an
    /// XOR of the colour with constants. For rgb 0x102030 it is 0x10^0x20^0x30 = 0x00, then
    /// ^0xFF^0x08 = 0xF7.
    /// </summary>
    internal static byte[] V6Color( int rgb )
    {
        var command = new byte[ 65 ];
        Array.Fill( command, (byte)0xFF );

        byte red = (byte)( rgb >> 16 ), green = (byte)( rgb >> 8 ), blue = (byte)rgb;
        command[ 0x00 ] = 0x00;
        command[ 0x01 ] = 0x92;
        command[ 0x02 ] = 0x37;
        command[ 0x03 ] = 0x0A;
        command[ 0x06 ] = 0x87;
        command[ 0x08 ] = 0x04;
        command[ 0x09 ] = 0xFF;
        command[ 0x0A ] = red;
        command[ 0x0B ] = green;
        command[ 0x0C ] = blue;
        command[ 0x0D ] = V6Bright;
        command[ 0x0E ] = (byte)( red ^ green ^ blue ^ 0xFF ^ 0x08 );
        return command;
    }

    internal static byte[] V6Reset()
    {
        var command = new byte[ 65 ];
        Array.Fill( command, (byte)0xFF );
        command[ 0x00 ] = 0x00;
        command[ 0x01 ] = 0x95;
        command[ 0x02 ] = command[ 0x03 ] = command[ 0x04 ] = 0x00;
        return command;
    }

    /// <summary>
    /// One light is sent per report, with its index at byte 7 and its colour at bytes 8–10.
    /// </summary>
    internal static byte[] V7Color( byte light, int rgb ) =>
        Frame( 65, 0x00, 0x40, 0x10, 0x0C, 0x00, 0x01, V7Bright, light, (byte)( rgb >> 16 ), (byte)( rgb >> 8 ), (byte)rgb );

    /// <summary>
    /// The count is cast to a byte, so values above 255 would wrap. The 128 passed in fits.
    /// </summary>
    internal static byte[] V8Ready( int count ) => Frame( 65, 0x01, 0x0E, (byte)count, 0x00, 0x01 );

    /// <summary>
    /// Each light takes a 15-byte record starting at offsets 5, 20, 35 and 50, with the colour
    /// written twice. That gives 4 lights per frame, so 128 lights make 32 frames numbered 1–32 in
    /// byte 4.
    /// </summary>
    internal static List<byte[]> V8Picture( int rgb )
    {
        var frames = new List<byte[]>();
        byte frameIndex = 1;
        for( int first = 0; first < V8Lights; frameIndex++ )
        {
            var picture = Frame( 65, 0x01, 0x0E, 0x01, 0x00, frameIndex );
            for( int offset = 5; offset < 65 && first < V8Lights; offset += 15, first++ )
            {
                picture[ offset ] = (byte)first;
                picture[ offset + 1 ] = 0x81;
                picture[ offset + 2 ] = 0x00;
                picture[ offset + 3 ] = 0xA5;
                picture[ offset + 4 ] = 0x00;
                picture[ offset + 5 ] = 0x0A;
                picture[ offset + 6 ] = picture[ offset + 9 ] = (byte)( rgb >> 16 );
                picture[ offset + 7 ] = picture[ offset + 10 ] = (byte)( rgb >> 8 );
                picture[ offset + 8 ] = picture[ offset + 11 ] = (byte)rgb;
                picture[ offset + 12 ] = 0x02;
            }
            frames.Add( picture );
        }
        return frames;
    }

    /// <summary>
    /// V5 sends two setup feature reports and V6 sends a reset. The other variants need no setup. A
    /// null channel or a failed setup write returns null, so no session is created.
    /// </summary>
    internal static HidLightingSession Begin( IHidReportChannel io, Action<int> wait, Api api )
    {
        if( io == null )
            return null;
        switch( api )
        {
            case Api.V5:
                if( !io.SetFeature( Frame( io.FeatureReportLength, 0xCC, 0x94 ) ) ||
                    !io.SetFeature( Frame( io.FeatureReportLength, 0xCC, 0x83, 0x38, 0x9C, 0xFF ) ) )
                    return null;
                break;
            case Api.V6:
                if( !io.WriteOutput( V6Reset(), 1000 ) )
                    return null;
                break;
        }
        return new Session( api );
    }

    internal sealed class Session : HidLightingSession
    {
        private readonly Api _api;
        public Session( Api api ) { _api = api; }
        /// <summary>
        /// V5 is the only variant that paints through feature reports.
        /// </summary>
        public override bool Feature => _api == Api.V5;
        public override byte[][] CrashFrames => Array.Empty<byte[]>();
        /// <summary>
        /// The lights list is ignored. Only the first colour is used, with its top byte masked off,
        /// and a null or empty list paints black.
        /// </summary>
        public override HidLightingPaint Paint( IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors ) =>
            Send( io, wait, colors != null && colors.Count > 0 ? colors[ 0 ] & 0xFFFFFF : 0 )
                ? HidLightingPaint.Sent : HidLightingPaint.Failed;

        /// <summary>
        /// Send returns false at the first failed write. The &amp;&amp; chains stop at the first
        /// failure, so later reports in the sequence are not sent.
        /// </summary>
        private bool Send( IHidReportChannel io, Action<int> wait, int rgb )
        {
            switch( _api )
            {
                case Api.V2:
                case Api.V3:
                {
                    int length = _api == Api.V2 ? 9 : 12;
                    // The sequence is an opening command, a wait for the ready reply, the colour
                    // frame, then two closing commands. The wait never fails the sequence.
                    if( !io.SetOutputReport( Frame( length, 0x02, 0x07, 0x04 ) ) )
                        return false;
                    WaitV1Ready( io, wait, length );
                    return io.SetOutputReport( V1Color( _api, rgb ) ) &&
                        io.SetOutputReport( Frame( length, 0x02, 0x04 ) ) &&
                        io.SetOutputReport( Frame( length, 0x02, 0x05 ) );
                }
                case Api.V4:
                    // After the busy wait the order is control 4, control 1, colour, then control
                    // 3.
                    WaitV4Ready( io, wait );
                    return io.SetOutputReport( V4Control( 0x04 ) ) && io.SetOutputReport( V4Control( 0x01 ) ) &&
                        io.SetOutputReport( V4Color( rgb ) ) && io.SetOutputReport( V4Control( 0x03 ) );
                case Api.V5:
                {
                    int length = io.FeatureReportLength;
                    if( !io.SetFeature( Frame( length, 0xCC, 0x94 ) ) ||
                        !io.SetFeature( Frame( length, 0xCC, 0x93 ) ) )
                        return false;
                    // The read result is ignored. The buffer is at least 64 bytes whatever the
                    // feature length is.
                    io.GetFeature( 0xCC, new byte[ Math.Max( length, 64 ) ] );
                    foreach( byte[] picture in V5Picture( length, rgb ) )
                        if( !io.SetFeature( picture ) )
                            return false;
                    // After all picture frames, two closing feature reports finish the update.
                    return io.SetFeature( Frame( length, 0xCC, 0x8C, 0x13 ) ) &&
                        io.SetFeature( Frame( length, 0xCC, 0x8B, 0x01, 0xFF ) );
                }
                case Api.V6:
                    return io.WriteOutput( V6Color( rgb ), 1000 );
                case Api.V7:
                {
                    // Each of the 4 lights is written separately. After each write an input report
                    // is read with a 50 ms timeout and its result is ignored.
                    var input = new byte[ Math.Max( 65, io.InputReportLength ) ];
                    for( byte light = 0; light < V7Lights; light++ )
                    {
                        if( !io.WriteOutput( V7Color( light, rgb ), 1000 ) )
                            return false;
                        io.ReadInput( input, 50 );
                    }
                    return true;
                }
                // The default branch handles V8. It waits 4 ms, sends the ready feature for 128
                // lights, waits 6 ms, then writes the 32 picture frames.
                default:
                    wait?.Invoke( 4 );
                    if( !io.SetFeature( V8Ready( V8Lights ) ) )
                        return false;
                    wait?.Invoke( 6 );
                    foreach( byte[] picture in V8Picture( rgb ) )
                        if( !io.WriteOutput( picture, 1000 ) )
                            return false;
                    return true;
            }
        }

        /// <summary>
        /// The device needs no release step, so HandBack reports success without sending anything.
        /// </summary>
        public override bool HandBack( IHidReportChannel io, Action<int> wait ) => true;
    }

    public static readonly AlienFxLighting Instance = new();
}
