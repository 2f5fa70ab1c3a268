// PlayerDependencyInjector.cs imports MIVEREX.Pausing and uses nothing from it (pausing is
// GameTimeController.PauseGame/ResumeGame); the empty declaration lets that using compile.
namespace MIVEREX.Pausing { }
