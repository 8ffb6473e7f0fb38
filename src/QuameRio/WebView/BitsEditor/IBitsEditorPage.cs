////////////////////////////////////////////////////////////
// THIS FILE IS GENERATED AUTOMATICALLY BY ZENDAZO
////////////////////////////////////////////////////////////

using Zalsabex.Logging;
using Zalsabex;
using Zendazo;

namespace QuameRio.WebView.BitsEditor
{
	/// <summary>
	/// Registered under the page name "bits" with contract "1.2"; OneOrMore lets several editor
	/// pages attach at once, so state pushes must not assume a single page instance.
	/// </summary>
	[Zendazo.WebViewIntegrationAttribute("bits", Cardinality=Zendazo.WebViewIntegrationCardinality.OneOrMore, Contract="1.2")]
	public interface IBitsEditorPage
	{
		/// <summary>
		/// Zendazo calls this method to update the editor's state.
		/// The host (Zalsabex) calls this method to let the editor synchronize it's state to the remote page.
		/// </summary>
		[IntegrationMethod(State=true)]
		void OnStateChanged(BitsEditorState a);
	}

	/// <summary>
	/// Gives the editor access to the current state.
	/// The state should represent the user interface and its variable aspects.
	/// 
	/// <para><b>NOTE:</b>The cursor instance is thread-bound. You must not retain it beyond the callback that receives it.</para>
	/// </summary>
	public delegate void BitsEditorStateEdit(BitsEditorStateCursor s);
}
