// DialogueWrapperController.cs imports MIVEREX.Core and uses nothing from it; the empty declaration
// lets that using compile.
namespace MIVEREX.Core { }
