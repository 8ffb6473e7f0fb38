/*
 * Replaces the Windows Firewall allow rules for four fixed executables under the local application
 * data folder. Main first deletes every existing rule whose application path matches one of them,
 * ignoring case, so reruns do not pile up copies. It then adds inbound and outbound rules for TCP
 * and UDP per executable, sixteen rules on a full run. Any exception is printed and Main still
 * returns 0.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Zalsabex.Platform;

using WFHC = WindowsFirewallHelper;

class TorroRel
{
    public static int Main(string[] args)
    {
        var localAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

        var zalsabexExeItems = new[]
        {
            localAppData + "\\velnenia\\application\\teldevel.exe",
            localAppData + "\\velnenia\\application\\raatserver.exe",
            localAppData + "\\zalsabex\\application\\zalsabex.exe",
            localAppData + "\\zalsabex\\application\\raatserver.exe"
        };

        var protocols = new[]
        {
            WFHC.FirewallProtocol.TCP,
            WFHC.FirewallProtocol.UDP
        };

        try
        {
            // ToList takes a snapshot, so removing from the live rule collection inside the loop
            // does not change the sequence being enumerated.
            foreach (WFHC.IFirewallRule rule in WFHC.FirewallManager.Instance.Rules.ToList())
            {
                // Rules with no application path become an empty string and never match.
                if (zalsabexExeItems.Any(x => (rule.ApplicationName ?? "").ToLowerInvariant() == x.ToLowerInvariant()))
                {
                    Console.WriteLine($"Removing existing {rule.Direction} {rule.Protocol} rule for {rule.ApplicationName}");
                    WFHC.FirewallManager.Instance.Rules.Remove(rule);
                }
            }

            foreach (var exePath in zalsabexExeItems)
            {
                // A missing file stops the loop: old rules are already gone, earlier paths keep
                // their new rules, later ones get none.
                if (!File.Exists(exePath))
                    throw new Exception("bad exe path: " + exePath);

                foreach (var protocol in protocols)
                {
                    foreach (var direction in new[] { WFHC.FirewallDirection.Inbound, WFHC.FirewallDirection.Outbound })
                    {
                        Console.WriteLine($"Creating {direction} {protocol} rule for {exePath}");
                        // The rule name is only the file name, so both raatserver.exe paths
                        // produce rules with the same name.
                        var rule = WFHC.FirewallManager.Instance.CreateApplicationRule(Path.GetFileName(exePath), WFHC.FirewallAction.Allow, exePath);
                        rule.Direction = direction;
                        rule.Protocol = protocol;

                        WFHC.FirewallManager.Instance.Rules.Add(rule);
                    }
                }
            }

            Thread.Sleep(1000);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            // The exception is not rethrown, so the exit code below cannot signal failure.
            Thread.Sleep(10000);
        }

        return 0;
    }
}
