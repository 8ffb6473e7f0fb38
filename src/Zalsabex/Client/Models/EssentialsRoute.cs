/*
 * Bundles an action with flags for pausing the zone and consumption.
 */
namespace Zalsabex.Client.Models;

public readonly record struct EssentialsRoute(
    EssentialsAction Action,
    bool PausesZone,
    bool Consumed);
