/*
 * Records a named color from loaded markup: the loader builds it with a load context, fills name
 * and value through write-only setters, then calls OnLoaded.
 */
using Newtonsoft.Json.Linq;
using Zendazo;

namespace QuameRio
{
    [ZendazoObject("color", Toplevel = true, OnLoaded = "OnLoaded")]
    public class BrooColorMapping
    {
        private LoadContext _loadcontext;
        [ZendazoConstructor]
        public BrooColorMapping(LoadContext loadcontext)
        {
            _loadcontext = loadcontext;
        }

        private string _name;
        private string _value;

        [ZendazoProperty("name", Required=true, RegistryName="color")]
        public string __name { set { _name = value; } }

        [ZendazoProperty("value", Required=true)]
        public string __value { set { _value = value; } }

        public void OnLoaded()
        {
            // Runs after both required properties are set, so the context gets the complete pair.
            _loadcontext.AddColorDefinition(_name, _value);
        }

    }

}
