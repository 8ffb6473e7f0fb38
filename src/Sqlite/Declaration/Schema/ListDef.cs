namespace Sqlite.Declaration.Schema;





///<summary>A child table holding the elements of a list field.</summary>
///<param name="Name">The child table name.</param>
///<param name="Element">The shape of each element.</param>
public sealed record ListDef (string Name, ListElement Element);





///<summary>The shape of a single element within a list.</summary>
public abstract record ListElement
{
    /// <summary>
    /// The private constructor keeps Scalar and OfValue the only possible element kinds, so a
    /// switch over them can be exhaustive.
    /// </summary>
    private ListElement ()
    {
    }



    ///<summary>An element being a scalar value.</summary>
    ///<param name="Type">The scalar type name.</param>
    public sealed record Scalar (string Type) :ListElement;



    ///<summary>An element being an occurrence of a message.</summary>
    ///<param name="Value">The element message schema.</param>
    public sealed record OfValue (ValueSchema Value) :ListElement;
}
