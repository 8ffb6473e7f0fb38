/*
 * By-value records for machine, license-expiry and nag notices; a Nag carries its alert, popup and
 * button texts as four separate string-keyed dictionaries, with severity and link kept as plain
 * strings.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class BumpMachine
    {
        public string MachineName { get; set; }

        public string MachineId { get; set; }
    }

    [ByVal]
    public sealed class LicenseExpiringSoon
    {
        public string LicenseId { get; set; }

        public string Type { get; set; }

        public System.DateTime Expiration { get; set; }
    }

    [ByVal]
    public sealed class Nag
    {
        public string Severity { get; set; }

        public IDictionary<string, string> AlertText { get; set; }

        public IDictionary<string, string> PopupTitle { get; set; }

        public IDictionary<string, string> PopupBody { get; set; }

        public IDictionary<string, string> ButtonText { get; set; }

        public string Url { get; set; }
    }
}
