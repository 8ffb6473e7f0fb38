/*
 * Maps the numeric record types of the "music" database to the SQL tables, columns and queries
 * that hold their stored form, and converts between record objects and positional row arrays.
 * Types 25 and 101 are stored, and type 25 also owns an ordered child table of name/value pairs
 * whose names are interned through a dictionary table. A record is written with CaptureStored,
 * plus CaptureStoredChildren for type 25. It is read back by running StoredSelect and
 * StoredChildSelect and passing their rows to the matching BuildStored overload. Every per-type
 * method switches on the same type byte, so a new stored type needs a case in each of them, with
 * columns in matching order.
 */
#pragma warning disable 1591

using System;

namespace Zalsabex.Broker.Music {
    /// <summary>
    /// Accessors for the promoted and stored records of the promoted
    /// database "music".
    /// </summary>
    internal static partial class PromotedAccessors
    {
        /// <summary>
        /// A read-only wrapper over a fixed array, so callers can enumerate these codes but cannot
        /// replace them; none of them is among the stored codes below.
        /// </summary>
        public static readonly System.Collections.Generic.IReadOnlyList<byte> PromotedRecordTypes = Array.AsReadOnly(new byte[] { 20, 1, 40 });

        /// <summary>
        /// Holds the same two codes that IsStored accepts and that the switch-based methods below
        /// handle.
        /// </summary>
        public static readonly System.Collections.Generic.IReadOnlyList<byte> StoredRecordTypes = Array.AsReadOnly(new byte[] { 101, 25 });

        /// <summary>
        /// Parent-row columns plus per-child-table column rows.
        /// </summary>
        public sealed class RowSet
        {
            /// <summary>
            /// Column name/value pairs of the parent row.
            /// </summary>
            public System.Collections.Generic.KeyValuePair<string, object>[] Parent;
            /// <summary>
            /// One list per child table, each holding one name/value pair array per child row.
            /// </summary>
            public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>[]>[] Children;
        }

        /// <summary>
        /// Two nulls are equal and a single null is not; otherwise the contents are compared, so
        /// two distinct arrays {1,2} are equal.
        /// </summary>
        static bool ColumnBytesEqual(byte[] a, byte[] b)
        {
            if (a == null) return b == null;
            return b != null && a.AsSpan().SequenceEqual(b);
        }

        /// <summary>
        /// A missing left value never matches, even though the right value is always present.
        /// </summary>
        static bool ColumnSooidEqual(Sooid? a, Sooid b)
        {
            return a != null && a.Value.Equals(b);
        }

        /// <summary>
        /// A null left value never matches. For example, -0.0 against 0.0 fails the bit comparison
        /// but passes the zero test, so the two compare equal.
        /// </summary>
        static bool ColumnDoubleEqual(double? a, double b)
        {
            // Bit-exact except that +0.0 and -0.0 compare as the same value.
            // NaN stays bit-exact.
            return a != null && (BitConverter.DoubleToInt64Bits(a.Value) ==
                                 BitConverter.DoubleToInt64Bits(b) ||
                                 (a.Value == 0.0 && b == 0.0));
        }

        /// <summary>
        /// Returns false for any other byte, including the promoted codes, while the other per-type
        /// methods return null or empty results or throw for those codes.
        /// </summary>
        public static bool IsStored(byte recordtype)
        {
            switch (recordtype)
            {
                case 25:
                    return true;
                case 101:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null rather than throwing when the type is not stored.
        /// </summary>
        public static string StoredTableName(byte recordtype)
        {
            switch (recordtype)
            {
                case 25:
                    return "localtracktags";
                case 101:
                    return "filekeydata";
            }
            return null;
        }

        /// <summary>
        /// This order fixes each value's index in the row arrays used by CaptureStored and
        /// BuildStored; for type 101, index 4 is CreationTime. An unknown type yields an empty
        /// array.
        /// </summary>
        public static string[] StoredColumns(byte recordtype)
        {
            switch (recordtype)
            {
                case 25:
                    return new string[] { @"KeyTail" };
                case 101:
                    return new string[] { @"KeyTail", @"ObjectId", @"IsDeleted", @"ModificationTime", @"CreationTime" };
            }
            return new string[] { };
        }

        public static string StoredSelect(byte recordtype)
        {
            switch (recordtype)
            {
                case 25:
                    return @"SELECT ""KeyTail"" FROM ""localtracktags"" WHERE ""KeyTail"" = @pk";
                case 101:
                    return @"SELECT ""KeyTail"",""ObjectId"",""IsDeleted"",""ModificationTime"",""CreationTime"" FROM ""filekeydata"" WHERE ""KeyTail"" = @pk";
            }
            return null;
        }

        /// <summary>Name of this record's child table, or null when the record
        /// has none.</summary>
        public static string StoredChildTable(byte recordtype)
        {
            // Type 101 returns null here, the same as an unknown type.
            switch (recordtype)
            {
                case 25:
                    return "localtracktags_tags";
            }
            return null;
        }

        /// <summary>Record members of the child table, in column order.</summary>
        public static string[] StoredChildMembers(byte recordtype)
        {
            switch (recordtype)
            {
                // Index 0 is Name and index 1 is Value, and the column and dictionary arrays below
                // use the same indices.
                case 25:
                    return new string[] { @"Name", @"Value" };
            }
            return new string[] { };
        }

        /// <summary>Child table column names, parallel to
        /// <see cref="StoredChildMembers"/>.</summary>
        public static string[] StoredChildColumns(byte recordtype)
        {
            switch (recordtype)
            {
                case 25:
                    // Name is stored as an id that refers to a dictionary row, while Value is
                    // stored inline under its own name.
                    return new string[] { @"Name_id", @"Value" };
            }
            return new string[] { };
        }

        /// <summary>Parallel to <see cref="StoredChildMembers"/>: the dictionary
        /// table a string member is interned in, or null for an inline member.</summary>
        public static string[] StoredChildDictionaries(byte recordtype)
        {
            switch (recordtype)
            {
                case 25:
                    return new string[] { @"tag_name", null };
            }
            return new string[] { };
        }

        /// <summary>The child rowset's SELECT, or null when the record has none.
        /// Resolves dictionary ids to strings and orders by the position column.</summary>
        public static string StoredChildSelect(byte recordtype)
        {
            switch (recordtype)
            {
                case 25:
                    // The LEFT JOIN turns each Name_id back into its string, so the result columns
                    // follow StoredChildMembers, not StoredChildColumns. A Name_id with no
                    // tag_name row yields a null name, which BuildStored rejects as corrupt.
                    // Ordering by ord restores list order.
                    return @"SELECT d0.""name"", c.""Value"" FROM ""localtracktags_tags"" AS c LEFT JOIN ""tag_name"" AS d0 ON d0.""id"" = c.""Name_id"" WHERE c.""KeyTail"" = @pk ORDER BY c.""ord""";
            }
            return null;
        }

        /// <summary>
        /// Follows the same null and content rules as ColumnBytesEqual; StoredFieldsEqual uses it
        /// for KeyTail.
        /// </summary>
        static bool BytesEqual(byte[] a, byte[] b)
        {
            if (a == null) return b == null;
            return b != null && a.AsSpan().SequenceEqual(b);
        }

        /// <summary>Scalar values of the record's own table row, in
        /// <see cref="StoredColumns"/> order.</summary>
        public static object[] CaptureStored(byte recordtype, global::Messaging.IStoredRecord record)
        {
            // The record is cast to the class for the given code, so a record of another class
            // passed with that code throws InvalidCastException.
            switch (recordtype)
            {
                case 25:
                    {
                        TrackTags r = (TrackTags)record;
                        // KeyTail goes into the row as the array itself, while type 101 converts
                        // its other members through ToScalarValue.
                        return new object[] {
                            r.KeyTail};
                    }
                case 101:
                    {
                        FileKeyData r = (FileKeyData)record;
                        return new object[] {
                            r.KeyTail,
                            ToScalarValue(r.ObjectId),
                            ToScalarValue(r.IsDeleted),
                            ToScalarValue(r.ModificationTime),
                            ToScalarValue(r.CreationTime)};
                    }
            }
            throw new ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a stored record type");
        }

        /// <summary>Reconstructs a record from its own table row, the inverse of
        /// <see cref="CaptureStored"/>. Row values are in <see cref="StoredColumns"/>
        /// order.</summary>
        public static global::Messaging.IStoredRecord BuildStored(byte recordtype, object[] row)
        {
            switch (recordtype)
            {
                case 25:
                    // A parent row alone cannot rebuild the Tags list, so this overload refuses
                    // type 25 instead of returning a record without its pairs.
                    throw new InvalidOperationException("[music/db] record type 25 has child rows, so it is built with BuildStored(recordtype, row, children)");
                case 101:
                    {
                        FileKeyData r = new FileKeyData();
                        // Each required column is checked for null before conversion, and a null
                        // in any of the first four positions aborts the build with the exception
                        // from Corrupt.
                        if (row[0] == null) throw Corrupt(recordtype, "KeyTail");
                        r.KeyTail = (byte[])row[0];
                        if (row[1] == null) throw Corrupt(recordtype, "ObjectId");
                        r.ObjectId = Convert.ToInt64(row[1]);
                        if (row[2] == null) throw Corrupt(recordtype, "IsDeleted");
                        // Any nonzero integer counts as deleted, so 1 or 2 gives true and 0 gives
                        // false.
                        r.IsDeleted = Convert.ToInt64(row[2]) != 0;
                        if (row[3] == null) throw Corrupt(recordtype, "ModificationTime");
                        r.ModificationTime = Convert.ToInt64(row[3]);
                        // CreationTime is the only optional column: a null leaves the default of a
                        // fresh FileKeyData instead of failing.
                        if (row[4] != null) r.CreationTime = Convert.ToInt64(row[4]);
                        return r;
                    }
            }
            throw new ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a stored record type");
        }

        /// <summary>Scalar values of one parent list item, in the columns of that
        /// record's child StoredSelect (position excluded).</summary>
        public static System.Collections.Generic.List<object[]> CaptureStoredChildren(byte recordtype, global::Messaging.IStoredRecord record)
        {
            switch (recordtype)
            {
                case 25:
                    {
                        TrackTags r = (TrackTags)record;
                        // A null list, a null item, or a null Name or Value throws the exception
                        // from Unwritable, so no partial row list is returned.
                        if (r.Tags == null) throw Unwritable(recordtype, "Tags");
                        var rows = new System.Collections.Generic.List<object[]>();
                        foreach (var item in r.Tags)
                        {
                            if (item == null) throw Unwritable(recordtype, "Tags");
                            if (item.Name == null) throw Unwritable(recordtype, "Tags.Name");
                            if (item.Value == null) throw Unwritable(recordtype, "Tags.Value");
                            // Each item becomes one two-value row in StoredChildMembers order,
                            // holding the Name string and not a dictionary id. Rows follow list
                            // order and carry no position value.
                            rows.Add(new object[] {
                                ToScalarValue(item.Name),
                                ToScalarValue(item.Value)});
                        }
                        return rows;
                    }
            }
            // Type 101 also ends here, since it has no child list.
            throw new ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a stored record type with a list");
        }

        /// <summary>Reconstructs a record from its own row plus ALL of its list
        /// rows (in the child StoredSelect's order), the inverse of
        /// <see cref="CaptureStored"/> + <see cref="CaptureStoredChildren"/>.</summary>
        public static global::Messaging.IStoredRecord BuildStored(byte recordtype, object[] row, System.Collections.Generic.List<object[]> children)
        {
            switch (recordtype)
            {
                case 25:
                    {
                        TrackTags r = new TrackTags();
                        if (row[0] == null) throw Corrupt(recordtype, "KeyTail");
                        r.KeyTail = (byte[])row[0];
                        // Presized to the child row count; an empty child list gives an empty,
                        // non-null Tags list.
                        var Tags = new System.Collections.Generic.List<TagPair>(children.Count);
                        foreach (object[] child in children)
                        {
                            var item = new TagPair();
                            // A null name can come from the LEFT JOIN when Name_id has no tag_name
                            // row, and it is treated as corruption like a null Value.
                            if (child[0] == null) throw Corrupt(recordtype, "localtracktags_tags.Name");
                            item.Name = (string)child[0];
                            if (child[1] == null) throw Corrupt(recordtype, "localtracktags_tags.Value");
                            item.Value = (string)child[1];
                            Tags.Add(item);
                        }
                        r.Tags = Tags;
                        return r;
                    }
            }
            throw new ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a stored record type with a list");
        }

        /// <summary>Field-wise equality of two same-type stored records.</summary>
        public static bool StoredFieldsEqual(byte recordtype, global::Messaging.IStoredRecord a, global::Messaging.IStoredRecord b)
        {
            switch (recordtype)
            {
                case 25:
                    {
                        TrackTags x = (TrackTags)a;
                        TrackTags y = (TrackTags)b;
                        if (!BytesEqual(x.KeyTail, y.KeyTail)) return false;
                        // Lists match only when both are null, or both have the same count and
                        // equal items in the same order, so [(a,1),(b,2)] and [(b,2),(a,1)]
                        // differ.
                        if (x.Tags == null != (y.Tags == null)) return false;
                        if (x.Tags != null)
                        {
                            if (x.Tags.Count != y.Tags.Count) return false;
                            for (int i = 0; i < x.Tags.Count; i++)
                            {
                                TagPair p0 = x.Tags[i];
                                TagPair p1 = y.Tags[i];
                                // A null item matches only another null item at the same index.
                                if (p0 == null != (p1 == null)) return false;
                                if (p0 != null)
                                {
                                    // object.Equals compares the strings by value, so distinct
                                    // string instances with the same text match.
                                    if (!object.Equals(p0.Name, p1.Name)) return false;
                                    if (!object.Equals(p0.Value, p1.Value)) return false;
                                }
                            }
                        }
                        return true;
                    }
                case 101:
                    {
                        FileKeyData x = (FileKeyData)a;
                        FileKeyData y = (FileKeyData)b;
                        if (!BytesEqual(x.KeyTail, y.KeyTail)) return false;
                        // Members are compared in column order and the method returns false at the
                        // first difference; KeyTail is compared by content, not by reference.
                        if (!object.Equals(x.ObjectId, y.ObjectId)) return false;
                        if (!object.Equals(x.IsDeleted, y.IsDeleted)) return false;
                        if (!object.Equals(x.ModificationTime, y.ModificationTime)) return false;
                        if (!object.Equals(x.CreationTime, y.CreationTime)) return false;
                        return true;
                    }
            }
            throw new ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a stored record type");
        }

        /// <summary>Decodes one extent value of a stored-codegen type.</summary>
        public static global::Messaging.IStoredRecord DecodeStored(byte recordtype, byte[] keytail, Base.ByteBuffer value)
        {
            switch (recordtype)
            {
                case 25:
                    // Decoding is handed to the record class's FromStored with the key tail and
                    // value buffer, and any other type reaches the exception below.
                    return TrackTags.FromStored(keytail, value);
                case 101:
                    return FileKeyData.FromStored(keytail, value);
            }
            throw new ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a stored record type");
        }
    }
}
