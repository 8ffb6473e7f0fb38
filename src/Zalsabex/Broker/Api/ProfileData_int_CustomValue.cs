/*
 * Serializes per-profile value tables for transport. Each WriteTo takes an array of (Sooid, value)
 * pairs and writes a count followed by each pair. Each Read rebuilds that array and wraps it in
 * RemoteProfileData together with a factory for the fallback value. RemoteProfileData answers
 * lookups by scanning the array and uses the fallback for missing or null profiles, while
 * RemotePlayInfo is the immutable value carried for play statistics. Writer and reader must keep
 * the same field order for each element, because Read advances one shared cursor.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zalsabex.Broker.Api
{
	public class ProfileData_int_CustomValue : ICustomValue<ProfileData<int>>
	{
		public const int Version = 1;

		public void WriteTo(ProfileData<int> obj, Stream s)
		{
			Tuple<Sooid, int>[] arr = obj.ToArray();
			RemotingUtils.WriteInteger(arr.Length, s);
			foreach (Tuple<Sooid, int> t in arr)
			{
				RemotingUtils.WriteSooid(t.Item1, s);
				RemotingUtils.WriteInteger(t.Item2, s);
			}
		}

		public ProfileData<int> Read(byte[] r, ref int pos)
		{
			int arrcnt = RemotingUtils.ReadInteger(r, ref pos);
			// Rejects negative counts and counts above the remaining byte count before allocating;
			// with r.Length 20 and pos 4, a count of 17 exceeds 16 and throws instead of reserving
			// the array.
			if (arrcnt < 0 || arrcnt > r.Length - pos)
				throw new RemotingException("invalid element count: " + arrcnt.ToString());
			Tuple<Sooid, int>[] arr = new Tuple<Sooid, int>[arrcnt];
			for (int i = 0; i < arrcnt; i++)
			{
				Sooid t1 = RemotingUtils.ReadSooid(r, ref pos);
				int t2 = RemotingUtils.ReadInteger(r, ref pos);
				arr[i] = Tuple.Create(t1, t2);
			}
			// The factory supplies the value for null or unmatched profiles, here 0.
			return new RemoteProfileData<int>(arr, () => 0);
		}
	}

	public class ProfileData_nullint : ICustomValue<ProfileData<int?>>
	{
		public const int Version = 1;

		public void WriteTo(ProfileData<int?> obj, Stream s)
		{
			Tuple<Sooid, int?>[] arr = obj.ToArray();
			RemotingUtils.WriteInteger(arr.Length, s);
			foreach (Tuple<Sooid, int?> t in arr)
			{
				RemotingUtils.WriteSooid(t.Item1, s);
				RemotingUtils.WriteOptionalInteger(t.Item2, s);
			}
		}

		public ProfileData<int?> Read(byte[] r, ref int pos)
		{
			int arrcnt = RemotingUtils.ReadInteger(r, ref pos);
			if (arrcnt < 0 || arrcnt > r.Length - pos)
				throw new RemotingException("invalid element count: " + arrcnt.ToString());
			Tuple<Sooid, int?>[] arr = new Tuple<Sooid, int?>[arrcnt];
			for (int i = 0; i < arrcnt; i++)
			{
				Sooid t1 = RemotingUtils.ReadSooid(r, ref pos);
				int? t2 = RemotingUtils.ReadOptionalInteger(r, ref pos);
				arr[i] = Tuple.Create(t1, t2);
			}
			return new RemoteProfileData<int?>(arr, () => default(int?));
		}
	}

	public class ProfileData_bool_CustomValue : ICustomValue<ProfileData<bool>>
	{
		public const int Version = 1;

		public void WriteTo(ProfileData<bool> obj, Stream s)
		{
			Tuple<Sooid, bool>[] arr = obj.ToArray();
			RemotingUtils.WriteInteger(arr.Length, s);
			foreach (Tuple<Sooid, bool> t in arr)
			{
				RemotingUtils.WriteSooid(t.Item1, s);
				RemotingUtils.WriteBoolean(t.Item2, s);
			}
		}

		public ProfileData<bool> Read(byte[] r, ref int pos)
		{
			int arrcnt = RemotingUtils.ReadInteger(r, ref pos);
			if (arrcnt < 0 || arrcnt > r.Length - pos)
				throw new RemotingException("invalid element count: " + arrcnt.ToString());
			Tuple<Sooid, bool>[] arr = new Tuple<Sooid, bool>[arrcnt];
			for (int i = 0; i < arrcnt; i++)
			{
				Sooid t1 = RemotingUtils.ReadSooid(r, ref pos);
				bool t2 = RemotingUtils.ReadBoolean(r, ref pos);
				arr[i] = Tuple.Create(t1, t2);
			}
			return new RemoteProfileData<bool>(arr, () => false);
		}
	}

	public class ProfileData_PlayInfo_CustomValue : ICustomValue<ProfileData<PlayInfo>>
	{
		public const int Version = 1;

		public void WriteTo(ProfileData<PlayInfo> obj, Stream s)
		{
			Tuple<Sooid, PlayInfo>[] arr = obj.ToArray();
			RemotingUtils.WriteInteger(arr.Length, s);
			foreach (Tuple<Sooid, PlayInfo> t in arr)
			{
				RemotingUtils.WriteSooid(t.Item1, s);
				// A missing LastPlayedTime is encoded as long 0, and Read turns 0 back into null;
				// other values use DateTime's binary form.
				RemotingUtils.WriteLong(t.Item2.LastPlayedTime.HasValue ? t.Item2.LastPlayedTime.Value.ToBinary() : 0, s);
				RemotingUtils.WriteInteger(t.Item2.PlayCount, s);
			}
		}

		public ProfileData<PlayInfo> Read(byte[] r, ref int pos)
		{
			int arrcnt = RemotingUtils.ReadInteger(r, ref pos);
			if (arrcnt < 0 || arrcnt > r.Length - pos)
				throw new RemotingException("invalid element count: " + arrcnt.ToString());
			Tuple<Sooid, PlayInfo>[] arr = new Tuple<Sooid, PlayInfo>[arrcnt];
			for (int i = 0; i < arrcnt; i++)
			{
				Sooid t1 = RemotingUtils.ReadSooid(r, ref pos);
				long t2a = RemotingUtils.ReadLong(r, ref pos);
				int t2c = RemotingUtils.ReadInteger(r, ref pos);
				arr[i] = Tuple.Create(t1, (PlayInfo)new RemotePlayInfo(t2a == 0 ? (DateTime?)null : DateTime.FromBinary(t2a), t2c));
			}
			// default(RemotePlayInfo) is a struct with a null time and a zero count, boxed as
			// PlayInfo for profiles without an entry.
			return new RemoteProfileData<PlayInfo>(arr, () => default(RemotePlayInfo));
		}
	}

	public class RemoteProfileData<T> : ProfileData<T>, IEnumerable<Tuple<Sooid, T>>, System.Collections.IEnumerable
	{
		private readonly Tuple<Sooid, T>[] _items;
		private readonly Func<T> _defval;
		internal RemoteProfileData(Tuple<Sooid, T>[] items, Func<T> defval)
		{
			_items = items;
			_defval = defval;
		}

		/// <summary>
		/// Linear scan comparing each Sooid with profile.ProfileId. If a Sooid appears twice, the
		/// first match wins, and a null profile or no match yields a fresh _defval() result.
		/// </summary>
		public T this[Profile profile]
		{
			get
			{
				if (profile == null)
					return _defval();
				foreach (Tuple<Sooid, T> t in _items)
					if (t.Item1 == profile.ProfileId)
						return t.Item2;
				return _defval();
			}
		}

		/// <summary>
		/// Both enumerators yield the stored tuples in the order they were decoded.
		/// </summary>
		public IEnumerator<Tuple<Sooid, T>> GetEnumerator()
		{
			foreach (Tuple<Sooid, T> t in _items)
				yield return t;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			foreach (Tuple<Sooid, T> t in _items)
				yield return t;
		}
	}

	/// <summary>
	/// Immutable holder whose fields are set once by the constructor; Read uses it for decoded play
	/// statistics.
	/// </summary>
	public struct RemotePlayInfo : PlayInfo
	{
		private readonly DateTime? _lastplay;
		private readonly int _playcount;

		public RemotePlayInfo(DateTime? lastplay, int playcount)
		{
			_lastplay = lastplay;
			_playcount = playcount;
		}

		public DateTime? LastPlayedTime
		{
			get { return _lastplay; }
		}

		public int PlayCount
		{
			get { return _playcount; }
		}
	}
}
