using Zendazo;


namespace QuameRio
{
	[BrooObject("dialog", Toplevel=true)]
	public class DialogWidget : WindowWidget
	{
		/// <summary>
		/// Dialogs always take part in hit testing, unlike plain windows.
		/// </summary>
		protected override bool NeedsHitTest
		{
			get {
				return true;
			}
		}
		


		[BrooConstructor]
		public DialogWidget(Engine engine, LoadContext loadcontext)
			: base(engine, loadcontext, "dialog")
		{
		}
	}
}
