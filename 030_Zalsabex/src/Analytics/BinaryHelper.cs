using System;
using System.Collections.Generic;
using System.IO;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Analytics
{
    /// <summary>
    /// The binary form the analytics store keeps events in: single values are written as the
    /// remoting layer writes them (RemotingUtils), lists as an Int32 count and their items. Each
    /// Read takes what the matching Write put down, in the same order.
    /// </summary>
    internal static class BinaryHelper
    {
        public static void WriteByte(byte v, Stream s) => RemotingUtils.WriteByte(v, s);
        public static byte ReadByte(byte[] r, ref int pos) => RemotingUtils.ReadByte(r, ref pos);
        public static void WriteInteger(int v, Stream s) => RemotingUtils.WriteInteger(v, s);
        public static int ReadInteger(byte[] r, ref int pos) => RemotingUtils.ReadInteger(r, ref pos);
        public static void WriteLong(long v, Stream s) => RemotingUtils.WriteLong(v, s);
        public static long ReadLong(byte[] r, ref int pos) => RemotingUtils.ReadLong(r, ref pos);
        public static void WriteDouble(double v, Stream s) => RemotingUtils.WriteDouble(v, s);
        public static double ReadDouble(byte[] r, ref int pos) => RemotingUtils.ReadDouble(r, ref pos);
        public static void WriteBoolean(bool v, Stream s) => RemotingUtils.WriteBoolean(v, s);
        public static bool ReadBoolean(byte[] r, ref int pos) => RemotingUtils.ReadBoolean(r, ref pos);
        public static void WriteDateTime(DateTime v, Stream s) => RemotingUtils.WriteDateTime(v, s);
        public static DateTime ReadDateTime(byte[] r, ref int pos) => RemotingUtils.ReadDateTime(r, ref pos);
        public static void WriteString(string v, Stream s) => RemotingUtils.WriteString(v, s);
        public static string ReadString(byte[] r, ref int pos) => RemotingUtils.ReadString(r, ref pos);
        public static void WriteOptionalString(string v, Stream s) => RemotingUtils.WriteOptionalString(v, s);
        public static string ReadOptionalString(byte[] r, ref int pos) => RemotingUtils.ReadOptionalString(r, ref pos);

        public static void WriteLongList(ICollection<long> v, Stream s) => _WriteList(v, s, WriteLong);
        public static long[] ReadLongList(byte[] r, ref int pos) => _ReadList(r, ref pos, ReadLong);
        public static void WriteDoubleList(ICollection<double> v, Stream s) => _WriteList(v, s, WriteDouble);
        public static double[] ReadDoubleList(byte[] r, ref int pos) => _ReadList(r, ref pos, ReadDouble);
        public static void WriteDateTimeList(ICollection<DateTime> v, Stream s) => _WriteList(v, s, WriteDateTime);
        public static DateTime[] ReadDateTimeList(byte[] r, ref int pos) => _ReadList(r, ref pos, ReadDateTime);
        public static void WriteBooleanList(ICollection<bool> v, Stream s) => _WriteList(v, s, WriteBoolean);
        public static bool[] ReadBooleanList(byte[] r, ref int pos) => _ReadList(r, ref pos, ReadBoolean);
        public static void WriteStringList(ICollection<string> v, Stream s) => _WriteList(v, s, WriteString);
        public static string[] ReadStringList(byte[] r, ref int pos) => _ReadList(r, ref pos, ReadString);

        delegate T _Reader<T>(byte[] r, ref int pos);

        static void _WriteList<T>(ICollection<T> v, Stream s, Action<T, Stream> write)
        {
            WriteInteger(v.Count, s);
            foreach (var x in v)
                write(x, s);
        }

        static T[] _ReadList<T>(byte[] r, ref int pos, _Reader<T> read)
        {
            var ret = new T[ReadInteger(r, ref pos)];
            for (int i = 0; i < ret.Length; i++)
                ret[i] = read(r, ref pos);
            return ret;
        }
    }
}
