/*
 * Maps JSON objects into two plain records: a BumpMachine holding a machine name and ID, and a
 * Machine carrying its own ID, name and type plus a license ID and an IP address.
 */
using Zalsabex.JSONExtensions;

namespace Eldelin.FiveAccountServer;

public sealed class BumpMachine
{
    public string MachineName { get; set; }
    public string MachineId { get; set; }

    public static BumpMachine FromJSON(object jobj)
    {
        return new BumpMachine
        {
            MachineName = jobj.GetString("machinename"),
            MachineId = jobj.GetString("machineid")
        };
    }
}


public sealed class Machine
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Type { get; set; }
    /// <summary>
    /// Stored as a plain ID string rather than a nested License object.
    /// </summary>
    public string LicenseId { get; set; }
    public string IPAddress { get; set; }

    public static Machine FromJSON(object jobj)
    {
        return new Machine
        {
            Id = jobj.GetString("id"),
            Name = jobj.GetString("name"),
            Type = jobj.GetString("type"),
            LicenseId = jobj.GetString("licenseid"),
            IPAddress = jobj.GetString("ipaddress")
        };
    }
}
