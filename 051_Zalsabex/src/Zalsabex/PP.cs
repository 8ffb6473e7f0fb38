using Newtonsoft.Json;

namespace Zalsabex
{
    /// <summary>
    /// Pretty printing of objects for log lines.
    /// </summary>
    public static class PP
    {
        /// <summary>
        /// The object's public properties as indented JSON; objects met again inside themselves are
        /// left out.
        /// </summary>
        public static string ToPrettyString(this object o)
        {
            return JsonConvert.SerializeObject(o, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }
    }
}
