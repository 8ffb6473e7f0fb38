/*
 * Wraps one vendor entry of a device JSON dictionary as a read-only Api.Vendor, reading its id,
 * names and website link once and keeping the dictionary for Json. Like products, vendors order
 * and print by their friendly name.
 */
using System;
using Base;
using Zalsabex;
using Zalsabex.JSONExtensions;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
  public class Vendor : Api.Vendor, IComparable<Vendor>
  {
    private readonly string _vendor_id;
    private readonly string _friendlyname;
    private readonly string _name;
    private readonly string _website_url;
    private readonly Api.Image _image;
    private readonly JDictionary _jd;

    internal Vendor(DeviceDb devicedb, JDictionary jvendor)
    {
      _vendor_id = jvendor.GetString("id");
      _name = jvendor.GetString("name");
      _friendlyname = jvendor.GetString("friendly_name");
      _website_url = jvendor.GetOptString("website_link");
      _jd = jvendor;

      // With a device database, signal_path_image is read as a required key and always passed to
      // GetImage. Without one the key is optional, and an empty or missing path leaves Image null.
      if(devicedb != null)
      {
        _image = devicedb.GetImage(jvendor.GetString("signal_path_image"));
      }
      else
      {
        var path = jvendor.GetOptString("signal_path_image");
        if(!string.IsNullOrEmpty(path))
        {
          _image = new UrlImage(path);
        }
      }
    }

    internal JDictionary Json
    {
      get { return _jd; }
    }

    /// <summary>
    /// Sorting a list of vendors orders them by the key KeyNameHelper derives from each friendly
    /// name.
    /// </summary>
    public int CompareTo(Vendor other)
    {
      return SortKey.CompareTo(other.SortKey);
    }

    public string Name
    {
      get { return _name; }
    }

    public string VendorId
    {
      get { return _vendor_id; }
    }

    public string FriendlyName
    {
      get { return _friendlyname; }
    }

    public string WebsiteUrl
    {
      get { return _website_url; }
    }

    public Api.Image Image
    {
      get { return _image; }
    }

    public string SortKey
    {
      get { return KeyNameHelper.DefaultSortKey(_friendlyname, false); }
    }

    public override string ToString()
    {
      return FriendlyName;
    }
  }
}
