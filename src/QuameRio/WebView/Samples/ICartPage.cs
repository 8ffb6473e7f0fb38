////////////////////////////////////////////////////////////
// THIS FILE IS GENERATED AUTOMATICALLY BY ZENDAZO
////////////////////////////////////////////////////////////

using Zalsabex.Logging;
using Zalsabex;
using Zendazo;

namespace QuameRio.WebView.Samples
{
	/// <summary>
	/// Registered as "cart" with OneOrMore and no contract version given, unlike the other pages,
	/// so several cart pages may be bound at once.
	/// </summary>
	[Zendazo.WebViewIntegrationAttribute("cart", Cardinality=Zendazo.WebViewIntegrationCardinality.OneOrMore)]
	public interface ICartPage
	{
		/// <summary>
		/// Zendazo calls this method to update the editor's state.
		/// The host (Zalsabex) calls this method to let the editor synchronize it's state to the remote page.
		/// </summary>
		[IntegrationMethod(State=true)]
		void OnStateChanged(CartState a);
	}

	/// <summary>
	/// Gives the editor access to the current state.
	/// The state should represent the user interface and its variable aspects.
	/// 
	/// <para><b>NOTE:</b>The cursor instance is thread-bound. You must not retain it beyond the callback that receives it.</para>
	/// </summary>
	public delegate void CartStateEdit(CartStateCursor s);
}
