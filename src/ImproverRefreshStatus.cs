using Zendazo;
using QuameRio;

/// <summary>
/// Cancelled and AlreadyInProgress both mean no refresh is running.
/// </summary>
public enum ImproverRefreshStatus
{
	// Not in progress
	Cancelled,
	AlreadyInProgress,

	// In progress
	Loading,

	// Did not finish
	Failed,

	// Finished
	Success
}
