/*
 * Groups struct and list definitions together with a ListCounts flag.
 */
using System.Collections.Generic;





namespace Sqlite.Declaration.Schema;





public sealed record RowsLayout (IReadOnlyList<StructDef> Structs, IReadOnlyList<ListDef> Lists, bool ListCounts);
