// The PadForge.Views.Dialogs namespace, which the main window imports. The dialogs it opens live
// in PadForge.Views beside the pages.
namespace PadForge.Views.Dialogs { }
