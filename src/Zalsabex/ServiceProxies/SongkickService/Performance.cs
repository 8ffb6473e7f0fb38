/*
 * Parses one artist's slot in an event: its display name, the nested artist, and its billing
 * position and label.
 */
using System.Text;
using static Zalsabex.JSONExtensions.Extensions;

namespace Zalsabex.ServiceProxies.SongkickService
{
	public class Performance
	{
		#region Properties

		public int Id { get; set; }
		public string DisplayName { get; set; }
		public Artist Artist { get; set; }
		public int BillingIndex { get; set; }
		public string Billing { get; set; }

		#endregion

		#region API

		public override string ToString()
		{
			return $"{{ Id = {Id}, DisplayName = {DisplayName}, Artist = {Artist}, BillingIndex = {BillingIndex}, Billing = {Billing} }}";
		}

		/// <summary>
		/// The nested artist is converted by Artist.FromJSONObj; Event.FromJSONObj later compares
		/// the first performance's Artist.Name against the event name.
		/// </summary>
		public static Performance FromJSONObj(object obj)
		{
			return new Performance
			{
				Id = obj.GetInt("id"),
				DisplayName = obj.GetString("displayName"),
				Artist = obj.GetObject("artist", Artist.FromJSONObj),
				BillingIndex = obj.GetInt("billingIndex"),
				Billing = obj.GetString("billing")
			};
		}

		#endregion
	}
}
