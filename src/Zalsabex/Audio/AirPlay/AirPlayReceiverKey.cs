/*
 * Holds a receiver's pairing identity, an identifier plus a 32-byte Ed25519 public key, created
 * from a decrypted, signature-checked PS-Msg06 pair-setup reply. Pair-verify proofs are later
 * checked against it, and it round-trips through a base64 "id|key" string for storage.
 */
using NaCl.Core;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Audio.AirPlay;

/// <summary>
/// Per receiver pairing material, which can be encoded for storage and decoded again.
/// </summary>
public sealed class AirPlayReceiverKey
{
    public AirPlayReceiverKey(byte[] id, byte[] publicKey)
    {
        Id = id;
        PublicKey = publicKey;
    }

    public byte[] Id { get; }
    public byte[] PublicKey { get; }

    private const string PairSetupAccessorySignSalt = "Pair-Setup-Accessory-Sign-Salt";
    private const string PairSetupAccessorySignInfo = "Pair-Setup-Accessory-Sign-Info";

    /// <summary>
    /// Opens the receiver's PS-Msg06 reply and keeps its identity when the reply is genuine.
    /// </summary>
    internal static bool TryOpenPairSetupReply(byte[] sessionSecret, byte[] encrypted, out AirPlayReceiverKey? identity)
    {
        identity = null;
        // The last 16 bytes are the Poly1305 tag, so shorter input cannot hold one, and exactly 16
        // bytes decrypt to an empty TLV.
        if (encrypted == null || encrypted.Length < 16) return false;
        var plain = new byte[encrypted.Length - 16];
        try
        {
            // The key comes from the session secret with the encrypt salt and info; a failed
            // authentication throws and is reported as false.
            new ChaCha20Poly1305(AirPlayCrypto.PairingKey(sessionSecret, "Pair-Setup-Encrypt-Salt", "Pair-Setup-Encrypt-Info"))
                .Decrypt(AirPlayCrypto.PairingNonce("PS-Msg06"), encrypted.AsSpan(0, plain.Length), encrypted.AsSpan(plain.Length, 16), plain);
        }
        catch (Exception) { return false; }

        var tlv = TLV.Decode(plain);
        if (!tlv.TryGetValue(TLVType.Identifier, out var id) ||
            !tlv.TryGetValue(TLVType.PublicKey, out var publicKey) ||
            !tlv.TryGetValue(TLVType.Signature, out var signature) ||
            id.Length == 0 || publicKey.Length != 32 || signature.Length != 64) return false;
        var material = AirPlayCrypto.PairingKey(sessionSecret, PairSetupAccessorySignSalt, PairSetupAccessorySignInfo);
        // The receiver signs the key derived with the accessory sign salt and info, followed by
        // its identifier and public key, using that same public key.
        if (!Chaos.NaCl.Ed25519.Verify(signature, material.Concat(id).Concat(publicKey).ToArray(), publicKey))
            return false;
        identity = new AirPlayReceiverKey(id, publicKey);
        return true;
    }
    
    /// <summary>
    /// Checks the receiver's pair-verify proof against this identity.
    /// </summary>
    internal bool Signed(byte[] receiverEphemeral, byte[] receiverId, byte[] senderEphemeral, byte[] signature) =>
        receiverId.AsSpan().SequenceEqual(Id) && signature.Length == 64 &&
        Chaos.NaCl.Ed25519.Verify(signature, receiverEphemeral.Concat(receiverId).Concat(senderEphemeral).ToArray(), PublicKey);

    public string Encode() => Convert.ToBase64String(Id) + "|" + Convert.ToBase64String(PublicKey);

    public static AirPlayReceiverKey? Decode(string saved)
    {
        var parts = saved?.Split('|');
        // Base64 never contains '|', so a valid saved string splits into exactly two parts.
        if (parts == null || parts.Length != 2) return null;
        try
        {
            var id = Convert.FromBase64String(parts[0]);
            var publicKey = Convert.FromBase64String(parts[1]);
            return id.Length != 0 && publicKey.Length == 32 ? new AirPlayReceiverKey(id, publicKey) : null;
        }
        catch (FormatException) { return null; }
    }
}
