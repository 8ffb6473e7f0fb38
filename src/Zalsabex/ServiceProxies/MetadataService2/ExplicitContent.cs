/*
 * A two-value choice about explicit content, where Prefer is the default value of zero.
 */
namespace Zalsabex.ServiceProxies.MetadataService2;

public enum ExplicitContent
{
  Prefer,
  Exclude
}
