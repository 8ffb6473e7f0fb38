/*
 * A request that names tracks by ID, sent as a string list under the key "trackIds".
 */
namespace Zalsabex.ServiceProxies.MetadataService2;

using System.Collections.Generic;
using MessagePack;

[MessagePackObject(true)]
public class TracksMediaRequest
{
  public IList< string > trackIds;
}
