/*
 * Registers a font definition from loaded markup: the loader builds it with the engine, sets name,
 * font name, size and optional stroke, then OnLoaded hands a TextFont to the engine.
 */
using Zendazo;
using Newtonsoft.Json.Linq;

namespace QuameRio
{
    [ZendazoObject("font", Toplevel = true, OnLoaded = "OnLoaded", InstantiationBehavior = InstantiationBehavior.Lazy)]
    public class BrooFont
    {
        private Engine _e;

        [ZendazoConstructor]
        public BrooFont(Engine engine)
        {
            _e = engine;
        }

        [ZendazoProperty("name", Required = true)]
        public string __name { get; set; }

        [ZendazoProperty("fontname", Required = true)]
        public string __fontname { get; set; }

        [ZendazoProperty("size", Required = true)]
        public double __size { get; set; }

        /// <summary>
        /// Optional; it stays 0 when not set.
        /// </summary>
        [ZendazoProperty("stroke")]
        public double __stroke { get; set; }

        public void OnLoaded()
        {
            // Size and stroke are narrowed from double to float here.
            _e.AddFontDefinition(new TextFont(_e, __name, __fontname, (float)__size, (float)__stroke));
        }
    }
}
