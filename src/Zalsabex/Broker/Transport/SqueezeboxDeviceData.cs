/*
 * Holds a device's identity, network endpoint and audio capability flags as settable properties,
 * with no validation or logic.
 */
using System.Net;

namespace Zalsabex.Broker.Transport {

public class SqueezeboxDeviceData {
   public string Model { get; set; }
   public string ModelKey { get; set; }
   public string Uuid { get; set; }
   public string Name { get; set; }
   public string MacAddress { get; set; }
   /// <summary>
   /// Stays null until a caller assigns it.
   /// </summary>
   public IPEndPoint IPEndPoint { get; set; }
   public int MaxSampleRate { get; set; }
   public bool SupportsDsf { get; set; }
   public bool SupportsDff { get; set; }
   public bool HasSpeakers { get; set; }
   public bool HasDigitalOut { get; set; }
}

}
