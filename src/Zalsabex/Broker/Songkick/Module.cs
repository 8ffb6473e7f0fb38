/*
 * Looks up upcoming concerts for a library performer through the Songkick proxy, keyed by the
 * performer's MusicBrainz id. GetArtistEvents resolves that id on the module's own context and
 * hands a page fetcher to _GetEvents. _GetEvents refreshes the device location, then requests
 * pages one after another until all are collected. _Convert turns each raw event into a
 * SongkickEvent and stamps it with a distance from _latitude/_longitude, which _GetEvents writes
 * before any page is fetched. The final lists reach the caller through clientcx.Post.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Zalsabex.ServiceProxies;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Songkick
{
    using Songkick = Zalsabex.ServiceProxies.SongkickService;

    public class Module : SharedRequestProcessor<Module, MediaThread>, Broker.Api.Songkick
    {
        /// <summary>
        /// Origin for distance calculations; set in _GetEvents from the geolocation state, or 0
        /// when the location can't be refreshed.
        /// </summary>
        private double _latitude;
        private double _longitude;
        /// <summary>
        /// Events whose computed distance is at most this value count as featured; it is in the
        /// same unit as _ComputeDistance results.
        /// </summary>
        private const int LocalDistance = 100;
        internal readonly State _state;
        internal readonly Songkick.Proxy _proxy;

        public Module(State state)
        {
            _state = state;
            _proxy = new Songkick.Proxy();
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy, so the clone shares the same _state and _proxy
        /// objects.
        /// </summary>
        protected override Module Copy()
        {
            return (Module)MemberwiseClone();
        }

        public void GetArtistEvents(long artistId, ResultCallback<Api.SongkickArtistEvents> cb_result)
        {
            Post(clientcx =>
            {
                var performer = _state.Music.Library.GetPerformerLite(artistId);
                if (performer == null)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }

                // The first source id of MusicBrainz performer type wins; any later ones are
                // ignored.
                Guid? gid = null;
                foreach (var sourceId in performer.GetSourceIds())
                {
                    var id = TinySooid.Get(sourceId);
                    if (id.Type == SooidType.MusicBrainzPerformer)
                    {
                        gid = id.GuidData;
                        break;
                    }
                }

                // A performer without a MusicBrainz id yields an empty success result rather than
                // NotFound.
                if (gid == null)
                {
                    clientcx.Post(() => cb_result(new Broker.Api.SongkickArtistEvents()));
                    return;
                }

                _GetEvents((page, cb) => _proxy.GetMusicBrainzArtistTourDates(gid.ToString(), page, cb),
                    result =>
                    {
                        if (result.IsFailure)
                        {
                            clientcx.Post(() => cb_result(result.Status));
                            return;
                        }

                        // Events dated before the current time are dropped. Featured events are
                        // the subset within LocalDistance, so an event without coordinates
                        // (distance Double.MaxValue) appears only in AllEvents.
                        var filteredResults = result.Value.Where(x => x.Date >= new NullDate(DateTime.Now)).ToList();
                        var nearbyResults = filteredResults.Where(x => x.Distance <= LocalDistance).ToList();

                        clientcx.Post(() => cb_result(new SongkickArtistEvents()
                        {
                            FeaturedEvents = nearbyResults,
                            AllEvents = filteredResults
                        }));
                    });
            });
        }

        private void _GetEvents(Action<int, ResultCallback<Songkick.PartialList<Zalsabex.ServiceProxies.SongkickService.Event>>> fetcher, 
            ResultCallback<IList<SongkickEvent>> cb_result, 
            int maxCount = Int32.MaxValue)
        {
            // The location is refreshed first so _latitude and _longitude are set before any page
            // is converted; on failure both fall back to 0, so distances are measured from
            // latitude 0, longitude 0.
            _state.GeoLocation.EnsureLocationRecent(recentLocationResult =>
            {
                if (recentLocationResult.IsSuccess)
                {
                    _latitude = _state.GeoLocation.Latitude ?? 0;
                    _longitude = _state.GeoLocation.Longitude ?? 0;
                }
                else
                {
                    _latitude = 0;
                    _longitude = 0;
                }

                var events = new List<Broker.Api.SongkickEvent>();

                // spin is declared null first so the lambda can call itself from inside the fetch
                // callback to request the next page.
                Action spin = null;
                var page = 1;

                spin = () =>
                {
                    fetcher(page, result =>
                    {
                        if (result.IsFailure)
                        {
                            // A failure on any page discards the events gathered so far and
                            // reports only the status.
                            cb_result(result.Status);
                            return;
                        }

                        var converted = _Convert(result.Value);
                        events.AddAll(converted);
                        // More pages exist while TotalCount exceeds PerPage times the current
                        // page: with 45 total and 20 per page, pages 1 and 2 continue (45 > 20, 45
                        // > 40) and page 3 stops (45 > 60 is false). maxCount is checked after a
                        // whole page is appended, so the list can exceed it by up to one page.
                        if (result.Value.TotalCount > result.Value.PerPage*result.Value.Page && events.Count < maxCount)
                        {
                            page++;
                            spin();
                        }
                        else
                        {
                            cb_result(events);
                        }
                    });
                };

                spin();
            });
        }

        private List<Broker.Api.SongkickEvent> _Convert(Songkick.PartialList<Zalsabex.ServiceProxies.SongkickService.Event> events)
        {
            return events.Items.Select(x => _Convert(x)).ToList();
        }

        private Broker.Api.SongkickEvent _Convert(Zalsabex.ServiceProxies.SongkickService.Event evt)
        {
            // Distance falls back to Double.MaxValue when the event lacks latitude or longitude,
            // which keeps it out of the featured list.
            var result = new Broker.Api.SongkickEvent
                         {
                             Id = evt.Id,
                             Name = evt.Name,
                             Url = evt.Url,
                             Type = evt.Type,
                             Date = new NullDate(evt.Date),
                             Artists = evt.Performances.Select(x => x.Artist.Name).ToList(),
                             Venue = evt.Venue.Name,
                             Location = evt.Location.Name,
                             Canceled = evt.Canceled,
                             Distance = evt.Location.Latitude == null || evt.Location.Longitude == null ? Double.MaxValue :
                             _ComputeDistance(_latitude, _longitude, 
                                 (double)evt.Location.Latitude, (double)evt.Location.Longitude)
                         };

            // EndDate is set only when the event has one; otherwise it keeps the SongkickEvent
            // default.
            if (evt.EndDate != null)
                result.EndDate = new NullDate((DateTime)evt.EndDate);

            return result;
        }

        /// <summary>
        /// Haversine great-circle distance: degrees become radians, _temp1 is the squared
        /// half-chord term, c is the central angle, and the result is c scaled by 3959.
        /// </summary>
        private double _ComputeDistance(double latSrc, double longSrc, double latDest, double longDest)
        {
            latSrc = (Math.PI * latSrc) / 180.0;
            longSrc = (Math.PI * longSrc) / 180.0;
            latDest = (Math.PI * latDest) / 180.0;
            longDest = (Math.PI * longDest) / 180.0;

            var deltaX = longSrc - longDest;
            var _temp1 = (Math.Pow(Math.Sin((latSrc - latDest) / 2.0), 2)) + (Math.Cos(latDest) * Math.Cos(latSrc) * (Math.Pow(Math.Sin(deltaX / 2.0), 2)));
            var c = 2 * Math.Atan2(Math.Sqrt(_temp1), Math.Sqrt(1 - _temp1));

            return 3959 * c;
        }
    }

}
