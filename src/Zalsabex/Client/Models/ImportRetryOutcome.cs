/*
 * Gives the two outcomes of a retry decision for an import: retry or abandon.
 */
namespace Zalsabex.Client.Models;

public enum ImportRetryOutcome
{
	Retry,
	Abandon
}
