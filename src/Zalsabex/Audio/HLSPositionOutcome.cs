/*
 * Declares four named position outcomes with fixed values zero through three.
 */
namespace Zalsabex.Audio;

internal enum HLSPositionOutcome
{
    Initial = 0,
    Continued = 1,
    FellBehind = 2,
    NothingNew = 3,
}
