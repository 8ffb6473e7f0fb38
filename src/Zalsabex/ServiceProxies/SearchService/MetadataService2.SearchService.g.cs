#pragma warning disable CS1591
#pragma warning disable SA1636
#pragma warning disable SA1649
#pragma warning disable SA1310
#pragma warning disable SA1008
#pragma warning disable SA1611

namespace Zalsabex.ServiceProxies.SearchService
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Zalsabex.ServiceProxies.MetadataService2;
    using MessagePack;
    using Base;

    public class Proxy : BaseProxy
    {
        public static string OverrideBaseUrl;
        public static string Environment;

        private static bool RequestTrace;

        public Proxy(string baseurl = null) : base(
            "https://search.service.example/", 1, "searchservice",
            () => OverrideBaseUrl, () => Environment, baseurl)
        {
            this.RequestTimeout = TimeSpan.FromSeconds(15);
            
            RequestTrace = true;
        }

        public Task<Result<SearchResultsContainer>> Search(string terms, int count = 50,
            IList<string> collections = null,string contentPreferences = null,
            System.Threading.CancellationToken ctok = default)
        {
            var u = $"search?q={Uri.EscapeDataString(terms)}&count={count}&trace={RequestTrace.ToString().ToLowerInvariant()}";
            return Get<SearchResultsContainer>(u, collections, ctok,contentPreferences);
        }

        public Task<Result<InternetRadioSearchResultsContainer>> InternetRadioSearch(string terms, int count = 50,
            IList<string> collections = null,
            System.Threading.CancellationToken ctok = default)
        {
            var u = $"internetradiosearch?q={Uri.EscapeDataString(terms)}&count={count}";
            return Get<InternetRadioSearchResultsContainer>(u, collections, ctok);
        }
    }

    [MessagePackObject(true)]
    public class MetadataDependencyObject
    {
        public object Performer { get; set; }
        public object Album { get; set; }
        public object Track { get; set; }
        public object Work { get; set; }
        public object Performance { get; set; }
        public object Lyrics { get; set; }
    }
}
