using Zendazo;
using Newtonsoft.Json.Linq;

namespace QuameRio
{
    /// <summary>
    /// Font properties are applied before the instance acts, and OnLoaded registers the finished
    /// font.
    /// </summary>
    [BrooObject("font", Toplevel = true, OnLoaded = "OnLoaded", InstantiationBehavior = InstantiationBehavior.OnLoaded)]
    public class BrooFont
    {
        private Engine _e;

        [BrooConstructor]
        public BrooFont(Engine engine)
        {
            _e = engine;
        }

        [BrooProperty("name", Required = true)]
        public string __name { get; set; }

        [BrooProperty("fontname", Required = true)]
        public string __fontname { get; set; }

        [BrooProperty("size", Required = true)]
        public double __size { get; set; }

        /// <summary>
        /// Optional. If left out, the stroke is 0.
        /// </summary>
        [BrooProperty("stroke")]
        public double __stroke { get; set; }

        public void OnLoaded()
        {
            _e.AddFontDefinition(new TextFont(_e, __name, __fontname, (float)__size, (float)__stroke));
        }
    }
}
