// MIVEREXPlayer/src/Interaction/PlayerInteractionController.cs imports this namespace but uses
// nothing from it; the declaration lets the using line compile.
namespace ALVETRO.Interfaces
{
}
