/*
 * Wraps MessagePack's static serializer so objects convert to and from MessagePack bytes or JSON
 * through one class, each call using the library's default options.
 */
using System;
using System.Collections.Concurrent;

using MessagePack;

using Zalsabex.ServiceProxies;

using Base;

namespace Zalsabex.ServiceProxies {
public static class MessagePackSerializerSafe {
	public static T Deserialize<T>(byte[] data) {
		return MessagePackSerializer.Deserialize<T>(data);
		}
	public static byte[] Serialize<T>(T obj) {
		return MessagePackSerializer.Serialize<T>(obj);
		}
	/// <summary>
	/// Turns JSON text into MessagePack bytes rather than an object; pass the result to Deserialize
	/// to get a typed value.
	/// </summary>
	public static byte[] FromJson(String s) {
		return MessagePackSerializer.ConvertFromJson(s);
		}
	public static String ToJson<T>(T obj) {
		return MessagePackSerializer.SerializeToJson<T>(obj);
		}
	}
}
