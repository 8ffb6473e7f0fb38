/*
 * Keeps one client's view of a zone's play queue up to date over a continuing request. Update
 * looks up the zone by ZoneId. When the zone object differs from the last one, it drops the old
 * items query and asks the zone's queue for a new one, and the callback throws the result away if
 * the zone changed again meanwhile. The first query result answers with "Subscribed". Later
 * results and the query's Changed events go through Diff, which compares with _last_items and
 * sends "Changed" only when the window differs. MakeQueueItem builds the JSON for each item in
 * both messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.ZalsabexApi
{
	public partial class TransportService_2
	{
		private class QueueSubscription
		{
			/// <summary>
			/// Matched together with the client in req_unsubscribe_queue to find the subscriptions
			/// to end.
			/// </summary>
			public string SubscriptionKey;

			public Sooid ZoneId;

			public ApiRequestContext Cx;

			public int MaxItemCount;

			/// <summary>
			/// The zone the current query belongs to; null when ZoneId matched no zone at the last
			/// Update.
			/// </summary>
			private Zone _zone;

			private Query<TransportItem> _query;

			private bool _did_initial_response;

			/// <summary>
			/// The window last sent to the client; Diff needs it set, which happens when the
			/// "Subscribed" response goes out.
			/// </summary>
			private List<TransportItem> _last_items;

			public void Unsubscribe()
			{
				if (_query != null)
				{
					_query.Dispose();
				}
			}

			private void ev_changed(Query<TransportItem> query)
			{
				// Events from a query that has since been replaced are ignored.
				if (_query == query)
				{
					// The window starts at the queue's current item and holds at most MaxItemCount
					// items; with no current item it skips past the end and is empty. For example,
					// CurrentItemIndex 3 and MaxItemCount 2 on a 10-item queue give items 3 and 4.
					Diff(_query.Skip(_zone.Queue.CurrentItemIndex ?? _query.Count).Take(MaxItemCount).ToList());
				}
			}

			private void Diff(List<TransportItem> items)
			{
				if (_last_items == null)
				{
					throw new System.InvalidOperationException();
				}
				// Lists of equal length are compared element by element with !=; if no element
				// differs, nothing is sent.
				if (items.Count == _last_items.Count)
				{
					bool flag = false;
					for (int i = 0; i < items.Count; i++)
					{
						if (items[i] != _last_items[i])
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						return;
					}
				}
				JDictionary jDictionary = new JDictionary();
				JList jList = new JList();
				jDictionary["changes"] = jList;
				// The change is sent as a replacement of the whole window: all previous items are
				// removed from index 0, then all new ones are inserted at 0. For example, 3 old
				// items and 2 new ones give remove index 0 count 3, then insert of 2 items.
				if (_last_items.Count > 0)
				{
					jList.Add(new JDictionary
					{
						{ "operation", "remove" },
						{ "index", 0 },
						{ "count", _last_items.Count }
					});
				}
				if (items.Count > 0)
				{
					jList.Add(new JDictionary
					{
						{ "operation", "insert" },
						{ "index", 0 },
						{
							"items",
							new JList(items.Select((TransportItem x) => MakeQueueItem(x)))
						}
					});
				}
				Cx.Continue("Changed", jDictionary, log: true);
				_last_items = items.ToList();
			}

			private JDictionary MakeQueueItem(TransportItem ti)
			{
				JDictionary jDictionary = new JDictionary();
				jDictionary["queue_item_id"] = ti.TransportItemId;
				// The length is the sum of all the item's track lengths; the image, genres and
				// titles come from the first track, so Tracks must not be empty.
				jDictionary["length"] = ti.Tracks.Sum((TransportTrack x) => x.Track.LengthSeconds);
				jDictionary["image_key"] = ApiUtils.ToApiImageKey(ti.Tracks[0].Track.Album.Image);
				List<string> list = new List<string>();
				List<string> source = new List<string>();
				DataList<string> genres = ti.Tracks[0].Track.Album.Genres;
				// Conductors are added to the subtitle only when the first track's album genres
				// include one of these three values.
				bool flag = genres.Contains("Jazz") || genres.Contains("Classical") || genres.Contains("vocal");
				foreach (TransportTrack item in ti.Tracks)
				{
					foreach (PerformerLite mainPerformer in ti.Tracks[0].Track.Album.MainPerformers)
					{
						if (!list.Contains(mainPerformer.Name))
						{
							list.Add(mainPerformer.Name);
						}
					}
					foreach (Credit item2 in ti.Tracks[0].Track.Credits.Where((Credit x) => x.Type == CreditType.MainPerformer || x.Type == CreditType.Performer || x.Type == CreditType.Performer))
					{
						if (!list.Contains(item2.Performer.Name))
						{
							list.Add(item2.Performer.Name);
						}
						if (!source.Contains(item2.Performer.Name))
						{
							source.Add(item2.Performer.Name);
						}
					}
					foreach (Credit item3 in ti.Tracks[0].Track.Credits.Where((Credit x) => x.Type == CreditType.Conductor))
					{
						if (flag && !source.Contains(item3.Performer.Name))
						{
							source.Add(item3.Performer.Name);
						}
					}
				}
				if (list.Count > 1)
				{
					list.Remove("Various Artists");
				}
				// Names in source appear once each, in the order found, and are joined with " / "
				// to form the subtitle text.
				string text = string.Join(" / ", source);
				// A one-track item shows the track title; a multi-track item shows the title of
				// the first track's work.
				string text2 = ((ti.Tracks.Count == 1) ? ti.Tracks[0].Track.Title : ti.Tracks[0].Track.Performance.Work.Title);
				JDictionary jDictionary2 = new JDictionary();
				jDictionary["one_line"] = jDictionary2;
				JDictionary jDictionary3 = new JDictionary();
				jDictionary["two_line"] = jDictionary3;
				JDictionary jDictionary4 = new JDictionary();
				jDictionary["three_line"] = jDictionary4;
				jDictionary2["line1"] = ApiUtils.EllipsizeIfNeeded(text2 + " - " + text, 256);
				jDictionary3["line1"] = ApiUtils.EllipsizeIfNeeded(text2, 256);
				jDictionary3["line2"] = ApiUtils.EllipsizeIfNeeded(text, 256);
				jDictionary4["line1"] = ApiUtils.EllipsizeIfNeeded(text2, 256);
				jDictionary4["line2"] = ApiUtils.EllipsizeIfNeeded(text, 256);
				jDictionary4["line3"] = ApiUtils.EllipsizeIfNeeded(ti.Tracks[0].Track.Album.Title, 256);
				return jDictionary;
			}

			public void Update(Zalsabex.Broker.Api.Broker broker)
			{
				Zone zone = broker.Transport.Zones.FirstOrDefault((Zone x) => x.ZoneId == ZoneId);
				// The same zone object, or null both times, means there is nothing to redo.
				if (zone == _zone)
				{
					return;
				}
				if (_query != null)
				{
					_query.Changed -= new System.Action<Query<TransportItem>>(ev_changed);
					_query.Dispose();
					_query = null;
				}
				_zone = zone;
				if (_zone != null)
				{
					_zone.Queue.ItemsQuery(delegate(Base.Result<Query<TransportItem>> result)
					{
						// The zone changed while the query was pending, so this result is disposed
						// instead of attached.
						if (_zone != zone)
						{
							result.Value.Dispose();
						}
						else
						{
							_query = result.Value;
							_query.Changed += new System.Action<Query<TransportItem>>(ev_changed);
							List<TransportItem> list = _query.Skip(_zone.Queue.CurrentItemIndex ?? _query.Count).Take(MaxItemCount).ToList();
							// Only the first result answers the subscription; a later one, after
							// the zone was replaced, is diffed against what the client already
							// has.
							if (!_did_initial_response)
							{
								_did_initial_response = true;
								_last_items = list;
								Cx.Continue("Subscribed", new JDictionary { 
								{
									"items",
									list.Select((TransportItem x) => MakeQueueItem(x))
								} }, log: true);
							}
							else
							{
								Diff(list);
							}
						}
					});
				}
			}
		}
	}
}
