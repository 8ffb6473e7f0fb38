// Stand-in for the Chaos.NaCl library (not served here): the Curve25519 members that the AirPlay
// code calls, handing the work on to BouncyCastle's RFC 7748 X25519. KeyExchange gives the raw
// X25519 shared secret, which the pair-verify callers hash themselves.
using System;
using Org.BouncyCastle.Math.EC.Rfc7748;

namespace Chaos.NaCl
{
    public static class MontgomeryCurve25519
    {
        public const int PublicKeySizeInBytes = 32;
        public const int PrivateKeySizeInBytes = 32;
        public const int SharedKeySizeInBytes = 32;

        public static byte[] GetPublicKey(byte[] privateKey)
        {
            if (privateKey == null) throw new ArgumentNullException(nameof(privateKey));
            if (privateKey.Length != PrivateKeySizeInBytes) throw new ArgumentException("privateKey");
            var publicKey = new byte[PublicKeySizeInBytes];
            X25519.ScalarMultBase(privateKey, 0, publicKey, 0);
            return publicKey;
        }

        public static byte[] KeyExchange(byte[] publicKey, byte[] privateKey)
        {
            if (publicKey == null) throw new ArgumentNullException(nameof(publicKey));
            if (privateKey == null) throw new ArgumentNullException(nameof(privateKey));
            if (publicKey.Length != PublicKeySizeInBytes) throw new ArgumentException("publicKey");
            if (privateKey.Length != PrivateKeySizeInBytes) throw new ArgumentException("privateKey");
            var sharedKey = new byte[SharedKeySizeInBytes];
            X25519.ScalarMult(privateKey, 0, publicKey, 0, sharedKey, 0);
            return sharedKey;
        }
    }
}
