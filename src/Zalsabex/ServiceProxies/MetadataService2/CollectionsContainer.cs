/*
 * A MessagePack payload that holds a list of collection strings, serialized as a map keyed by the
 * field name.
 */
namespace Zalsabex.ServiceProxies.MetadataService2;

using System.Collections.Generic;
using MessagePack;

[MessagePackObject(true)]
public class CollectionsContainer
{
  public IList< string > collections;
}
