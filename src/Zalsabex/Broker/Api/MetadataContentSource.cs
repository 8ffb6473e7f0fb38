using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Describes a metadata content source
    /// </summary>
    [ByVal]
    public sealed class MetadataContentSource
    {
        /// <summary>
        /// Name of the metadata content source (eg: zalsabex, music2, amcsultra...)
        /// </summary>
        public String SourceName { get; set; }

        /// <summary>
        /// If present, name of the language associated with the source (eg: english, catalan...)
        /// </summary>
        public String LanguageName { get; set; }

        /// <summary>
        /// If present, language tag of the language associated with the source (eg: en, en-US, ca ...)
        /// </summary>
        public String LanguageTag { get; set; }

        /// <summary>
        /// Display name of the source. A client-friendly name containing the potential language and source name
        /// </summary>
        public String DisplayName { get; set; }
    }
}
