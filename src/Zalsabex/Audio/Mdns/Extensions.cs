/*
 * Big-endian integer, DNS name and TXT string encoding for building mDNS queries, plus readers
 * that walk a received packet through a position the caller passes by ref. Each reader moves that
 * position past what it consumed, so calls must follow the record layout in order. Names follow
 * compression pointers by recursion.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Zalsabex.Audio.Mdns
{
    public static class Extensions
    {
        /// <summary>
        /// Writes the four bytes most significant first, as DNS requires: 0x01020304 goes out as 01
        /// 02 03 04.
        /// </summary>
        public static void WriteDNSLong(this Stream s, int v) {
            s.WriteByte ((byte) ((v >> 24) & 0xff));
            s.WriteByte ((byte) ((v >> 16) & 0xff));
            s.WriteByte ((byte) ((v >> 8) & 0xff));
            s.WriteByte ((byte) ((v) & 0xff));
        }
        public static void WriteDNSShort(this Stream s, short v) {
            s.WriteByte ((byte) ((v >> 8) & 0xff));
            s.WriteByte ((byte) ((v) & 0xff));
        }

        /// <summary>
        /// Each dot-separated label becomes a length byte and its UTF-8 bytes, and a zero byte
        /// closes the name. No compression is written, so "a.bc" becomes 01 'a' 02 'b' 'c' 00.
        /// </summary>
        public static void WriteDNSName(this Stream s, string name) {
            var names = name.Split ('.');
            foreach (var n in names) {
                var bytes = Encoding.UTF8.GetBytes (n);
                s.WriteByte ((byte)bytes.Length);
                s.Write (bytes, 0, bytes.Length);
            }

            s.WriteByte(0);
        }

        public static string ReadDNSName(this byte[] bs, ref int pos, int depth = 0) {
            // A pointer chain 50 deep, as from a pointer aimed at itself, ends in a
            // FormatException instead of unbounded recursion.
            if (depth == 50) {
                Base.Log.WriteWarning ("[mdns/discovery] while parsing DNS packet. DNS name exceeded recursion limit:");
                Base.Log.WriteWarning (Eldelin.Utils.ToXxd (bs, 0, bs.Length));
                throw new FormatException ();
            }
            var namelist = new List<string>();

            for (;;) {
                var nlen = bs [pos++];

                if (nlen == 0) {
                    //
                    // done
                    //
                    break;
                }

                if ((nlen & 0xC0) == 0xC0) {
                    // RFC 1035 §4.1.4 message compression: the low six bits of this byte and
                    // the next byte form a 14-bit offset into the packet.
                    var offset = ((nlen & ~0xC0) << 8) | bs[pos++];
                    // offset is a copy, so the recursive read leaves the caller's pos just past
                    // the two pointer bytes. A pointer always ends the name, and any labels read
                    // before it are joined ahead of the pointed-to name.
                    namelist.Add (ReadDNSName (bs, ref offset, depth + 1));
                    break;
                }

                var name = Encoding.UTF8.GetString (bs, pos, nlen);
                namelist.Add (name);
                pos += nlen;
            }

            return string.Join (".", namelist);
        }

        public static int ReadDNSLong(this byte[] bs, ref int pos) {
            // The result is a signed int, so a first byte of 0x80 or more gives a negative value.
            var v = (bs [pos + 0] << 24) | (bs[pos + 1] << 16) | (bs [pos + 2] << 8) | (bs[pos + 3]);
            pos += 4;
            return v;
        }

        public static int ReadDNSShort(this byte[] bs, ref int pos) {
            // Always 0 to 65535, because both bytes are promoted to non-negative ints before
            // shifting.
            var v = (bs [pos + 0] << 8) | (bs[pos + 1]);
            pos += 2;
            return v;
        }

        public static byte[] ReadDNSBytes(this byte[] bs, int len, ref int pos) {
            var ret = new byte[len];
            // Throws ArgumentException when len runs past the end of bs, and in that case pos
            // stays unchanged.
            Buffer.BlockCopy(bs, pos, ret, 0, len);
            pos += len;
            return ret;
        }

        public static void WriteDNSTXT(this Stream s, string txtrec) {
            // Writes one length-prefixed character string, the form TXT record data takes.
            var bytes = Encoding.UTF8.GetBytes (txtrec);
            s.WriteByte ((byte)bytes.Length);
            s.Write (bytes, 0, bytes.Length);
        }
    }
}
