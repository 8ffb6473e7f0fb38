using System.Threading.Tasks;

using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.GeoIp
{
    // This is a public interface to the geoip microservice
    // The primary utility at the moment is to take an ip address (or not, if want to infer from current network conditions)
    // and provide an approximate geographic location.
    public sealed class Proxy : Eldelin.ServiceProxyBase
    {
        public Proxy()
            : base("geoip",
                   "https://geoip.example/geoip/1",
                   ((UserAgent)ClientUserAgent.Instance).Internal) {}

        /// <summary>
        /// With no ip argument, the service works out the location from the address the request
        /// comes from.
        /// </summary>
        public void Lookup(ResultCallback<Location> cb_result)
        {
            this.GET("lookup", this.EmptyParams, Location.FromJSON, cb_result);
        }

        public Task<Result<Location>> Lookup(string ip)
        {
            var tcs = new TaskCompletionSource<Base.Result<Location>>();
            // The task completes only when the callback runs; if GET never calls back, the task
            // never finishes.
            this.GET("lookup", this.Params("ip", ip), Location.FromJSON, (r) => tcs.SetResult(r));
            return tcs.Task;
        }
    }

    public sealed class Location
    {
        public string Country { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string IPAddress { get; set; }

        /// <summary>
        /// country and ipaddress are read with GetString, while state and postalcode use the
        /// optional readers and may be absent.
        /// </summary>
        public static Location FromJSON(object obj)
        {
            return new Location()
            {
                Country = obj.GetString("country"),
                State = obj.GetOptString("state"),
                PostalCode = obj.GetOptString("postalcode"),
                Latitude = obj.GetDouble("latitude"),
                Longitude = obj.GetDouble("longitude"),
                IPAddress = obj.GetString("ipaddress"),
            };
        }
    }
}
