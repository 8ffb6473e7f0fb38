/*
 * Sets two promotion kinds with fixed values: Message is 0, Stored is 1.
 */
namespace Sqlite.Declaration.Schema;

public enum PromotionKind
{
    Message = 0,
    Stored = 1
}
