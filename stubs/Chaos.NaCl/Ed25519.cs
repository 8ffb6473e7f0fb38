// Stand-in for the Chaos.NaCl library (not served here): the Ed25519 members that the AirPlay
// code calls, handing the work on to BouncyCastle's RFC 8032 Ed25519. As in that library, the
// expanded private key is the 32-byte seed followed by the 32-byte public key.
using System;
using Rfc8032 = Org.BouncyCastle.Math.EC.Rfc8032;

namespace Chaos.NaCl
{
    public static class Ed25519
    {
        public const int PublicKeySizeInBytes = 32;
        public const int SignatureSizeInBytes = 64;
        public const int ExpandedPrivateKeySizeInBytes = 64;
        public const int PrivateKeySeedSizeInBytes = 32;

        public static void KeyPairFromSeed(out byte[] publicKey, out byte[] expandedPrivateKey, byte[] privateKeySeed)
        {
            if (privateKeySeed == null) throw new ArgumentNullException(nameof(privateKeySeed));
            if (privateKeySeed.Length != PrivateKeySeedSizeInBytes) throw new ArgumentException("privateKeySeed");
            publicKey = new byte[PublicKeySizeInBytes];
            Rfc8032.Ed25519.GeneratePublicKey(privateKeySeed, 0, publicKey, 0);
            expandedPrivateKey = new byte[ExpandedPrivateKeySizeInBytes];
            Buffer.BlockCopy(privateKeySeed, 0, expandedPrivateKey, 0, PrivateKeySeedSizeInBytes);
            Buffer.BlockCopy(publicKey, 0, expandedPrivateKey, PrivateKeySeedSizeInBytes, PublicKeySizeInBytes);
        }

        public static byte[] Sign(byte[] message, byte[] expandedPrivateKey)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (expandedPrivateKey == null) throw new ArgumentNullException(nameof(expandedPrivateKey));
            if (expandedPrivateKey.Length != ExpandedPrivateKeySizeInBytes) throw new ArgumentException("expandedPrivateKey");
            var signature = new byte[SignatureSizeInBytes];
            Rfc8032.Ed25519.Sign(expandedPrivateKey, 0, expandedPrivateKey, PrivateKeySeedSizeInBytes, message, 0, message.Length, signature, 0);
            return signature;
        }

        public static bool Verify(byte[] signature, byte[] message, byte[] publicKey)
        {
            if (signature == null) throw new ArgumentNullException(nameof(signature));
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (publicKey == null) throw new ArgumentNullException(nameof(publicKey));
            if (signature.Length != SignatureSizeInBytes) throw new ArgumentException("signature");
            if (publicKey.Length != PublicKeySizeInBytes) throw new ArgumentException("publicKey");
            return Rfc8032.Ed25519.Verify(signature, 0, publicKey, 0, message, 0, message.Length);
        }
    }
}
