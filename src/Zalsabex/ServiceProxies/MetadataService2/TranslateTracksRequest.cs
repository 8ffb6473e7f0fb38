namespace Zalsabex.ServiceProxies.MetadataService2;

using System.Collections.Generic;
using MessagePack;

/// <summary>
/// Body of a track or album translation, keyed by member name like the other requests. The mode
/// and the explicit-content choice travel by name; the three filters are the callers' flags.
/// </summary>
[MessagePackObject(true)]
public class TranslateTracksRequest
{
  public IList< string > trackIds;
  public string mode;
  public string explicitContent;
  public bool rightsFilter;
  public bool freeOnly;
  public bool fullFilter;
}

[MessagePackObject(true)]
public class TranslateAlbumsRequest
{
  public IList< string > albumIds;
  public string mode;
  public string explicitContent;
  public bool rightsFilter;
  public bool freeOnly;
  public bool fullFilter;
}
