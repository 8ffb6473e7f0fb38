/*
 * Names the token kinds: braces, identifiers, strings, numbers, Base64 blobs, GUIDs and Sooid.
 */
namespace PELRAVIA
{
    enum _TokenType
    {
        LCurly,
        RCurly,
        Identifier,
        String,
        Int,
        Int64,
        Double,
        Base64Blob,
        Guid,
        Sooid,
    }
}
