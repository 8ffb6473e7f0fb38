using System.Collections.Generic;
using System.Linq;

using Base;

namespace Zalsabex.Client
{
  //The version-independent fields of the app.launched message, built once and sent unchanged on both the analytics path and the bridge socket path
  public static class AppLaunchedProperties
  {
    /// <summary>
    /// CPU entries with a zero Count are left out of cpus_json. The platform adds GPU and machine
    /// properties between the shared fields. A null language leaves the property absent rather than
    /// empty.
    /// </summary>
    public static void Build(IAppLaunchedSource src, IAppLaunchedSink sink, string language, IAppLaunchedPlatform platform)
    {
      //Serialized explicitly because the message is sent as compact JSON, which drops a JList's List<> subclass identity, so a JList sent as is surfaces in the database as a plain string
      sink.SetString("cpus_json", JSON.JsonEncode(new JList(from cpu in src.Cpus where cpu.Count != 0 select (object)cpu), false));
      platform.AddGpus(src, sink);
      sink.SetString("screens_json", JSON.JsonEncode(new JList(src.Screens), false));
      sink.SetInteger("total_ram", src.TotalRamBytes);
      sink.SetString("os_build", src.OsBuild);
      platform.AddMachineProperties(src, sink);
      sink.SetStrings("local_ips", src.NonLoopbackIps.ToList());
      sink.SetString("machine_name", src.MachineName);
      if (language != null)
      {
        sink.SetString("language", language);
      }
    }
  }
}
