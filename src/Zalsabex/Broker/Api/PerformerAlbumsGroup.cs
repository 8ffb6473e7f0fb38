/*
 * One group in the performer albums browser: a Browser of AlbumBrowserItem with a type string and
 * a collaborator name.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PerformerAlbumsGroup : Browser<PerformerAlbumsGroup,AlbumBrowserItem>
	{
		// Accessors
		// --- Metadata ---
		string Type
		{
			get;
		}
		string CollaboratorName
		{
			get;
		}
		// Methods
	}
	#endregion
}
