using System;
using Base;
using Eldelin.Storage;

namespace Eldelin.Broker
{
	//since there can only ever be one iTunes location, we can have a well-known id.
	public class DefaultITunesStorageLocation
	{
		/// <summary>
		/// Only one iTunes location can exist, so Guid.Empty is used as its fixed id.
		/// </summary>
		public static readonly Guid ITunesStorageUniqueId = Guid.Empty;

		//vestige from mono-store days, actually. Needed to run SorageService code here and migrate it.
		public static bool IsSupported { get { return false; } }

		public DefaultITunesStorageLocation()
		{
		}
	}
}
