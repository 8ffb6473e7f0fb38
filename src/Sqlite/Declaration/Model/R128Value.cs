/*
 * Describes a loudness record in two forms: as a ValueSchema object and as delimited strings. In
 * the strings, scalar fields are name:type pairs joined by semicolons and lists are
 * name=elementType pairs.
 */
using System;
using System.Collections.Generic;

using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

/// <summary>
/// EBU R128 loudness data declaration value. Loudness and LoudnessRange are scalar
/// doubles; TruePeak and SamplePeak are lists of doubles.
/// </summary>
public sealed record R128Value : Value
{
    public const string ValueMessageType = "MusicDb.R128Data";

    public const string ValueManifest = "Loudness:double;LoudnessRange:double";

    public const string ValueStructs = "";

    /// <summary>
    /// The two peak lists stay out of ValueManifest, which holds only the scalar fields. Here and
    /// in Schema.Lists they are declared with double elements.
    /// </summary>
    public const string ValueLists = "TruePeak=double;SamplePeak=double";

    public static readonly ValueSchema Schema = new("R128Value", "MusicDb.R128Data", new FieldDef[] { new("Loudness", "double", FieldClass.Base), new("LoudnessRange", "double", FieldClass.Base) })
    {
        Structs = new StructDef[] { },
        Lists = new ListDef[] { new("TruePeak", new ListElement.Scalar("double")), new("SamplePeak", new ListElement.Scalar("double")) }
    };

    public static string MessageType => ValueMessageType;

    public double Loudness { get; init; }

    public double LoudnessRange { get; init; }

    /// <summary>
    /// Defaults to an empty array, so an unset list reads as empty rather than null.
    /// </summary>
    public IReadOnlyList<double> TruePeak { get; init; } = Array.Empty<double>();

    public IReadOnlyList<double> SamplePeak { get; init; } = Array.Empty<double>();
}
