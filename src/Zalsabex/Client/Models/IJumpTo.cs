/*
 * Contract for anything that names the kind of jump it represents.
 */
namespace Zalsabex.Client.Models
{
	public interface IJumpTo
	{
        string JumpType { get; }
    }
}
