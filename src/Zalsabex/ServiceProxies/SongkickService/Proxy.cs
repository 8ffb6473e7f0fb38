/*
 * Requests an artist's calendar by MusicBrainz id and delivers a parsed page of events, or a
 * failure status, through a callback.
 */
using System;

namespace Zalsabex.ServiceProxies.SongkickService
{
	public class Proxy : MetadataService2.BaseProxy
	{
		/// <summary>
		/// Static, so shared by every Proxy; the base constructor receives lambdas that read these
		/// fields each time they are invoked, not values copied at construction.
		/// </summary>
		public static string OverrideBaseUrl;
		public static string Environment;

		public Proxy(string baseurl = null)
			: base("https://legacy-concerts.example/", 1, "songkickservice",
				  () => OverrideBaseUrl,
				  () => Environment,
				  baseurl)
		{
		}

		#region API

		public async void GetMusicBrainzArtistTourDates(string musicBrainzId, int page, Base.ResultCallback<PartialList<Event>> cb)
		{
			Base.Result<Base.JDictionary> jsonResult;

			// For id abc and page 2 the relative path is mbid:abc/calendar.json?page=2.
			jsonResult = await GetJSON($"mbid:{musicBrainzId}/calendar.json?page={page}", System.Threading.CancellationToken.None);

			if (!jsonResult.IsSuccess)
			{
				cb(new Base.Result<PartialList<Event>>(jsonResult));
				return;
			}

			try
			{
				cb(PartialList<Event>.FromJSONObj(jsonResult.Value, "event", Event.FromJSONObj));
			}
			catch (Exception ex)
			{
				Base.Log.WriteWarning($"{ex}");
				cb(new Base.Result<PartialList<Event>>(Base.Status.UnexpectedError));
				return;
			}
		}

		#endregion
	}
}
