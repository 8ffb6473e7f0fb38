/*
 * Wraps one product entry of a device JSON dictionary as a read-only Api.Product. It copies the
 * entry's fields into readonly members once, at construction, and keeps the dictionary itself for
 * Json. The line-art image is also resolved in the constructor: through the device database when
 * one is given, otherwise as a URL image. Products order and print by their friendly name.
 */
using System;
using Base;
using Zalsabex;
using Zalsabex.JSONExtensions;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
  public class Product : Api.Product, IComparable<Product>
  {
    private readonly string _product_id;
    private readonly Vendor _vendor;
    private readonly string _friendlyname;
    private readonly string _modelname;
    private readonly bool _is_zalsabex_ready;
    private readonly bool _is_zalsabex_tested;
    private readonly string _manual_url;
    private readonly Api.Image _line_art_image;
    private readonly string _line_art_image_file_name;
    /// <summary>
    /// The source dictionary, returned unchanged by Json rather than rebuilt from the fields above.
    /// </summary>
    private readonly JDictionary _jd;

    internal Product(DeviceDb devicedb, JDictionary jdevice, Vendor vendor)
    {
      _jd = jdevice;
      _product_id = jdevice.GetString("id");
      _friendlyname = jdevice.GetString("friendly_name");
      _modelname = jdevice.GetString("name");
      // Missing flag keys read as false, so a product without them counts as neither ready nor
      // tested.
      _is_zalsabex_ready = jdevice.GetOptBool("is_zalsabex_ready") ?? false;
      _is_zalsabex_tested = jdevice.GetOptBool("is_zalsabex_tested") ?? false;
      _manual_url = jdevice.GetOptString("manual_link");
      _vendor = vendor;

      _line_art_image_file_name = jdevice.GetOptString("line_art_image");
      // With no file name the image stays null; when devicedb is null, the file name itself is
      // treated as a URL.
      if(!string.IsNullOrEmpty(_line_art_image_file_name))
      {
        _line_art_image = devicedb == null
          ? new UrlImage(_line_art_image_file_name)
          : devicedb.GetImage(_line_art_image_file_name);
      }
    }

    internal JDictionary Json
    {
      get { return _jd; }
    }

    public string ProductId
    {
      get { return _product_id; }
    }

    /// <summary>
    /// Explicit interface member, so Api.Product callers see the vendor as Api.Vendor while the
    /// public Vendor property keeps the concrete type.
    /// </summary>
    Api.Vendor Api.Product.Vendor
    {
      get { return _vendor; }
    }

    public Vendor Vendor
    {
      get { return _vendor; }
    }

    public string FriendlyName
    {
      get { return _friendlyname; }
    }

    public string ModelName
    {
      get { return _modelname; }
    }

    public bool IsZalsabexReady
    {
      get { return _is_zalsabex_ready; }
    }

    public bool IsZalsabexTested
    {
      get { return _is_zalsabex_tested; }
    }

    public string ManualUrl
    {
      get { return _manual_url; }
    }

    public Api.Image LineArtImage
    {
      get { return _line_art_image; }
    }

    public string LineArtImageFileName
    {
      get { return _line_art_image_file_name; }
    }

    public string SortKey
    {
      // Recomputed on every read from the friendly name; CompareTo uses it, so two products with
      // equal keys compare as 0.
      get { return KeyNameHelper.DefaultSortKey(_friendlyname, false); }
    }

    public override string ToString()
    {
      return FriendlyName;
    }

    public int CompareTo(Product other)
    {
      return SortKey.CompareTo(other.SortKey);
    }
  }
}
