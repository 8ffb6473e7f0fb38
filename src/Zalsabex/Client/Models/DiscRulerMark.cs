/*
 * Wraps a disc's number, row index and disc data as read-only display values; with a null disc,
 * the year falls back to an empty string and the title and image to null.
 */
using Zalsabex.Broker.Api;
using B = Zalsabex.Broker.Api;
using BE = QuameRio;

using R = Zalsabex.Client.RootBase;

namespace Zalsabex.Client.Models;

public class DiscRulerMark
{
	private readonly int _number;
	private readonly B.Disc _disc;
	private readonly B.Album _album;
	private readonly int _rowindex;

	public DiscRulerMark(int number, B.Disc disc, B.Album album, int rowindex)
	{
		_number = number;
		_disc = disc;
		_album = album;
		_rowindex = rowindex;
	}

	public int property_media_number {get{return _number;}}
	public string property_year {get{return _disc?.Year?.ToString() ?? string.Empty;}}
	/// <summary>
	/// An empty title becomes null rather than an empty string, unlike the year.
	/// </summary>
	public string property_title {get{return _disc?.Title is {} t && t!="" ? t : null;}}
	public int property_row_index {get{return _rowindex;}}
	/// <summary>
	/// Each read asks the image helper for a new spec.
	/// </summary>
	public BE.ImageSpec property_image {get{return _disc?.Image!=null ? R.Instance.ImageHelper.GetImageSpec(_disc.Image,128,null) : null;}}
	public bool property_has_image {get{return _disc?.Image!=null;}}
}
