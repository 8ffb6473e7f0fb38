/*
 * Signs and verifies requests with a lowercase hex SHA-1 over the UTF-8 bytes of the method, the
 * path without trailing slashes, either the parameters or a raw body, the nonce, and finally a
 * fixed key. SignRequest creates a fresh GUID nonce and returns it with the signature. The
 * verifying side passes the same inputs and nonce to CheckSignature, which recomputes the hash and
 * compares the two. Both sides must concatenate in this order with the same key;
 * CheckValbedorSignature uses a second key with the body form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Base;

namespace Zalsabex.Metadata;

public static class ServiceSecurity
{
    static readonly byte[] __secretkey = Encoding.UTF8.GetBytes("<SECRET_KEY_PLACEHOLDER>");

    static readonly byte[] __valbedor_secretkey = Encoding.UTF8.GetBytes("<VALBEDOR_SECRET_KEY_PLACEHOLDER>");

    public struct SignResult
    {
        public string Signature;
        public string Nonce;
    }

    public static SignResult SignRequest(
        string method,
        string url_path,
        IList<Pair<string, string>> parameters
    )
    {
        // Each call makes a new nonce, and the caller must send it along, since verification
        // cannot recompute the signature without it.
        string nonce = Guid.NewGuid().ToString();

        return new SignResult
        {
            Signature = _SignRequest(method, url_path, parameters, nonce),
            Nonce = nonce
        };
    }

    static string _SignRequest(
        string method,
        string url_path,
        IList<Pair<string, string>> parameters,
        string nonce
    )
    {
        // Serialize all of the values together
        byte[] b_method = Encoding.UTF8.GetBytes(method);
        byte[] b_urlpath = Encoding.UTF8.GetBytes(_NormalizePath(url_path));
        byte[] b_nonce = Encoding.UTF8.GetBytes(nonce);
        StringBuilder params_buff = new();
        foreach (var p in parameters)
        {
            // Each pair is appended as key then value with nothing between, in list order, so
            // reordering the parameters changes the signature.
            params_buff.AppendFormat("{0}{1}", p.First, p.Second);
        }

        byte[] b_params = Encoding.UTF8.GetBytes(params_buff.ToString());

        // Append a fixed secret key after everything
        int totalSize = b_method.Length + b_urlpath.Length + b_params.Length + b_nonce.Length + __secretkey.Length;
        // The stream wraps a buffer of exactly totalSize bytes and cannot grow, so every part
        // written below must be counted in that sum.
        MemoryStream ms = new(new byte[totalSize], 0, totalSize, true, true);
        ms.Write(b_method, 0, b_method.Length);
        ms.Write(b_urlpath, 0, b_urlpath.Length);
        ms.Write(b_params, 0, b_params.Length);
        ms.Write(b_nonce, 0, b_nonce.Length);
        ms.Write(__secretkey, 0, __secretkey.Length);
        // Reset to the beginning fo the stream
        ms.Position = 0;

        // HashData reads from the current position to the end, which is why the position is reset
        // to the start before hashing.
        return Convert.ToHexString(SHA1.HashData(ms)).ToLowerInvariant();
    }

    public static bool CheckSignature(
        string method,
        string url_path,
        IList<Pair<string, string>> parameters,
        string signature,
        string nonce
    )
    {
        string our_signature = _SignRequest(method, url_path, parameters, nonce);

        return _SignaturesMatch(our_signature, signature);
    }

    public static SignResult SignRequest(
        string method,
        string url_path,
        byte[] data
    )
    {
        string nonce = Guid.NewGuid().ToString();

        return new SignResult
        {
            Signature = _SignRequest(method, url_path, data, nonce),
            Nonce = nonce
        };
    }

    static string _SignRequest(
        string method,
        string url_path,
        byte[] data,
        string nonce,
        byte[] secretkey = null
    )
    {
        // Serialize all of the values together
        byte[] b_method = Encoding.UTF8.GetBytes(method);
        byte[] b_urlpath = Encoding.UTF8.GetBytes(_NormalizePath(url_path));
        byte[] b_nonce = Encoding.UTF8.GetBytes(nonce);
        // A null key falls back to the default key; only CheckValbedorSignature passes a different
        // one.
        secretkey ??= __secretkey;

        // Append a fixed secret key after everything
        int totalSize = b_method.Length + b_urlpath.Length + data.Length + b_nonce.Length + secretkey.Length;
        MemoryStream ms = new(new byte[totalSize], 0, totalSize, true, true);

        ms.Write(b_method, 0, b_method.Length);
        ms.Write(b_urlpath, 0, b_urlpath.Length);
        ms.Write(data, 0, data.Length);
        ms.Write(b_nonce, 0, b_nonce.Length);
        ms.Write(secretkey, 0, secretkey.Length);
        // Reset to the beginning fo the stream
        ms.Position = 0;

        return Convert.ToHexString(SHA1.HashData(ms)).ToLowerInvariant();
    }

    public static bool CheckSignature(
        string method,
        string url_path,
        byte[] data,
        string signature,
        string nonce
    )
    {
        string our_signature = _SignRequest(method, url_path, data, nonce);

        return _SignaturesMatch(our_signature, signature);
    }

    public static bool CheckValbedorSignature(
        string method,
        string url_path,
        byte[] data,
        string signature,
        string nonce
    )
    {
        string our_signature = _SignRequest(method, url_path, data, nonce, __valbedor_secretkey);

        return _SignaturesMatch(our_signature, signature);
    }

    static bool _SignaturesMatch(string expected, string actual)
    {
        // A missing signature counts as a mismatch rather than throwing.
        if (expected == null || actual == null)
        {
            return false;
        }

        // The comparison is byte-exact and so case-sensitive: a signature sent in uppercase hex
        // fails, and strings of different lengths give false.
        return CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(expected),
            Encoding.UTF8.GetBytes(actual)
        );
    }

    // Normalize paths by trimming trailing slashes
    static string _NormalizePath(string url_path)
    {
        // Every trailing slash is removed, so '/api//' and '/api' sign alike, and '/' becomes
        // empty.
        return url_path.TrimEnd('/');
    }
}
