#pragma warning disable 0419, 1573, 1591
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;

namespace Zalsabex.Audio.Cast.Protobuf {

  #region Enums
  /// <summary>Enum of valid hashing algorithms.</summary>
  public enum HashAlgorithm {
    /// <summary>
    /// Sha1 is zero, so it is the value an unset field reads as.
    /// </summary>
    [pbr::OriginalName("SHA1")] Sha1 = 0,
    [pbr::OriginalName("SHA256")] Sha256 = 1,
  }

  /// <summary>
  /// Enum of valid signature algorithms as described in:
  /// https://www.ietf.org/rfc/rfc3447.txt
  /// </summary>
  public enum SignatureAlgorithm {
    /// <summary>
    /// Zero means no signature algorithm was given; wire names come from OriginalName.
    /// </summary>
    [pbr::OriginalName("UNSPECIFIED")] Unspecified = 0,
    /// <summary>RSA variant</summary>
    [pbr::OriginalName("RSASSA_PKCS1v15")] RsassaPkcs1V15 = 1,
    /// <summary>RSA_SSA variant</summary>
    [pbr::OriginalName("RSASSA_PSS")] RsassaPss = 2,
  }

  #endregion

}

#endregion Designer generated code
