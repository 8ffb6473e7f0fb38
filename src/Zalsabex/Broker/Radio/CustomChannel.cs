/*
 * Represents a user-defined or imported radio channel that is built from either a local database
 * record or basic music metadata, and exposes it through the Channel interface. Both constructors
 * fill the private fields and then resolve the image. The first does this through Load, which can
 * be called again later to refresh the channel from a newer record with the same id. Mutators call
 * WriteBarrier before writing and OnChanged afterwards, while getters go through Read. The
 * per-profile last-play times are pulled from the Library by UpdateLastPlay and queried by
 * GetLastPlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Radio
{
  public class CustomChannel : SharedObject<CustomChannel, MediaThread>, IComparable<CustomChannel>, IComparable, Channel
  {
    internal CustomChannel(Library library, Radio.RadioDb.LocalChannelData data)
    {
      _channelid = data.ChannelId;
      Load(library, data);
      Update(library);
    }

    internal CustomChannel(Library library, MusicDb.BasicChannelMetadata channel)
    {
      _channelid = channel.ChannelId;
      _name = channel.Name;
      _mediaurls = channel.MediaUrls.ToList();
      // IsDeletable is nullable here, so a missing value counts as not deletable.
      _isdeletable = channel.IsDeletable == true;
      _website = channel.Website;
      _imageurl = channel.ImageUrl;
      _imageid = channel.ImageId;
      _description = channel.Description;
      _location = channel.Location;
      _languages = channel.Languages.ToList();
      _frequency = channel.Frequency;
      _band = channel.Band;
      // A missing import date stays null rather than defaulting to a time.
      _importdate = channel.ImportDate != null ? channel.ImportDate.ToUtcDateTime() : (DateTime?)null;
      // Raw source ids from the metadata are wrapped into Sooid values so that TuneInId and
      // ToApiData can use them.
      _sourceids = channel.SourceIds.Select(x => new Sooid(x)).ToList();

      Update(library);
      UpdateLastPlay(library);
    }

    internal void Load(Library library, Radio.RadioDb.LocalChannelData data)
    {
      WriteBarrier();

      // Load only refreshes the channel it was built for, so a record with a different id is
      // rejected before any field is touched.
      if(data.ChannelId != _channelid)
        throw new InvalidOperationException();

      _name = data.Name;
      _mediaurls = data.MediaUrls.ToList();
      _isdeletable = true;
      _website = data.Website;
      _imageid = data.ImageId;
      _description = data.Description;
      // Falls back to the broadcast location when the record has no plain location.
      _location = data.Location ?? data.BroadcastLocation;
      // A single Language wins over the Languages list: for example, Language "en" with Languages
      // ["fr","de"] yields ["en"].
      _languages = data.Language != null ? new[] { data.Language }.ToList() : data.Languages.ToList();
      _frequency = data.Frequency;
      _band = data.Band;
      _importdate = data.ImportDate != null ? data.ImportDate.ToUtcDateTime() : (DateTime?)null;
      _sourceids = data.SourceIds.ToList();
      // The stored timestamp is a tick count read as UTC. Without it, the import date is used, and
      // if both are missing the previous _timestamp is left as it was.
      if(data.Timestamp.HasValue)
        _timestamp = new DateTime(data.Timestamp.Value, DateTimeKind.Utc);
      else if(_importdate.HasValue)
        _timestamp = _importdate;

      Update(library);
      UpdateLastPlay(library);

      OnChanged();
    }

    public void UpdateLastPlay(Library library)
    {
      _lastplays = library.GetLastPlays(ChannelId);
    }

    /// <summary>
    /// Resolves _image with the id taking priority over the URL. The id is looked up in the
    /// library's image collection, and the URL is only used when there is no id.
    /// </summary>
    void Update(Library library)
    {
      if(_imageid != null)
      {
        library.State.Images.TryGetImage(_imageid.Value, out Image image);
        _image = image;
      }
      else if(_imageurl != null)
      {
        _image = ImageCollection.GetApiImageFromUrl(_imageurl);
      }
      else
      {
        _image = null;
      }
    }

    public DateTime? GetLastPlay(Guid profileid)
    {
      // Profiles that have no recorded play return null.
      if(_lastplays.TryGetValue(profileid, out DateTime time))
        return time;
      return null;
    }

    #region TextSearchNode
    Double Eldelin.Broker.ITextSearchNode<Object>.Score(Object cx, TextQuery query)
    {
      return query.Score(SortKey);
    }

    Double Eldelin.Broker.ITextSearchNode<Object>.InstantScore(Object cx, TextQuery query)
    {
      return query.Score(SortKey);
    }
    #endregion

    /// <summary>
    /// Returns early when the flag is unchanged, so Changed is raised only on a real transition.
    /// </summary>
    public void SetInLibrary(Boolean inlibrary)
    {
      if(inlibrary == _isinlibrary)
        return;

      WriteBarrier();
      _isinlibrary = inlibrary;
      OnChanged();
    }

    protected override CustomChannel Copy()
    {
      // MemberwiseClone is shallow, so the clone shares the same list and dictionary instances as
      // this object.
      return (CustomChannel)MemberwiseClone();
    }

    #region IComparable
    public Int32 CompareTo(CustomChannel n)
    {
      // Orders by the default sort key of the name and breaks ties by channel id, so two channels
      // both named "Jazz" are ordered by their ids.
      Int32 ret = String.Compare(KeyNameHelper.DefaultSortKey(Name), KeyNameHelper.DefaultSortKey(n.Name));
      if(ret != 0)
        return ret;
      return ChannelId.CompareTo(n.ChannelId);
    }

    public Int32 CompareTo(Api.Channel n)
    {
      Int32 ret = String.Compare(KeyNameHelper.DefaultSortKey(Name), KeyNameHelper.DefaultSortKey(n.Name));
      if(ret != 0)
        return ret;
      return _channelid.CompareTo(n.ChannelId);
    }

    public Int32 CompareTo(Object on)
    {
      // Casts the argument to CustomChannel, so an object of any other type throws
      // InvalidCastException.
      return CompareTo((CustomChannel)on);
    }
    #endregion

    #region Channel

    public Sooid ChannelId => _channelid;

    public Guid ContentLocation => Locations.Internet;

    public String Name => Read(self => self._name);

    public Api.Image Image => Read(self => self._image);

    /// <summary>
    /// Only channels whose id is of type BrokerChannel are editable.
    /// </summary>
    public Boolean IsEditable => Read(self => self._channelid.Type == SooidType.BrokerChannel);

    public Boolean IsDeletable => Read(self => self._isdeletable);

    public DateTime? ImportDate => Read(self => self._importdate);

    public DateTime? Timestamp => Read(self => self._timestamp);

    public String SortKey => KeyNameHelper.DefaultSortKey(Name);

    public String Website => Read(self => self._website);

    public String Description => Read(self => self._description);

    public String Frequency => Read(self => self._frequency);

    public String Band => Read(self => self._band);

    public Boolean IsInLibrary => Read(self => self._isinlibrary);

    Api.Broker Api.Channel.Broker => Modules.Core.Api;


    public IList<String> Languages => Read(self => self._languages);

    public String Location => Read(self => self._location);

    public String Type => "custom";

    public Boolean? HasAdvertising => null;

    public Boolean? IsExplicit => null;

    internal String TuneInId
    {
      get
      {
        // Only the first source id is examined, and it is used only when it is a TuneIn station
        // id.
        if(_sourceids.Count > 0 && _sourceids[0].Type == SooidType.TuneInStation)
          return _sourceids[0].StringData;

        return null;
      }
    }

    public Boolean IsDeleted
    {
      get
      {
        return _isdeleted;
      }
      // Unlike SetInLibrary, this setter raises Changed even when the value does not change.
      set
      {
        WriteBarrier();
        _isdeleted = value;
        OnChanged();
      }
    }

    /// <summary>
    /// The original stream id is ignored, and the same list is returned for every call.
    /// </summary>
    public IList<String> GetMediaUrls(Sooid? orig_id)
    {
      return _mediaurls;
    }

    public IList<RadioCategory> Categories => new List<RadioCategory>();

    public IList<String> Keywords => Array.Empty<String>();

    public IList<Api.ChannelStream> Streams => Array.Empty<Api.ChannelStream>();

    /// <summary>
    /// The media URL and source id lists are copied into new lists, and the image comes from the
    /// Image getter.
    /// </summary>
    public ChannelData ToApiData()
    {
      return new ChannelData()
      {
        ChannelId = _channelid,
        Name = _name,
        ImportDate = _importdate,
        Description = _description,
        Image = Image,
        Website = _website,
        Languages = _languages,
        Location = _location,
        Frequency = _frequency,
        Band = _band,
        MediaUrls = _mediaurls.ToList(),
        SourceIds = _sourceids.ToList()
      };
    }

    public IList<Sooid> SourceIds => _sourceids;

    #endregion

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

    readonly Sooid _channelid;
    Boolean _isdeleted;
    String _name;
    String _description;
    String _website;
    String _location;
    String _frequency;
    String _band;
    Api.Image _image;
    String _imageurl;
    Int64? _imageid;
    List<String> _mediaurls = new List<String>();
    List<Sooid> _sourceids = new List<Sooid>();
    Boolean _isinlibrary;
    DateTime? _importdate;
    DateTime? _timestamp;
    Boolean _isdeletable = true;
    List<String> _languages = new List<String>();
    /// <summary>
    /// Last play time keyed by profile id, replaced as a whole by UpdateLastPlay.
    /// </summary>
    Dictionary<Guid, DateTime> _lastplays = new Dictionary<Guid, DateTime>();
  }

}
