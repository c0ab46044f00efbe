// The PadForge.Common.ProfileSchema namespace, which the macro editor's view models import. None of
// its types are in these files; the lettered profiles' button tables are in
// PadForge.Models2D.NintendoPreviewMap.
namespace PadForge.Common.ProfileSchema { }
