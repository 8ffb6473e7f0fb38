////////////////////////////////////////////////////////////
// THIS FILE IS GENERATED AUTOMATICALLY BY ZENDAZO
////////////////////////////////////////////////////////////

using Zalsabex.Logging;
using Zalsabex;
using Zendazo;

namespace QuameRio.WebView.Integrations.DropsCreate
{
	/// <summary>
	/// Registered as "dropscreate" with contract "1.0" and no cardinality set, unlike the editor
	/// and cart pages; renaming the string breaks the page's binding.
	/// </summary>
	[Zendazo.WebViewIntegrationAttribute("dropscreate", Contract="1.0")]
	public interface IDropsCreatePage
	{
		/// <summary>
		/// Zendazo calls this method to update the editor's state.
		/// The host (Zalsabex) calls this method to let the editor synchronize it's state to the remote page.
		/// </summary>
		[IntegrationMethod(State=true)]
		void OnStateChanged(DropsCreateState a);
	}

	/// <summary>
	/// Gives the editor access to the current state.
	/// The state should represent the user interface and its variable aspects.
	/// 
	/// <para><b>NOTE:</b>The cursor instance is thread-bound. You must not retain it beyond the callback that receives it.</para>
	/// </summary>
	public delegate void DropsCreateStateEdit(DropsCreateStateCursor s);
}
