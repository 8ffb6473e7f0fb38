/*
 * Keeps the machine's last known latitude, longitude and country, loading them from an encrypted
 * cache file and refreshing them through a GeoIp proxy lookup inside work queued with Post. A
 * lookup returning new nonzero coordinates writes the fields after WriteBarrier, saves the cache
 * and raises Changed. Callbacks are delivered through the client context that Post hands to the
 * queued work.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker
{
    public sealed class GeoLocation : SharedObject<GeoLocation, MiscThread>
    {
	static readonly char[] _newline_separators = new char[] { '\n' };
	static Event<Action<GeoLocation>> ChangedEvent = new Event<Action<GeoLocation>>();

	readonly string _locationfile;
	readonly Zalsabex.GeoIp.Proxy _proxy = new Zalsabex.GeoIp.Proxy();
	DateTime? _lastLocationRetrieval;
	/// <summary>
	/// Coordinates start at 0 rather than null, so nothing is saved until a nonzero latitude
	/// arrives.
	/// </summary>
	double? _latitude = 0;
	double? _longitude = 0;
	string _country;

	public GeoLocation(State state)
	{
	    _locationfile = Path.Combine(state.Config.RegistryDatabaseLocation, "geolocation_cache");
	}

	public double? Latitude => Read(self => self._latitude);

	public double? Longitude => Read(self => self._longitude);

	public string Country => Read(self => self._country);

	public event Action<GeoLocation> Changed
	{
	    add => AddHandler(ChangedEvent, value);
	    remove => RemoveHandler(ChangedEvent, value);
	}

	protected override GeoLocation Copy()
	{
	    return (GeoLocation)MemberwiseClone();
	}

	public void Init()
	{
	    Post(_ => _LoadLocation());
	    // Queues the cache load, then a refresh whose callback does nothing.
	    _RefreshLocation(false, _ => { });
	}

	public void EnsureLocationRecent(ResultCallback cb_result)
	{
	    _RefreshLocation(false, cb_result);
	}

	internal void OnChanged()
	{
	    FireEvent(ChangedEvent, (Action<GeoLocation> h) => h(this));
	}

	void _SaveLocation()
	{
	    string text = null;
	    // While latitude is still 0 the text stays null.
	    if (_latitude != 0)
		text = _latitude + "\n" + _longitude + "\n" + _country;
	    EncryptedAccountHelper.SaveRegistry(_locationfile, text);
	}

	void _LoadLocation()
	{
	    WriteBarrier(false);
	    var text = EncryptedAccountHelper.LoadRegistry(_locationfile);
	    if (text == null) return;

	    var lines = text.Split(_newline_separators);
	    // The cache holds latitude, longitude and country on separate lines; if either coordinate
	    // fails to parse the fields are left as they were.
	    if (!double.TryParse(lines[0], out var latitude) || !double.TryParse(lines[1], out var longitude))
		return;

	    _latitude = latitude;
	    _longitude = longitude;
	    _country = lines[2];
	    OnChanged();
	}

	void _RefreshLocation(bool force = false, ResultCallback cb_result = null)
	{
	    Post(clientcx =>
	    {
		// a lookup within the last hour is recent enough
		if (_lastLocationRetrieval.HasValue &&
		    (DateTime.UtcNow - _lastLocationRetrieval.Value).TotalHours < 1 && !force)
		{
		    if (cb_result != null)
			clientcx.Post(() => cb_result(Status.Success));
		    return;
		}

		_proxy.Lookup(result =>
		{
		    if (result.IsFailure)
		    {
			if (cb_result != null)
			    clientcx.Post(() => cb_result(result.Status));
			return;
		    }

		    var location = result.Value;
		    // A zero latitude or longitude counts as no location, and the callback gets NotFound.
		    if (location.Latitude != 0 && location.Longitude != 0)
		    {
			if (location.Latitude != _latitude || location.Longitude != _longitude || _country != location.Country)
			{
			    WriteBarrier(false);
			    _latitude = location.Latitude;
			    _longitude = location.Longitude;
			    _country = location.Country;
			    // The callback is posted before the cache is saved and Changed fires.
			    if (cb_result != null)
				clientcx.Post(() => cb_result(Status.Success));
			    _SaveLocation();
			    OnChanged();
			}
			else if (cb_result != null)
			{
			    clientcx.Post(() => cb_result(Status.Success));
			}
		    }
		    else if (cb_result != null)
		    {
			clientcx.Post(() => cb_result(Status.NotFound));
		    }

		    // The time is stamped on every lookup that did not fail, including NotFound, so only
		    // failed lookups are retried within the hour.
		    _lastLocationRetrieval = DateTime.UtcNow;
		});
	    });
	}
    }
}
