////////////////////////////////////////////////////////////
// THIS FILE IS GENERATED AUTOMATICALLY BY ZENDAZO
////////////////////////////////////////////////////////////

using Zalsabex.Logging;
using Zalsabex;
using Zendazo;

namespace QuameRio.WebView.Integrations.DropsPlayer
{
	/// <summary>
	/// Registered as "dropslicense", contract "1.0", with a single page instance expected.
	/// </summary>
	[Zendazo.WebViewIntegrationAttribute("dropslicense", Contract="1.0")]
	public interface IDropsLicensePage
	{
		/// <summary>
		/// Zendazo calls this method to update the editor's state.
		/// The host (Zalsabex) calls this method to let the editor synchronize it's state to the remote page.
		/// </summary>
		[IntegrationMethod(State=true)]
		void OnStateChanged(DropsLicenseState a);
	}

	/// <summary>
	/// Gives the editor access to the current state.
	/// The state should represent the user interface and its variable aspects.
	/// 
	/// <para><b>NOTE:</b>The cursor instance is thread-bound. You must not retain it beyond the callback that receives it.</para>
	/// </summary>
	public delegate void DropsLicenseStateEdit(DropsLicenseStateCursor s);
}
