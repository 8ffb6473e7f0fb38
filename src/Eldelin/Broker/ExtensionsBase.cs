/*
 * Extension methods that copy the three version fields (MachineValue, Branch, DisplayValue)
 * between the message-layer Version, the core Version and the API Version. Each conversion returns
 * null for null input and otherwise builds a new target object.
 */
using System;
using Eldelin.Broker.Api;

namespace Eldelin.Broker
{
    public static class ExtensionsBase
    {

        public static Eldelin.Broker.Api.Version ToApi(this Eldelin.Msg.DistributedBroker.Version version)
        {
            // Null maps to null, so callers can pass an optional version without checking it
            // first.
            if (version == null) { return null; }

            return new Eldelin.Broker.Api.Version()
            {
                MachineValue = version.MachineValue,
                Branch = version.Branch,
                DisplayValue = version.DisplayValue,
            };
        }

        public static Eldelin.Msg.DistributedBroker.Version ToMSG(this Eldelin.Version version)
        {
            if (version == null) { return null; }

            return new Eldelin.Msg.DistributedBroker.Version()
            {
                MachineValue = version.MachineValue,
                Branch = version.Branch,
                DisplayValue = version.DisplayValue,
            };
        }

        /// <summary>
        /// Same field copy as the message overload, so equal field values from either source type
        /// give equal API objects.
        /// </summary>
        public static Eldelin.Broker.Api.Version ToApi(this Eldelin.Version version)
        {
            if (version == null) { return null; }

            return new Eldelin.Broker.Api.Version()
            {
                MachineValue = version.MachineValue,
                Branch = version.Branch,
                DisplayValue = version.DisplayValue,
            };
        }
    }
}
