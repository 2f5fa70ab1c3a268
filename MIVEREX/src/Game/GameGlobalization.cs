// PlayerDependencyInjector.cs imports MIVEREX.Game.Globalization and uses nothing from it; the empty
// declaration lets that using compile.
namespace MIVEREX.Game.Globalization { }
