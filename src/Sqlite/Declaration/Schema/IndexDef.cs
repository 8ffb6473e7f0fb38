using System.Collections.Generic;





namespace Sqlite.Declaration.Schema;





///<summary>A <c>CREATE INDEX</c>.</summary>
///<param name="Name">The index name.</param>
///<param name="Columns">The indexed key, the column names in order.</param>
///<param name="Unique">Whether the index is unique.</param>
///<param name="Where">The optional partial-index predicate.</param>
public sealed record IndexDef (string Name, IReadOnlyList<string> Columns, bool Unique, string Where);
