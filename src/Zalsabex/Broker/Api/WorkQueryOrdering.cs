/*
 * Holds sort settings for works, including a numbering-system name, and Clone returns a shallow
 * MemberwiseClone copy of all six properties.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class WorkQueryOrdering
{
	public WorkOrdering Ordering { get; set; }

	public OrderingDirection Direction { get; set; }

	public bool OrderByLastFirstName { get; set; }

	public bool OrderComposersByLastFirstName { get; set; }

	public string NumberingSystemName { get; set; }

	public AlbumDatePreference AlbumDatePreference { get; set; }

	public WorkQueryOrdering Clone()
	{
		return (WorkQueryOrdering)MemberwiseClone();
	}
}
