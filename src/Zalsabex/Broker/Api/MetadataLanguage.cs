using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Describes a metadata language
    /// </summary>
    [ByVal]
    public sealed class MetadataLanguage
    {
        /// <summary>
        /// Name of the metadata language (eg: english, french...)
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Localized name of the metadata language (eg: العربية, English, español...)
        /// </summary>
        public String Native { get; set; }

        /// <summary>
        /// Returns the language tag of the language
        /// </summary>
        public String Tag { get; set; }

        /// <summary>
        /// A list of scripts supported by the language tag
        /// </summary>
        public IList<String> Scripts { get; set; }
    }
}
