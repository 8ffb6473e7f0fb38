/*
 * Contract for refreshing a Dropbox token asynchronously and cancellably, with the outcome
 * reported as a Result.
 */
using Base;

namespace Zalsabex.FileSystem;

public interface IDropboxTokenRefreshHelper
{
	Task<Result> RefreshToken(CancellationToken canceltoken);
}
