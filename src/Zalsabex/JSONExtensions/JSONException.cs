/*
 * Exception carrying only a message, with no added state.
 */
using System;

namespace Zalsabex.JSONExtensions;

public class JSONException : Exception
{
    public JSONException (string m) : base (m)  { }
}
