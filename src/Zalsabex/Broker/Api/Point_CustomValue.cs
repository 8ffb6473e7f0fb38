/*
 * Binary codecs for small value types: each WriteTo appends fields to a stream in a fixed order,
 * and the matching Read consumes them from a byte array in that same order. Read advances the
 * shared pos cursor, so several values can be decoded back to back from one buffer. The two
 * date-like codecs use an integer 0 to stand for a null reference.
 */
using Zalsabex.Broker.Remoting;
using System.IO;

namespace Zalsabex.Broker.Api
{
	public class Point_CustomValue : ICustomValue<Point>
	{
		public const int Version = 1;

		public void WriteTo(Point obj, Stream s)
		{
			RemotingUtils.WriteInteger(obj.X, s);
			RemotingUtils.WriteInteger(obj.Y, s);
		}

		public Point Read(byte[] r, ref int pos)
		{
			int _x = RemotingUtils.ReadInteger(r, ref pos);
			int _y = RemotingUtils.ReadInteger(r, ref pos);
			return new Point { X = _x, Y = _y };
		}
	}

	public class Rect_CustomValue : ICustomValue<Rect>
	{
		public const int Version = 1;

		public void WriteTo(Rect obj, Stream s)
		{
			RemotingUtils.WriteInteger(obj.X, s);
			RemotingUtils.WriteInteger(obj.Y, s);
			RemotingUtils.WriteInteger(obj.Width, s);
			RemotingUtils.WriteInteger(obj.Height, s);
		}

		public Rect Read(byte[] r, ref int pos)
		{
			int _x = RemotingUtils.ReadInteger(r, ref pos);
			int _y = RemotingUtils.ReadInteger(r, ref pos);
			int _w = RemotingUtils.ReadInteger(r, ref pos);
			int _h = RemotingUtils.ReadInteger(r, ref pos);
			return new Rect { X = _x, Y = _y, Width = _w, Height = _h };
		}
	}

	public class NullDate_CustomValue : ICustomValue<NullDate>
	{
		public const int Version = 1;

		public void WriteTo(NullDate obj, Stream s)
		{
			if (obj == null)
			{
				RemotingUtils.WriteInteger(0, s);
				return;
			}
			RemotingUtils.WriteInteger(obj.ToBinary(), s);
		}

		public NullDate Read(byte[] r, ref int pos)
		{
			int val = RemotingUtils.ReadInteger(r, ref pos);
			// A stored 0 is the null marker written by WriteTo, so it maps back to null instead of
			// going through FromBinary.
			if (val == 0)
				return null;
			return NullDate.FromBinary(val);
		}
	}

	public class YearRange_CustomValue : ICustomValue<YearRange>
	{
		public const int Version = 1;

		public void WriteTo(YearRange obj, Stream s)
		{
			// Casting to object makes this a reference check, which bypasses any == operator
			// YearRange may define.
			if ((object)obj == null)
			{
				RemotingUtils.WriteInteger(0, s);
				return;
			}
			RemotingUtils.WriteInteger(obj.ToBinary(), s);
		}

		public YearRange Read(byte[] r, ref int pos)
		{
			int val = RemotingUtils.ReadInteger(r, ref pos);
			if (val == 0)
				return null;
			return YearRange.FromBinary(val);
		}
	}
}
