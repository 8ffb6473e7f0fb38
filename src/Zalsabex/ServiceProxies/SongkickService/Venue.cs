/*
 * Parses a venue whose name is read with the required accessor while its uri and metro area go
 * through the optional ones.
 */
using System.Text;
using static Zalsabex.JSONExtensions.Extensions;

namespace Zalsabex.ServiceProxies.SongkickService
{
	public class Venue
	{
		#region Properties

		public string Name { get; set; }
		public string Url { get; set; }
		public MetroArea MetroArea { get; set; }

		#endregion

		#region API

		public override string ToString()
		{
			return $"{{ Name = {Name}, Url = {Url}, MetroArea = {MetroArea} }}";
		}

		/// <summary>
		/// MetroArea uses the same parser as Location's metro area.
		/// </summary>
		public static Venue FromJSONObj(object obj)
		{
			return new Venue
			{
				Name = obj.GetString("displayName"),
				Url = obj.GetOptString("uri"),
				MetroArea = obj.GetOptObject("metroArea", MetroArea.FromJSONObj)
			};
		}

		#endregion
	}
}
