// The PadForge.Native namespace: the app's Win32 declarations shared beyond one window. The main
// window imports it; its own P/Invokes and Win32 structures are members of the window.
namespace PadForge.Native { }
