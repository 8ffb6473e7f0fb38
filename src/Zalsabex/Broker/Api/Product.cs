/*
 * Describes a hardware product: its vendor, friendly and model names, ready and tested flags, a
 * manual link, and a line-art image with its file name.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface Product
	{
		Vendor Vendor                          { get; }
		string FriendlyName			           { get; }
		string ModelName			           { get; }
		bool IsZalsabexReady                       { get; }
		bool IsZalsabexTested                      { get; }
		string ManualUrl                       { get; }
		Image LineArtImage			           { get; }
		string LineArtImageFileName			   { get; }
	}
}
