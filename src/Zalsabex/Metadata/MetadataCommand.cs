/*
 * Declares the callback type that receives a MetadataResult of T.
 */
namespace Zalsabex.Metadata
{
    public delegate void MetadataCallback<T>(MetadataResult<T> result);
}
