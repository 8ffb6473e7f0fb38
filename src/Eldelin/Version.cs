/*
 * Holds a build version and converts it between three-line text, a JDictionary with snake_case
 * keys and a readable label. Deserialize reads the text that Serialize writes, including its
 * trailing newline.
 */
using System;
using System.Globalization;
using Base;

namespace Eldelin
{
    /// <summary>
    /// A build's version: the number builds are compared by (MachineValue), the text shown to
    /// people (DisplayValue) and the release branch it belongs to. The VERSION asset holds the
    /// three on one line each, in that order.
    /// </summary>
    public class Version
    {
        public Version() { }

        public Version(int machinevalue, string displayvalue, string branch)
        {
            MachineValue = machinevalue;
            DisplayValue = displayvalue;
            Branch = branch;
        }

        public int MachineValue { get; set; }
        public string DisplayValue { get; set; }
        public string Branch { get; set; }

        public static Version Deserialize(string s)
        {
            // Removing carriage returns lets CRLF text parse the same way. Example: "12\n1.2\n"
            // splits into ["12","1.2",""], so the branch becomes "". A missing third line also
            // gives an empty branch.
            var lines = s.Replace("\r", "").Split('\n');
            if (lines.Length < 2) throw new FormatException("Invalid version '" + s + "'");
            return new Version(int.Parse(lines[0].Trim(), CultureInfo.InvariantCulture),
                               lines[1].Trim(),
                               lines.Length > 2 ? lines[2].Trim() : "");
        }

        public string Serialize()
        {
            return MachineValue.ToString(CultureInfo.InvariantCulture) + "\n" + DisplayValue + "\n" + Branch + "\n";
        }

        public static Version FromJSON(JDictionary j)
        {
            if (j == null) return null;
            // Convert.ToInt32 accepts whichever numeric type the JSON value holds.
            return new Version(Convert.ToInt32(j["machine_value"], CultureInfo.InvariantCulture), (string)j["display_value"], (string)j["branch"]);
        }

        public JDictionary ToJSON()
        {
            return new JDictionary("machine_value", MachineValue, "display_value", DisplayValue, "branch", Branch);
        }

        public static explicit operator string(Version v)
        {
            // A null Version casts to a null string instead of throwing.
            return v?.ToString();
        }

        public override string ToString()
        {
            // Example: 42, "1.4" and "beta" give "1.4 (42, beta)". An empty branch drops the comma
            // part.
            return DisplayValue + " (" + MachineValue.ToString(CultureInfo.InvariantCulture) + (string.IsNullOrEmpty(Branch) ? "" : ", " + Branch) + ")";
        }
    }
}
