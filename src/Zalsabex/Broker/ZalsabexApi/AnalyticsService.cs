/*
 * Handles analytics requests from API clients that hold the display_zone entitlement, dispatching
 * each by request name to a handler that validates fields and answers with Success, InvalidRequest
 * or InternalError. The three set_* handlers store per-zone or library context on the shared
 * context manager. The report handler first turns the JSON properties into typed PropertyValue
 * entries. It then sends the event either through that context manager (analytics_version 1) or
 * straight to the event manager.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.Analytics;
using PropertyValue = Zalsabex.Analytics.PropertyValue;

namespace Zalsabex.Broker.ZalsabexApi
{
	public class AnalyticsService : ApiService
	{
		private readonly State _state;

		public AnalyticsService(State state) => _state = state;

		public IList<string> ServiceIds => new[] { "com.roonlabs.analytics:1" };

		public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
		{
			// The entitlement gate runs before dispatch, so even an unknown request name gets
			// Unauthorized rather than InvalidRequest when the client lacks display_zone.
			if (!rcx.Client.Entitlements.Contains("display_zone"))
			{
				rcx.Complete("Unauthorized", new JDictionary 
				{ 
					{ "message", "Analytics API requires display_zone entitlement" }
				});
				return;
			}

			switch (reqname)
			{
				case "report":
					req_report(rcx, request);
					break;
				case "set_playback_referrer":
					req_set_playback_referrer(rcx, request);
					break;
				case "set_play_source":
					req_set_play_source(rcx, request);
					break;
				case "set_library_action_source":
					req_set_library_action_source(rcx, request);
					break;
				default:
					rcx.Complete("InvalidRequest");
					break;
			}
		}

		#region Type Conversion Utilities

		/// <summary>
		/// JSON numbers arrive as double; a zero remainder marks a whole number, e.g. 4.0 gives
		/// true and 4.25 gives false.
		/// </summary>
		private bool _isWholeNumber(double d) => d % 1 == 0;

		/// <summary>
		/// RoundtripKind keeps the DateTimeKind implied by the text, so a trailing Z or offset is
		/// not silently turned into local time.
		/// </summary>
		private bool _tryParseDateTime(string s, out DateTime dt) =>
			DateTime.TryParse(s, null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);

		private DateTime _parseDateTime(string s) =>
			DateTime.Parse(s, null, System.Globalization.DateTimeStyles.RoundtripKind);

		/// <summary>
		/// Converts a JSON DataRecord to strongly-typed PropertyValue dictionary
		/// </summary>
		private Dictionary<string, PropertyValue> _convertProperties(JDictionary? properties)
		{
			// A missing properties object yields an empty dictionary, so callers always get a
			// non-null result.
			if (properties == null) return new Dictionary<string, PropertyValue>();

			var converted = new Dictionary<string, PropertyValue>();
			// Determine target type
			// :TIMESTAMP string => DateTime
			// :TIMESTAMP_REPEATED string[ ] => DateTime[ ]
			// string => string
			// string[ ] => string[ ]
			// number with no decimal => long
			// number with decimals => double
			// boolean => boolean
			// number[ ] all with no decimal => long[ ]
			// number[ ] some with decimals => double[ ]
			// boolean[ ] => boolean[ ]
			foreach (var kvp in properties)
			{
				// Null keys or values are dropped rather than stored.
				if (kvp.Key == null || kvp.Value == null) continue;
				string key = kvp.Key.ToString();

				// Convert value based on its type
				switch (kvp.Value)
				{
					case string str:
						// check for :TIMESTAMP
						converted[key] = key.EndsWith(":TIMESTAMP") && _tryParseDateTime(str, out var ts)
							? ts
							: str;
						break;
					case double d:
						// 3.0 is stored as INTEGER 3 and 3.5 as FLOAT 3.5.
						converted[key] = _isWholeNumber(d)
							? new PropertyValue(PropertyValueType.INTEGER, (long)d)
							: new PropertyValue(PropertyValueType.FLOAT, d);
						break;
					case bool b:
						converted[key] = b;
						break;
					case JList list:
						// The array is read as dates only when every element is a parseable
						// string; one bad element makes the whole list fall through to the plain
						// string case.
						if (key.EndsWith(":TIMESTAMP_REPEATED") && list.All(x => x is string xs && _tryParseDateTime(xs, out var xt)))
						{
							converted[key] = list.Select(x => x.ToString()).Select(x => _parseDateTime(x)).ToList();
						}
						else if (list.All(x => x is string))
						{
							converted[key] = list.Select(x => x.ToString()).ToList();
						}
						else if (list.All(x => x is double))
						{
							var z = list.Cast<double>().ToList();
							// A list is narrowed to longs only if every element is whole; [1, 2.5]
							// stays a double list, while [1, 2] becomes longs.
							converted[key] = z.All(_isWholeNumber) ? z.Select(d => (long)d).ToList() : z;
						}
						else if (list.All(x => x is bool))
						{
							converted[key] = list.Select(Convert.ToBoolean).ToList();
						}
						else
						{
							// Mixed or unsupported arrays, such as [1, "a"], are logged and left
							// out of the result, so the event still reports without that key.
							Log.WriteWarning("Unsupported mixed type array for key: " + key);
						}
						break;
					default:
						Log.WriteWarning($"Unsupported type: {kvp.Value.GetType()}");
						break;
				}
			}

			return converted;
		}

		#endregion

		#region Request Handlers

		private void req_set_playback_referrer(ApiRequestContext rcx, JDictionary request)
		{
			try
			{
				request.TryGetValue("zone_id", out var zoneIdObj);
				request.TryGetValue("referrer_page", out var referrerPageObj);
				request.TryGetValue("referrer_element", out var referrerElementObj);
				if (zoneIdObj == null || referrerPageObj == null)
				{
					rcx.Complete("InvalidRequest", new JDictionary 
					{ 
						{ "error", "Missing required fields 'zone_id' and 'referrer_page'" }
					});
					return;
				}

				// When the page type does not normalize, nothing is stored but the request still
				// completes with Success.
				if (AnalyticsContextManager.NormalizePageType(referrerPageObj.ToString()) is { } normalizedPageType)
				{
					// With no context manager instance, the call is skipped and the client still
					// sees Success.
					AnalyticsContextManager.Instance?.SetPlaybackReferrer(
						new Sooid(zoneIdObj.ToString()),
						normalizedPageType,
						AnalyticsContextManager.NormalizeReferrerElement(referrerElementObj != null ? referrerElementObj.ToString() : null));
				}

				rcx.Complete("Success");
			}
			catch (Exception)
			{
				rcx.Complete("InternalError");
			}
		}

		private void req_set_play_source(ApiRequestContext rcx, JDictionary request)
		{
			try
			{
				request.TryGetValue("zone_id", out var zoneIdObj);
				request.TryGetValue("play_source", out var playSourceObj);
				if (zoneIdObj == null)
				{
					rcx.Complete("InvalidRequest", new JDictionary 
					{ 
						{ "error", "Missing required field 'zone_id'" }
					});
					return;
				}

				// A missing play_source is passed on as null.
				AnalyticsContextManager.Instance?.SetPlaySource(
					new Sooid(zoneIdObj.ToString()),
					playSourceObj != null ? playSourceObj.ToString() : null);

				rcx.Complete("Success");
			}
			catch (Exception)
			{
				rcx.Complete("InternalError");
			}
		}

		private void req_set_library_action_source(ApiRequestContext rcx, JDictionary request)
		{
			try
			{
				request.TryGetValue("action_source", out var actionSourceObj);
				if (actionSourceObj == null)
				{
					rcx.Complete("InvalidRequest", new JDictionary 
					{ 
						{ "error", "Missing required field 'action_source'" }
					});
					return;
				}

				AnalyticsContextManager.Instance?.SetLibraryActionSource(actionSourceObj.ToString());

				rcx.Complete("Success");
			}
			catch (Exception)
			{
				rcx.Complete("InternalError");
			}
		}

		private void req_report(ApiRequestContext rcx, JDictionary request)
		{
			// Report an analytics event
			try
			{
				request.TryGetValue("type", out var typeObj);
				request.TryGetValue("properties", out var propertiesObj);
				if (typeObj == null)
				{
					rcx.Complete("InvalidRequest", new JDictionary 
					{ 
						{ "error", "Missing required fields 'type'" }
					});
					return;
				}

				// A properties value that is present but not an object is rejected; an absent one
				// is allowed and gives an empty property set.
				if (propertiesObj != null && !(propertiesObj is JDictionary))
				{
					rcx.Complete("InvalidRequest", new JDictionary 
					{ 
						{ "error", "Field 'properties' must be an object" }
					});
					return;
				}

				var properties = propertiesObj as JDictionary;

				// Convert the JSON DataRecord to strongly-typed dictionary
				var convertedProperties = _convertProperties(properties);

				// analytics_version is read from the raw JSON, not the converted dictionary, so
				// its original numeric type can be matched below.
				var analyticsVersion = properties?.TryGetValue("analytics_version", out var analyticsVersionObj) == true
					? analyticsVersionObj
					: null;

				// Version 1 selects the context protocol, and doubles are truncated first, so 1.0
				// and 1.5 both match, while 2, a string "1" or a missing version go to the legacy
				// path.
				bool isContextProtocol = analyticsVersion switch
				{
					double d => (long)d == 1L,
					long l => l == 1L,
					int i => i == 1,
					_ => false
				};

				if (isContextProtocol)
				{
					// Route v1.0 protocol events through context manager
					AnalyticsContextManager.Instance?.Report(
						typeObj.ToString(),
						convertedProperties,
						AnalyticsSurface.App,
						rcx.Client);
				}
				else
				{
					// Legacy pass-through: events are reported as received
					EventManager.Instance.Report(new Event
					{
						Type = typeObj.ToString(),
						Properties = convertedProperties
					});
				}

				rcx.Complete("Success");
			}
			catch (Exception)
			{
				rcx.Complete("InternalError");
			}
		}

		#endregion
	}
}
