/*
 * Holds one performer's credit details: data sources of roles, types and tracks, plus plain lists
 * of production, performance and composer roles. All of them start empty for callers to fill.
 */
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System.Collections.Generic;

namespace Zalsabex.Client.Models
{
    public class CreditSummary
    {
        public PerformerLite Performer { get; }
        public ListDataSource<string> Roles { get; } = new();
        public ListDataSource<string> Types { get; } = new();
        public ListDataSource<TrackLite> Tracks { get; } = new();

        public List<string> ProductionRoles { get; } = new();
        public List<string> PerformanceRoles { get; } = new();
        public List<string> ComposerRoles { get; } = new();


        public CreditSummary(PerformerLite performer)
        {
            Performer = performer;
        }
    }
}
