/*
 * Keeps the machine's last known latitude, longitude and country, shared across threads with reads
 * through Read and changes made inside posted work. The location is cached in an encrypted file as
 * three newline-separated lines, loaded at Init, and refreshed through a GeoIp proxy lookup at
 * most once an hour unless forced. A lookup that returns different coordinates or country updates
 * the fields, rewrites the cache file and raises Changed; callers of EnsureLocationRecent get a
 * status posted back on the same context.
 */
using System;
using System.IO;
using Base;
using Eldelin.Concurrency;
using Eldelin.GeoIp;

namespace Eldelin.Broker
{
    public sealed class GeoLocation : SharedObject<GeoLocation, MiscThread>
    {
        private readonly Proxy _proxy = new Proxy();
        private readonly string _locationfile;
        /// <summary>
        /// Public getters read the shared state through Read rather than touching the fields
        /// directly.
        /// </summary>
        public double? Latitude { get { return Read(self => self._latitude); } }
        public double? Longitude { get { return Read(self => self._longitude); } }
        public string Country { get { return Read(self => self._country); } }
        private DateTime? _lastLocationRetrieval;
        private bool _locationinprogress;
        /// <summary>
        /// Zero stands for "no location yet"; saving and refreshing both treat a zero coordinate as
        /// unknown.
        /// </summary>
        private double? _latitude = 0;
        private double? _longitude = 0;
        private string _country;

        public GeoLocation(State state)
        {
            _locationfile = Path.Combine(state.Config.RegistryDatabaseLocation, "geolocation_cache");
        }

        /// <summary>
        /// Loading the cached file is queued before the refresh request, so a stored location is
        /// available without waiting for a network lookup.
        /// </summary>
        public void Init()
        {
            Post(cx => _LoadLocation());
            _RefreshLocation(false,result => { });
        }
        
        protected override GeoLocation Copy() { return (GeoLocation)MemberwiseClone(); }

        /// <summary>
        /// Reports Success without a lookup when a usable location was fetched within the last
        /// hour.
        /// </summary>
        public void EnsureLocationRecent(ResultCallback cb_result)
        {
            _RefreshLocation(false, cb_result);
        }

        public event Action<GeoLocation> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
        private static readonly Event<Action<GeoLocation>> ChangedEvent = new Event<Action<GeoLocation>>();

        private void _SaveLocation()
        {
            string registryValue = null;
            // While latitude is still zero, null is saved instead of coordinates, so no zero
            // location is written to the cache.
            if (_latitude != 0)
            {
                registryValue = _latitude + "\n" + _longitude + "\n" + _country;
            }
            EncryptedAccountHelper.SaveRegistry(_locationfile, registryValue);
        }

        private void _LoadLocation()
        {
            WriteBarrier();
            var location = EncryptedAccountHelper.LoadRegistry(_locationfile);
            
            if (location != null)
            {
                var tokens = location.Split('\n');
                // A file whose first two lines don't parse as numbers is ignored, leaving the
                // current values and raising no event.
                if (!Double.TryParse(tokens[0], out var latitude) || !Double.TryParse(tokens[1], out var longitude)) return;
                _latitude = latitude;
                _longitude = longitude;
                _country = tokens[2];
                OnChanged();
            }
        }

        private void _RefreshLocation(bool force = false, ResultCallback cb_result = null)
        {
            Post(cx =>
                {
                    // Example: a lookup succeeded at 10:00; a call at 10:40 is 0.67 hours later,
                    // under 1, so it reports Success without a lookup, while a call at 11:05
                    // queries the proxy. force bypasses only the age check.
                    if ((_lastLocationRetrieval != null &&
                         ((DateTime.UtcNow - _lastLocationRetrieval.Value).TotalHours < 1 && !force)) || _locationinprogress)
                    {
                        if (cb_result != null)
                        {
                            cx.Post(() => cb_result(Status.Success));
                        }

                        return;
                    }

                    _proxy.Lookup(
                        result =>
                        {
                            // The callback runs from the lookup, so any posted status goes back
                            // through cx rather than being called directly.
                            _locationinprogress = false;

                            if (result.IsFailure)
                            {
                                if (cb_result != null)
                                {
                                    cx.Post(() => cb_result(result.Status));
                                }

                                return;
                            }

                            // A result with either coordinate equal to zero counts as not found,
                            // leaving the stored location and timestamp untouched so the next call
                            // tries again.
                            if (result.Value.Latitude != 0 && result.Value.Longitude != 0)
                            {
                                //if the location data was actually changed, just override and fire event
                                if (result.Value.Latitude != _latitude || result.Value.Longitude != _longitude || _country != result.Value.Country)
                                {
                                    WriteBarrier();
                                    _latitude = result.Value.Latitude;
                                    _longitude = result.Value.Longitude;
                                    _country = result.Value.Country;

                                    if (cb_result != null)
                                    {
                                        cx.Post(() => cb_result(Status.Success));
                                    }

                                    _SaveLocation();
                                    OnChanged();
                                }
                                else if (cb_result != null)
                                {
                                    cx.Post(() => cb_result(Status.Success));
                                }

                                // Only a usable result resets the one-hour window, whether or not
                                // the values changed.
                                _lastLocationRetrieval = DateTime.UtcNow;
                            }
                            else
                            {
                                if (cb_result != null)
                                {
                                    cx.Post(() => cb_result(Status.NotFound));
                                }
                            }
                        });
                });
        }

        /// <summary>
        /// Handlers receive this instance, registered through the static ChangedEvent key.
        /// </summary>
        internal void OnChanged() { FireEvent(ChangedEvent, h => h(this)); }
    }
}
