using PadForge.Common.Input.KeyboardScreens;
using PadForge.Engine;

namespace PadForge.Common.Input
{
    internal sealed partial class KeyboardScreenDevice
    {
        /// <summary>The Arx screen's fifth key, which opens the applet.</summary>
        internal const string AppletKeyName = "Applet Key";

        private readonly CustomInputStatePool _statePool = new CustomInputStatePool();
        private volatile bool _attached;
        private volatile bool _disposed;

        /// <summary>The screen this row reads the keys of.</summary>
        public KeyboardScreenInfo Screen { get; }

        public string Name { get; }
        public string DevicePath { get; }
        public Guid InstanceGuid { get; }
        public Guid ProductGuid { get; }
        public uint SdlInstanceId { get; }
    }
}
