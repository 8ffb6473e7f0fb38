/*
 * Describes a message by its name, message type and fields, plus struct and list definitions that
 * start out empty.
 */
using System;
using System.Collections.Generic;





namespace Sqlite.Declaration.Schema;





public sealed record ValueSchema
{

    /// <summary>
    /// Structs and Lists start as empty arrays, not null; set them through init, for example in a
    /// with-expression.
    /// </summary>
    public ValueSchema (string Name, string MessageType, IReadOnlyList<FieldDef> Fields)
    {
        this.Name = Name;
        this.MessageType = MessageType;
        this.Fields = Fields;
        this.Structs = Array.Empty<StructDef>();
        this.Lists = Array.Empty<ListDef>();
    }



    public string Name { get; init; }



    public string MessageType { get; init; }



    public IReadOnlyList<FieldDef> Fields { get; init; }



    public IReadOnlyList<StructDef> Structs { get; init; }



    public IReadOnlyList<ListDef> Lists { get; init; }



    /// <summary>
    /// Deconstructs only the three constructor values, so Structs and Lists are left out.
    /// </summary>
    public void Deconstruct (out string Name, out string MessageType, out IReadOnlyList<FieldDef> Fields)
    {
        Name = this.Name;
        MessageType = this.MessageType;
        Fields = this.Fields;
    }
}
