namespace Zalsabex.Zenvenex
{
	using Base;

	// used for convenience so that the caller does not need to determine
	// what type of unique id to include in their response collections.
	public interface IZenvenexRelease
	{
		int ReleaseId { get; }
	}

	// this is used in a layering approach where a class that has an existing token
	// can be passed to an interface that can orchestrate a refresh request, and the refreshed token
	// will get propagated all throughout the wrapped calling stack.
	public interface IZenvenexTokenRefreshHelper
	{
		/// <summary>
		/// The callback receives the refreshed token so wrapped callers can pass it on.
		/// </summary>
		void RefreshToken(ResultCallback<string> cb_result);
	}

	/// <summary>
	/// Only the ordering key; the direction is chosen separately with SortDirection.
	/// </summary>
	public enum ReleaseOrderBy
	{
		PublishDate,
		Date,
		Artist,
		Location,
		AudioPublishDate
	}

	public enum ContainerType
	{
		Show,
		Album
	}

	public enum SortDirection
	{
		Asc,
		Desc
	}

	public enum ContentType
	{
		Audio,
		Video,
		Any
	}
}
