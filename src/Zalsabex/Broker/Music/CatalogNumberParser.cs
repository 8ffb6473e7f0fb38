/*
 * Exposes one shared Zalsabex.Search.CatalogNumberParser instance to this namespace.
 */
using Zalsabex.Search;

namespace Zalsabex.Broker.Music;

internal static class CatalogNumberParser
{
	public static readonly Zalsabex.Search.CatalogNumberParser Instance = new Zalsabex.Search.CatalogNumberParser();
}
