/*
 * Tooltip layout loaded from `<defaulttooltiplayout>` and built lazily, which makes its single
 * instance the static Default used as the tooltip layout.
 */
using System;
using Zendazo;


namespace QuameRio
{
	[ZendazoObject("defaulttooltiplayout", Toplevel=true, InstantiationBehavior=InstantiationBehavior.Lazy)]
	public class DefaultToolTipWidget : ToolTipWidget
	{
		static public ToolTipWidget Default
		{
			get;
			private set;
		}




		[ZendazoConstructor]
		public DefaultToolTipWidget(Engine engine, LoadContext loadcontext)
			: base(engine, loadcontext)
		{
			// A second definition throws, so Default always keeps the first instance.
			if (Default != null) {
				throw new Exception("You can only define <defaulttooltiplayout> once.");
			}
			Default = this;
		}
	}
}
