using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Wall-proximity correction stage. Mode is one of the listed strings, and "neutral" means no
    /// correction.
    /// </summary>
    [ByRef]
    public interface SpeakerPlacementSignalPathElement
    {
        // How close the speakers are to nearby walls.
        //   - neutral:     No wall corrections are active.
        //   - floor-stand: Corrections are active for floor stand speakers close to side and back walls.
        //   - wall:        Corrections are active for speakers close to side and back walls.
        //   - corner-stand: Corrections are active for floor stand speakers close to side walls and ceiling.
        //   - corner:      Corrections are active for speakers close to side walls and ceiling.
        string Mode { get; }
    }
}
