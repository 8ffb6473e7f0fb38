/*
 * Runs the client side of an SRP-style password exchange in two variants, each filling ClientPK,
 * SessionKey and ClientProof in one pass from the client id, a PIN, the server's public value B
 * and the salt. CreateAirplay1 uses the field modulus _N with generator 2 and SHA-1;
 * CreateAirplay2 uses a local 3072-bit prime with generator 5 and SHA-512. Both pick a random
 * secret a, publish A = g^a mod N, derive k and u from zero-padded hashes, compute the shared S,
 * hash it into the session key, and build the proof from the group, id, salt, A, B and that key.
 * The padding, hashing and random helpers below serve both paths.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.IO;

using Org.BouncyCastle.Math;


namespace Zalsabex.Audio.AirPlay.Legacy
{
    /* This is a variation of SRP6a/RFC5054 to the extent to which AppleTV needs it */
    class SRP6ClientSession
    {
        /// <summary>
        /// One generator per session, used for every random exponent.
        /// </summary>
        RandomNumberGenerator rng = RandomNumberGenerator.Create();
        
        /// <summary>
        /// Modulus for the AirPlay 1 path only; InitAirplay2 uses its own local prime.
        /// </summary>
        BigInteger _N = new BigInteger("AC6BDB41324A9A9BF166DE5E1389582FAF72B6651987EE07FC3192943DB56050A37329CBB4A099ED8193E0757767A13DD52312AB4B03310DCD7F48A9DA04FD50E8083969EDB767B0CF6095179A163AB3661A05FBD5FAAAE82918A9962F0B93B855F97993EC975EEAA80D740ADBF4FF747359D041D5C33EA71D281E446B14773BCA97B43A23FB801676BD207A436C6481F1D2B9078717461A5B9D32E688F87748544523B524B0D57D5EA77A2775D2ECFA032CFBDBF52FB3786160279004E57AE6AF874E7303CE53299CCC041C7BC308D82A5698F3A8D0C38271AE35F8E9DBFBB694B5C803D89F7AE435DE236D525F54759B65E372FCD68EF20FA7111F9E4AFF73", 16);
        BigInteger _g = BigInteger.Two;
        
        /// <summary>
        /// Multiplier k, set by whichever Init runs as the hash of N and g, each padded to N's byte
        /// length.
        /// </summary>
        BigInteger _k;

        byte[] _client_random = new byte[16];

        /// <summary>
        /// 40 bytes after InitAirplay1 (two SHA-1 digests) and 64 bytes after InitAirplay2 (one
        /// SHA-512 digest); null until an Init method runs.
        /// </summary>
        public byte[] SessionKey;
        
        /// <summary>
        /// A as unsigned big-endian bytes with no padding, so it can be shorter than the modulus;
        /// the proof hashes it in that form.
        /// </summary>
        public byte[] ClientPK;
        public byte[] ClientProof;

        /// <summary>
        /// The password argument is used as the PIN bytes.
        /// </summary>
        public static SRP6ClientSession CreateAirplay1(byte[] client_id, byte[] password, byte[] server_bytes, byte[] salt)
        {
            SRP6ClientSession s = new SRP6ClientSession();
            s.InitAirplay1(client_id, password, server_bytes, salt);
            return s;
        }
        
        private void InitAirplay1(byte[] client_id, byte[] pin_bytes, byte[] server_bytes, byte[] salt_bytes)
        {
            // p_bit_length is at most 256 and at most half of N's bit length; a is drawn between
            // 2^(p_bit_length-1) and N - 1, so it has at least p_bit_length bits.
            var p_bit_length = Math.Min(256, _N.BitLength / 2);
            var min = BigInteger.One.ShiftLeft(p_bit_length - 1);
            var max = _N.Subtract(BigInteger.One);

            var a = CreateRandomInRange(min, max, rng);
            var c_public = _g.ModPow(a, _N);

            ClientPK = c_public.ToByteArrayUnsigned();

            // k = SHA1(pad(N) || pad(g)); g = 2 becomes N-length bytes ending in 02, so the hash
            // sees a full-width value.
            _k = new BigInteger(1, SHA1PaddedPair(_N, _g, _N));
            var B = new BigInteger(1, server_bytes);
            // u = SHA1(pad(A) || pad(B)), with both values padded to N's length, unlike ClientPK.
            var u = new BigInteger(1, SHA1PaddedPair(c_public, B, _N));

            byte[] S;
            using (var m = new MemoryStream()) {
                m.Write(client_id);
                // 0x3a is ':', so the inner hash covers client_id:pin.
                m.WriteByte(0x3a);
                m.Write(pin_bytes);
                var shaclientpin = SHA1.HashData(m.ToArray());
                
                using (var xm = new MemoryStream()) {
                    xm.Write(salt_bytes);
                    xm.Write(shaclientpin);

                    // x = SHA1(salt || SHA1(id:pin)), read as an unsigned number.
                    var shaX = SHA1.HashData(xm.ToArray());

                    var x = new BigInteger(1, shaX);

                    var gx = _g.ModPow(x, _N).Multiply(_k);
                    var diff = B.Subtract(gx);

                    var exponent = u.Multiply(x).Add(a);
                    // S = (B - k*g^x)^(a + u*x) mod N, the client's side of the shared secret.
                    var s_server_version = diff.ModPow(exponent, _N);
                    S = s_server_version.ToByteArrayUnsigned();
                }
            }
            
            // S is hashed twice, once with 00 00 00 00 appended and once with 00 00 00 01
            // appended, and the two 20-byte digests are joined into a 40-byte key.
            var S_1 = Enumerable.Concat(S, new byte[] {0,0,0,0}).ToArray();
            var S_2 = Enumerable.Concat(S,new byte[] {0,0,0,1}).ToArray();

            var SShaEven = SHA1.HashData(S_1);
            var SShaOdd = SHA1.HashData(S_2);

            using(var m = new MemoryStream()) {
                m.Write(SShaEven,0,SShaEven.Length);
                m.Write(SShaOdd,0,SShaOdd.Length);
                SessionKey = m.ToArray();
            }

            //calculate M
            var shaN = SHA1.HashData(_N.ToByteArrayUnsigned());
            // H(N) xor H(g) byte by byte; g is hashed from its single unpadded byte.
            var shag = SHA1.HashData(_g.ToByteArrayUnsigned());
            var xorbytes = new byte[shaN.Length];
            for (int i = 0; i < shaN.Length; ++i)
            {
                xorbytes[i] = (byte)(shaN[i] ^ shag[i]);
            }

            var shacname = SHA1.HashData(client_id);

            // M = SHA1(H(N) xor H(g) || SHA1(client_id) || salt || A || B || SessionKey), using
            // unpadded A and the server bytes as given.
            ClientProof = SHA1.HashData(
                byte_array_cat([
                        xorbytes,
                        shacname,
                        salt_bytes,
                        ClientPK,
                        server_bytes,
                        SessionKey
                    ]));
        }

        public static SRP6ClientSession CreateAirplay2(byte[] client_id, byte[] password, byte[] server_bytes, byte[] salt)
        {
            SRP6ClientSession s = new SRP6ClientSession();
            s.InitAirplay2(client_id, password, server_bytes, salt);
            return s;
        }

        // For AirPlay 2 srp is not well specified.
        private void InitAirplay2(byte[] client_id, byte[] pin_bytes, byte[] server_bytes, byte[] salt_bytes)
        {
            // 3072 bit DH parameters. This is a fixed value.
            BigInteger _primeBigInteger =
                new BigInteger("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A93AD2CAFFFFFFFFFFFFFFFF",
                    16);
            
            BigInteger _g_3072 = new BigInteger(1, new byte[] { 5 });

            //32 byte random exponent
            var secret = CreateRandomWithBitLength(256, rng); 
            // The secret is exactly 256 bits with its top bit set, from CreateRandomWithBitLength.
            var pubvalue = _g_3072.ModPow(secret, _primeBigInteger); 
            ClientPK = pubvalue.ToByteArrayUnsigned();

            // Same k and u construction as AirPlay 1, but with SHA-512 and padding to the prime's
            // 384 bytes.
            _k = new BigInteger(1, SHA512PaddedPair(_primeBigInteger, _g_3072, _primeBigInteger));
            var B = new BigInteger(1, server_bytes);

            var u = new BigInteger(1, SHA512PaddedPair(pubvalue, B, _primeBigInteger));

            byte[] S;
            using (var m = new MemoryStream())
            {
                m.Write(client_id);
                m.WriteByte(0x3a);
                m.Write(pin_bytes);
                // Same id:pin and salt hashing as AirPlay 1, with SHA-512.
                var shaclientpin = SHA512.HashData(m.ToArray());

                using (var xm = new MemoryStream())
                {
                    xm.Write(salt_bytes);
                    xm.Write(shaclientpin);

                    var shaX = SHA512.HashData(xm.ToArray());

                    var x = new BigInteger(1, shaX);
                    
                    var gx = _g_3072.ModPow(x, _primeBigInteger).Multiply(_k);
                    var diff = B.Subtract(gx);

                    var exponent = u.Multiply(x).Add(secret);
                    // Same S formula as AirPlay 1, computed over the 3072-bit group.
                    var sClient = diff.ModPow(exponent, _primeBigInteger);
                    S = sClient.ToByteArrayUnsigned();
                }
            }
            
            // The session key is a single SHA-512 of S, 64 bytes, with no counter step.
            SessionKey = SHA512.HashData(S);

            //calculate M
            var shaN = SHA512.HashData(_primeBigInteger.ToByteArrayUnsigned());
            var shag = SHA512.HashData(_g_3072.ToByteArrayUnsigned());
            var xorbytes = new byte[shaN.Length];
            for (int i = 0; i < shaN.Length; i++) {
                xorbytes[i] = (byte)(shaN[i] ^ shag[i]);
            }

            var shacname = SHA512.HashData(client_id);

            // The proof has the same layout as AirPlay 1, hashed with SHA-512.
            var m2 = SHA512.HashData(byte_array_cat([
                xorbytes,
                shacname,
                salt_bytes,
                ClientPK,
                server_bytes,
                SessionKey
            ]));
            
            ClientProof = m2;
        }

        private static byte[] byte_array_cat(byte[] first, byte[] second)
        {
            byte[] buf = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, buf, 0, first.Length);
            Buffer.BlockCopy(second, 0, buf, first.Length, second.Length);
            return buf;
        }
        /// <summary>
        /// Joins any number of arrays, in order, into one buffer sized to their total length.
        /// </summary>
        private static byte[] byte_array_cat(params byte[][] args)
        {
            byte[] buf = new byte[args.Sum(x => x.Length)];
            var curOffset = 0;
            foreach (var arg in args) {
                Buffer.BlockCopy(arg, 0, buf, curOffset, arg.Length);
                curOffset += arg.Length;
            }
            return buf;
        }
        
        private static byte[] SHA1PaddedPair(BigInteger n1, BigInteger n2, BigInteger N)
        {
            // Byte length of N rounded up: a 3072-bit prime gives (3072 + 7) / 8 = 384.
            int padLength = (N.BitLength + 7) / 8;

            var n1b = GetPadded(n1, padLength);
            var n2b = GetPadded(n2, padLength);

            return SHA1.HashData(byte_array_cat(n1b,n2b));
        }
        private static byte[] SHA512PaddedPair(BigInteger n1, BigInteger n2, BigInteger N)
        {
            int padLength = (N.BitLength + 7) / 8;

            var n1b = GetPadded(n1, padLength);
            var n2b = GetPadded(n2, padLength);

            return SHA512.HashData(byte_array_cat(n1b,n2b));
        }
        
        /// <summary>
        /// Left-pads with zeros to length: n = 2 with length 4 gives 00 00 00 02; a value already
        /// that long or longer is returned unchanged.
        /// </summary>
        private static byte[] GetPadded(BigInteger n, int length)
        {
            var bs = n.ToByteArrayUnsigned();

            if (bs.Length < length) {
                var tmp = new byte[length];
                Buffer.BlockCopy(bs, 0, tmp, length - bs.Length, bs.Length);
                return tmp;
            }

            return bs;
        }
        
        /// <summary>
        /// Each byte becomes two lowercase hex digits followed by a colon.
        /// </summary>
        public static string ByteArrayToHex(byte[] ba)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}:", b);
            return hex.ToString();
        }
        
        /// <summary>
        /// Draws in [0, 2^(bitlen-1) - 1] and adds 2^(bitlen-1), giving a value of exactly bitlen
        /// bits: for bitlen 256 the result lies in [2^255, 2^256 - 1].
        /// </summary>
        static BigInteger CreateRandomWithBitLength(int bitlen, RandomNumberGenerator rng)
        {
            var min = BigInteger.Two.Pow(bitlen-1);
            var max = min.Subtract(BigInteger.One);

            var result = CreateRandomInRange(BigInteger.Zero, max, rng);

            return result.Add(min);
        }
        
        static BigInteger CreateRandomInRange(BigInteger min, BigInteger max, RandomNumberGenerator rng)
        {
            // When min is large relative to max, sampling [0, max] directly would reject every
            // draw below min, so this samples [0, max - min] and shifts the result by min instead.
            if (min.BitLength > max.BitLength / 2) {
                return CreateRandomInRange(BigInteger.Zero, max.Subtract(min), rng).Add(min);
            }
            
            // Uses enough bytes for max's bit length; a draw outside [min, max] is thrown away and
            // redrawn, so the result is uniform over the range.
            byte[] bytes = new byte[(max.BitLength + 7) / 8];

            BigInteger result;
            do {
                rng.GetBytes(bytes);
                result = new BigInteger(1, bytes);
            }
            while (result.CompareTo(min) < 0 || result.CompareTo(max) > 0);

            return result;
        }
    }
}
