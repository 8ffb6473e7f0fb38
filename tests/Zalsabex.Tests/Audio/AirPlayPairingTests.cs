/*
 * Checks SRP6ClientSession's two pairing modes against a receiver built on BouncyCastle's SRP-6a
 * server, with a verifier made from the same user name and code. The receiver's salt and public
 * value B create the client session. The client's public value A is then fed back into the server
 * to get the shared secret S, and the session key is derived from S in each mode's way. The key
 * and proofs the client computed must equal the ones rebuilt on the server side.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement.Srp;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Xunit;
using Zalsabex.Audio.AirPlay;

namespace Zalsabex.Tests.Audio
{
    // The pairing's SRP exchange: the receiver's side is BouncyCastle's SRP-6a server holding a
    // verifier for the same user and code, as a receiver does.
    public class AirPlayPairingTests
    {
        /// <summary>
        /// Holds one server-side SRP state. Its salt is random per instance and B is computed in
        /// the constructor, so each Receiver serves a single exchange.
        /// </summary>
        sealed class Receiver
        {
            readonly Srp6GroupParameters _group;
            /// <summary>
            /// This is a factory rather than a single digest, because the generator, the server and
            /// every Hash call each need a digest with its own state.
            /// </summary>
            readonly Func<IDigest> _digest;
            readonly Srp6Server _server = new Srp6Server();
            public readonly byte[] Salt = RandomNumberGenerator.GetBytes(16);
            public readonly byte[] B;
            readonly byte[] _user;

            public Receiver(Srp6GroupParameters group, Func<IDigest> digest, byte[] user, byte[] code)
            {
                _group = group;
                _digest = digest;
                _user = user;
                var gen = new Srp6VerifierGenerator();
                gen.Init(group, digest());
                var v = gen.GenerateVerifier(Salt, user, code);
                _server.Init(group, v, digest(), new SecureRandom());
                B = _server.GenerateServerCredentials().ToByteArrayUnsigned();
            }

            /// <summary>
            /// A is read as an unsigned big-endian number (sign 1), and the secret comes back
            /// without leading zero bytes.
            /// </summary>
            public byte[] Premaster(byte[] clientPK) => _server.CalculateSecret(new BigInteger(1, clientPK)).ToByteArrayUnsigned();

            public byte[] Hash(params byte[][] parts)
            {
                var d = _digest();
                foreach (var p in parts) d.BlockUpdate(p, 0, p.Length);
                var o = new byte[d.GetDigestSize()];
                d.DoFinal(o, 0);
                return o;
            }

            // RFC 2945's client proof, as the receiver checks it:
            // H(H(N) xor H(g), H(I), s, A, B, K).
            public byte[] ExpectedClientProof(byte[] clientPK, byte[] K)
            {
                var hn = Hash(_group.N.ToByteArrayUnsigned());
                var hg = Hash(_group.G.ToByteArrayUnsigned());
                // This is H(N) xor H(g), byte by byte; both hashes have the digest's size, so Zip
                // pairs every byte.
                var x = hn.Zip(hg, (a, b) => (byte)(a ^ b)).ToArray();
                return Hash(x, Hash(_user), Salt, clientPK, B, K);
            }
        }

        static byte[] Cat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        [Fact]
        public void Airplay1_PinExchange_AgreesWithReceiverOnKeyAndProof()
        {
            var user = Encoding.ASCII.GetBytes("366B4165DD64AD3A");
            var pin = Encoding.ASCII.GetBytes("3939");
            var receiver = new Receiver(Srp6StandardGroups.rfc5054_2048, () => new Sha1Digest(), user, pin);

            var client = SRP6ClientSession.CreateAirplay1(user, pin, receiver.B, receiver.Salt);

            var S = receiver.Premaster(client.ClientPK);
            // In this mode K is two SHA-1 hashes of S, one with four zero bytes appended and one
            // with 0,0,0,1 appended, joined into 40 bytes.
            var K = Cat(SHA1.HashData(Cat(S, new byte[] { 0, 0, 0, 0 })), SHA1.HashData(Cat(S, new byte[] { 0, 0, 0, 1 })));
            Assert.Equal(K, client.SessionKey);
            Assert.Equal(receiver.ExpectedClientProof(client.ClientPK, K), client.ClientProof);
        }

        [Fact]
        public void Airplay2_PairSetup_AgreesWithReceiverAndExpectsItsProof()
        {
            var user = Encoding.ASCII.GetBytes("Pair-Setup");
            var code = Encoding.ASCII.GetBytes("3939");
            var receiver = new Receiver(Srp6StandardGroups.rfc5054_3072, () => new Sha512Digest(), user, code);

            var client = SRP6ClientSession.CreateAirplay2(user, code, receiver.B, receiver.Salt);

            // In this mode K is a single SHA-512 hash of S, 64 bytes long.
            var K = SHA512.HashData(receiver.Premaster(client.ClientPK));
            Assert.Equal(K, client.SessionKey);
            var m1 = receiver.ExpectedClientProof(client.ClientPK, K);
            Assert.Equal(m1, client.ClientProof);
            // The receiver answers with H(A, M1, K); the client compares it with ServerProof.
            Assert.Equal(SHA512.HashData(Cat(client.ClientPK, m1, K)), client.ServerProof);
        }
    }
}
