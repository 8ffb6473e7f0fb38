// Stand-in for HQPlayer's session authentication (a device protocol this machine can't have):
// the handshake is not performed, so the session stays unauthenticated and the client sends its
// requests in the plain form that HQPlayer accepts without a session.
using System;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace Zalsabex.Audio.HQPlayer
{
    internal class Authenticator
    {
        TcpClient _client;
        bool _authenticated;

        public void Start(TcpClient client, string host, int port)
        {
            _client = client;
        }

        public void Authenticate()
        {
            if (_client == null)
                throw new AuthenticationError("not started");
            _authenticated = false;
        }

        public bool Authenticated()
        {
            return _authenticated;
        }

        public byte[] GetNonce()
        {
            return RandomNumberGenerator.GetBytes(12);
        }

        public byte[] Encrypt(byte[] data, byte[] nonce)
        {
            throw new EncryptionError("no authenticated session");
        }

        public void Close()
        {
            _client = null;
            _authenticated = false;
        }

        public static string Base64Encode(byte[] data)
        {
            return Convert.ToBase64String(data);
        }
    }
}
