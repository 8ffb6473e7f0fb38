/*
 * Holds the radio channel library: custom channels, directory channels imported from the internet
 * radio service, and per-profile play history, all stored in a radio database that wraps the
 * broker database. Channels are created only through this class and kept in an identity map by id,
 * so later lookups for an id reach the same object; separate dictionaries track library members
 * and channels with plays. Mutating methods call Dirty and announce each changed channel to the
 * query manager with NotifyBeginUpdate, and EndMutation closes the batch with one end notification
 * and a database end-mutation. LibraryChannelFocusQuery filters the library's channels by API
 * criteria and sorts them by name, import date or a profile's last play.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Base;

using Metadata = MusicDb;

using ChannelData = Zalsabex.Broker.Api.ChannelData;

namespace Zalsabex.Broker.Radio
{
    using IRSLocation    = ServiceProxies.InternetRadioService.Location;
    using IRSCategory    = ServiceProxies.InternetRadioService.Category;
    using IRSStation     = ServiceProxies.InternetRadioService.Station;
    using IRSStationData = ServiceProxies.InternetRadioService.StationContainer;

    public class Library
    {
        /// <summary>
        /// Used by Remove to report deleted custom channels to the transport.
        /// </summary>
        internal readonly State State;

        /// <summary>
        /// Kept only so IsAvailable can tell whether a database is bound; null after Init(null).
        /// </summary>
        Database                _brokerdb;
        /// <summary>
        /// Recreated on each Init, and disposed by the next Init.
        /// </summary>
        RadioDatabase           _db;
        ServiceProxies.InternetRadioService.Proxy _proxy;

        /// <summary>
        /// Null until a location lookup succeeds with an ISO code.
        /// </summary>
        private  string _country_code;
        /// <summary>
        /// Persists the last known country code, so LastCountryCode has a value before the service
        /// has answered in this run.
        /// </summary>
        readonly Eldelin.EldelinRegistry _reg_location;

        internal Library(State state, ServiceProxies.InternetRadioService.Proxy proxy)
        {
            State     = state;
            _proxy    = proxy;
            _reg_location = new("Core", "internetradio_location");
        }

        /// <summary>
        /// Prefers the code fetched in this run, then falls back to the stored one, without
        /// contacting the service.
        /// </summary>
        internal string LastCountryCode => _country_code ?? _reg_location.String;

        /// <summary>
        /// May wait on the service, and can still return null when both attempts fail or the
        /// service reports no ISO code.
        /// </summary>
        internal async Task<string> GetCountryCode()
        {
            await this.EnsureGetLocation();

            return _country_code;
        }

        /// <summary>
        /// Contacts the service only when forced or when no code is cached yet.
        /// </summary>
        private async Task EnsureGetLocation(bool force = false)
        {

            if (force || _country_code == null)
            {
                // The pre-decrement makes the test see 2 and then 1, so there are at most two
                // attempts, with a 2 s pause after each failure.
                int retries = 3;
                while (--retries > 0)
                {

                    Result<IRSLocation> location = await _proxy.Location();
                    if (location.IsSuccess)
                    {
                        _country_code = location.Value.iso_code;
                        // A null code deletes the stored value, so LastCountryCode does not keep
                        // returning an old country.
                        if (_country_code == null)
                        {
                            _reg_location.Delete();
                        }
                        else
                        {
                            _reg_location.String = _country_code;
                        }

                        Eldelin.Debug.WriteTrace($"[radio/library] got location {location.Value.iso_code}");
                        // Only directory channels present in the identity map are told about the
                        // new location.
                        foreach (var channel in _weakchannels.Values)
                        {
                            switch (channel)
                            {
                                case DirectoryChannel directory:
                                    directory.UpdateLocation(this);
                                    break;
                            }
                        }
                        break;
                    }
                    else
                    {
                        Eldelin.Debug.WriteWarning($"[radio/library] got location failed {location}");
                        await Task.Delay(2000);
                    }
                }
            }
        }

        /// <summary>
        /// Receives one NotifyBeginUpdate per changed channel, and one NotifyEndUpdates from
        /// EndMutation.
        /// </summary>
        readonly QueryManager             _querymanager      = new(false);
        /// <summary>
        /// Identity map of channels created through this library; every create path looks here
        /// first so an id keeps a single channel object.
        /// </summary>
        readonly WeakValueDictionary<Sooid, Channel>        _weakchannels      = new();
        /// <summary>
        /// Custom channels that are library members; an entry is removed by Remove.
        /// </summary>
        readonly Dictionary<Sooid, CustomChannel>           _customchannels    = new();
        /// <summary>
        /// Directory channels that were resolved from their imported ids.
        /// </summary>
        readonly Dictionary<Sooid, DirectoryChannel>        _directorychannels = new();
        /// <summary>
        /// Import dates of directory channels in the library; an id stays here even when its
        /// station could not be resolved.
        /// </summary>
        readonly Dictionary<Sooid, DateTime>                _directorychannelids = new();
        /// <summary>
        /// Last play time per channel, then per profile id.
        /// </summary>
        readonly Dictionary<Sooid, Dictionary<Guid, DateTime>> _lastplays       = new();
        /// <summary>
        /// Channels with play history, kept so AllChannels includes them even when they are not
        /// library members.
        /// </summary>
        readonly Dictionary<Sooid, Channel>                 _playedchannels    = new();
        /// <summary>
        /// Starts true and is cleared only after Init has read channels and plays without an
        /// exception.
        /// </summary>
        bool _load_failed = true;

        public IDictionary<Sooid, CustomChannel> CustomChannels => _customchannels;

        public IDictionary<Sooid, DirectoryChannel> DirectoryChannels => _directorychannels;

        public QueryManager QueryManager => _querymanager;

        /// <summary>
        /// True only for directory channels that are in the library, with the date they were
        /// imported.
        /// </summary>
        public bool TryGetLibraryStatus(Sooid channelid, out DateTime importdate)
        {
            return _directorychannelids.TryGetValue(channelid, out importdate);
        }

        /// <summary>
        /// Binds the library to the broker database; a null database unloads it. Loading reads the
        /// imported directory channel ids with their import dates, the custom channels and the
        /// play history, then resolves the directory channels, which may need the service.
        /// </summary>
        internal async void Init(Database db)
        {
            // The previous database is released and every cache is emptied, so both a reload and
            // an unload start from nothing.
            _db?.Dispose();
            _db = null;
            _brokerdb = db;
            _load_failed = true;
            Dirty();
            _customchannels.Clear();
            _directorychannels.Clear();
            _directorychannelids.Clear();
            _lastplays.Clear();
            _playedchannels.Clear();
            // With no database the library stays unloaded and IsAvailable is false.
            if (db == null)
            {
                EndMutation();
                return;
            }

            try
            {
                _db = new RadioDatabase(db);
                foreach (var (channelid, importdate) in _db.GetLibraryChannels())
                {
                    _directorychannelids[channelid] = importdate;
                }
                // Custom channels go into the identity map before plays are loaded, so
                // LoadPlayedChannel finds played custom channels there.
                FinishLoad(_db.GetLocalChannelData().Select(x => new CustomChannel(this, x)).ToList());
                LoadPlays();
                _load_failed = false;
            }
            catch (Exception e)
            {
                Eldelin.Debug.WriteWarning($"[radio/library] failed to load the radio library: {e}");
            }
            // Publishes custom channels and plays before the slower directory resolution; the
            // second EndMutation publishes the directory channels.
            EndMutation();

            if (!_load_failed)
            {
                await LoadDirectoryChannels();
                EndMutation();
            }
        }

        void LoadPlays()
        {
            var plays = _db.LoadPlays();

            // Oldest first, so a later play overwrites an earlier one for the same channel and
            // profile, and the newest remains.
            foreach (var play in plays.OrderBy(x => x.When))
            {
                LoadPlay(play);
            }
        }

        void LoadPlay(ChannelPlay play)
        {
            if (!_lastplays.TryGetValue(play.ChannelId, out var list))
            {
                list = _lastplays[play.ChannelId] = new();
            }
            // One time per profile; the last one written wins.
            list[play.ProfileId] = play.When;

            // make sure the channel is loaded so we can notify later
            this.LoadPlayedChannel(play.ChannelId);
        }


        /// <summary>
        /// A station stored in the database replaces the map entry through CreateChannel, which
        /// updates an existing directory channel in place. Otherwise a channel already in the
        /// identity map is kept.
        /// </summary>
        void LoadPlayedChannel(Sooid channelid)
        {
            Dirty();
            if (_weakchannels.TryGetValue(channelid, out var channel))
            {
                _playedchannels[channelid] = channel;
            }

            if (_db.TryGetDirectoryChannel(channelid, out var station))
            {
                _playedchannels[channelid] = CreateChannel(station);
            }
        }

        /// <summary>
        /// Only a channel that already exists in the identity map is refreshed; others pick up the
        /// play when they are created.
        /// </summary>
        void NotifyPlay(ChannelPlay play)
        {
            if (_weakchannels.TryGetValue(play.ChannelId, out var channel))
            {
                _querymanager.NotifyBeginUpdate(channel);
                channel.UpdateLastPlay(this);
            }
        }

        /// <summary>
        /// Returns the stored dictionary itself, not a copy. An unknown channel gets a new empty
        /// dictionary that is not stored.
        /// </summary>
        public Dictionary<Guid, DateTime> GetLastPlays(Sooid channelid)
        {
            if (_lastplays.TryGetValue(channelid, out var list))
            {
                return list;
            }
            return new();
        }

        /// <summary>
        /// Pass persist false for plays that are already in the database.
        /// </summary>
        public void RecordPlay(ChannelPlay play, bool persist=true)
        {
            Dirty();
            if (persist)
                _db.PutPlay(play);

            LoadPlay(play);

            NotifyPlay(play);
        }

        /// <summary>
        /// For each imported id not yet resolved, the stored station is used when there is one;
        /// otherwise it is fetched from the service and its image URLs are rewritten through the
        /// proxy. Ids with no station from either source are skipped but keep their import date.
        /// </summary>
        async Task LoadDirectoryChannels()
        {
            var newchannels = new List<IRSStation>();

            // sync import date cache and directory channel cache
            foreach (var channelid in _directorychannelids.Keys)
            {
                if (!_directorychannels.ContainsKey(channelid))
                {
                    if (!_db.TryGetDirectoryChannel(channelid, out IRSStation station))
                    {
                        Result<IRSStationData> response = await _proxy.StationById(channelid.StringData);
                        if (response.IsSuccess)
                        {
                            station = response.Value.station;
                            station.imageUrl = _proxy.GetImageUrl(station.imageUrl);
                            foreach (IRSCategory category in station.categories)
                            {
                                category.imageUrl = _proxy.GetImageUrl(category.imageUrl);
                            }
                        }
                    }

                    if (station != null)
                    {
                        newchannels.Add(station);
                    }
                }
            }

            Dirty();

            foreach (IRSStation channel in newchannels)
            {
                // Persisting writes every resolved station, including ones that were read from the
                // database.
                var dchannel = CreateChannel(channel, true);
                _directorychannels[dchannel.ChannelId] = dchannel;
            }
        }

        /// <summary>
        /// Every element must be a DirectoryChannel, because the foreach cast throws otherwise. Ids
        /// already in the library are skipped, and new ones get the current UTC time as their
        /// import date.
        /// </summary>
        public void Add(IEnumerable<Channel> channels)
        {
            Dirty();
            foreach (DirectoryChannel channel in channels)
            {
                if (!_directorychannels.ContainsKey(channel.ChannelId))
                {
                    var now = DateTime.UtcNow;
                    _directorychannels[channel.ChannelId] = channel;
                    _directorychannelids[channel.ChannelId] = now;
                    _db.AddChannelToLibrary(channel.ChannelId, now);

                    // The begin notification comes before UpdateLibraryStatus, so the query
                    // manager sees the channel both before and after the change.
                    _querymanager.NotifyBeginUpdate(channel);
                    channel.UpdateLibraryStatus(this);
                }
            }
        }

        /// <summary>
        /// Distinct drops a channel that is both a member and in the played set.
        /// </summary>
        public IEnumerable<Channel> AllChannels => _customchannels.Values.Select(x => x as Channel).Concat(_directorychannels.Values).Concat(_playedchannels.Values).Distinct();

        public bool IsAvailable => !IsLoadFailed && _brokerdb != null;

        public bool IsLoadFailed => _load_failed;

        /// <summary>
        /// Compares with the default stream stored for the channel.
        /// </summary>
        public bool GetIsDefault(Sooid channelid, Sooid streamid)
        {
            return _db.GetDefaultStream(channelid) == streamid;
        }

        /// <summary>
        /// Always persisted; only a live directory channel also refreshes its default stream.
        /// </summary>
        public void SetIsDefault(Sooid channelid, Sooid streamid)
        {
            _db.PutDefaultStream(channelid, streamid);
            if (_weakchannels.TryGetValue(channelid, out var channel))
            {
                if (channel is DirectoryChannel directory)
                    directory.UpdateDefaultStreams(streamid);
            }
        }

        /// <summary>
        /// Returns the existing custom channel for the id. Otherwise it registers a new one in both
        /// the identity map and the custom set.
        /// </summary>
        internal CustomChannel CreateChannel(MusicDb.BasicChannelMetadata channel)
        {
            Dirty();
            var channelid = channel.ChannelId;
            if (_weakchannels.TryGetValue(channelid, out Channel chan))
            {
                switch (chan)
                {
                    case CustomChannel custom:
                        return custom;
                }
            }

            CustomChannel c = new(this, channel);
            _weakchannels[c.ChannelId] = c;
            _customchannels[c.ChannelId] = c;
            return c;
        }

        /// <summary>
        /// Used by the transport code for historical states.
        /// </summary>
        internal Channel CreateChannelForTransport(MusicDb.BasicChannelMetadata channel)
        {
            Dirty();
            var channelid = channel.ChannelId;
            if (_weakchannels.TryGetValue(channelid, out Channel chan))
            {
                return chan;
            }

            CustomChannel c = new CustomChannel(this, channel);
            _weakchannels[c.ChannelId] = c;
            _customchannels[c.ChannelId] = c;
            return c;
        }

        /// <summary>
        /// The id is built from the station id with the directory type. An existing channel is
        /// updated in place; a new one gets its library status and a begin notification.
        /// </summary>
        internal DirectoryChannel CreateChannel(ServiceProxies.InternetRadioService.Station channel, bool persist=false)
        {
            Dirty();
            var channelid = new Sooid(SooidType.RadioDirectoryChannel, channel.stationId);
            if (persist)
            {
                _db.PutDirectoryChannel(channelid, channel);
            }


            if (_weakchannels.TryGetValue(channelid, out Channel chan))
            {
                switch(chan)
                {
                    case DirectoryChannel directory:
                        {
                            directory.Update(this, channel, false);
                            return directory;
                        }
                }
            }

            var c = new DirectoryChannel(channel, this);
            _weakchannels[c.ChannelId] = c;
            c.UpdateLibraryStatus(this);

            _querymanager.NotifyBeginUpdate(c);
            return c;
        }

        public bool TryGetChannel(Sooid channelid, out Channel ret)
        {
            return _weakchannels.TryGetValue(channelid, out ret);
        }

        /// <summary>
        /// Set by any mutation, and cleared by EndMutation once notifications are sent.
        /// </summary>
        bool _dirty = false;
        internal void Dirty()
        {
            _dirty = true;
        }

        /// <summary>
        /// Notifications are sent only when something was marked dirty, but the database
        /// end-mutation runs on every call while a database is bound.
        /// </summary>
        internal void EndMutation()
        {
            if (_dirty)
            {
                _dirty = false;
                foreach (var channel in _weakchannels.Values)
                {
                    switch (channel)
                    {
                        case CustomChannel custom:
                            // A custom channel removed from the custom set now reports that it is
                            // not in the library.
                            custom.SetInLibrary(CustomChannels.ContainsKey(channel.ChannelId));
                            break;
                    }
                }

                _querymanager.NotifyEndUpdates();
            }

            _db?.EndMutation();
        }

        /// <summary>
        /// Ids that are already present are ignored, and only newly added channels get a begin
        /// notification.
        /// </summary>
        internal void FinishLoad(IEnumerable<CustomChannel> channels)
        {
            Dirty();
            List<CustomChannel> added = new();
            foreach (var channel in channels)
            {
                if (!CustomChannels.ContainsKey(channel.ChannelId))
                {
                    added.Add(channel);
                    CustomChannels[channel.ChannelId] = channel;
                    _customchannels[channel.ChannelId] = channel;
                    _weakchannels[channel.ChannelId] = channel;
                }
            }

            if (added.Count > 0)
            {
                foreach (var channel in added)
                {
                    _querymanager.NotifyBeginUpdate(channel);
                }
            }
        }

        /// <summary>
        /// Custom channels leave the custom set and the database. Directory channels leave the
        /// library and their stored import date. Ids that match neither are ignored, and cb_done
        /// may be null.
        /// </summary>
        internal void Remove(IEnumerable<Sooid> channelids, Thunk cb_done)
        {
            Dirty();
            List<Channel> deleted = new();
            foreach (var channelid in channelids)
            {
                if (_customchannels.TryGetValue(channelid, out var customchannel))
                {
                    _customchannels.Remove(channelid);
                    deleted.Add(customchannel);
                    _db.Delete(channelid);
                }
                else if (_directorychannels.TryGetValue(channelid, out var directorychannel))
                {
                    _querymanager.NotifyBeginUpdate(directorychannel);
                    deleted.Add(directorychannel);
                    _db.RemoveChannelFromLibrary(channelid);
                    _directorychannels.Remove(channelid);
                    _directorychannelids.Remove(channelid);
                    
                    // The channel remains in the identity map, so it only drops its library
                    // status.
                    directorychannel.UpdateLibraryStatus(this);

                }
            }

            if (deleted.Count > 0)
            {
                foreach (var channel in deleted)
                {
                    switch (channel)
                    {
                        case CustomChannel custom:
                            // Marked deleted so that Accepts rejects it, because it stays in the
                            // identity map.
                            custom.IsDeleted = true;
                            break;
                    }
                    _querymanager.NotifyBeginUpdate(channel);
                }

                // Only custom channel ids are reported to the transport.
                State.Transport.NotifyChannelsDeleted(deleted.Where(x => x is CustomChannel).Select(x => x.ChannelId).ToList());
            }

            cb_done?.Invoke();
        }
        
        public void ImportChannel(Sooid channelid, Callback<bool> cb_done)
        {
            Dirty();
            _ = channelid.Type;
            cb_done.Invoke(false);
        }
        #region api support functions

        /// <summary>
        /// MediaUrls and SourceIds must not be null, because ToList is called on them; a missing
        /// image gives a null ImageId. The import date and timestamp are set to now, and FinishLoad
        /// then registers the channel.
        /// </summary>
        internal void Create(ChannelData data)
        {
            Dirty();
            var record = new RadioDb.LocalChannelData()
            {
                ChannelId   = data.ChannelId,
                Name        = data.Name,
                Description = data.Description,
                ImageId     = data.Image?.ImageId,
                Website     = data.Website,
                Languages   = data.Languages,
                Location    = data.Location,
                Frequency   = data.Frequency,
                Band        = data.Band,
                MediaUrls   = data.MediaUrls.ToList(),
                SourceIds   = data.SourceIds.ToList(),
                ImportDate  = Eldelin.Msg.Common.DateTime.FromUtcDateTime(System.DateTime.UtcNow),
                Timestamp   = Eldelin.Broker.TimestampUtil.Get(),
            };
            _db.Put(record);
            var channel = new CustomChannel(this, record);
            this.FinishLoad(new CustomChannel[] { channel });
        }

        /// <summary>
        /// Same as Create, except that it keeps the import date from data and reloads the existing
        /// channel object in place after a begin notification.
        /// </summary>
        internal void Edit(CustomChannel channel, ChannelData data)
        {
            Dirty();
            _querymanager.NotifyBeginUpdate(channel);
            var record = new RadioDb.LocalChannelData()
            {
                ChannelId   = data.ChannelId,
                Name        = data.Name,
                Description = data.Description,
                ImageId     = data.Image?.ImageId,
                Website     = data.Website,
                Languages   = data.Languages,
                Location    = data.Location,
                Frequency   = data.Frequency,
                Band        = data.Band,
                MediaUrls   = data.MediaUrls.ToList(),
                SourceIds   = data.SourceIds.ToList(),

                ImportDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(data.ImportDate),
                Timestamp   = Eldelin.Broker.TimestampUtil.Get(),
            };
            _db.Put(record);
            channel.Load(this, record);
        }

        #endregion
    }

    internal sealed class LibraryChannelFocusQuery : Eldelin.Broker.IQueryCriteria<Channel>
    {
        readonly ChannelFocusOrdering _ordering;
        readonly Library              _library;
        readonly Zalsabex.Broker.Api.ChannelQueryCriteria _criteria;
        readonly Sooid                _profileid;

        /// <summary>
        /// When the direction is Default, None sorts ascending while ImportDate, Name and
        /// LastPlayed sort descending. Any other ordering is reset to None and sorts ascending.
        /// Example: Name with Default sorts Z before A.
        /// </summary>
        public LibraryChannelFocusQuery(Library library, Sooid profileid, Zalsabex.Broker.Api.ChannelQueryCriteria criteria)
        {
            _library   = library;
            _criteria  = criteria;
            _profileid = profileid;

            var ordering = _criteria.Ordering.Ordering;
            var direction = _criteria.Ordering.Direction;
            if (direction == Api.OrderingDirection.Default)
            {
                direction = ordering == Api.ChannelOrdering.None
                          ? Api.OrderingDirection.Ascending
                          : ordering == Api.ChannelOrdering.ImportDate
                          ? Api.OrderingDirection.Descending
                          : ordering == Api.ChannelOrdering.Name
                          ? Api.OrderingDirection.Descending
                          : ordering == Api.ChannelOrdering.LastPlayed
                          ? Api.OrderingDirection.Descending
                          : Api.OrderingDirection.Ascending
                          ;

                // This reset only happens for a Default direction; with an explicit direction, an
                // unknown ordering is kept and Compare falls back to ChannelId alone.
                if (ordering != Api.ChannelOrdering.None
                 && ordering != Api.ChannelOrdering.ImportDate
                 && ordering != Api.ChannelOrdering.Name
                 && ordering != Api.ChannelOrdering.LastPlayed)
                {
                    ordering = Api.ChannelOrdering.None;
                }
            }

            // Any direction other than Ascending, including Descending, sorts in reverse.
            var asc    = direction == Api.OrderingDirection.Ascending;

            _ordering = new ChannelFocusOrdering(ordering, profileid, asc);
        }

        /// <summary>
        /// Scans every channel on each call; no result is cached.
        /// </summary>
        public List<Channel> Perform()
        {
            List<Channel> ret = new();
            foreach (var channel in _library.AllChannels)
            {
                if (Accepts(channel))
                    ret.Add(channel);
            }
            ret.Sort(_ordering);
            return ret;
        }

        public bool Accepts(Channel channel)
        {
            if (channel.IsDeleted)
            {
                return false;
            }

            // The filter is lowercased before it is searched for inside SortKey.
            if (_criteria.TextFilter != null 
             && !Eldelin.UnicodeSubstringHelper.ContainsInnerStringMustBeLowercase(channel.SortKey, _criteria.TextFilter.ToLowerInvariant()))
            {
                return false;
            }

            if (_criteria.RequireInLibrary
             && !channel.IsInLibrary)
            {
                return false;
            }

            // A channel counts as played only if the query's profile has a recorded play for it.
            if (_criteria.RequireIsPlayed)
            {
                var lastplay = channel.GetLastPlay(_profileid.GuidData);
                if (lastplay == null)
                {
                    return false;
                }
            }

            return true;
        }

        public IComparer<Channel> Ordering => _ordering;

        /// <summary>
        /// Null gives no upper bound on the result size.
        /// </summary>
        public int? EstimatedMaximumCount => null;

        public void NotifyEndUpdates()
        {
            // we do not need updates for the library
        }

        sealed class ChannelFocusOrdering : IComparer<Channel>
        {
            readonly Api.ChannelOrdering _ordering;
            readonly bool                _asc;
            readonly Sooid               _profileid;

            public ChannelFocusOrdering(Api.ChannelOrdering ordering, Sooid profileid, bool asc)
            {
                _ordering  = ordering;
                _asc       = asc;
                _profileid = profileid;
            }

            /// <summary>
            /// Name and None both sort by SortKey.
            /// </summary>
            public int Compare(Channel x, Channel y)
            {
                int ret = 0;

                if (_ordering == Api.ChannelOrdering.None || _ordering == Api.ChannelOrdering.Name)
                {
                    // Name and None both sort by SortKey.
                    ret = String.Compare(x.SortKey, y.SortKey);
                    if (!_asc)
                        ret = -ret;
                }
                else if (_ordering == Api.ChannelOrdering.ImportDate)
                {
                    // A channel with no import date counts as the oldest, so it sorts last when
                    // descending.
                    var xdt = x.ImportDate ?? DateTime.MinValue;
                    var ydt = y.ImportDate ?? DateTime.MinValue;

                    ret = xdt.CompareTo(ydt);
                    if (!_asc)
                        ret = -ret;
                }
                else if (_ordering == Api.ChannelOrdering.LastPlayed)
                {
                    // Never-played channels count as the oldest, so they sort last when
                    // descending.
                    var xdt = x.GetLastPlay(_profileid.GuidData) ?? DateTime.MinValue;
                    var ydt = y.GetLastPlay(_profileid.GuidData) ?? DateTime.MinValue;

                    ret = xdt.CompareTo(ydt);
                    if (!_asc)
                        ret = -ret;
                }

                // Ties are broken by ascending ChannelId whatever the direction, which gives a
                // total order.
                if (ret == 0)
                    ret = x.ChannelId.CompareTo(y.ChannelId);

                return ret;
            }
        }
    }
}
