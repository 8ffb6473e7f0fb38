/*
 * Holds the settings of a tag-browsing focus and converts them to and from TagQueryCriteria.
 * Cloning and bookmark saving both go through ToQueryCriteria. Bookmarks store the
 * broker-serialized criteria as base64 under "focusdata", and restoring reverses this. Both
 * bookmark paths pass null to their callback when the broker reports failure.
 */
using System;
using Base;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
namespace Zalsabex.Client.Models;

public class TagFocus : BrowserFocus
{
	public TagFocus() {}
	/// <summary>
	/// Keeps only the first required profile, and treats a null IncludeTagsWithNoProfile as false.
	/// </summary>
	public TagFocus(TagQueryCriteria c) : this() {
		_order = c.Ordering.Ordering;
		_direction = c.Ordering.Direction;
		_includeglobal = c.IncludeTagsWithNoProfile.HasValue && c.IncludeTagsWithNoProfile.Value;
		if (c.TextFilter != null)
			Get<FilterFocusUnit>().Value = c.TextFilter;
		if (c.RequireProfiles != null && c.RequireProfiles.Count>0)
			_profileid = c.RequireProfiles[0];
	}

	public object method_clone() => new TagFocus(ToQueryCriteria());

	/// <summary>
	/// The finished map reaches cb only from inside the serializer's callback.
	/// </summary>
	public void method_save_for_bookmark(Action<ZendazoMap> cb) {
		var d = new JDictionary();
		d["type"] = "tag";
		RootBase.Instance.Broker.Library.SerializeTagQuery(ToQueryCriteria(),
			(Result<byte[]> res) => {
				if (res.IsSuccess) {
					d["focusdata"] = Convert.ToBase64String(res.Value);
					cb(BrooJSON.Convert(d));
				} else
					cb(null);
			});
	}

	public static void restore_from_bookmark(ZendazoMap d, Action<TagFocus> cb) {
		// Expects the base64 "focusdata" written by method_save_for_bookmark.
		RootBase.Instance.Broker.Library.DeserializeTagQuery(Convert.FromBase64String((string)BrooJSON.Convert(d)["focusdata"]),
			(res) => cb(res.IsSuccess ? new TagFocus(res.Value) : null));
	}

	public TagQueryCriteria ToQueryCriteria() {
		var c = new TagQueryCriteria();
		c.Ordering.Ordering = _order;
		c.Ordering.Direction = _direction;
		var u = (FilterFocusUnit)GetNoAdd<FilterFocusUnit>();
		// An empty filter leaves TextFilter unset rather than sending an empty value.
		if (!u.IsEmpty)
			c.TextFilter = u.Value;
		c.IncludeTagsWithNoProfile = _includeglobal;
		// Cleared first so the list ends with at most the single stored profile.
		c.RequireProfiles.Clear();
		if (_profileid.HasValue)
			c.RequireProfiles.Add(_profileid.Value);
		return c;
	}

	public string property_text_filter { get => ((FilterFocusUnit)GetNoAdd<FilterFocusUnit>()).Value; set { ((FilterFocusUnit)GetNoAdd<FilterFocusUnit>()).Value = value; n(); } }
	public bool property_include_global { get => _includeglobal; set { _includeglobal = value; n(); } }
	public Sooid? property_profile_id { get => _profileid; set { _profileid = value; n(); } }
	public TagOrdering property_order { get => _order; set { _order = value; n(); } }
	public OrderingDirection property_direction { get => _direction; set { _direction = value; n(); } }

	TagOrdering _order;
	/// <summary>
	/// Direction starts as ascending, while _order takes the enum's default value.
	/// </summary>
	OrderingDirection _direction = OrderingDirection.Ascending;
	bool _includeglobal;
	Sooid? _profileid;
}
