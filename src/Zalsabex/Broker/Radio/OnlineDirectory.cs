/*
 * Wraps stations from the internet radio directory service as channels, with their categories and
 * selectable streams. DirectoryChannel.Update takes a Station and rebuilds the category and stream
 * lists from it. Streams are sorted so that available ones come first and higher quality comes
 * first within each group. If no stream is marked default, the first available one becomes the
 * default. Each ChannelStream works out its own quality rank and its availability from the
 * library's last country code. GetMediaUrls turns the stream list into an ordered list of URLs for
 * playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.InternetRadioService;

namespace Zalsabex.Broker.Radio
{
  public class DirectoryChannel : SharedObject<DirectoryChannel, MediaThread>, Channel
  {
    public DirectoryChannel(Station channel, Library library)
    {
      Update(library, channel, init: true);
    }

    /// <summary>
    /// The id is rebuilt from the current station's id on every call, so it follows the latest
    /// Station passed to Update.
    /// </summary>
    public Sooid ChannelId => new Sooid(SooidType.RadioDirectoryChannel, _channel.stationId);

    public Api.Broker Broker => Modules.Core.Api;

    public Guid ContentLocation => Locations.Internet;

    public Boolean IsInLibrary => Read(self => self._inlibrary);

    public DateTime? ImportDate => Read(self => self._importdate);

    public Boolean IsEditable => false;

    public Boolean IsDeletable => Read(self => self._inlibrary);

    public String Name => _channel.name;

    public String Description => _channel.description;

    public Api.Image Image => ImageCollection.GetApiImageFromUrl(_channel.imageUrl);

    public String Website => _channel.website;

    public IList<String> Languages => _channel.languages ?? Array.Empty<String>();

    public String Location => _channel.location;

    public String Frequency => _channel.frequency;

    public String Band => _channel.band;

    public String SortKey => KeyNameHelper.DefaultSortKey(Name);

    public Boolean IsDeleted => false;

    public String Type => "directory";

    public Boolean? HasAdvertising => _channel.hasAdvertising;

    public Boolean? IsExplicit => _channel.isExplicit;

    public Boolean HasMetadata => _channel.hasMetadata;

    public void UpdateLastPlay(Library library)
    {
      _lastplays = library.GetLastPlays(ChannelId);
    }

    public override String ToString()
    {
      return $"Channel[Name={_channel.name}, ChannelId={ChannelId}";
    }

    public DateTime? GetLastPlay(Guid profileid)
    {
      if(_lastplays.TryGetValue(profileid, out DateTime time))
        return time;
      return null;
    }

    public void UpdateDefaultStreams(Sooid streamid)
    {
      WriteBarrier();

      // Sets the default flag on the stream matching streamid and clears it on every other stream.
      // A match is kept even if that stream is unavailable.
      foreach(ChannelStream stream in _streams)
        stream.UpdateIsDefault(stream.StreamId == streamid);

      if(_streams.Count > 0)
      {
        // When no stream matched, the first available stream becomes the default. Because of the
        // sort order in Update, that is the best available stream.
        if(_streams.All(x => !x.IsDefault))
        {
          ChannelStream stream = _streams.Where(x => x.IsAvailable).FirstOrDefault();
          if(stream != null)
            stream.UpdateIsDefault(true);

        }
      }
      OnChanged();
    }

    public IList<String> GetMediaUrls(Sooid? orig_id)
    {
      IEnumerable<ChannelStream> streams = _streams.Where(x => x.IsAvailable);
      IEnumerable<ChannelStream> avail;
      // Unavailable streams are dropped. With a null id or the channel's own id, default streams
      // come first. Otherwise the stream with the requested id comes first. For example, with
      // streams A (default) and B and orig_id equal to B, the result is [B.Url, A.Url].
      if(orig_id == ChannelId || orig_id == null)
        avail = streams.Where(x => x.IsDefault).Concat(streams.Where(x => !x.IsDefault));
      else
        avail = streams.Where(x => x.StreamId == orig_id).Concat(streams.Where(x => x.StreamId != orig_id));
      return avail.Select(x => x.Url).ToList();
    }

    public IList<Api.ChannelStream> Streams => Read(self => self._streams.Select(x => (Api.ChannelStream)x).ToDataList());

    public IList<Sooid> SourceIds => new Sooid[]
    {
      ChannelId
    };

    public IList<RadioCategory> Categories => Read(self => self._categories);

    public IList<String> Keywords => _channel.keywords;

    public void UpdateLocation(Library library)
    {
      foreach(ChannelStream stream in _streams)
        stream.UpdateLocation(library);
    }

    public void UpdateLibraryStatus(Library library)
    {
      // The import date is kept only while the channel is in the library, and it is cleared to
      // null when the channel leaves.
      Boolean inlibrary = library.TryGetLibraryStatus(ChannelId, out DateTime importDate);
      if(inlibrary == _inlibrary)
        return;

      WriteBarrier();

      _inlibrary = inlibrary;
      _importdate = inlibrary ? (DateTime?)importDate : null;
      OnChanged();
    }

    #region TextSearchNode
    Double Eldelin.Broker.ITextSearchNode<Object>.Score(Object cx, TextQuery query)
    {
      return 0.0;
    }

    Double Eldelin.Broker.ITextSearchNode<Object>.InstantScore(Object cx, TextQuery query)
    {
      return 0.0;
    }
    #endregion

    internal void Update(Library library, Station channel, Boolean init = false)
    {
      // Passing the current station again does nothing, so no rebuild and no Changed event happen.
      if(channel == _channel)
        return;

      // During construction, no write barrier is taken and no Changed event is raised here.
      if(!init)
        WriteBarrier();

      // _channel must be set before the streams are built, because each ChannelStream derives its
      // id from ChannelId.
      _channel = channel;

      _categories = channel.categories.Select(category => new DirectoryCategory(category)).ToList<RadioCategory>();
      // The second OrderBy is stable and becomes the main key, so availability comes first and
      // quality descending is kept within each group. For example, unavailable 128 and available
      // 256 and 64 sort as 256, 64, 128.
      _streams = channel.streams.Select(stream => new ChannelStream(library, this, stream)).OrderByDescending(x => x.Quality).OrderBy(x => x.IsAvailable ? 0 : 1).ToList();

      if(_streams.Count > 0)
      {
        if(_streams.All(x => !x.IsDefault))
        {
          ChannelStream stream = _streams.Where(x => x.IsAvailable).FirstOrDefault();
          if(stream != null)
            stream.UpdateIsDefault(true);
        }
      }

      UpdateLibraryStatus(library);

      if(!init)
        OnChanged();

      UpdateLastPlay(library);
    }

    internal void OnChanged()
    {
      FireEvent(ChangedEvent, h => h(this));
    }

    public event Action<Api.Channel> Changed
    {
      add => AddHandler(ChangedEvent, value);
      remove => RemoveHandler(ChangedEvent, value);
    }

    static readonly Event<Action<Api.Channel>> ChangedEvent = new Event<Action<Api.Channel>>();

    internal Station _channel;
    Boolean _inlibrary;
    IList<RadioCategory> _categories;
    List<ChannelStream> _streams;
    DateTime? _importdate;
    Dictionary<Guid, DateTime> _lastplays = new Dictionary<Guid, DateTime>();
  }

  public class DirectoryCategory : RadioCategory
  {
    public DirectoryCategory(Zalsabex.ServiceProxies.InternetRadioService.Category category)
    {
      // The category id is built from the service's category id with type RadioDirectoryCategory.
      CategoryId = new Sooid(SooidType.RadioDirectoryCategory, category.categoryId);
      Name = category.name;
      Description = category.description;
      Image = ImageCollection.GetApiImageFromUrl(category.imageUrl);
    }

    public String Name { get; private set; }

    public Sooid CategoryId { get; private set; }

    public Api.Image Image { get; private set; }

    public String Description { get; private set; }
  }

  public class ChannelStream : SharedObject<ChannelStream, MediaThread>, Zalsabex.Broker.Api.ChannelStream
  {
    readonly DirectoryChannel _channel;
    Boolean _isavailable;
    Boolean _isdefault;
    String[] _restrictedToCountries;

    public ChannelStream(Library library, DirectoryChannel channel, Zalsabex.ServiceProxies.InternetRadioService.Stream stream)
    {
      _channel = channel;
      // The stream id joins the channel's string data and the service stream id with a colon.
      StreamId = new Sooid(SooidType.RadioDirectoryStream, channel.ChannelId.StringData + ":" + stream.streamId);
      Url = stream.streamUrl;
      Format = FormatToString(stream);
      // Whether this stream is the default comes from the preference stored in the library.
      _isdefault = library.GetIsDefault(_channel.ChannelId, StreamId);
      _restrictedToCountries = stream.restrictedToCountries;

      // FLAC sets bit 27 (134217728), so it ranks above lossy streams with typical bitrates. Lossy
      // streams use bitrate times two, plus one for non-MP3 formats. For example, MP3 at 128 gives
      // 256, another format at 128 gives 257, and a missing bitrate counts as 32.
      if(stream.format == "FLAC")
        Quality = (1 << 27) | (stream.sampleRate.GetValueOrDefault() * stream.bitsPerSample.GetValueOrDefault());
      else
        Quality = (stream.bitrate.GetValueOrDefault(32) << 1) + (stream.format != "MP3" ? 1 : 0);

      UpdateLocation(library);
    }

    public void UpdateLocation(Library library)
    {
      Boolean avail;
      // A stream is available when no country is known or the stream has no restrictions.
      // Otherwise the last country code must appear in the restriction list.
      if(library.LastCountryCode == null)
        avail = true;
      else if(_restrictedToCountries.Length == 0)
        avail = true;
      else
        avail = Array.IndexOf(_restrictedToCountries, library.LastCountryCode) >= 0;
      // Changed is raised only when availability actually changes.
      if(avail != _isavailable)
      {
        WriteBarrier();
        _isavailable = avail;
        OnChanged();
      }
    }

    private String FormatToString(Zalsabex.ServiceProxies.InternetRadioService.Stream s)
    {
      // FLAC is described by sample rate and bit depth, other formats by bitrate when one is
      // given, and otherwise by the bare format name.
      if(s.format == "FLAC")
        return $"{s.format} {s.sampleRate}kHz {s.bitsPerSample}bit";
      else if(s.bitrate != null)
        return $"{s.format} {s.bitrate}kbps";
      return s.format;
    }
    public void UpdateIsDefault(Boolean isdefault)
    {
      if(isdefault != _isdefault)
      {
        WriteBarrier();
        _isdefault = isdefault;
        OnChanged();
      }
    }

    public Sooid StreamId { get; private set; }

    public String Format { get; private set; }

    public String Url { get; private set; }

    public Int32 Quality { get; private set; }

    public Boolean IsAvailable => Read(self => self._isavailable);

    public Boolean IsDefault => Read(self => self._isdefault);

    internal void OnChanged()
    {
      FireEvent(ChangedEvent, h => h(this));
    }

    public event Action<Api.ChannelStream> Changed
    {
      add => AddHandler(ChangedEvent, value);
      remove => RemoveHandler(ChangedEvent, value);
    }

    static readonly Event<Action<Api.ChannelStream>> ChangedEvent = new Event<Action<Api.ChannelStream>>();
  }
}
