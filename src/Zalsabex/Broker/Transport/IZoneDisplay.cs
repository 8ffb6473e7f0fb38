/*
 * Defines a zone display backend: its identity and state properties, activate, deactivate and
 * settings calls that report through ResultCallback, and a Changed event.
 */
using System;
using System.Collections.Generic;
using Base;
using BrokerProduct = Zalsabex.Broker.Api.Product;

namespace Zalsabex.Broker.Transport
{
    internal interface IZoneDisplay
    {
        string Type { get; }
        string UniqueId { get; }
        Sooid? ActiveZoneId { get; }
        bool SupportsEnableDisable { get; }
        string AutoName { get; }
        Sooid? AssociatedEndpointId { get; }
        BrokerProduct? Product { get; }

        void Activate(Sooid zone_id, JDictionary settings, ResultCallback cb_result);
        void Deactivate(ResultCallback cb_result);
        void UpdateSettings(JDictionary settings, ResultCallback cb_result);

        event Action<IZoneDisplay> Changed;

        /// <summary>
        /// Implementations that do not override these members get the AutoName as legacy name, no
        /// local endpoints, no auto-enable and startup attach enabled, and SetUserOff does nothing.
        /// </summary>
        string LegacyAutoName => AutoName;
        IReadOnlyList<Sooid>? LocalEndpointIds => null;
        bool WantsAutoEnable => false;
        bool WantsStartupAttach => true;

        void SetUserOff(bool userOff)
        {
        }
    }
}
