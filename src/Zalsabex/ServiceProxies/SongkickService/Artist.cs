/*
 * Holds one artist record parsed from a decoded JSON object and renders it as a brace-wrapped list
 * of its fields.
 */
using System;
using System.Text;
using static Zalsabex.JSONExtensions.Extensions;

namespace Zalsabex.ServiceProxies.SongkickService
{
	public class Artist
	{
		#region Properties

		public int Id { get; set; }
		public string Name { get; set; }
		public string Url { get; set; }
		public DateTime? LastTourDate { get; set; }

		#endregion

		#region API

		public override string ToString()
		{
			return $"{{ Id = {Id}, Name = {Name}, Url = {Url}, LastTourDate = {LastTourDate} }}";
		}

		/// <summary>
		/// Maps the keys id, displayName, uri and onTourUntil onto the properties; LastTourDate,
		/// the only nullable property, is filled through the optional date accessor.
		/// </summary>
		public static Artist FromJSONObj(object obj)
		{
			return new Artist
			{
				Id = obj.GetInt("id"),
				Name = obj.GetString("displayName"),
				Url = obj.GetString("uri"),
				LastTourDate = obj.GetOptDateTime("onTourUntil")
			};
		}

		#endregion
	}
}
