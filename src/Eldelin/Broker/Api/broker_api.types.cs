/*
 * Declares two plain data classes, marked with the ByVal attribute: a pair of start and end times,
 * and a set of autocomplete query settings.
 */
using System;
using Zalsabex.Broker.Remoting;
namespace Eldelin.Broker.Api {
    [ByVal]
    public sealed class DateTimeRange {
        public DateTime Start {get;set;}
        public DateTime End { get; set; }
    };
    [ByVal]
    public sealed class AutoCompleteParameters {
        public Sooid ProfileId {get;set;}
        public string Terms {get;set;}
        public int MaxCount {get;set;}
        public bool IncludeHidden {get;set;}
        
    }
}
