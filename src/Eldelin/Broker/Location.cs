/*
 * Extends the shared location contract with scanning, enable and disable, shutdown, config writing
 * and an availability event.
 */
using System;
using Zalsabex.Broker;

namespace Eldelin.Broker {

public interface Location : Zalsabex.Broker.Api.Location
{
    void SetMusicFileCount(int? count);
    void ForceScan();
    void Enable();
    void Disable();
    void Shutdown();
    void WriteConfig();

    event Action<Location> AvailabilityChanged;
}

}
