/*
 * Plain settable data describing a location: its id, LocationType, online flag, name and offline
 * reason.
 */
using System;
using Zalsabex.Storage;

namespace Zalsabex.Broker
{
    public class BasicLocationData
    {
        public Guid LocationId   { get; set; }
        public Zalsabex.Broker.Api.LocationType Type { get; set; }
        public bool IsOnline     { get; set; }
        public string Name       { get; set; }
        public string OfflineReason { get; set; }
    }
}
