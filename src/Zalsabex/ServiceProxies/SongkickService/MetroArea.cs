/*
 * Parses a metro area whose every field is read through the optional accessors, which is why Id is
 * a nullable int.
 */
using static Zalsabex.JSONExtensions.Extensions;

namespace Zalsabex.ServiceProxies.SongkickService
{
	public class MetroArea
	{
		#region Properties

		public int? Id { get; set; }
		public string Name { get; set; }
		public string Url { get; set; }

		#endregion

		#region API

		public override string ToString()
		{
			return $"{{ Id = {Id}, Name = {Name}, Url = {Url} }}";
		}

		public static MetroArea FromJSONObj(object obj)
		{
			return new MetroArea
			{
				Id = obj.GetOptInt("id"),
				Name = obj.GetOptString("displayName"),
				Url = obj.GetOptString("uri")
			};
		}

		#endregion
	}
}
