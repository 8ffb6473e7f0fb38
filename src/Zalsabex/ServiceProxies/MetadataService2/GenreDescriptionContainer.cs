/*
 * A MessagePack payload holding one description string, serialized under the key "description".
 */
namespace Zalsabex.ServiceProxies.MetadataService2;

using MessagePack;

[MessagePackObject(true)]
public class GenreDescriptionContainer
{
  public string description;
}
