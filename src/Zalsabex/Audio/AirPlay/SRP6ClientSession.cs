/*
 * Computes the client side of an SRP-6 style exchange from the server's public key bytes and salt,
 * in two flavours picked by factory method. CreateAirplay1 works with SHA-1, the _N group and
 * generator 2, and builds a 40-byte session key from two hashes of the shared secret.
 * CreateAirplay2 works with SHA-512, an inline group and generator 5, hashes the shared secret
 * once and also derives ServerProof. Both draw a private exponent from the instance's random
 * generator and share the padding, concatenation and random-range helpers. Callers read ClientPK,
 * SessionKey, ClientProof and ServerProof afterwards; ServerProof stays null after CreateAirplay1.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Math;

namespace Zalsabex.Audio.AirPlay
{
    class SRP6ClientSession {
        /// <summary>
        /// The password argument is the secret that gets hashed together with client_id into x; a
        /// new instance is needed for each exchange since all results land in its fields.
        /// </summary>
        public static SRP6ClientSession CreateAirplay1(byte[] client_id, byte[] password, byte[] server_bytes, byte[] salt) {
            var s = new SRP6ClientSession();
            s.InitAirplay1(client_id, password, server_bytes, salt);
            return s;
        }

        void InitAirplay1(byte[] client_id,  byte[] pin_bytes,  byte[] server_bytes,  byte[] salt_bytes) {
            // The lower bound of the private exponent has minbits bits, capped at 256; a group
            // whose prime had 300 bits would give 150.
            var minbits = Math.Min(256, _N.BitLength / 2);
            // 2^(minbits-1)
            var minS = BigInteger.One.ShiftLeft(minbits - 1);
            // N-1
            var maxS = _N.Subtract(BigInteger.One);

            // The private exponent a lies in [2^(minbits-1), N-1], and ClientPK is g^a mod N as
            // unsigned big-endian bytes.
            var a = CreateRandomInRange(minS, maxS, rng);
            var client_pk_big = _g.ModPow(a, _N);
            ClientPK = client_pk_big.ToByteArrayUnsigned();

            // k hashes N and g each left-padded to N's byte length, so generator 2 enters the hash
            // as zero bytes ending in 0x02.
            _k = new BigInteger(1, SHA1PaddedPair(_N, _g, _N));

            // 3. Calculate _u_
            var server_pk_big = new BigInteger(1, server_bytes);
            // u hashes ClientPK and the server key both padded to N's byte length, so a key with
            // leading zero bytes still hashes at full width.
            var _u_bytes = SHA1PaddedPair(client_pk_big, server_pk_big, _N);
            var _u_ = new BigInteger(1, _u_bytes);

            // 4. Calculate _x_
            byte[] _x_bytes;
            BigInteger _x_;

            byte[] passwordHash;
            using (MemoryStream pass = new MemoryStream())
            {
                pass.Write(client_id);
                pass.WriteByte((byte)':');
                pass.Write(pin_bytes);
                // Inner hash over client_id, a ':' byte and the pin bytes, in that order.
                passwordHash = SHA1.HashData(pass.ToArray());

            }

            using (MemoryStream inner = new MemoryStream())
            {
                inner.Write(salt_bytes);
                inner.Write(passwordHash);
                // x is the hash of salt followed by the inner hash, read as a non-negative
                // integer.
                _x_bytes = SHA1.HashData(inner.ToArray());
                _x_ = new BigInteger(1, _x_bytes);
            }

            // v here is k·g^x; it is not reduced modulo N before the subtraction below.
            var v = _g.ModPow(_x_, _N).Multiply(_k);

            // Calculate u
            var u = server_pk_big.Subtract(v);

            // Calculate session key
            var u_ = _u_.Multiply(_x_).Add(a);
            // The shared secret is (B − k·g^x)^(u·x + a) mod N, taken as unsigned bytes with no
            // padding.
            var session_key_bytes = u.ModPow(u_, _N).ToByteArrayUnsigned();

            // 5. Calculate client session key
            var sha = SHA1.HashData(session_key_bytes.Concat(new byte[] { 0x00, 0x00, 0x00, 0x00 }).ToArray());
            // SessionKey is SHA1(S‖00000000) followed by SHA1(S‖00000001), giving 40 bytes.
            var shb = SHA1.HashData(session_key_bytes.Concat(new byte[] { 0x00, 0x00, 0x00, 0x01 }).ToArray());

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(sha, 0, sha.Length);
                stream.Write(shb, 0, shb.Length);
                SessionKey = stream.ToArray();
            }

            // Generate M[2]
            byte[] hashedN = SHA1.HashData(_N.ToByteArrayUnsigned());
            byte[] hashedg = SHA1.HashData(_g.ToByteArrayUnsigned());

            // Both hashes have the same digest length, so the byte-wise XOR covers all of H(N) and
            // H(g).
            var hashXor = new byte[hashedN.Length];
            for (int i = 0; i < hashedN.Length; i++)
            {
                hashXor[i] = (byte)(hashedN[i] ^ hashedg[i]);
            }
            // ClientProof hashes, in order, H(N) xor H(g), H(client_id), salt, ClientPK, the
            // server key bytes and SessionKey; changing the order changes the proof.
            var hashedU = SHA1.HashData(client_id);

            // Generate M[2]
            ClientProof = SHA1.HashData(byte_array_cat(hashXor, hashedU, salt_bytes, ClientPK, server_bytes, SessionKey));

        }

        /// <summary>
        /// Same inputs as CreateAirplay1, but every hash is SHA-512 and the group is the one built
        /// inside InitAirplay2.
        /// </summary>
        public static SRP6ClientSession CreateAirplay2(byte[] client_id, byte[] password, byte[] server_bytes, byte[] salt) {
            var s = new SRP6ClientSession();
            s.InitAirplay2(client_id, password, server_bytes, salt);
            return s;
        }

        void InitAirplay2(byte[] client_id,  byte[] pin_bytes,  byte[] server_bytes,  byte[] salt_bytes) {
            // This group is used only by this flavour; _N and _g are left untouched.
            var N = new BigInteger("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A93AD2CAFFFFFFFFFFFFFFFF", 16);

            var g = new BigInteger(1, new byte[] { 0x05 });
            // The private exponent has exactly 256 bits, unlike CreateAirplay1's range up to N-1.
            var a = CreateRandomWithBitLength(256, rng);
            var client_pk_big = g.ModPow(a, N);
            ClientPK = client_pk_big.ToByteArrayUnsigned();

            // Same padded-pair construction as in InitAirplay1, padded to this N's byte length and
            // hashed with SHA-512.
            _k = new BigInteger(1, SHA512PaddedPair(N, g, N));

            // 3. Calculate _u_
            var server_pk_big = new BigInteger(1, server_bytes);
            var _u_bytes = SHA512PaddedPair(client_pk_big, server_pk_big, N);
            var _u_ = new BigInteger(1, _u_bytes);

            // 4. Calculate _x_
            byte[] _x_bytes;
            BigInteger _x_;

            byte[] passwordHash;
            using (MemoryStream pass = new MemoryStream())
            {
                pass.Write(client_id);
                pass.WriteByte((byte)':');
                pass.Write(pin_bytes);
                // The inner hash has the same client_id ':' pin layout as in InitAirplay1, but
                // hashed with SHA-512.
                passwordHash = SHA512.HashData(pass.ToArray());

            }


            using (MemoryStream inner = new MemoryStream())
            {
                inner.Write(salt_bytes);
                inner.Write(passwordHash);
                _x_bytes = SHA512.HashData(inner.ToArray());
                _x_ = new BigInteger(1, _x_bytes);
            }

            var v = g.ModPow(_x_, N).Multiply(_k);

            // Calculate u
            var u = server_pk_big.Subtract(v);

            // Calculate session key
            var u_ = _u_.Multiply(_x_).Add(a);
            // Same shared-secret formula as in InitAirplay1, computed in this flavour's group.
            var session_key_bytes = u.ModPow(u_, N).ToByteArrayUnsigned();

            // A single SHA-512 of the shared secret gives a 64-byte session key.
            SessionKey = SHA512.HashData(session_key_bytes);

            // Generate M[2]
            byte[] hashedN = SHA512.HashData(N.ToByteArrayUnsigned());
            byte[] hashedg = SHA512.HashData(g.ToByteArrayUnsigned());

            var hashXor = new byte[hashedN.Length];
            for (int i = 0; i < hashedN.Length; i++)
            {
                hashXor[i] = (byte)(hashedN[i] ^ hashedg[i]);
            }
            var hashedU = SHA512.HashData(client_id);
            // Generate M[2]
            var M2 = SHA512.HashData(byte_array_cat(hashXor, hashedU, salt_bytes, ClientPK, server_bytes, SessionKey));
            ClientProof = M2;
            // ServerProof hashes ClientPK, the client proof and SessionKey in that order, the
            // server-side counterpart of ClientProof.
            ServerProof = SHA512.HashData(byte_array_cat(ClientPK, M2, SessionKey));
        }

        /// <summary>
        /// Chosen for exactly two arrays; three or more fall to the params overload.
        /// </summary>
        private static byte[] byte_array_cat(byte[] first, byte[] second)
        {
            var ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }

        private static byte[] byte_array_cat(params byte[][] args)
        {
            // The result length is the sum of all inputs, and each array is copied right after the
            // previous one.
            var ret = new byte[args.Sum(x => x.Length)];
            var offset = 0;
            foreach (var arr in args)
            {
                Buffer.BlockCopy(arr, 0, ret, offset, arr.Length);
                offset += arr.Length;
            }
            return ret;
        }

        private static byte[] SHA1PaddedPair(BigInteger n1, BigInteger n2, BigInteger N)
        {
            // Byte length of N rounded up: a 1025-bit N gives 129 bytes.
            var length = (N.BitLength + 7) / 8;
            var n1_bytes = GetPadded(n1, length);
            var n2_bytes = GetPadded(n2, length);

            return SHA1.HashData(byte_array_cat(n1_bytes, n2_bytes));
        }

        private static byte[] SHA512PaddedPair(BigInteger n1, BigInteger n2, BigInteger N)
        {
            var length = (N.BitLength + 7) / 8;
            var n1_bytes = GetPadded(n1, length);
            var n2_bytes = GetPadded(n2, length);

            return SHA512.HashData(byte_array_cat(n1_bytes, n2_bytes));
        }

        private static byte[] GetPadded(BigInteger n, int length)
        {
            // Shorter values get zero bytes on the left: 0x02 at length 4 becomes 00 00 00 02.
            // Values already at or above length come back unchanged.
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
        /// min is 2^(bitlen-1) and max is min − 1, so the result lies in [2^(bitlen-1), 2^bitlen −
        /// 1] and has exactly bitlen bits; bitlen 3 gives 4 to 7.
        /// </summary>
        private static BigInteger CreateRandomWithBitLength(int bitlen, RandomNumberGenerator rng)
        {
            var min = BigInteger.Two.Pow(bitlen - 1);
            var max = min.Subtract(BigInteger.One);

            return CreateRandomInRange(BigInteger.Zero, max, rng).Add(min);
        }

        /// <summary>
        /// Rejection sampling: random bytes as wide as max are drawn until the value falls in [min,
        /// max]. A min too large for that to succeed often is shifted to a [0, max−min] draw first.
        /// </summary>
        private static BigInteger CreateRandomInRange(BigInteger min, BigInteger max, RandomNumberGenerator rng)
        {
            // With min = 1 << 199 and max of 300 bits, 200 > 150, so the draw becomes [0, max −
            // min] plus min.
            if (min.BitLength > max.BitLength / 2)
                return CreateRandomInRange(BigInteger.Zero, max.Subtract(min), rng).Add(min);

            // For max = 5 this draws one byte, 0 to 255, and retries until the value is at most 5.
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
        /// Set from the group's padded hash in each Init method before u and x are derived.
        /// </summary>
        private BigInteger _k;
        public byte[] SessionKey;
        public byte[] ClientPK;
        public byte[] ClientProof;
        /// <summary>
        /// Only assigned by InitAirplay2.
        /// </summary>
        public byte[] ServerProof;

        /// <summary>
        /// Each instance owns its own generator and uses it once for the private exponent.
        /// </summary>
        RandomNumberGenerator rng = RandomNumberGenerator.Create();

        // N is the group's large safe prime
        BigInteger _N = new BigInteger("AC6BDB41324A9A9BF166DE5E1389582FAF72B6651987EE07FC3192943DB56050A37329CBB4A099ED8193E0757767A13DD52312AB4B03310DCD7F48A9DA04FD50E8083969EDB767B0CF6095179A163AB3661A05FBD5FAAAE82918A9962F0B93B855F97993EC975EEAA80D740ADBF4FF747359D041D5C33EA71D281E446B14773BCA97B43A23FB801676BD207A436C6481F1D2B9078717461A5B9D32E688F87748544523B524B0D57D5EA77A2775D2ECFA032CFBDBF52FB3786160279004E57AE6AF874E7303CE53299CCC041C7BC308D82A5698F3A8D0C38271AE35F8E9DBFBB694B5C803D89F7AE435DE236D525F54759B65E372FCD68EF20FA7111F9E4AFF73", 16);

        // g is 2
        BigInteger _g = BigInteger.Two;
    }
}
