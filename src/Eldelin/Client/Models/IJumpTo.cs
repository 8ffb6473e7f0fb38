/*
 * Contract for a jump target, identified by its type string.
 */
namespace Eldelin.Client.Models
{
    public interface IJumpTo
    {
        string          JumpType { get; }
    }
}
