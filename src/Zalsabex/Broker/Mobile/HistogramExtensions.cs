/*
 * Small histogram entry types, each pairing a value with a count, that write themselves to a
 * JDictionary with ToJson and read back with a static FromJson. Every FromJson returns null when
 * given anything other than a JDictionary, and a missing "count" reads as 0. Genre values nest,
 * carrying their parent genre recursively. Performer and location values are flat name/id pairs,
 * and their ToJson writes the "value" object even when Value is null. The image-size entry is the
 * only one that writes a "type" tag, which its FromJson does not read back.
 */
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Mobile
{
  // Wrapper classes for histogram items
  public class HistogramGenreItem
  {
    /// <summary>
    /// A genre node; ParentGenre links to the next genre up, so a chain of these describes a
    /// genre's ancestry.
    /// </summary>
    public class GenreValue
    {
      public string Name { get; set; }
      public string LocalizedName { get; set; }
      public string ImageUri { get; set; }
      public GenreValue ParentGenre { get; set; }
    }

    public GenreValue Value { get; set; }
    public int Count { get; set; }

    public Base.JDictionary ToJson()
    {
      Base.JDictionary jdictionary = new Base.JDictionary();
      // A null Value is written as a null "value" entry, not an empty dictionary.
      jdictionary.Add((object) "value", (object) SerializeGenreValue(Value));
      jdictionary.Add((object) "count", (object) Count);
      return jdictionary;
    }

    /// <summary>
    /// Recurses up the parent chain, one nested dictionary per level. A genre with a parent that
    /// has its own parent gives three levels, and the top one has no "parentGenre" key at all.
    /// </summary>
    private static Base.JDictionary SerializeGenreValue(GenreValue genre)
    {
      if (genre == null)
        return null;
      Base.JDictionary jdictionary = new Base.JDictionary();
      jdictionary.Add((object) "name", (object) genre.Name);
      jdictionary.Add((object) "localizedName", (object) genre.LocalizedName);
      jdictionary.Add((object) "imageUri", (object) genre.ImageUri);
      if (genre.ParentGenre != null)
        jdictionary[(object) "parentGenre"] = (object) SerializeGenreValue(genre.ParentGenre);
      return jdictionary;
    }

    /// <summary>
    /// Mirrors ToJson. "value" is rebuilt through DeserializeGenreValue, so a missing or
    /// non-dictionary value gives a null Value, and an absent count gives 0.
    /// </summary>
    public static HistogramGenreItem FromJson(object json)
    {
      Base.JDictionary dict = json as Base.JDictionary;
      if (dict == null)
        return (HistogramGenreItem) null;
      return new HistogramGenreItem()
      {
        Value = HistogramGenreItem.DeserializeGenreValue(dict.GetOptObject("value")),
        Count = dict.GetOptInt("count").GetValueOrDefault()
      };
    }

    /// <summary>
    /// Stops at the first level whose "parentGenre" is missing or not a dictionary, so the rebuilt
    /// chain is only as deep as the nested dictionaries go.
    /// </summary>
    private static GenreValue DeserializeGenreValue(object json)
    {
      Base.JDictionary dict = json as Base.JDictionary;
      if (dict == null)
        return (GenreValue) null;
      return new GenreValue()
      {
        Name = dict.GetOptString("name"),
        LocalizedName = dict.GetOptString("localizedName"),
        ImageUri = dict.GetOptString("imageUri"),
        ParentGenre = HistogramGenreItem.DeserializeGenreValue(dict.GetOptObject("parentGenre"))
      };
    }
  }

  public class HistogramPerformerItem
  {
    public class PerformerValue
    {
      public string Name { get; set; }
      public string Id { get; set; }
    }

    public PerformerValue Value { get; set; }
    public int Count { get; set; }

    /// <summary>
    /// The inner object is built even when Value is null; the null-conditional reads then put null
    /// under "name" and "id" instead of throwing.
    /// </summary>
    public Base.JDictionary ToJson()
    {
      Base.JDictionary jdictionary = new Base.JDictionary();
      
      Base.JDictionary valueObj = new Base.JDictionary();
      valueObj.Add((object) "name", (object) Value?.Name);
      valueObj.Add((object) "id", (object) Value?.Id);
      jdictionary.Add((object) "value", (object) valueObj);
      
      jdictionary.Add((object) "count", (object) Count);
      return jdictionary;
    }

    /// <summary>
    /// A PerformerValue is created whenever "value" is a dictionary, which ToJson always writes. An
    /// item whose Value was null therefore comes back from a round trip with a PerformerValue
    /// rather than null.
    /// </summary>
    public static HistogramPerformerItem FromJson(object json)
    {
      Base.JDictionary dict = json as Base.JDictionary;
      if (dict == null)
        return (HistogramPerformerItem) null;
      
      object valueObj = dict.GetOptObject("value");
      PerformerValue performerValue = null;
      
      Base.JDictionary valueDict = valueObj as Base.JDictionary;
      if (valueDict != null)
      {
        performerValue = new PerformerValue()
        {
          Name = valueDict.GetOptString("name"),
          Id = valueDict.GetOptString("id")
        };
      }
      
      return new HistogramPerformerItem()
      {
        Value = performerValue,
        Count = dict.GetOptInt("count").GetValueOrDefault()
      };
    }

    // Helper method to get the performer ID as a long
    public long GetPerformerId()
    {
      // Yields 0 when Value or Id is null, or when the TinySooidFromApi conversion gives no value,
      // so 0 stands for "no performer id".
      long? nullable = this.Value?.Id?.TinySooidFromApi();
      return !nullable.HasValue ? 0L : nullable.GetValueOrDefault();
    }
  }

  public class HistogramStringItem
  {
    public string Value { get; set; }
    public int Count { get; set; }

    public Base.JDictionary ToJson()
    {
      Base.JDictionary jdictionary = new Base.JDictionary();
      jdictionary.Add((object) "value", (object) Value);
      jdictionary.Add((object) "count", (object) Count);
      return jdictionary;
    }

    public static HistogramStringItem FromJson(object json)
    {
      Base.JDictionary dict = json as Base.JDictionary;
      if (dict == null)
        return (HistogramStringItem) null;
      return new HistogramStringItem()
      {
        Value = dict.GetOptString("value"),
        Count = dict.GetOptInt("count").GetValueOrDefault()
      };
    }
  }

  public class HistogramIntItem
  {
    /// <summary>
    /// Value is a plain int, so on reading a missing "value" becomes 0 and cannot be told apart
    /// from a real 0 bucket.
    /// </summary>
    public int Value { get; set; }
    public int Count { get; set; }

    public Base.JDictionary ToJson()
    {
      Base.JDictionary jdictionary = new Base.JDictionary();
      jdictionary.Add((object) "value", (object) Value);
      jdictionary.Add((object) "count", (object) Count);
      return jdictionary;
    }

    public static HistogramIntItem FromJson(object json)
    {
      Base.JDictionary dict = json as Base.JDictionary;
      if (dict == null)
        return (HistogramIntItem) null;
      return new HistogramIntItem()
      {
        Value = dict.GetOptInt("value").GetValueOrDefault(),
        Count = dict.GetOptInt("count").GetValueOrDefault()
      };
    }
  }

  public class HistogramAlbumTypeItem
  {
    public string Value { get; set; }
    public int Count { get; set; }

    public Base.JDictionary ToJson()
    {
      Base.JDictionary jdictionary = new Base.JDictionary();
      jdictionary.Add((object) "value", (object) Value);
      jdictionary.Add((object) "count", (object) Count);
      return jdictionary;
    }

    public static HistogramAlbumTypeItem FromJson(object json)
    {
      Base.JDictionary dict = json as Base.JDictionary;
      if (dict == null)
        return (HistogramAlbumTypeItem) null;
      return new HistogramAlbumTypeItem()
      {
        Value = dict.GetOptString("value"),
        Count = dict.GetOptInt("count").GetValueOrDefault()
      };
    }
  }

  public class HistogramLocationItem
  {
    public class LocationValue
    {
      public string Name { get; set; }
      public string Id { get; set; }
    }

    public LocationValue Value { get; set; }
    public int Count { get; set; }

    /// <summary>
    /// Same layout as the performer entry: "value" is always a name/id object, with nulls when
    /// Value is null.
    /// </summary>
    public Base.JDictionary ToJson()
    {
      Base.JDictionary jdictionary = new Base.JDictionary();
      
      Base.JDictionary valueObj = new Base.JDictionary();
      valueObj.Add((object) "name", (object) Value?.Name);
      valueObj.Add((object) "id", (object) Value?.Id);
      jdictionary.Add((object) "value", (object) valueObj);
      
      jdictionary.Add((object) "count", (object) Count);
      return jdictionary;
    }

    public static HistogramLocationItem FromJson(object json)
    {
      Base.JDictionary dict = json as Base.JDictionary;
      if (dict == null)
        return (HistogramLocationItem) null;
      
      object valueObj = dict.GetOptObject("value");
      LocationValue locationValue = null;
      
      Base.JDictionary valueDict = valueObj as Base.JDictionary;
      if (valueDict != null)
      {
        locationValue = new LocationValue()
        {
          Name = valueDict.GetOptString("name"),
          Id = valueDict.GetOptString("id")
        };
      }
      
      return new HistogramLocationItem()
      {
        Value = locationValue,
        Count = dict.GetOptInt("count").GetValueOrDefault()
      };
    }

    /// <summary>
    /// Converts the string Id to a Guid for callers that need one. Guid.Empty covers all three
    /// failure cases: no Value, an empty or null Id, and text that Guid.TryParse rejects (for
    /// example "not-a-guid").
    /// </summary>
    public Guid GetLocationId()
    {
      if (string.IsNullOrEmpty(Value?.Id))
        return Guid.Empty;
      
      if (Guid.TryParse(Value.Id, out Guid result))
        return result;
      
      return Guid.Empty;
    }
  }

  public class HistogramFileFormatItem
  {
    public string Value { get; set; }
    public int Count { get; set; }

    public Base.JDictionary ToJson()
    {
      Base.JDictionary jdictionary = new Base.JDictionary();
      jdictionary.Add((object) "value", (object) Value);
      jdictionary.Add((object) "count", (object) Count);
      return jdictionary;
    }

    public static HistogramFileFormatItem FromJson(object json)
    {
      Base.JDictionary dict = json as Base.JDictionary;
      if (dict == null)
        return (HistogramFileFormatItem) null;
      return new HistogramFileFormatItem()
      {
        Value = dict.GetOptString("value"),
        Count = dict.GetOptInt("count").GetValueOrDefault()
      };
    }
  }

  public class HistogramImageSizeItem
  {
    public string Value { get; set; }
    public int Count { get; set; }

    public Base.JDictionary ToJson()
    {
      Base.JDictionary jdictionary = new Base.JDictionary();
      // The fixed "type" tag marks the entry as an image size on the wire; FromJson ignores it and
      // reads only value and count.
      jdictionary.Add((object) "type", (object) "imageSize");
      jdictionary.Add((object) "value", (object) Value);
      jdictionary.Add((object) "count", (object) Count);
      return jdictionary;
    }

    public static HistogramImageSizeItem FromJson(object json)
    {
      Base.JDictionary dict = json as Base.JDictionary;
      if (dict == null)
        return (HistogramImageSizeItem) null;
      return new HistogramImageSizeItem()
      {
        Value = dict.GetOptString("value"),
        Count = dict.GetOptInt("count").GetValueOrDefault()
      };
    }
  }
}
