/*
 * Loads the known credit roles and rewrite rules from credit_roles.json and resolves raw credit
 * names against them. The constructor fills both private collections once through LoadCreditJson.
 * GetCredit then looks names up without regard to case: a plain role name maps to its own role,
 * and a rewrite name maps to one or more roles. Any name that is not found becomes an Unknown
 * role.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;

namespace Zalsabex.Metadata.Credits
{
    public class Credit
    {
        public Sooid PerformerId;
        public string Role;
        public CreditType Type;
    }

    public class CreditRole
    {
        public string Name;
        public CreditType Type;

        public CreditRole(string name, CreditType type)
        {
            Name = name;
            Type = type;
        }
    }

    public class Credits
    {
        private readonly Dictionary<string, CreditRole[]> _credits;
        private readonly List<CreditRole> _allroles;

        /// <summary>
        /// With no path, the bundled resource is read. A read, version or parse failure propagates
        /// out of the constructor.
        /// </summary>
        public Credits(string pathToCreditRolesJson = null)
        {
            (_credits, _allroles) = LoadCreditJson(pathToCreditRolesJson);
        }

        /// <summary>
        /// Example: "Producer [Assistant]" is not found as a whole, so it is cut at '[' and trimmed
        /// to "producer", which is found. The cut needs '[' after the first character, so a name
        /// that starts with '[' is not stripped. The Unknown fallback keeps the raw name with its
        /// original casing.
        /// </summary>
        public CreditRole[] GetCredit(string rawCreditName)
        {
            string key = rawCreditName.ToLowerInvariant();
            if (_credits.TryGetValue(key, out var creditRoles))
                return creditRoles;

            int index = key.IndexOf('[');
            if (index > 0)
            {
                string strippedKey = key.Substring(0, index).TrimEnd();
                if (_credits.TryGetValue(strippedKey, out var strippedRoles))
                    return strippedRoles;
            }

            return new[] { new CreditRole(rawCreditName, CreditType.Unknown) };
        }

        public IList<CreditRole> AllRoles => _allroles;

        /// <summary>
        /// The JSON type strings must match exactly; any other spelling throws.
        /// </summary>
        public static CreditType CreditTypeStringToCreditType(string typeString)
        {
            return typeString switch
            {
                "MainPerformer" => CreditType.MainPerformer,
                "Performer" => CreditType.Performer,
                "Conductor" => CreditType.Conductor,
                "Ensemble" => CreditType.Ensemble,
                "Composer" => CreditType.Composer,
                "Production" => CreditType.Production,
                "Unknown" => CreditType.Unknown,
                _ => throw new InvalidOperationException("Unknown credit type string : " + typeString),
            };
        }

        private static (Dictionary<string, CreditRole[]>, List<CreditRole>) LoadCreditJson(string pathToCreditRolesJson = null)
        {
            string json;
            if (pathToCreditRolesJson != null)
            {
                Log.WriteTrace("Loading credits JSON from " + pathToCreditRolesJson);
                // Any read failure, not only a missing file, surfaces as FileNotFoundException.
                try
                {
                    json = File.ReadAllText(pathToCreditRolesJson);
                }
                catch
                {
                    throw new FileNotFoundException("Unable to find credit_roles.json");
                }
            }
            else
            {
                Log.WriteTrace("Loading credits JSON from bundled resources");
                json = AppEnvironment.ReadResourceText("credit_roles.json");
                if (json == null)
                    throw new FileNotFoundException("Unable to find credit_roles.json");
            }

            object d = JSON.JsonDecode(json);
            int version = Zalsabex.JSONExtensions.Extensions.GetInt(d, "version");
            // Only format version 1 is accepted; any other version stops the load.
            if (version != 1)
                throw new Exception("unsupported version for credit_roles.json: " + version);

            var roles = new Dictionary<string, CreditRole>();
            foreach (var role in Zalsabex.JSONExtensions.Extensions.GetList(d, "roles"))
            {
                var name = Zalsabex.JSONExtensions.Extensions.GetString(role, "name");
                var type = CreditTypeStringToCreditType(Zalsabex.JSONExtensions.Extensions.GetString(role, "type"));
                // Dictionary.Add throws on a repeated role name, so every name in the file must be
                // unique.
                roles.Add(name, new CreditRole(name, type));
            }

            var rewrites = new Dictionary<string, string[]>();
            foreach (var rule in Zalsabex.JSONExtensions.Extensions.GetList(d, "rewriteRules"))
            {
                var from = Zalsabex.JSONExtensions.Extensions.GetString(rule, "from");
                var to = Zalsabex.JSONExtensions.Extensions.GetStringList(rule, "to").ToArray();
                rewrites.Add(from, to);
            }

            var credits = new Dictionary<string, CreditRole[]>();
            foreach (var role in roles)
                credits.Add(role.Key.ToLowerInvariant(), new[] { role.Value });
            // Each rewrite target must name a role defined above, or the roles[x] lookup throws
            // KeyNotFoundException. All keys are lowercased into one dictionary, so Add also
            // throws if a rewrite source matches a role name when case is ignored, or if two roles
            // differ only by case.
            foreach (var rule in rewrites)
                credits.Add(
                    rule.Key.ToLowerInvariant(),
                    rule.Value.Select(x => roles[x]).ToArray());

            return (credits, roles.Values.ToList());
        }
    }
}
