/*
 * Joins a public field name and an analyzer name with a dot, so "title" and "Default" give
 * "title.Default".
 */
namespace PetitSearch
{
    internal static class NamingHelper
    {
        internal static string BuildInternalFieldName(string publicFieldName, string analyzer)
        {
            return publicFieldName + "." + analyzer;
        }
    }
}
