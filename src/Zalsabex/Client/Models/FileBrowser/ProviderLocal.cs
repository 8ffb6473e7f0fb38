/*
 * Builds Drive wrappers of type Local for drives the broker lists, with attached drives enabled in
 * the query options.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models.FileBrowser
{
    public class ProviderLocal : ProviderBroker<Drive>
	{
		public ProviderLocal(RootBase root, Broker.Api.Broker broker) : base(root, broker, new GetDrivesOptions { EnableAttached = true }) {}
		protected override Drive NewDriveWrapper(RootBase root, Broker.Api.Broker broker, Broker.Api.Drive d)
		{
			return new Drive(root, broker, d, DriveType.Local);
		}
	}
}
