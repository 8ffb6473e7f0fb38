/*
 * Computes the client values of an SRP-6 style exchange with SHA-1, the _N group and generator 2,
 * all inside the constructor. It follows the same steps as SRP6ClientSession's CreateAirplay1 with
 * two differences. It hashes u from ClientPK and the server key without padding, and it reduces B
 * − k·g^x modulo N before exponentiation. u, x and the two session-key halves go through one
 * reused BouncyCastle SHA-1 digest, while k, the H(N) xor H(g) term and the proof use the platform
 * SHA1. Results are left in ClientPK, SessionKey and ClientProof.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Math;

using NaClSHA1 = Org.BouncyCastle.Crypto.Digests.Sha1Digest;

namespace Zalsabex.Audio.AirPlay
{
    class SRP6ClientSessionV1
    {
        /// <summary>
        /// client_id and password feed x, server_bytes is the server public key B and salt is mixed
        /// into x and the proof; the instance is usable once the constructor returns.
        /// </summary>
        public SRP6ClientSessionV1(byte[] client_id, byte[] password, byte[] server_bytes, byte[] salt)
        {

            // Generate _k
            _k = new BigInteger(1, HashPaddedPair(_N, _g, _N));

            // The private exponent's lower bound has min(256, half of N's bit length) bits, as in
            // SRP6ClientSession.
            var minbits = Math.Min(256, _N.BitLength / 2);

            var minS = BigInteger.One.ShiftLeft(minbits - 1);
            var maxS = _N.Subtract(BigInteger.One);
            // create random private key (a)
            var privKey = CreateRandomInRange(minS, maxS, rng);
            var pubkey = _g.ModPow(privKey, _N);
            // ClientPK is g^a mod N as unsigned big-endian bytes, with no padding to N's length.
            ClientPK = pubkey.ToByteArrayUnsigned();


            var server_pk_big = new BigInteger(1, server_bytes);
            //// hash our u value

            sha1.Reset();;
            // u hashes the raw ClientPK and server bytes one after the other; a key with leading
            // zero bytes stays shorter than N here.
            sha1.BlockUpdate(ClientPK, 0, ClientPK.Length);
            sha1.BlockUpdate(server_bytes, 0, server_bytes.Length);
            var _u_bytes = new byte[sha1.GetDigestSize()];
            sha1.DoFinal(_u_bytes, 0);
            sha1.Reset();

            var u = new BigInteger(1, _u_bytes);

            /// generate the x value

            // hash our client-id password salt
            // again
            sha1.Reset();;
            // The password hash covers client_id, a ':' byte and the password, in that order.
            sha1.BlockUpdate(client_id, 0, client_id.Length);
            sha1.Update((byte)':');
            sha1.BlockUpdate(password, 0, password.Length);

            var password_hash = new byte[sha1.GetDigestSize()];
            sha1.DoFinal(password_hash, 0);
            sha1.Reset();

            // The second pass hashes salt then the password hash and writes x over the same
            // 20-byte buffer it read from.
            sha1.BlockUpdate(salt, 0, salt.Length);
            sha1.BlockUpdate(password_hash, 0, password_hash.Length);
            sha1.DoFinal(password_hash, 0);

            // now we have x, store it in a bigint
            var _x_ = new BigInteger(1, password_hash);


            // k·g^x, not yet reduced.
            var shared = _g.ModPow(_x_, _N).Multiply(_k);
            // Taking Mod(_N) puts B − k·g^x into [0, N) before it is used as a base, even when
            // k·g^x exceeds B.
            var st = server_pk_big.Subtract(shared).Mod(_N);

            // The exponent is u·x + a, left unreduced.
            var u_ = u.Multiply(_x_).Add(privKey);
            // session key
            var srp_Session_key = st.ModPow(u_, _N);
            // The shared secret is converted to unsigned bytes with no padding before hashing.
            var srp_Session_key_bytes = srp_Session_key.ToByteArrayUnsigned();

            ///// generate session key

            sha1.BlockUpdate(srp_Session_key_bytes, 0, srp_Session_key_bytes.Length);
            // First half: SHA-1 of the secret followed by four zero bytes.
            sha1.BlockUpdate(new byte[] { 0, 0, 0, 0 }, 0, 4);

            var srpsha_a = new byte[sha1.GetDigestSize()];
            sha1.DoFinal(srpsha_a, 0);
            sha1.Reset();

            sha1.BlockUpdate(srp_Session_key_bytes, 0, srp_Session_key_bytes.Length);
            // Second half: the same secret followed by 00 00 00 01.
            sha1.BlockUpdate(new byte[] { 0, 0, 0, 1 }, 0, 4);

            var srpsha_b = new byte[sha1.GetDigestSize()];
            sha1.DoFinal(srpsha_b, 0);
            sha1.Reset();

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(srpsha_a, 0, srpsha_a.Length);
                stream.Write(srpsha_b, 0, srpsha_b.Length);
                // SessionKey is the two 20-byte digests joined, 40 bytes.
                SessionKey = stream.ToArray();
            }


            ///// generate Doh, Dag, Duser

            var N_sha = SHA1.HashData(_N.ToByteArrayUnsigned());
            var g_sha = SHA1.HashData(_g.ToByteArrayUnsigned());

            // this is basically an xor loop between the two
            var n_xor_g = new byte[N_sha.Length];
            // Both digests are 20 bytes, so the XOR runs over the full length of each.
            for (int i = 0; i < N_sha.Length; i++)
            {
                n_xor_g[i] = (byte)(N_sha[i] ^ g_sha[i]);
            }

            // H(client_id) is the user term of the proof.
            var u_sha = SHA1.HashData(client_id);

            // Proof input order is H(N) xor H(g), H(client_id), salt, ClientPK, server bytes,
            // SessionKey.
            ClientProof = SHA1.HashData(byte_array_cat(n_xor_g, u_sha, salt, ClientPK, server_bytes, SessionKey));
        }

        /// <summary>
        /// Joins exactly two arrays; used for the padded pair behind k.
        /// </summary>
        private static byte[] byte_array_cat(byte[] first, byte[] second)
        {
            var ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }

        /// <summary>
        /// Copies each array in turn at the running offset; the total length is the sum of the
        /// input lengths.
        /// </summary>
        private static byte[] byte_array_cat(params byte[][] args)
        {
            var ret = new byte[args.Sum(x => x.Length)];
            var offset = 0;
            foreach (var arr in args)
            {
                Buffer.BlockCopy(arr, 0, ret, offset, arr.Length);
                offset += arr.Length;
            }
            return ret;
        }


        /// <summary>
        /// Pads both values to N's byte length before hashing, so g = 2 contributes leading zero
        /// bytes ending in 0x02.
        /// </summary>
        private static byte[] HashPaddedPair(BigInteger n1, BigInteger n2, BigInteger N)
        {
            var length = (N.BitLength + 7) / 8;
            var n1_bytes = GetPadded(n1, length);
            var n2_bytes = GetPadded(n2, length);

            return SHA1.HashData(byte_array_cat(n1_bytes, n2_bytes));
        }

        private static byte[] GetPadded(BigInteger n, int length)
        {
            // Left-pads with zeros only when shorter than length; longer values come back
            // unchanged.
            var bs = n.ToByteArrayUnsigned();
            if (bs.Length < length)
            {
                var tmp = new byte[length];
                Buffer.BlockCopy(bs, 0, tmp, length - bs.Length, bs.Length);
                return tmp;
            }

            return bs;
        }

        /// <summary>
        /// Draws random bytes as wide as max and retries until the value is within [min, max]. A
        /// large min is handled by drawing from [0, max − min] and adding min.
        /// </summary>
        private static BigInteger CreateRandomInRange(BigInteger min, BigInteger max, RandomNumberGenerator rng)
        {
            if (min.BitLength > max.BitLength / 2)
                return CreateRandomInRange(BigInteger.Zero, max.Subtract(min), rng).Add(min);

            var length = (max.BitLength + 7) / 8;
            var buf = new byte[length];
            BigInteger random;
            do
            {
                rng.GetBytes(buf);
                random = new BigInteger(1, buf);
            }
            while (random.CompareTo(min) < 0 || random.CompareTo(max) > 0);
            return random;
        }

        /// <summary>
        /// Computed first in the constructor because k·g^x needs it.
        /// </summary>
        private BigInteger _k;
        public byte[] SessionKey;
        /// <summary>
        /// ClientPK and ClientProof are readonly and set only by the constructor; SessionKey stays
        /// writable.
        /// </summary>
        public readonly byte[] ClientPK;
        public readonly byte[] ClientProof;

        /// <summary>
        /// Used once, for the private exponent.
        /// </summary>
        RandomNumberGenerator rng = RandomNumberGenerator.Create();

        // N is the group's large safe prime
        BigInteger _N = new BigInteger("AC6BDB41324A9A9BF166DE5E1389582FAF72B6651987EE07FC3192943DB56050A37329CBB4A099ED8193E0757767A13DD52312AB4B03310DCD7F48A9DA04FD50E8083969EDB767B0CF6095179A163AB3661A05FBD5FAAAE82918A9962F0B93B855F97993EC975EEAA80D740ADBF4FF747359D041D5C33EA71D281E446B14773BCA97B43A23FB801676BD207A436C6481F1D2B9078717461A5B9D32E688F87748544523B524B0D57D5EA77A2775D2ECFA032CFBDBF52FB3786160279004E57AE6AF874E7303CE53299CCC041C7BC308D82A5698F3A8D0C38271AE35F8E9DBFBB694B5C803D89F7AE435DE236D525F54759B65E372FCD68EF20FA7111F9E4AFF73", 16);

        // g is 2
        BigInteger _g = BigInteger.Two;

        /// <summary>
        /// One digest instance shared by every SHA-1 step in the constructor, so those steps must
        /// run one after another.
        /// </summary>
        NaClSHA1 sha1 = new NaClSHA1();
    }
}
