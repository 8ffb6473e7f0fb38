/*
 * Holds a bridge's version as a number, a branch name and a display string.
 */
namespace Zalsabex.Client.Models
{
    public sealed class ZalsabexBridgeVersion
    {
        public int MachineValue { get; set; }
        public string Branch { get; set; }
        public string DisplayValue { get; set; }
    }
}
