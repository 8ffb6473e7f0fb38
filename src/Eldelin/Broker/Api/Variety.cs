/*
 * Defines a three-member enum with explicit integer values from zero to two.
 */
namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Unfamiliar is zero, so it is the default of any unassigned Variety.
    /// </summary>
    public enum Variety { Unfamiliar = 0, Familiar = 1, Mix = 2 };
}
