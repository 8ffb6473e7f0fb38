using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;
using Zalsabex.ServiceProxies;

namespace Zalsabex.Broker.Transport {
    /// <summary>
    /// Client for the signing service that returns signatures for content hashes.
    /// </summary>
    internal class RaatSignProxy : BaseProxy {
        internal class KeyPairSignature {
            public string KeypairName { get; set; }
            public string Signature   { get; set; }
        }

        internal class SignResponse {
            public Dictionary<string, KeyPairSignature> Signatures { get; set; } = new Dictionary<string, KeyPairSignature>();
        }

        /// <summary>
        /// Static, so setting these affects every proxy instance; consulted through the delegates
        /// passed to the base class.
        /// </summary>
        public static string OverrideBaseUrl = null;
        public static string Environment     = null;

        public RaatSignProxy (string baseurl = null)
            : base("https://signing.example/",
                   1,
                   "raatsign",
                   () => { return OverrideBaseUrl; },
                   () => { return Environment; },
                   baseurl) {
        }

        /// <summary>
        /// Sign a sequence of content hashes.  Each request to sign a hash needs to send along
        /// the names of all the keypairs to try, the sign proxy will go through this list and return
        /// the first keypair it finds in order of the list.
        /// </summary>
        internal async Task<Result<SignResponse>> Sign(IList<string> keypairNames, IList<string> contentHashes, CancellationToken ctok=default(CancellationToken)) {
            var payload = new JDictionary {
                { "contentHashes", new JList(contentHashes) },
                { "keypairNames", new JList(keypairNames) }
            };
            return await PostJSON("sign", payload, ctok).ContinueWith<Result<SignResponse>>(t => {
                // Transport or HTTP failures are passed through unchanged as the failed result.
                if (!t.Result.IsSuccess)
                    return new Result<SignResponse>(t.Result);
                var resp = new SignResponse();
                // A notFound status means none of the hashes could be signed; outside the dev
                // environment it becomes a NotFound failure.
                if (t.Result.Value.GetOptString("status") == "notFound") {
                    // in the dev environment, return an empty SignResponse even when asked to sign hashes that the
                    // signing server doesn't have (i.e. content that was not signed).  this allows us to play unsigned
                    // content in the dev environment with a dev mgmt core.  for now, we'll only let mgmt cores connected
                    // to the dev environment do this since mgmt cores could type the environment name wrong and then be in
                    // a situation where they can't play signed content.
                    if (AppEnvironment.IsDevEnvironment) {
                        Log.WriteWarning("[raat-sign] signing server returned notFound (dev mode, continuing unsigned)");
                        return new Result<SignResponse>(new SignResponse());
                    }
                    Log.WriteWarning("[raat-sign] signing server returned notFound for content hashes");
                    return new Result<SignResponse>(new Result(Status.NotFound));
                }
                // Each entry maps a content hash to the keypair that signed it and its signature;
                // hashes absent here get no entry in Signatures.
                foreach (var kv in t.Result.Value.GetObject("contentHashes") as JDictionary) {
                    var hash           = (string)kv.Key;
                    var keypairName    = kv.Value.GetString("keypairName");
                    var signature      = kv.Value.GetString("signature");
                    resp.Signatures[hash] = new KeyPairSignature {
                        KeypairName = keypairName,
                        Signature = signature
                    };
                }
                return new Result<SignResponse>(resp);
            });
        }
    }
}
