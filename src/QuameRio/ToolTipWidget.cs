/*
 * A lazily built top-level popup loaded from `<tooltiplayout>` that needs a data_action. It can
 * watch an associated widget and hide the tooltip once that widget is no longer really visible.
 */
using Zendazo;


namespace QuameRio
{
	[ZendazoObject("tooltiplayout", Toplevel=true, InstantiationBehavior=InstantiationBehavior.Lazy)]
	public class ToolTipWidget : PopupWidget
	{
		[ZendazoConstructor]
		public ToolTipWidget(Engine engine, LoadContext loadcontext)
			: base(engine, loadcontext, "tooltiplayout")
		{
		}


		[ZendazoProperty("data_action", Required=true)]
		public IAction DataAction
		{
			get;
			set;
		}
		

		/// <summary>
		/// Re-assigning moves the visibility handler to the new widget; null detaches it.
		/// </summary>
		public Widget AssociatedWidget
		{
			set {
				if (_associated != null) {
					_associated.VisibilityChanged -= ev_vis;
				}
				_associated = value;
				if (_associated != null) {
					_associated.VisibilityChanged += ev_vis;
				}
			}
		}
		void ev_vis()
		{
			if (!_associated.ReallyVisible) {
				Widget.HideToolTip();
			}
		}


		private Widget _associated;
	}
}
