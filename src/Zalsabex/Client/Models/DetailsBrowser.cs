/*
 * Declares enums for edit units and error presentation, and a flags enum of layers.
 */
using System;

using Zendazo;
using Base;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public enum EditUnitChoice
    {
		File,
		Meta,
		Edit,
		Base,
		None,
    }

	public enum ErrorPresentation
	{
		Dialog,
		Toast,
		Alertbar,
		Banner,
		Inline,
		Fullscreen,
	}

	[Flags]
	public enum SupportedLayers
	{
		None = 0x00,
		Local = 0x01,
		Metadata = 0x02,
		Edit = 0x04,
		/// <summary>
		/// Sets the sixteen low bits, so it includes Local, Metadata and Edit.
		/// </summary>
		All = 0xffff,
	}
}//ns
