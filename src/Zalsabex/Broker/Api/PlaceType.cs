/*
 * Separates birth places from death places; BirthPlace is the zero default.
 */
namespace Zalsabex.Broker.Api
{
    public enum PlaceType { BirthPlace, DeathPlace }
}
