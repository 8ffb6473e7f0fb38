/*
 * Builds a License from a parsed JSON object by reading four keyed fields through extension
 * methods on object; the lowercase key strings must match the incoming JSON exactly.
 */
using System;
using Zalsabex.JSONExtensions;

namespace Eldelin.FiveAccountServer;

public sealed class License
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Type { get; set; }
    public DateTime Expiration { get; set; }

    public static License FromJSON(object jobj)
    {
        return new License
        {
            Id = jobj.GetString("id"),
            Name = jobj.GetString("name"),
            Type = jobj.GetString("type"),
            Expiration = jobj.GetYYYYMMDDDateTime("expiration")
        };
    }
}
