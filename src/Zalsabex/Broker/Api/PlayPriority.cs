/*
 * Priority choices for a play request, from Now through Queue; Now is the zero default.
 */
namespace Zalsabex.Broker.Api
{
	public enum PlayPriority
	{
		Now,
		Interrupt,
		PlayBefore,
        Next,
        Queue
	}
}
