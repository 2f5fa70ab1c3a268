// PlayerDependencyInjector.cs imports MIVEREX.NotificationsSystem and uses nothing from it; the
// empty declaration lets that using compile.
namespace MIVEREX.NotificationsSystem { }
