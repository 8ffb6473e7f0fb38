/*
 * Walks the InnerException chain to the first exception of exactly the given type, ignoring
 * subclasses, and returns null if there is none.
 */
using System;

namespace Zalsabex.Metadata;

public static class ExceptionExtensions
{
    public static Exception GetInnerExceptionOfType(this Exception ex, Type type)
    {
        while (ex.GetType() != type && ex.InnerException != null)
        {
            ex = ex.InnerException;
        }

        return ex.GetType() == type ? ex : null;
    }
}
