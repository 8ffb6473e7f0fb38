/*
 * A top-level window loaded from `<dialog>` that, unlike a plain window, asks for hit testing.
 */
using Zendazo;


namespace QuameRio
{
	[ZendazoObject("dialog", Toplevel=true)]
	public class DialogWidget : WindowWidget
	{
		protected override bool NeedsHitTest
		{
			get {
				return true;
			}
		}
		


		[ZendazoConstructor]
		public DialogWidget(Engine engine, LoadContext loadcontext)
			: base(engine, loadcontext, "dialog")
		{
		}
	}
}
