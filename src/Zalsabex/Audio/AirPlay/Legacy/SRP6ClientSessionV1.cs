/*
 * Runs the client half of an SRP-6 style password exchange over SHA-1, all inside the constructor.
 * It picks a random private exponent a, publishes A = g^a mod N, and combines A with the server's
 * public value B, the salt, the identity and the password to reach the shared secret S. From S it
 * derives a 40-byte session key and a client proof, both exposed as fields once construction ends.
 * A single Sha1Digest is reused for several hashes, so each reset and update must stay in order,
 * while static helpers concatenate, left-pad and draw random numbers.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Math;

using System.Linq;

namespace Zalsabex.Audio.AirPlay.Legacy
{
    class SRP6ClientSessionV1
    {
        BigInteger _N =
        new BigInteger(
            "AC6BDB41324A9A9BF166DE5E1389582FAF72B6651987EE07FC3192"+
            "943DB56050A37329CBB4A099ED8193E0757767A13DD52312AB4B03"+
            "310DCD7F48A9DA04FD50E8083969EDB767B0CF6095179A163AB366"+
            "1A05FBD5FAAAE82918A9962F0B93B855F97993EC975EEAA80D740A"+
            "DBF4FF747359D041D5C33EA71D281E446B14773BCA97B43A23FB80"+
            "1676BD207A436C6481F1D2B9078717461A5B9D32E688F877485445"+
            "23B524B0D57D5EA77A2775D2ECFA032CFBDBF52FB37861602790"+
            "04E57AE6AF874E7303CE53299CCC041C7BC308D82A5698F3A8D0C"+
            "38271AE35F8E9DBFBB694B5C803D89F7AE435DE236D525F54759"+
            "B65E372FCD68EF20FA7111F9E4AFF73",
            16
            );

        BigInteger _g = BigInteger.Two;
        /// <summary>
        /// Set in the constructor to SHA-1 of N and g, each left-padded to N's byte length, then
        /// read as an unsigned integer.
        /// </summary>
        BigInteger _k; // k = H(N, g)

        byte[] _client_random = new byte[16];

        RandomNumberGenerator rng = RandomNumberGenerator.Create();

        /// <summary>
        /// Shared by every incremental hash in the constructor, so a hash started without a reset
        /// would absorb leftover input.
        /// </summary>
        Sha1Digest sha1 = new Sha1Digest();

        public SRP6ClientSessionV1(
            byte[] client_id, byte[] password,
            byte[] server_bytes, byte[] salt)
        {
            // We need to compute K = H(S)
            // for this we need to derive x as x = H(s, H(I | ":" | P))
            // then compute S = (B - kg^x) ^ (a + ux)

            _k = new BigInteger(1, HashPaddedPair(_N, _g, _N));

            // Sets the minimum size of the private exponent; a 2048-bit modulus gives min(256,
            // 1024) = 256, so a is at least 2^255.
            int width = Math.Min(256, _N.BitLength / 2);
            var one = BigInteger.One.ShiftLeft(width - 1);

            var max = _N.Subtract(BigInteger.One);
            // Private exponent a, drawn uniformly from [2^(width-1), N-1] and needed again when
            // forming the exponent for S.
            var _random = CreateRandomInRange(one, max, rng);
            
            // A = g^a % N
            var A = _g.ModPow(_random, _N).ToByteArrayUnsigned();
            ClientPK = A;

            // u = H(A, B) 
            sha1.Reset();
            // A and B are hashed as unpadded unsigned bytes, so u depends on their exact lengths.
            sha1.BlockUpdate(A,0,A.Length);
            sha1.BlockUpdate(server_bytes,0,server_bytes.Length);
            var u_bytes = new byte[sha1.GetDigestSize()];
            sha1.DoFinal(u_bytes,0);
            sha1.Reset();
            var _u = new BigInteger(1, u_bytes);

            // this is B
            var B_mod = new BigInteger(1, server_bytes);

            // x = H(s | H(I | ":" | P))
            sha1.BlockUpdate(client_id,0,client_id.Length);
            // Inner hash H(I | ":" | P) is taken over the raw identity and password bytes.
            sha1.Update((byte)':');
            sha1.BlockUpdate(password, 0, password.Length);
            var id_pass_bytes = new byte[sha1.GetDigestSize()];
            sha1.DoFinal(id_pass_bytes, 0);
            sha1.Reset();
            sha1.BlockUpdate(salt,0,salt.Length);
            sha1.BlockUpdate(id_pass_bytes, 0, id_pass_bytes.Length);
            // Safe to overwrite the buffer here because BlockUpdate already consumed its previous
            // contents.
            sha1.DoFinal(id_pass_bytes, 0); // inplace operation on byte buffer
            var _x = new BigInteger(1, id_pass_bytes);

            // S = (B - k g^x) ^ (a + ux)
            var kgx = _g.ModPow(_x, _N).Multiply(_k);
            // B - k*g^x can be negative, and Mod brings the base back into [0, N-1] before
            // exponentiation.
            var l = B_mod.Subtract(kgx).Mod(_N);
            // Exponent a + u*x is not reduced; ModPow handles the full-size value.
            var r = _x.Multiply(_u).Add(_random);
            var S = l.ModPow(r, _N).ToByteArrayUnsigned();

            // then compute the key K

            // append a 4-byte counter to S for each half of the key
            sha1.BlockUpdate(S,0,S.Length);
            // Counter 0 gives the first 20 bytes of the key, and counter 1 below gives the next
            // 20.
            sha1.BlockUpdate(new byte[]{0,0,0,0},0,4);
            var K1 = new byte[sha1.GetDigestSize()];
            sha1.DoFinal(K1, 0);
            sha1.Reset();

            sha1.BlockUpdate(S,0,S.Length);
            sha1.BlockUpdate(new byte[]{0,0,0,1},0,4);
            var K2 = new byte[sha1.GetDigestSize()];
            sha1.DoFinal(K2, 0);
            sha1.Reset();

            
            // Joins K1 and K2 into the 40-byte SessionKey that the proof below also hashes.
            using(MemoryStream stream = new MemoryStream())
            {
                stream.Write(K1, 0, K1.Length);
                stream.Write(K2, 0, K2.Length);
                SessionKey = stream.ToArray();
            }

            // compute the client proof
            var N_hash = SHA1.HashData(_N.ToByteArrayUnsigned());
            var g_hash = SHA1.HashData(_g.ToByteArrayUnsigned());
            var knghashes = new byte[N_hash.Length];
            for(int i = 0; i < N_hash.Length; i++)
            {
                knghashes[i] = (byte)(N_hash[i] ^ g_hash[i]);
            }
            var client_id_hash = SHA1.HashData(client_id);
            
            // Proof M = H(H(N) xor H(g) | H(I) | s | A | B | K), which must match this order
            // exactly.
            ClientProof = SHA1.HashData(
                byte_array_cat(new byte[][]{ knghashes,client_id_hash,salt,ClientPK,server_bytes,SessionKey })
            );
        }

        public byte[] SessionKey;

        public readonly byte[] ClientPK;

        public readonly byte[] ClientProof;

        static byte[] byte_array_cat(byte[] first, byte[] second)
        {
            byte[] ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }

        /// <summary>
        /// Copies the arrays end to end in argument order; the result length is the sum of their
        /// lengths.
        /// </summary>
        static byte[] byte_array_cat(params byte[][] args)
        {
            byte[] ret = new byte[args.Sum(x => x.Length)];
            int offset = 0;
            foreach(var a in args)
            {
                Buffer.BlockCopy(a, 0, ret, offset, a.Length);
                offset += a.Length;
            }
            return ret;
        }

        static byte[] HashPaddedPair(BigInteger n1, BigInteger n2, BigInteger N)
        {
            // Rounds bits up to whole bytes; 2048 bits gives 256 bytes, 2047 also gives 256.
            int length = (N.BitLength + 7) / 8;

            return SHA1.HashData(
                byte_array_cat(GetPadded(n1, length), GetPadded(n2, length))
            );
        }

        static byte[] GetPadded(BigInteger n, int length)
        {
            byte[] bs = n.ToByteArrayUnsigned();
            // Only shorter values get leading zeros; a longer value is returned unchanged.
            if (bs.Length < length)
            {
                byte[] tmp = new byte[length];
                Buffer.BlockCopy(bs, 0, tmp, length - bs.Length, bs.Length);
                return tmp;
            }
            return bs;
        }
        
        public static string ByteArrayToHex(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}:", b);
            return hex.ToString();
        }

        static BigInteger CreateRandomInRange(BigInteger min, BigInteger max, RandomNumberGenerator rng)
        {
            // When min is large relative to max, the code samples from [0, max-min] and shifts the
            // result, so few draws get rejected.
            if (min.BitLength > max.BitLength / 2)
            {
                return CreateRandomInRange(
                    BigInteger.Zero, max.Subtract(min), rng).Add(min);
            }

            int byteLength = (max.BitLength + 7) / 8;
            byte[] buf = new byte[byteLength];

            BigInteger o;
            do
            {
                // Rejection sampling draws max's byte length and retries until the value falls in
                // [min, max].
                rng.GetBytes(buf);
                o = new BigInteger(1, buf);
            }
            while (o.CompareTo(min) < 0 || o.CompareTo(max) > 0);

            return o;
        }
    }
}
