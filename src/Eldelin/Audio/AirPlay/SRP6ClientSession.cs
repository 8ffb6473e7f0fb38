/*
 * Computes the client side of an SRP-6a exchange from the server's public value B and the salt,
 * producing the client public value A, a session key and the client proof M. A caller uses
 * CreateAirplay1 or CreateAirplay2, which build an instance and run the matching Init method once,
 * and the public fields are filled only by that call. Airplay1 hashes with SHA-1 over the _N and
 * _g fields and builds a 40-byte key from two hashes. Airplay2 hashes with SHA-512 over a local
 * modulus and generator 5. Both use the padded-pair hashing, concatenation and random helpers.
 */
using Org.BouncyCastle.Math;
using System;
using System.IO;
using NaCl.Core.Base;
using System.Text;
using System.Linq;
using System.Security.Cryptography;

namespace Eldelin.Audio.AirPlay
{
    internal class SRP6ClientSession
	{
		/// <summary>
		/// _N and _g are the group used only by InitAirplay1.
		/// </summary>
		private BigInteger _N = new BigInteger("AC6BDB41324A9A9BF166DE5E1389582FAF72B6651987EE07FC3192943DB56050A37329CBB4A099ED8193E0757767A13DD52312AB4B03310DCD7F48A9DA04FD50E8083969EDB767B0CF6095179A163AB3661A05FBD5FAAAE82918A9962F0B93B855F97993EC975EEAA80D740ADBF4FF747359D041D5C33EA71D281E446B14773BCA97B43A23FB801676BD207A436C6481F1D2B9078717461A5B9D32E688F87748544523B524B0D57D5EA77A2775D2ECFA032CFBDBF52FB3786160279004E57AE6AF874E7303CE53299CCC041C7BC308D82A5698F3A8D0C38271AE35F8E9DBFBB694B5C803D89F7AE435DE236D525F54759B65E372FCD68EF20FA7111F9E4AFF73", 16);
		private BigInteger _g = BigInteger.Two;
		private byte[] _client_random = new byte[16];
		/// <summary>
		/// Each Init method overwrites this with the hash of N and g, each left-padded to N's byte
		/// length.
		/// </summary>
		private BigInteger _k;

		/// <summary>
		/// These stay null until an Init method has run. ClientPK is A as unsigned big-endian
		/// bytes, and SessionKey is also the last part hashed into ClientProof.
		/// </summary>
		public byte[] SessionKey;
		public byte[] ClientPK;
		public byte[] ClientProof;

		private RandomNumberGenerator rng = RandomNumberGenerator.Create();

        public SRP6ClientSession() { }

		public static SRP6ClientSession CreateAirplay1(byte[] client_id,
													   byte[] password,
													   byte[] server_bytes, // B (big endian)
													   byte[] salt)     // salt (big endian)
		{
			var session = new SRP6ClientSession();
			session.InitAirplay1(client_id, password, server_bytes, salt);

			return session;
		}

		/// <summary>
		/// These hashers are static, so every instance and both Init paths hash through the same
		/// two objects.
		/// </summary>
		static SHA1 sha1 = SHA1.Create();
		static SHA512 sha512 = SHA512.Create();
		private void InitAirplay1(byte[] client_id, byte[] pin_bytes, byte[] server_bytes, byte[] salt_bytes)
		{
			// The secret a is drawn from [2^(bits-1), N-1]. For a 2048-bit N, bits is min(256,
			// 1024) = 256, so a has at least 256 bits.
			int bits = Math.Min(256, _N.BitLength / 2);
			BigInteger min = BigInteger.One.ShiftLeft(bits - 1);
			BigInteger max = _N.Subtract(BigInteger.One);

			BigInteger a = CreateRandomInRange(min, max, rng);
			BigInteger A = _g.ModPow(a, _N);
			ClientPK = A.ToByteArrayUnsigned();

			// k = H(pad(N) | pad(g)). Here g = 2 is left-padded with zeros to N's byte length, so
			// the hash covers two equal-length blocks.
			_k = new BigInteger(1, SHA1PaddedPair(_N, _g, _N));

			// B is read as an unsigned big-endian integer, and sign 1 keeps a leading byte at or
			// above 0x80 from making it negative.
			BigInteger B = new BigInteger(1, server_bytes);

			byte[] u_val = SHA1PaddedPair(A, B, _N);
			BigInteger u = new BigInteger(1, u_val);

			// x = H(s | PH(I | ':' | P))
			byte[] pin_vals;
			using (var pin = new MemoryStream())
			{
				// The inner hash covers the identity, a colon and the password exactly as given,
				// with no length prefix or terminator.
				pin.Write(client_id);
				pin.WriteByte((byte)':');
				pin.Write(pin_bytes);
				var pin_array = pin.ToArray();
				pin_vals = sha1.ComputeHash(pin_array);
			}
			BigInteger x;
			using (MemoryStream xval = new MemoryStream())
			{
				xval.Write(salt_bytes);
				xval.Write(pin_vals);
				byte[] x_val = sha1.ComputeHash(xval.ToArray());
				x = new BigInteger(1, x_val);
			}

			// B - k g^x.
			BigInteger aa = _g.ModPow(x, _N).Multiply(_k);	// g^xk
			BigInteger Bminuskx = B.Subtract(aa);			// (B-kg^x)

			// ux + a
			BigInteger uxplusa = u.Multiply(x).Add(a);

			// This computes S = (B - k·g^x)^(u·x + a) mod N, the shared secret value of SRP-6a.
			BigInteger S = Bminuskx.ModPow(uxplusa, _N);
			// S is taken as unsigned bytes without padding, so a smaller S gives a shorter input
			// to both hashes below.
			byte[] S_val = S.ToByteArrayUnsigned();
			// The key is SHA1(S | 00 00 00 00) followed by SHA1(S | 00 00 00 01), two 20-byte
			// digests giving a 40-byte SessionKey.
			var n = Enumerable.Concat(S_val, new byte[4]);
			var S0 = sha1.ComputeHash(n.ToArray());
			var m = Enumerable.Concat(S_val, new byte[] { 0x00, 0x00, 0x00, 0x01 });
			var S1 = sha1.ComputeHash(m.ToArray());

			using (var combined = new MemoryStream())
			{
				combined.Write(S0, 0, S0.Length);
				combined.Write(S1, 0, S1.Length);
				SessionKey = combined.ToArray();
			}

			// hash( N xor hash(g) )
			byte[] Nhash = sha1.ComputeHash(_N.ToByteArrayUnsigned());
			byte[] ghash = sha1.ComputeHash(_g.ToByteArrayUnsigned());
			// Both digests come from the same hash, so they have equal length and the loop pairs
			// every byte.
			byte[] N_xor_ghash = new byte[Nhash.Length];
			for (int i = 0; i < Nhash.Length; i++)
				N_xor_ghash[i] = (byte)(Nhash[i] ^ ghash[i]);

			// hash( userid )
			byte[] userhash = sha1.ComputeHash(client_id);

			// M = H(H(N) xor H(g), H(I), s, A, B, K). B goes in as the received server_bytes, and
			// A goes in as the unpadded ClientPK.
			ClientProof = sha1.ComputeHash(byte_array_cat(new byte[][] { N_xor_ghash, userhash, salt_bytes, ClientPK, server_bytes, SessionKey }));
		}

		public static SRP6ClientSession CreateAirplay2(byte[] client_id,
													   byte[] password,
													   byte[] server_bytes, // B (little endian)
													   byte[] salt)     // salt (big endian)
		{
			var session = new SRP6ClientSession();
			session.InitAirplay2(client_id, password, server_bytes, salt);

			return session;
		}

		private void InitAirplay2(byte[] client_id, byte[] pin_bytes, byte[] server_bytes, byte[] salt_bytes)
		{
			// Airplay2 uses this local modulus and generator 5, so the _N and _g fields play no
			// part here.
			BigInteger N = new BigInteger("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AAAC42DAD33170D04507A33A85521ABDF1CBA64ECFB850458DBEF0A8AEA71575D060C7DB3970F85A6E1E4C7ABF5AE8CDB0933D71E8C94E04A25619DCEE3D2261AD2EE6BF12FFA06D98A0864D87602733EC86A64521F2B18177B200CBBE117577A615D6C770988C0BAD946E208E24FA074E5AB3143DB5BFCE0FD108E4B82D120A93AD2CAFFFFFFFFFFFFFFFF", 16); // prime
			BigInteger g = new BigInteger(1, new byte[] { 0x05 });

			// a = random(32)
			BigInteger a = CreateRandomWithBitLength(256, rng);

			// A = g^a % N
			BigInteger A = g.ModPow(a, N);
			ClientPK = A.ToByteArrayUnsigned();

			// k = H(N, g) 
			_k = new BigInteger(1, SHA512PaddedPair(N, g, N));

			// B = server_bytes (comes from pair-setup m2);
			BigInteger B = new BigInteger(1, server_bytes);

			// u = H(A, B)
			byte[] u_val = SHA512PaddedPair(A, B, N);
			BigInteger u = new BigInteger(1, u_val);

			// x = H(s | PH(I | ':' | P))
			byte[] pin_vals;
			using (var pin = new MemoryStream())
			{
				pin.Write(client_id);
				pin.WriteByte((byte)':');
				pin.Write(pin_bytes);
				var pin_array = pin.ToArray();
				pin_vals = sha512.ComputeHash(pin_array);
			}
			BigInteger x;
			using (MemoryStream xval = new MemoryStream())
			{
				xval.Write(salt_bytes);
				xval.Write(pin_vals);
				byte[] x_val = sha512.ComputeHash(xval.ToArray());
				x = new BigInteger(1, x_val);
			}

			// S = (B - k * g^x) ^ (a + u * x) % N  (4)
			// v = g ^ x % N --- (5)
			// (B - kv) ^ (a + ux) mod n

			// B - k g^x.
			BigInteger aa = g.ModPow(x, N).Multiply(_k);	// g^xk
			BigInteger Bminuskx = B.Subtract(aa);                // (B-kg^x)
			BigInteger uxplusa = u.Multiply(x).Add(a);  // (ux + a)
			BigInteger S = Bminuskx.ModPow(uxplusa, N);  // (B-kg^x)^(a+ux) % N
			byte[] S_val = S.ToByteArrayUnsigned();

			// Here the key is the 64-byte SHA-512 of the unpadded S, unlike the two-hash 40-byte
			// key of Airplay1.
			SessionKey = sha512.ComputeHash(S_val);

			// hash(N) 
			byte[] Nhash = sha512.ComputeHash(N.ToByteArrayUnsigned());

			// hash(g)
			byte[] ghash = sha512.ComputeHash(g.ToByteArrayUnsigned());

			// hash(N) ⊕ hash(g)
			byte[] N_xor_ghash = new byte[Nhash.Length];
			for (int i = 0; i < Nhash.Length; i++)
				N_xor_ghash[i] = (byte)(Nhash[i] ^ ghash[i]);

			// H(I) hashes the identity alone, without the password.
			byte[] userhash = sha512.ComputeHash(client_id);

			// M = H(H(N) ^ H(g), H(I), s, A, B, K)
			ClientProof = sha512.ComputeHash(
				byte_array_cat(new byte[][] { N_xor_ghash, userhash, salt_bytes, ClientPK, server_bytes, SessionKey }));
		}

		/// <summary>
		/// The padded-pair helpers use this two-argument overload, because a call with two arrays
		/// binds to it rather than to the params form.
		/// </summary>
		static byte[] byte_array_cat(byte[] first, byte[] second)
		{
			var res = new byte[first.Length + second.Length];
			System.Buffer.BlockCopy(first, 0, res, 0, first.Length);
			System.Buffer.BlockCopy(second, 0, res, first.Length, second.Length);
			return res;
		}
		/// <summary>
		/// The result is sized once from the summed lengths, and c advances by each copied length,
		/// so the arrays land in argument order.
		/// </summary>
		static byte[] byte_array_cat(params byte[][] args)
		{
			var res = new byte[args.Sum(x => x.Length)];
			int c = 0;
			foreach (var arr in args)
			{
				System.Buffer.BlockCopy(arr, 0, res, c, arr.Length);
				c += arr.Length;
			}
			return res;
		}

		private static byte[] SHA1PaddedPair(BigInteger n1, BigInteger n2, BigInteger N)
		{
			// Each value is padded to N's byte length rounded up. A 2048-bit N gives (2048+7)/8 =
			// 256 bytes per value, so 512 bytes are hashed.
			int padLength = (N.BitLength + 7) / 8;
			return sha1.ComputeHash(byte_array_cat(GetPadded(n1, padLength), GetPadded(n2, padLength)));
		}

		private static byte[] SHA512PaddedPair(BigInteger n1, BigInteger n2, BigInteger N)
		{
			int padLength = (N.BitLength + 7) / 8;
			return sha512.ComputeHash(byte_array_cat(GetPadded(n1, padLength), GetPadded(n2, padLength)));
		}

		/// <summary>
		/// Left-pads with zeros, so 0x05 at length 4 gives 00 00 00 05. A value already length
		/// bytes or longer is returned unchanged and not truncated.
		/// </summary>
		private static byte[] GetPadded(BigInteger n, int length)
		{
			byte[] bs = n.ToByteArrayUnsigned();

			if (bs.Length < length)
			{
				byte[] tmp = new byte[length];
				System.Buffer.BlockCopy(bs, 0            // src
										, tmp, length - bs.Length   // dest
										, bs.Length);        // length
				return tmp;
			}

			return bs;
		}

		/// <summary>
		/// Each byte becomes two lowercase hex digits and a colon, so {0x0a, 0xff} gives 0a:ff:
		/// with a trailing colon.
		/// </summary>
		public static string ByteArrayToHex(byte[] ba)
		{
			var sb = new StringBuilder(ba.Length * 2);
			foreach (byte b in ba)
				sb.AppendFormat("{0:x2}:", b);
			return sb.ToString();
		}

		static BigInteger CreateRandomWithBitLength(int bitlen, RandomNumberGenerator rng)
		{
			// The result has exactly bitlen bits. For 256, a value in [0, 2^255 - 1] plus 2^255
			// lands in [2^255, 2^256 - 1].
			BigInteger min = BigInteger.Two.Pow(bitlen - 1);
			BigInteger max = min.Subtract(BigInteger.One);
			return CreateRandomInRange(BigInteger.Zero, max, rng).Add(min);
		}

		static BigInteger CreateRandomInRange(BigInteger min, BigInteger max, RandomNumberGenerator rng)
		{
			// When min is large relative to max, the draw is shifted to [0, max - min] and min is
			// added back, so candidates span only the width of the range.
			if (min.BitLength > max.BitLength / 2)
			{
				return CreateRandomInRange(BigInteger.Zero, max.Subtract(min), rng).Add(min);
			}

			// Candidates use max's byte length and are redrawn until they fall in [min, max]. With
			// max = 2^255 - 1 that is 32 bytes, and any value at or above 2^255 is rejected.
			byte[] rb = new byte[(max.BitLength + 7) / 8];
			BigInteger candidate;
			do
			{
				rng.GetBytes(rb);
				candidate = new BigInteger(1, rb);
			}
			while (candidate.CompareTo(min) < 0 || candidate.CompareTo(max) > 0);

			return candidate;
		}
	}
}
