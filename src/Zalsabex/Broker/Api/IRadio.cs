/*
 * Declares the radio-channel contract: editing, lookup, querying, browsing and library membership.
 * Every operation hands its result to a Base.ResultCallback instead of returning it, and a
 * browse-ordering enum sits beside it. Channels is read directly, and Changed reports updates to
 * the Radio instance.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface Radio
  {
    void CreateOrEdit(ChannelData data, Base.ResultCallback cb_result);
    void GetChannelData(Sooid channelid, Base.ResultCallback<ChannelData> cb_result);
    void AddChannelByUrl(string url, Base.ResultCallback<ChannelData> cb_result);
    string CountryCode {get;}
    void ChannelQuery(Sooid profileid, ChannelQueryCriteria criteria, Base.ResultCallback<Query<Channel>> cb_result);
    /// <summary>
    /// SerializeChannelQuery and DeserializeChannelQuery are paired: the byte array one yields is
    /// the type the other takes back into ChannelQueryCriteria.
    /// </summary>
    void SerializeChannelQuery(ChannelQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result);
    void DeserializeChannelQuery(byte[] bytes, Base.ResultCallback<ChannelQueryCriteria> cb_result);
    void BrowseCategories(Sooid profileid, RadioBrowseCriteria criterid, Base.ResultCallback<DataList<RadioCategory>> cb_result);
    /// <summary>
    /// count is nullable, so a caller may leave the number of channels unspecified.
    /// </summary>
    void BrowseChannels(Sooid profileid, RadioBrowseCriteria criteria, int? count, Base.ResultCallback<DataList<Channel>> cb_result);
    void BrowseLanguages(Sooid profileid, RadioBrowseCriteria criteria, Base.ResultCallback<DataList<string>> cb_result);
    void GetCategory(Sooid categoryid, Base.ResultCallback<RadioCategory> cb_result);
    void GetChannel(Sooid channelid, Base.ResultCallback<Channel> cb_result);
    void MakeStreamDefault(Channel channel, ChannelStream stream, Base.ResultCallback cb_result);
    void AddToLibrary(IList<Channel> channels, Base.ResultCallback cb_result);
    void RemoveFromLibrary(IList<Channel> channels, Base.ResultCallback cb_result);
    event Action<Radio> Changed;
    DataList<Channel> Channels {get;}
  }

  public enum RadioBrowseOrdering
  {
    Popular,
    Location,
  }
}
