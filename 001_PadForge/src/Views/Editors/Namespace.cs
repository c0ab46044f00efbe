// The PadForge.Views.Editors namespace, which the main window imports. The editing controls the
// pages use live in PadForge.Controls.
namespace PadForge.Views.Editors { }
