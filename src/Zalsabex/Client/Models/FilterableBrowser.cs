/*
 * Base class that holds the broker library and profile given at construction, plus one LoadState
 * created per instance.
 */
namespace Zalsabex.Client.Models;

public class FilterableBrowser
{
	protected readonly Zalsabex.Broker.Api.Library _library;
	protected readonly Zalsabex.Broker.Api.Profile _profile;

   	public LoadState LoadState { get; }
	
	public FilterableBrowser (Zalsabex.Broker.Api.Library library, Zalsabex.Broker.Api.Profile profile)
	{
		_library = library;
		_profile = profile;
		LoadState = new LoadState();
	}
}
