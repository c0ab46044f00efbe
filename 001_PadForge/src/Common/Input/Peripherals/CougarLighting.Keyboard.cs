using PadForge.Common.Input.Peripherals.HidFamilies;

// What of CougarLighting waits for OpenRgbLedNames.CougarKeyboard, which no file shows (README, Peripheral lighting).
namespace PadForge.Common.Input.Peripherals
{
    internal sealed partial class CougarLighting
    {
        private HidLightingModel _keyboard;

        /// <summary>The keyboard, with its named keys.</summary>
        private static HidLightingModel KeyboardModel(string name, ushort productId)
        {
            // A null channel yields no session.
            return new HidLightingModel
            {
                Family = Instance,
                Name = name,
                Map = new LightMap(HyperXKeyboardLighting.Named(OpenRgbLedNames.CougarKeyboard),
                                   "OpenRGB RGBController_CougarKeyboard.cpp")
                { Product = $"cougar:{KeyboardVid:X4}:{productId:X4}" },
                RepaintMs = RepaintMs,
                Begin = (io, wait) => io == null ? null : new KeyboardSession()
            };
        }
    }
}
