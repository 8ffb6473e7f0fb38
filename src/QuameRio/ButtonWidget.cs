/*
 * Registers the "button" object type; its constructor only passes the engine, load context and the
 * name "button" to LabelBase.
 */
using Zendazo;
using QuameRio;

using Base;
using Caltevia;

// ButtonWidget

namespace QuameRio
{
    [ZendazoObject("button")]
    public class ButtonWidget : LabelBase
    {
        #region Constructor and destructor

        [ZendazoConstructor]
        public
        ButtonWidget(Engine engine, LoadContext loadcontext)
            : base(engine, loadcontext, "button")
        {
        }

        #endregion
    }
}
