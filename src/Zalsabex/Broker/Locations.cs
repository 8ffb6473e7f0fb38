/*
 * Fixed Guid ids named like LocationType members. Each field is static readonly, so its value is
 * set once when the class initializes.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker
{
    public static class Locations
    {
        public static readonly Guid Internet = new Guid("E268F098-04C4-4e65-AF3F-38BA3C3FCECB");
        public static readonly Guid MetadataService = new Guid("13769258-b70b-4243-b1d6-bd46e8257ba8");
        public static readonly Guid Tidal = new Guid("a2bc918b-81fb-abc3-f24b-19bcfed910a2");
        public static readonly Guid Qobuz = new Guid("F4845D8F-2574-4AFE-9FBF-0A3BA8F37867");
        public static readonly Guid Offline = new Guid("f1e4b43f-f643-47ba-b875-fd93b32a6006");
        public static readonly Guid KKBox = new Guid("f8ba66a1-ca5b-4e11-b861-a8f903266a9d");
        public static readonly Guid Zenvenex = new Guid("e88f3584-9212-4e78-a35a-b0851706e20a");
    }
}
