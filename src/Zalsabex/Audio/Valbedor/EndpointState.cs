using System;
using System.Collections.Generic;

namespace Zalsabex.Audio.Valbedor
{
    /// <summary>
    /// Represents endpoint state.
    /// </summary>
    public class EndpointState : ICloneable
    {
        /// <summary>
        /// AudioReceiver port
        /// </summary>
        public int AudioPort;
        /// <summary>
        /// List of key-value pairs
        /// </summary>
        public IDictionary<string,string> KeyValuePairs = new Dictionary<string, string>();
        /// <summary>
        /// Unique identifier
        /// </summary>
        public string UniqueId;
        /// <summary>
        /// True if endpoint supports DTS decoding
        /// </summary>
        public bool SupportsDts;
        /// <summary>
        /// Name
        /// </summary>
        public string Name;
        /// <summary>
        /// Descriptive name
        /// </summary>
        public string DescriptiveName;
        /// <summary>
        /// Serial identifier
        /// </summary>
        public string Serial;
        /// <summary>
        /// Muted
        /// </summary>
        public bool IsMuted;
        /// <summary>
        /// Volume type
        /// </summary>
        public VolumeType VolumeType;

        /// <summary>
        /// Volume
        /// </summary>
        public int Volume;

        /// <summary>
        /// Volume type minimum
        /// </summary>
        public int VolumeStart;
        /// <summary>
        /// Volume type maximum
        /// </summary>
        public int VolumeEnd;

        /// <summary>
        /// Clones the endpoint state
        /// </summary>
        /// <returns>the cloned object</returns>
        public object Clone()
        {
            // MemberwiseClone copies every field as is. The strings are immutable and the other
            // fields are value types, so only the dictionary needs its own copy.
            var res = (EndpointState) this.MemberwiseClone();
            // Without a new dictionary the clone and the original would share one map, and a key
            // stored through either would show up in both.
            res.KeyValuePairs = new Dictionary<string, string>(res.KeyValuePairs);
            return res;
        }
    }
}
