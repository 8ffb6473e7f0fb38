/*
 * Wraps the MelveTro service: each public method sends one GET or POST to a path under "cores"
 * through the inherited JSON helpers and returns a Result. On success the reply is parsed with the
 * matching FromJson from Types.cs; on failure the failure is passed back instead. The two static
 * fields are shared by every instance and feed the base class's URL and environment choice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.JSONExtensions;

// ----------------------------------------------------------------------------
// Service proxy implementation
// ----------------------------------------------------------------------------

namespace Zalsabex.ServiceProxies.MelveTro {
public class Proxy : BaseProxy {
	public static string OverrideBaseUrl = null;
	public static string Environment = null;

	/// <summary>
	/// The static fields are passed as lambdas, not as values, so the base reads whatever they hold
	/// when it calls the delegates, even if they change after construction.
	/// </summary>
	public Proxy(string baseurl=null) : base("https://mobile.service.example/",1,"melvetro",()=>OverrideBaseUrl, ()=>Environment, baseurl) { }
	/// <summary>
	/// Any reply body is discarded: success yields a new success Result, and a failure is returned
	/// as it came.
	/// </summary>
	public async Task<Result> Announce(AnnounceRequest req,CancellationToken ctok=default(CancellationToken)) {
		var result = await PostJSON("cores/announce" ,req.ToJson(), ctok);
		if (result.IsSuccess) {
			return new Result(Base.Status.Success);
		} else return result;
	}
	public async Task<Result<DiscoverResponse>> Discover(CancellationToken ctok=default(CancellationToken)) {
		var result = await GetJSON("cores/discover", ctok);
		if (result.IsSuccess) {
			return new Result<DiscoverResponse>(DiscoverResponse.FromJson(result.Value));
		} else return new Result<DiscoverResponse>(result);
	}
	public async Task<Result<KeypairResponse>> GetZalsabexMobileKeypair(string coreId,CancellationToken ctok=default(CancellationToken)) {
		// The coreId is concatenated into the path as given; for example "abc" gives
		// "cores/abc/mobile/keypair".
		var result = await GetJSON("cores/" + coreId + "/mobile/keypair", ctok);
		if (result.IsSuccess) {
			return new Result<KeypairResponse>(KeypairResponse.FromJson(result.Value));
		} else return new Result<KeypairResponse>(result);
	}
	public async Task<Result<KeypairResponse>> GetZalsabexCoreKeypair(string coreId, string type, string keypairId,CancellationToken ctok=default(CancellationToken)) {
		var result = await GetJSON($"cores/{coreId}/keypairs/{type}/{keypairId}", ctok);
		if (result.IsSuccess) {
			return new Result<KeypairResponse>(KeypairResponse.FromJson(result.Value));
		} else return new Result<KeypairResponse>(result);
	}
}

}
