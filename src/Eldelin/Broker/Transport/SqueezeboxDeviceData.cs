/*
 * Holds one Squeezebox device's identity, network address and audio capabilities as plain settable
 * properties, with no logic or validation of its own.
 */
using Base;
using System.Net;

namespace Eldelin.Broker.Transport
{
    public class SqueezeboxDeviceData
    {
        public string Model { get; set; }
        public string ModelKey { get; set; }
        public string Uuid { get; set; }
        public string Name { get; set; }
        public string MacAddress { get; set; }
        public IPEndPoint IPEndPoint { get; set; }

        /// <summary>
        /// Stays zero until assigned, and no range is enforced here.
        /// </summary>
        public int MaxSampleRate { get; set; }
        public bool SupportsDsf { get; set; }
        public bool SupportsDff { get; set; }

        public bool HasSpeakers { get; set; }
        public bool HasDigitalOut { get; set; }
    }
}
