// DialogueWrapperController.cs imports MIVEREX.LocalizationSystem (meant MIVEREX.Localization) and uses
// nothing from it; the empty declaration lets that using compile.
namespace MIVEREX.LocalizationSystem { }
