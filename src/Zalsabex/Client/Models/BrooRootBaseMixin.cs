/*
 * Declares plain enums for notification kinds, ruler modes, filter states and split flavors, plus
 * a verbosity scale in which Default aliases Moderate.
 */
using System;

namespace Zalsabex.Client.Models
{
	public enum NotificationType
	{
		OnGoing,
		Progress,
		Info,
		Error,
		None,
	}

	public enum DiscRulerMode
	{
		None,
		Discs,
		Years,
	}

	public enum FilterableItemState
	{
		Required,
		Excluded,
	}

	internal enum SmartSplitFlavor
	{
		PerformerName,
		AlbumTitle,
	}
}

namespace Zalsabex.Client
{
	public enum ComposerVerbosity
	{
		Minimal,
		Moderate = 1, Default = 1,
		More,
		All,
	}
}
