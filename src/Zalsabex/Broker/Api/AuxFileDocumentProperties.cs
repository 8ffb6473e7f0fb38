/*
 * Carries an auxiliary document file's format as one settable property.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class AuxFileDocumentProperties
    {
        public DocumentFormat Format { get; set; }
    }
}
