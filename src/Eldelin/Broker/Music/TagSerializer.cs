/*
 * Flattens a multi-valued string tag map into a buffer holding a version byte, a pair count and
 * the key/value string pairs, and rebuilds the map from such a buffer.
 */
using System;
using Base;
using Eldelin.ProtocolCommon;

namespace Eldelin.Broker.Music
{
public static class TagSerializer
{
	public const byte Version = 1;

	public static Base.ByteBuffer Serialize(Base.MultiDictionary<string, string> tags)
	{
		using (var buf = new Base.ByteBufferStream())
		{
			BinaryHelper.WriteByte(Version, buf);
			// Pairs are counted in a first pass because the count must be written before them.
			int count = 0;
			foreach (var g in tags)
				foreach (var p in g)
					count++;

			BinaryHelper.WriteInteger(count, buf);
			foreach (var g in tags)
				foreach (var p in g)
				{
					BinaryHelper.WriteString(g.Key, buf);
					BinaryHelper.WriteString(p, buf);
				}

			return buf.Buffer.Retain();
		}
	}

	public static Base.MultiDictionary<string, string> Deserialize(Base.ByteBuffer bytebuf)
	{
		var bytes = bytebuf.Data;
		int index = 0;
		int version = BinaryHelper.ReadByte(bytes, ref index);
		// Any version other than 1 throws rather than guessing the layout.
		if (version != Version)
			throw new InvalidOperationException(string.Format("Unsupported version {0} in TagSerializer", version));

		int tagCount = BinaryHelper.ReadInteger( bytes, ref index );

		var tagMap = new Base.MultiDictionary<string, string>( );
		for( var t = 0; t < tagCount; t++ )
		{
			var key   = BinaryHelper.ReadString( bytes, ref index );
			var value = BinaryHelper.ReadString( bytes, ref index );
			tagMap.Add( key, value );
		}
		return tagMap;
	}
}
}
