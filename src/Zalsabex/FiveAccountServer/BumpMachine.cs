/*
 * Builds a machine name and id pair from a parsed JSON object by reading its machinename and
 * machineid string fields through the shared JSON helper.
 */
namespace Zalsabex.FiveAccountServer
{
    using Extensions = Zalsabex.JSONExtensions.Extensions;

    public sealed class BumpMachine
    {
        public string MachineName { get; set; }

        public string MachineId { get; set; }

        public static BumpMachine FromJSON(object jobj)
        {
            return new BumpMachine()
            {
                MachineName = Extensions.GetString(jobj, "machinename"),
                MachineId = Extensions.GetString(jobj, "machineid"),
            };
        }
    }
}
