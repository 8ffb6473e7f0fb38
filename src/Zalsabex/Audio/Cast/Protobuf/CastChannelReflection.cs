/*
 * Builds the protobuf file descriptor for cast_channel.proto. It covers the CastMessage envelope
 * and four device-authentication messages. The static constructor decodes a Base64 string into
 * serialized descriptor bytes. It passes those bytes to FileDescriptor.FromGeneratedCode together
 * with CLR type info, which lets the protobuf library link each described message and enum to its
 * C# type, parser and property names. Descriptor hands out the finished result. The runtime runs
 * the constructor once, before the first access to the class.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Zalsabex.Audio.Cast.Protobuf {

  /// <summary>Holder for reflection information generated from cast_channel.proto</summary>
  public static partial class CastChannelReflection {

    #region Descriptor
    /// <summary>File descriptor for cast_channel.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The static constructor has always finished before this getter runs. If that constructor
      // threw, every access fails with TypeInitializationException.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    static CastChannelReflection() {
      // The pieces are concatenated and then decoded as a whole, so they must stay byte-exact. A
      // malformed string throws FormatException here, and a changed but valid one can fail
      // descriptor parsing.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChJjYXN0X2NoYW5uZWwucHJvdG8SG2V4dGVuc2lvbnMuYXBpLmNhc3RfY2hh",
            "bm5lbCLjAgoLQ2FzdE1lc3NhZ2USUgoQcHJvdG9jb2xfdmVyc2lvbhgBIAEo",
            "DjI4LmV4dGVuc2lvbnMuYXBpLmNhc3RfY2hhbm5lbC5DYXN0TWVzc2FnZS5Q",
            "cm90b2NvbFZlcnNpb24SEQoJc291cmNlX2lkGAIgASgJEhYKDmRlc3RpbmF0",
            "aW9uX2lkGAMgASgJEhEKCW5hbWVzcGFjZRgEIAEoCRJKCgxwYXlsb2FkX3R5",
            "cGUYBSABKA4yNC5leHRlbnNpb25zLmFwaS5jYXN0X2NoYW5uZWwuQ2FzdE1l",
            "c3NhZ2UuUGF5bG9hZFR5cGUSFAoMcGF5bG9hZF91dGY4GAYgASgJEhYKDnBh",
            "eWxvYWRfYmluYXJ5GAcgASgMIiEKD1Byb3RvY29sVmVyc2lvbhIOCgpDQVNU",
            "VjJfMV8wEAAiJQoLUGF5bG9hZFR5cGUSCgoGU1RSSU5HEAASCgoGQklOQVJZ",
            "EAEitwEKDUF1dGhDaGFsbGVuZ2USTAoTc2lnbmF0dXJlX2FsZ29yaXRobRgB",
            "IAEoDjIvLmV4dGVuc2lvbnMuYXBpLmNhc3RfY2hhbm5lbC5TaWduYXR1cmVB",
            "bGdvcml0aG0SFAoMc2VuZGVyX25vbmNlGAIgASgMEkIKDmhhc2hfYWxnb3Jp",
            "dGhtGAMgASgOMiouZXh0ZW5zaW9ucy5hcGkuY2FzdF9jaGFubmVsLkhhc2hB",
            "bGdvcml0aG0imQIKDEF1dGhSZXNwb25zZRIRCglzaWduYXR1cmUYASABKAwS",
            "HwoXY2xpZW50X2F1dGhfY2VydGlmaWNhdGUYAiABKAwSIAoYaW50ZXJtZWRp",
            "YXRlX2NlcnRpZmljYXRlGAMgAygMEkwKE3NpZ25hdHVyZV9hbGdvcml0aG0Y",
            "BCABKA4yLy5leHRlbnNpb25zLmFwaS5jYXN0X2NoYW5uZWwuU2lnbmF0dXJl",
            "QWxnb3JpdGhtEhQKDHNlbmRlcl9ub25jZRgFIAEoDBJCCg5oYXNoX2FsZ29y",
            "aXRobRgGIAEoDjIqLmV4dGVuc2lvbnMuYXBpLmNhc3RfY2hhbm5lbC5IYXNo",
            "QWxnb3JpdGhtEgsKA2NybBgHIAEoDCKjAQoJQXV0aEVycm9yEkQKCmVycm9y",
            "X3R5cGUYASABKA4yMC5leHRlbnNpb25zLmFwaS5jYXN0X2NoYW5uZWwuQXV0",
            "aEVycm9yLkVycm9yVHlwZSJQCglFcnJvclR5cGUSEgoOSU5URVJOQUxfRVJS",
            "T1IQABIKCgZOT19UTFMQARIjCh9TSUdOQVRVUkVfQUxHT1JJVEhNX1VOQVZB",
            "SUxBQkxFEAIixgEKEURldmljZUF1dGhNZXNzYWdlEj0KCWNoYWxsZW5nZRgB",
            "IAEoCzIqLmV4dGVuc2lvbnMuYXBpLmNhc3RfY2hhbm5lbC5BdXRoQ2hhbGxl",
            "bmdlEjsKCHJlc3BvbnNlGAIgASgLMikuZXh0ZW5zaW9ucy5hcGkuY2FzdF9j",
            "aGFubmVsLkF1dGhSZXNwb25zZRI1CgVlcnJvchgDIAEoCzImLmV4dGVuc2lv",
            "bnMuYXBpLmNhc3RfY2hhbm5lbC5BdXRoRXJyb3IqSgoSU2lnbmF0dXJlQWxn",
            "b3JpdGhtEg8KC1VOU1BFQ0lGSUVEEAASEwoPUlNBU1NBX1BLQ1MxdjE1EAES",
            "DgoKUlNBU1NBX1BTUxACKiUKDUhhc2hBbGdvcml0aG0SCAoEU0hBMRAAEgoK",
            "BlNIQTI1NhABYgZwcm90bzM="));
      // The empty array means the descriptor depends on no other files. The first type list holds
      // the file-level enums SignatureAlgorithm and HashAlgorithm. The nested array holds the five
      // messages, each with its type, parser, property names and nested enums. The library pairs
      // these entries with the decoded descriptor by position, so their order and property names
      // must match the described messages and fields.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Zalsabex.Audio.Cast.Protobuf.SignatureAlgorithm), typeof(global::Zalsabex.Audio.Cast.Protobuf.HashAlgorithm), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Zalsabex.Audio.Cast.Protobuf.CastMessage), global::Zalsabex.Audio.Cast.Protobuf.CastMessage.Parser, new[]{ "ProtocolVersion", "SourceId", "DestinationId", "Namespace", "PayloadType", "PayloadUtf8", "PayloadBinary" }, null, new[]{ typeof(global::Zalsabex.Audio.Cast.Protobuf.CastMessage.Types.ProtocolVersion), typeof(global::Zalsabex.Audio.Cast.Protobuf.CastMessage.Types.PayloadType) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Zalsabex.Audio.Cast.Protobuf.AuthChallenge), global::Zalsabex.Audio.Cast.Protobuf.AuthChallenge.Parser, new[]{ "SignatureAlgorithm", "SenderNonce", "HashAlgorithm" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Zalsabex.Audio.Cast.Protobuf.AuthResponse), global::Zalsabex.Audio.Cast.Protobuf.AuthResponse.Parser, new[]{ "Signature", "ClientAuthCertificate", "IntermediateCertificate", "SignatureAlgorithm", "SenderNonce", "HashAlgorithm", "Crl" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Zalsabex.Audio.Cast.Protobuf.AuthError), global::Zalsabex.Audio.Cast.Protobuf.AuthError.Parser, new[]{ "ErrorType" }, null, new[]{ typeof(global::Zalsabex.Audio.Cast.Protobuf.AuthError.Types.ErrorType) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Zalsabex.Audio.Cast.Protobuf.DeviceAuthMessage), global::Zalsabex.Audio.Cast.Protobuf.DeviceAuthMessage.Parser, new[]{ "Challenge", "Response", "Error" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
