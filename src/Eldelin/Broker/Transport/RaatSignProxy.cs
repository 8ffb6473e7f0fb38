/*
 * Asks a remote signing service to sign a set of content hashes with named keypairs and turns the
 * JSON reply into a map from content hash to keypair name and signature. The base URL comes from
 * the constructor argument, and the static OverrideBaseUrl and Environment fields are handed to
 * BaseProxy as lambdas, so they are read when the lambdas run rather than captured once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxy.BaseTypes;
using Zalsabex.JSONExtensions;
using JDictionary = Base.JDictionary;
using JList = Base.JList;
using Result = Base.Result;
using Status = Base.Status;
using Utils = Base.Utils;

namespace Eldelin.Broker.Transport {
  internal class RaatSignProxy : BaseProxy {
    public static string OverrideBaseUrl;

    public static string Environment;

    public RaatSignProxy(string baseurl = null)
        : base(
            "https://raat-sign.example/",
            1,
            "raatsign",
            () => OverrideBaseUrl,
            () => Environment,
            baseurl) {
    }

    /// <summary>
    /// A failed POST result is passed through unchanged. A "notFound" status yields an empty
    /// success in dev environments and a NotFound result otherwise. Any other reply is mapped entry
    /// by entry from its contentHashes object.
    /// </summary>
    internal async Task<Base.Result<SignResponse>> Sign(IList<string> keypairNames, IList<string> contentHashes, System.Threading.CancellationToken ctok = default) {
      var d = new JDictionary {
        { "contentHashes", new JList(contentHashes) },
        { "keypairNames", new JList(keypairNames) }
      };

      return await PostJSON("sign", d, ctok)
        .ContinueWith<Base.Result<SignResponse>>(t => {
          if (!t.Result.IsSuccess)
            return new Base.Result<SignResponse>(t.Result);

          var response = new SignResponse();
          if (t.Result.Value.GetOptString("status") == "notFound") {
            if (Utils.IsDevEnvironment) {
              // In dev mode the signing server has no signatures for
              // locally-built content, so continue with empty signatures.
              Base.Log.WriteWarning("[raat-sign] signing server returned notFound (dev mode, continuing unsigned)");
              return new Base.Result<SignResponse>(new SignResponse());
            }
            Base.Log.WriteWarning("[raat-sign] signing server returned notFound for content hashes");
            return new Base.Result<SignResponse>(new Result(Status.NotFound));
          }

          // Each key of contentHashes is the hash itself, e.g.
          // {"h1":{"keypairName":"k","signature":"s"}} becomes Signatures["h1"] with KeypairName
          // "k".
          foreach (var f in t.Result.Value.GetObject("contentHashes") as JDictionary)
            response.Signatures[(string)f.Key] = new KeyPairSignature {
              KeypairName = f.Value.GetString("keypairName"),
              Signature = f.Value.GetString("signature")
            };

          return new Base.Result<SignResponse>(response);
        });
    }

    internal class KeyPairSignature {
      public string KeypairName {
        get; set;
      }

      public string Signature {
        get; set;
      }
    }

    internal class SignResponse {
      /// <summary>
      /// Starts as an empty dictionary, so the dev-mode notFound path returns a response with no
      /// signatures rather than null.
      /// </summary>
      public Dictionary<string, KeyPairSignature> Signatures {
        get;
        set;
      } = [];
    }
  }
}
