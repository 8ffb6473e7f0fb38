using System;
using System.Text;
using Base;
using Zalsabex.Http;
using Zalsabex.ServiceProxies.MelveTro;

/// <summary>
/// The mobile API's replies. A reply to a request that came with a keypair is sealed to the
/// keypair's transmit key, which the app opens with its private half; without a keypair (the
/// module's NoMobileAuth mode) the JSON goes out as it is.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// json is either text that is already JSON or a value JSON.JsonEncode writes.
    /// </summary>
    public static void RespondJson(this HttpResponse response, HttpStatusCode status, KeypairResponse kp, object json)
    {
        var body = Encoding.UTF8.GetBytes(json as string ?? JSON.JsonEncode(json));
        response.Headers.ContentType = "application/json";

        if (kp is not null)
        {
            response.SetHeader("X-ZalsabexMobile-Keypair-Id", kp.keypairId);
            body = kp.Encrypt(ByteBuffer.Get(body));
        }

        response.Respond(status, body);
    }

    /// <summary>
    /// Seals data (an anonymous sealed box: X25519, XSalsa20-Poly1305) to the keypair's transmit
    /// public key, the counterpart of the receive-key open in Module.Authorize. Takes over the
    /// caller's reference to data.
    /// </summary>
    public static byte[] Encrypt(this KeypairResponse kp, ByteBuffer data)
    {
        var message = data.AsSpan().ToArray();
        data.Release();
        return Sodium.SealedPublicKeyBox.Create(message, Eldelin.Utils.ConvertFromBase16(kp.transmitKey.publicKey));
    }
}
