/*
 * Exposes an Alert's text and sender through Zendazo, and its type as a lowercase name, so Info
 * becomes "info".
 */
namespace Zalsabex.Client.Models
{
	using System;

	[Zendazo.Extension( typeof( Alert ) )]
	[Zendazo.ExposeProperty( "text", "Text" )]
	[Zendazo.ExposeProperty( "sender", "Sender" )]
	public static class brooexposure_Alert
	{
		public static string property_get_type( Zalsabex.Client.Models.Alert o ) { return o.Type.ToString().ToLower(); }
	}
}
