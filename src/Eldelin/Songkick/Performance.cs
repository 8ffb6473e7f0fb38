/*
 * Parses one billed act of an event: its id, display name, billing text and index, and the nested
 * artist, which Artist.FromJSONObj builds.
 */
using Base;

namespace Eldelin.Songkick
{
    public class Performance
    {
        public int    Id          { get; set; }
        public string DisplayName { get; set; }
        public Artist Artist      { get; set; }
        public int    BillingIndex { get; set; }
        public string Billing     { get; set; }

        public override string ToString()
        {
            return string.Format("{{ Id = {0}, DisplayName = {1}, Artist = {2}, BillingIndex = {3}, Billing = {4} }}", Id, DisplayName, Artist, BillingIndex, Billing);
        }

        public Performance() { }

        public static Performance FromJSON(string json)
        {
            return FromJSONObj(SongkickUtils.Decode(json));
        }

        public static Performance FromJSONObj(object obj)
        {
            // Event.FromJSONObj reads Artist.Name from the first performance in its list to decide
            // whether to clear the event's Name, so the artist key feeds that rule. BillingIndex
            // uses GetInt and is a plain int.
            return new Performance()
            {
                Id          = SongkickUtils.GetInt      (obj,   "id"),
                DisplayName = SongkickUtils.GetString   (obj,   "displayName"),
                Artist      = SongkickUtils.GetObject<Artist> (obj, "artist", Artist.FromJSONObj),
                BillingIndex = SongkickUtils.GetInt     (obj,   "billingIndex"),
                Billing     = SongkickUtils.GetString   (obj,   "billing"),
            };
        }
    }
}
