/*
 * Sets two field classes with fixed values: Id is 0, Base is 1.
 */
namespace Sqlite.Declaration.Schema;

public enum FieldClass
{
    Id = 0,
    Base = 1
}
