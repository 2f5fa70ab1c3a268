/*
 * Empty singleton component with no members of its own.
 */
using ALVETRO;

namespace MIVEREX.VantagePoint {
    public class VantagePointViewController : MonoSingleton<VantagePointViewController>
    {
    
    }
}
