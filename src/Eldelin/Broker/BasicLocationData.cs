/*
 * Plain data holder for one location's id, type, display name and online state, with a reason when
 * it is offline.
 */
using System;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Eldelin.Broker;

namespace Eldelin.Broker
{
    public class BasicLocationData
    {
        public Guid LocationId { get; set; }
        public LocationType Type { get; set; }
        public bool IsOnline { get; set; }
        public string Name { get; set; }
        public string OfflineReason { get; set; }
    }
}
