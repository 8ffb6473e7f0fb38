using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// Associates an album with a ZalsabexID for the purpose of opening said album.  This has been replaced by 
	/// AlbumLite.MetadataAlbumId and shouldn't be used.
	/// </summary>
	[ByVal]
	public sealed class OpenableAlbum
	{
		/// <summary>
		/// Unique identifier of this album in Zalsabex's metadata database.  This doesn't have much significance beyond the current version of Zalsabex.
		/// </summary>
		public long MetadataAlbumId { get; set; }

		/// <summary>
		/// The album.
		/// </summary>
		public AlbumLite Album { get; set; }
	}
}
