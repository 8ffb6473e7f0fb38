/*
 * Normalizes catalog numbers for sorting, and compares two of them by normalizing each and
 * ordering the results with TitleStringComparer.
 */
using Eldelin.Metadata;
using Eldelin.Broker.Api;
using Zalsabex.Metadata;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Eldelin.Broker.Music;

namespace Eldelin.Broker
{
	public static class CatalogNumberUtils
	{
		public static string Normalize(string x)
		{
			return CatalogNumberMunge.NormalizeCatalogNumberForSorting(x);
		}

		public static int Compare(string x, string y, string system)
		{
			x = Normalize(x);
			y = Normalize(y);

			return TitleStringComparer.Instance.Compare(x, y);
		}
	}
}
