/*
 * Describes a stored image by its URL, temporary key, owning broker and optional id, with nullable
 * sequence, original width, height, sizes and format, plus its features and a default aspect
 * string.
 */
using Zalsabex.Broker.Remoting;
using System.Collections.Concurrent;

namespace Zalsabex.Broker.Api {
    [ByRef]
    public interface  Image
    {
        string                Url                { get; }
        string                TempKey            { get; }

        Broker                Broker             { get; }
        long?                 ImageId              { get; }

        int?                  Seq                { get; }
        int?                  OriginalWidth      { get; }
        int?                  OriginalHeight     { get; }
        int?                  Sizes              { get; }

        /// <summary>
        /// Because OriginalFormat is nullable, a null value stays distinct from
        /// ImageFormat.Unknown.
        /// </summary>
        ImageFormat?          OriginalFormat     { get; }
        ImageFeatures         OriginalFeatures   { get; }

        string                DefaultAspect      { get; }
    }
}
