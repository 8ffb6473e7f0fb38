using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Logging;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// The answer to AirPlay's OPTIONS exchange: the requests that carry the
    /// challenge, the receiver's reply, and judging whether it streams.
    /// </summary>
    internal static class OptionsReply
    {
        /// <summary>The methods a receiver must advertise for streaming.</summary>
        private static readonly string[] StreamingMethods = { "RECORD", "ANNOUNCE", "FLUSH", "TEARDOWN", "SETUP" };

        /// <summary>The Apple-Challenge sent with OPTIONS.</summary>
        private const string AppleChallenge = "09KF45soMYmvj6dpsUGiIg";

        /// <summary>The OPTIONS request every connection starts with.</summary>
        public static RTSPRequest Prepare(RTSPRequest request, string authorization)
        {
            // An Authorization header is added only after the receiver has issued a password
            // challenge.
            if (authorization != null)
            {
                request.Headers["Authorization"] = authorization;
            }
            request.Headers["Apple-Challenge"] = AppleChallenge;
            return request;
        }

        /// <summary>The methods the receiver advertised, or null when it said none.</summary>
        public static IList<string> Methods(RTSPResponse reply)
            => reply.Headers.TryGetValue("Public", out var methods)
                ? methods.Split(new[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
                : null;

        /// <summary>Whether the receiver advertised what streaming rests on.</summary>
        public static bool SupportsStreaming(IList<string> methods)
            => methods != null && StreamingMethods.All(methods.Contains);

        /// <summary>Whether the receiver answered the challenge, asking for audio to be encrypted.</summary>
        public static bool AsksForEncryptedAudio(RTSPResponse reply) => reply.Headers.ContainsKey("Apple-Response");

        /// <summary>
        /// The answer to the receiver's AirPlay password challenge, or null
        /// when there is none to answer or one has been answered already.
        /// </summary>
        public static string DigestFor(RTSPResponse reply, string password, bool alreadyAnswered)
            => !alreadyAnswered && password != null && reply.Headers.TryGetValue("WWW-Authenticate", out var challenge)
                ? RaopAuth.BuildAuthorization(challenge, "iTunes", password, "OPTIONS", "*")
                : null;

        /// <summary>Judge the methods the receiver advertised, logging the outcome.</summary>
        public static Result Evaluate(Result<IList<string>> methods, Logger log)
        {
            if (methods.IsFailure)
            {
                log.WriteWarning("Failed to get OPTIONS: {0}", methods);
                // The failure is passed through unchanged, so the caller still sees why OPTIONS
                // failed.
                return methods;
            }

            var advertised = methods.Value == null ? "" : string.Join(", ", methods.Value);
            if (!SupportsStreaming(methods.Value))
            {
                log.WriteTrace("Got insufficient OPTIONS: {0}", advertised);
                return Status.NotSupported;
            }

            log.WriteTrace("Got good OPTIONS: {0}", advertised);
            return Status.Success;
        }
    }
}
