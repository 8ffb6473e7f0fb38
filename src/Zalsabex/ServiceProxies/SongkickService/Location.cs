/*
 * Parses a place with optional coordinates and an optional metro area from a decoded JSON object.
 */
using System.Text;
using static Zalsabex.JSONExtensions.Extensions;

namespace Zalsabex.ServiceProxies.SongkickService
{
	public class Location
	{
		#region Properties

		public string Name { get; set; }
		public double? Latitude { get; set; }
		public double? Longitude { get; set; }
		public MetroArea MetroArea { get; set; }

		#endregion

		#region API

		public override string ToString()
		{
			return $"{{ Name = {Name}, Latitude = {Latitude}, Longitude = {Longitude}, MetroArea = {MetroArea} }}";
		}

		/// <summary>
		/// The city key may hold a plain string or an object; the string is used when present,
		/// otherwise the nested object's displayName becomes Name.
		/// </summary>
		public static Location FromJSONObj(object obj)
		{
			return new Location
			{
				Name = obj.GetOptString("city") ?? obj.GetObject("city").GetString("displayName"),
				Latitude = obj.GetOptDouble("lat"),
				Longitude = obj.GetOptDouble("lng"),
				MetroArea = obj.GetOptObject("metroArea", MetroArea.FromJSONObj)
			};
		}

		#endregion
	}
}
