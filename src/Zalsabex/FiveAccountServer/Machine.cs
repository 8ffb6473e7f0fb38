/*
 * Describes a machine record made of an id, name, type, license id and IP address, which FromJSON
 * fills from a parsed JSON object.
 */
namespace Zalsabex.FiveAccountServer
{
    using Extensions = Zalsabex.JSONExtensions.Extensions;

    public sealed class Machine
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string LicenseId { get; set; }

        public string IPAddress { get; set;  }

        /// <summary>
        /// Each property reads one lowercase field through the shared JSON helper, so the JSON keys
        /// must be spelled exactly as written here.
        /// </summary>
        public static Machine FromJSON(object jobj)
        {
            return new Machine()
            {
                Id = Extensions.GetString(jobj, "id"),
                Name = Extensions.GetString(jobj, "name"),
                Type = Extensions.GetString(jobj, "type"),
                LicenseId = Extensions.GetString(jobj, "licenseid"),
                IPAddress = Extensions.GetString(jobj, "ipaddress")
            };
        }
    }
}
