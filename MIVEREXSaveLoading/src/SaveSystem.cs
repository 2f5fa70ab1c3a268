// DialogueWrapperDatabase.cs imports MIVEREX.SaveSystem (meant MIVEREX.SaveLoading) and uses nothing
// from it; the empty declaration lets that using compile.
namespace MIVEREX.SaveSystem { }
