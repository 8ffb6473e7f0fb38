/*
 * Accepts analytics report requests from connected API clients and turns their loosely typed JSON
 * property maps into typed property values. Each report goes to the shared event manager as a
 * single event. OnRequestReceived checks the client's entitlements first, then dispatches by
 * request name. req_report validates the payload, calls _convertProperties and completes the
 * request with a status string. Unsupported values are logged and left out.
 */
#region -------- USINGS

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Eldelin.Broker.Api;

using Base;
using Zalsabex.Analytics;

#endregion

namespace Eldelin.Broker.ZalsabexApi
{
	public class AnalyticsService : ApiService
	{
		private readonly State _state;

		public AnalyticsService(State state)
		{
			_state = state;
		}


		public IList<string> ServiceIds => new string[] {"com.roonlabs.analytics:1"};

		// -------- Session methods


		public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
		{
			// Entitlement is checked before the request name, so a client without it gets
			// Unauthorized even for unknown request names.
			if (!rcx.Client.Entitlements.Contains("display_zone"))
			{
				rcx.Complete("Unauthorized", new JDictionary { { "message", "Analytics API requires display_zone entitlement" } });
				return;
			}

			switch (reqname)
			{
				case "report":
					req_report(rcx, request);
					break;

				default:
					rcx.Complete("InvalidRequest");
					break;
			}
		}


		/// <summary>
		/// Example: 3.0 % 1 is 0, so true; 2.5 % 1 is 0.5, so false. NaN and infinities give NaN,
		/// so they count as not whole.
		/// </summary>
		private bool _isWholeNumber(double d)
		{
			return d % 1 == 0;
		}


		private bool _tryParseDateTime(string s, out DateTime dt)
		{
			// With a null provider the current culture decides what parses. RoundtripKind keeps
			// the kind implied by the text, such as Utc for a trailing Z.
			return DateTime.TryParse(s, null, DateTimeStyles.RoundtripKind, out dt);
		}


		private DateTime _parseDateTime(string s)
		{
			return DateTime.Parse(s, null, DateTimeStyles.RoundtripKind);
		}


		private IDictionary<string, PropertyValue> _convertProperties(JDictionary properties)
		{
			if (properties == null)
			{
				return new Dictionary<string, PropertyValue>();
			}

			var convertedProperties = new Dictionary<string, PropertyValue>();
			foreach (var kv in properties)
			{
				if (kv.Key != null && kv.Value != null)
				{
					var key = kv.Key.ToString();
					var str = kv.Value as string;

					// First check if it's properly base type
					if (str != null)
					{
						DateTime dt;
						// Any string that parses as a date becomes a DateTime, so plain text that
						// happens to look like a date changes type.
						convertedProperties[key] = _tryParseDateTime(str, out dt) ? dt : (PropertyValue) str;
					}
					else if (kv.Value is double)
					{
						double dbl = (double)kv.Value;
						// JSON numbers arrive as double: 42.0 is stored as Long 42, and 4.5 as
						// Double.
						convertedProperties[key] = _isWholeNumber(dbl) ? new PropertyValue(PropertyValueType.Long, (long)dbl) : new PropertyValue(PropertyValueType.Double, dbl);
					}
					else if (kv.Value is bool)
					{
						convertedProperties[key] = (bool)kv.Value;
					}
					else if (kv.Value is JList)
					{
						// The checks run in order. An empty array matches the first one and
						// becomes an empty DateTime list, and an array mixing dates with other
						// strings becomes a string list.
						var value = kv.Value as JList;
						if(value.All(x => x is string && _tryParseDateTime(x.ToString(), out DateTime dt)))
						{
							convertedProperties[key] = value.Select(x => x.ToString()).Select(x => _parseDateTime(x)).ToList();
						}
						else if(value.All(x => x is string))
						{
							convertedProperties[key] = value.Select(x => x.ToString()).ToList();
						}
						else if(value.All(x => x is double))
						{
							var dblList = value.Cast<double>().ToList();
							// [1.0, 2.0] becomes the long list [1, 2]; a single fraction, as in
							// [1.0, 2.5], keeps the whole list as double.
							convertedProperties[key] = dblList.All(_isWholeNumber) ? dblList.Select(d => (long)d).ToList() : (PropertyValue)dblList;
						}
						else if(value.All(x => x is bool))
						{
							convertedProperties[key] = value.Select(Convert.ToBoolean).ToList();
						}
						else
						{
							Log.WriteWarning($"Unsupported mixed type array for key: {key}");
						}
					}
					else
					{
						Log.WriteWarning($"Unsupported type: {kv.Value.GetType()}");
					}
				}
			}

			return convertedProperties;
		}


		private void req_report(ApiRequestContext rcx, JDictionary request)
		{
			try
			{
				// tolerates a missing 'properties' field which is optional. pushing a check below
				request.TryGetValue("type", out var type);
				request.TryGetValue("properties", out var properties);

				// check incoming payload
				if (type == null)
				{
					rcx.Complete("InvalidRequest", new JDictionary { { "error", "Missing required fields 'type'" } });
					return;
				}

				// A missing properties field passes. The null cast below then yields an empty map,
				// so the event is reported without properties.
				if (properties != null && !(properties is JDictionary))
				{
					rcx.Complete("InvalidRequest", new JDictionary { { "error", "Field 'properties' must be an object" } });
					return;
				}

				var priorityProperties = _convertProperties((JDictionary)properties);

				EventManager.Instance.Report(new Event[] {new Event {Type = type.ToString(), Properties = priorityProperties}});

				rcx.Complete("Success");
			}
			catch (Exception)
			{
				// Any failure in conversion or reporting is answered with InternalError and no
				// detail.
				rcx.Complete("InternalError");
			}
		}
	}
}
