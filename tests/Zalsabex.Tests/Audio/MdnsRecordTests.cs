/*
 * Builds a DNS response with the wire helpers the discovery uses for its queries, then reads it
 * back with the helpers and TXT parser of its answer path. The message holds a header of six
 * 16-bit fields and two answers: a TXT record, and an SRV record whose owner name is a compression
 * pointer. Reading must land exactly on the end of the message. A second test checks that a
 * compression pointer aimed at itself throws instead of looping.
 */
using System;
using System.IO;
using Xunit;
using Zalsabex.Audio.Mdns;

namespace Zalsabex.Tests.Audio
{
    // mDNS records as the discovery writes them (its query path) and reads them (its answer
    // path): the DNS wire helpers and the TXT parser.
    public class MdnsRecordTests
    {
        const string Service = "Kitchen@Speaker._raop._tcp.local";

        static byte[] Answer()
        {
            using var ms = new MemoryStream();
            ms.WriteDNSShort(0);                          // id
            ms.WriteDNSShort(unchecked((short)0x8400));   // response, authoritative
            ms.WriteDNSShort(0);                          // questions
            ms.WriteDNSShort(2);                          // answers
            ms.WriteDNSShort(0);
            // These are the authority and additional counts, both zero.
            ms.WriteDNSShort(0);

            // TXT
            ms.WriteDNSName(Service);
            // Type 16 (TXT), class 1 (IN), TTL 4500 seconds.
            ms.WriteDNSShort(0x10);
            ms.WriteDNSShort(1);
            ms.WriteDNSLong(4500);
            // The record data is built in its own stream first, because its length must be written
            // before it.
            using (var txt = new MemoryStream())
            {
                txt.WriteDNSTXT("txtvers=1");
                txt.WriteDNSTXT("am=AudioAccessory5,1");
                txt.WriteDNSTXT("pk=ab=cd");
                ms.WriteDNSShort((short)txt.Length);
                txt.WriteTo(ms);
            }

            // SRV, its owner name compressed to a pointer at the TXT record's name (offset 12)
            ms.WriteByte(0xC0);
            // Offset 12 is where the first name starts, just after the header's six 2-byte fields.
            ms.WriteByte(12);
            ms.WriteDNSShort(0x21);
            ms.WriteDNSShort(1);
            ms.WriteDNSLong(120);
            using (var srv = new MemoryStream())
            {
                srv.WriteDNSShort(0);
                srv.WriteDNSShort(0);
                // 49153 is above short.MaxValue, so it goes in as the short with the same 16 bits
                // (-16383); the reader gives back 49153.
                srv.WriteDNSShort(unchecked((short)49153));
                srv.WriteDNSName("Kitchen.local");
                ms.WriteDNSShort((short)srv.Length);
                srv.WriteTo(ms);
            }
            return ms.ToArray();
        }

        [Fact]
        public void TxtAndSrvRecords_WrittenAndParsedBack()
        {
            var b = Answer();
            var pos = 0;
            b.ReadDNSShort(ref pos);
            Assert.Equal(0x8400, b.ReadDNSShort(ref pos));
            Assert.Equal(0, b.ReadDNSShort(ref pos));
            Assert.Equal(2, b.ReadDNSShort(ref pos));
            b.ReadDNSShort(ref pos);
            b.ReadDNSShort(ref pos);

            Assert.Equal(Service, b.ReadDNSName(ref pos));
            Assert.Equal(0x10, b.ReadDNSShort(ref pos));
            Assert.Equal(1, b.ReadDNSShort(ref pos));
            Assert.Equal(4500, b.ReadDNSLong(ref pos));
            var txt = MdnsTxtParser.Parse(b.ReadDNSBytes(b.ReadDNSShort(ref pos), ref pos));
            // The test looks up the "txtvers" key as "TXTVERS", and "pk=ab=cd" splits at the first
            // '=' only, leaving "ab=cd".
            Assert.Equal("1", txt["TXTVERS"]);
            Assert.Equal("AudioAccessory5,1", txt["am"]);
            Assert.Equal("ab=cd", txt["pk"]);

            Assert.Equal(Service, b.ReadDNSName(ref pos));
            Assert.Equal(0x21, b.ReadDNSShort(ref pos));
            Assert.Equal(1, b.ReadDNSShort(ref pos));
            Assert.Equal(120, b.ReadDNSLong(ref pos));
            // The record's end is its data length plus the position just after the length field;
            // reading the SRV fields must stop exactly there.
            var end = b.ReadDNSShort(ref pos) + pos;
            b.ReadDNSShort(ref pos);
            b.ReadDNSShort(ref pos);
            Assert.Equal(49153, b.ReadDNSShort(ref pos));
            Assert.Equal("Kitchen.local", b.ReadDNSName(ref pos));
            Assert.Equal(end, pos);
            Assert.Equal(b.Length, pos);
        }

        [Fact]
        public void ReadDNSName_RefusesAPointerLoop()
        {
            // A name whose compression pointer points at itself.
            var b = new byte[] { 0, 0, 0xC0, 0x02 };
            var pos = 2;
            Assert.Throws<FormatException>(() => b.ReadDNSName(ref pos));
        }
    }
}
