/*
 * Describes a radio channel: its identity, library and edit flags, descriptive metadata,
 * categories, keywords and the list of streams it offers.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface Channel
    {
        Sooid ChannelId { get; }
        Broker Broker { get; }
        Guid ContentLocation { get; }
        bool IsInLibrary { get; }
        bool IsEditable { get; }
        bool IsDeletable { get; }
        string Name { get; }
        string Type { get; }
        /// <summary>
        /// ImportDate is nullable, so a channel may carry no import date.
        /// </summary>
        DateTime? ImportDate { get; }
        string Description { get; }
        Image Image { get; }
        string Website { get; }
        System.Collections.Generic.IList<string> Languages { get; }
        string Location { get; }
        string Frequency { get; }
        string Band { get; }
        /// <summary>
        /// HasAdvertising and IsExplicit are bool?, so null is a third state, separate from false,
        /// and must not be read as false.
        /// </summary>
        bool? HasAdvertising { get; }
        bool? IsExplicit { get; }
        System.Collections.Generic.IList<RadioCategory> Categories { get; }
        System.Collections.Generic.IList<string> Keywords { get; }
        System.Collections.Generic.IList<ChannelStream> Streams { get; }
        event Action<Channel> Changed;
    }
}
