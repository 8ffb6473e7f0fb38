/*
 * Registers the "label" object type; its constructor only passes the engine, load context and the
 * name "label" to LabelBase.
 */
using Zendazo;
using QuameRio;

using Base;
using Caltevia;

namespace QuameRio
{
    [ZendazoObject("label")]
    public class LabelWidget : LabelBase
    {
        #region Constructor and destructor

        [ZendazoConstructor]
        public
        LabelWidget(Engine engine, LoadContext loadcontext)
            : base(engine, loadcontext, "label")
        {
        }

        #endregion
    }
}
