/*
 * Exposes LicenseExpiringSoon to scripts, mapping two properties by attribute and wrapping
 * Expiration in a NullDateTime for the expiration getter.
 */
using System;
using Base;
using Zendazo;
using QuameRio;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client {
	[ExtensionAttribute(typeof(LicenseExpiringSoon))]
	[ExposePropertyAttribute("type", "Type")]
	[ExposePropertyAttribute("license_id", "LicenseId")]
	public static class brooexposure_BROKERLicenseExpiringSoon
	{
		public static NullDateTime property_get_expiration(LicenseExpiringSoon o)
		{
			return new NullDateTime(o.Expiration);
		}
	}
}
