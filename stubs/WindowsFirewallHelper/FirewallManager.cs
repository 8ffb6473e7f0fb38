// Plain stand-in for the WindowsFirewallHelper package, which no registry here serves, over the
// Windows firewall, a host this machine lacks. Only the members torrorel calls are here; the
// rules are held in this process (the firewall starts empty and forgets them when it ends).
using System.Collections.Generic;

namespace WindowsFirewallHelper
{
    public enum FirewallAction
    {
        Block,
        Allow
    }

    public enum FirewallDirection
    {
        Inbound,
        Outbound
    }

    public enum FirewallProtocol
    {
        TCP,
        UDP
    }

    public interface IFirewallRule
    {
        string ApplicationName { get; }
        FirewallDirection Direction { get; set; }
        FirewallProtocol Protocol { get; set; }
    }

    public interface IFirewall
    {
        /// <summary>
        /// The firewall's rules: listed, added to and removed from.
        /// </summary>
        ICollection<IFirewallRule> Rules { get; }

        /// <summary>
        /// A new rule for one program, not yet in <see cref="Rules"/>.
        /// </summary>
        IFirewallRule CreateApplicationRule(string name, FirewallAction action, string filename);
    }

    public static class FirewallManager
    {
        public static IFirewall Instance { get; } = new ProcessFirewall();

        sealed class ProcessFirewall : IFirewall
        {
            public ICollection<IFirewallRule> Rules { get; } = new List<IFirewallRule>();

            public IFirewallRule CreateApplicationRule(string name, FirewallAction action, string filename)
                => new ApplicationRule { Name = name, Action = action, ApplicationName = filename };
        }

        sealed class ApplicationRule : IFirewallRule
        {
            public string Name { get; init; }
            public FirewallAction Action { get; init; }
            public string ApplicationName { get; init; }
            public FirewallDirection Direction { get; set; } = FirewallDirection.Inbound;
            public FirewallProtocol Protocol { get; set; } = FirewallProtocol.TCP;
        }
    }
}
