using System.Security.Cryptography;

namespace Zalsabex.Broker.Transport
{
    internal static class RSAUtils
    {
        /// <summary>
        /// Loads a PEM public key (SubjectPublicKeyInfo) for signature checks; VerifyData on the
        /// result takes the hash algorithm by name or OID.
        /// </summary>
        public static RSACryptoServiceProvider LoadPublicKey(string pem)
        {
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportFromPem(pem);
            return rsa;
        }
    }
}
