/*
 * Notify accepts a length and returns at once without recording anything.
 */
namespace Eldelin.Broker
{
	internal static class SourceIdsStats
	{
		internal static void Notify(int len)
		{
			return;
		}
	}
}
