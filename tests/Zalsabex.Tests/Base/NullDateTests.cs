/*
 * Checks the partial-date types, in which a zero part means unknown. It covers NullDateValue's
 * ordering, emptiness, and binary and integer forms, and NullDate's validity, comparison operators
 * and text parsing. It also checks NullDateTime's text round trip, and YearRange with its binary
 * form and widest range.
 */
using System;
using System.Linq;
using Xunit;

namespace Zalsabex.Tests.Foundation
{
    public class NullDateTests
    {
        [Fact]
        public void NullDateValue_OrdersByYearMonthDayWithUnknownPartsFirst()
        {
            var yearOnly = new NullDateValue(2001, 0, 0);
            var march = new NullDateValue(2001, 3, 0);
            var march7 = new NullDateValue(2001, 3, 7);
            var dec1999 = new NullDateValue(1999, 12, 31);

            // Trace: Empty sorts first, then the 1999 date, then within 2001 the year-only value,
            // March, and March 7, since an unknown month or day sorts before any known one.
            var sorted = new[] { march7, NullDateValue.Empty, march, dec1999, yearOnly }.OrderBy(x => x).ToArray();
            Assert.Equal(new[] { NullDateValue.Empty, dec1999, yearOnly, march, march7 }, sorted);
            Assert.True(march7 > march && march >= yearOnly && dec1999 < yearOnly && march7 <= march7);
            Assert.Equal(march7, new[] { march, march7, dec1999 }.Max());
        }

        [Fact]
        public void NullDateValue_EmptyHoldsNoDateAndBinaryKeepsPartialDates()
        {
            Assert.False(NullDateValue.Empty.HasValue);
            Assert.Null(NullDateValue.Empty.ToNullDate());
            // A month alone is enough for HasValue, even when the year is zero.
            Assert.True(new NullDateValue(0, 5, 0).HasValue);

            var v = new NullDateValue(1985, 7, 0);
            // The unknown day must survive both the binary and the Int32 forms.
            Assert.Equal(v, NullDateValue.FromBinary(NullDateValue.ToBinary(v)));
            Assert.Equal(v, NullDateValue.FromInt32(v.ToInt32()));
            // Unknown parts appear as 00 in the text.
            Assert.Equal("19850700", v.ToYYYYMMDDString());
            // ToDateTime fills the unknown day with 1.
            Assert.Equal(new DateTime(1985, 7, 1), v.ToDateTime());
        }

        [Fact]
        public void NullDate_EmptinessAndValidity()
        {
            Assert.True(new NullDate().IsEmpty);
            // 0 means unknown, the same as null.
            var year = new NullDate(2001, 0, 0);
            Assert.False(year.IsEmpty);
            // AnyEmpty is true when any part is unknown; IsEmpty is true only when all are.
            Assert.True(year.AnyEmpty);
            Assert.Equal(0, year.Month);
            Assert.True(year.IsValid);

            // Validity follows the calendar: February 29 is valid only in a leap year, and the
            // month must be at most 12.
            Assert.False(new NullDate(2001, 2, 29).IsValid);
            Assert.True(new NullDate(2004, 2, 29).IsValid);
            Assert.False(new NullDate(2001, 13, 0).IsValid);
            // ToDateTime throws for an invalid date rather than adjusting it.
            Assert.Throws<ArgumentOutOfRangeException>(() => new NullDate(2001, 2, 29).ToDateTime());
        }

        [Fact]
        public void NullDate_OrderingEqualityAndBinary()
        {
            var a = new NullDate(2001, 3, 7);
            var b = NullDate.FromBinary(a.ToBinary());
            Assert.True(a == b);
            Assert.False(a != b);
            // Same ordering as NullDateValue: an unknown month sorts before a known one.
            Assert.True(new NullDate(2001, 0, 0) < a);
            Assert.True(a >= new NullDate(2001, 3, 0));
            // As with nullable values, any comparison with null is false.
            Assert.False(a >= null);
            Assert.False(null < a);
            // The cast selects NullDate's operator, under which two nulls are equal.
            Assert.True((NullDate) null == null);
            Assert.False(a == null);
        }

        [Theory]
        [InlineData("2001")]
        [InlineData("2001-03")]
        [InlineData("2001-03-07")]
        public void NullDate_ParseReadsWhatToStringWrites(string text)
        {
            // Each precision writes only its known parts, so Parse followed by ToString gives the
            // input back.
            Assert.Equal(text, NullDate.Parse(text).ToString());
        }

        [Fact]
        public void NullDateTime_TextRoundTripAndValidity()
        {
            var t = new NullDateTime(2001, 3, 7, 14, 5, 9);
            Assert.Equal("2001-03-07 14:05:09", t.ToString());
            Assert.Equal(new DateTime(2001, 3, 7, 14, 5, 9), NullDateTime.Parse(t.ToString()).ToDateTime());
            Assert.False(t.AnyEmpty);
            Assert.True(t.IsValid);
            // Hour, minute and second are range-checked as well.
            Assert.False(new NullDateTime(2001, 3, 7, 99, 99, 99).IsValid);
            Assert.True(new NullDateTime().IsEmpty);
            Assert.Throws<FormatException>(() => NullDateTime.Parse("yesterday"));
        }

        [Fact]
        public void YearRange_BinaryRoundTripAndWidestRangeKeepsItsEnds()
        {
            // Length counts years after the start, so the end year is 1990 + 9 = 1999.
            var r = new YearRange(1990, 9);
            Assert.Equal(1999, r.EndYear);
            var back = YearRange.FromBinary(r.ToBinary());
            Assert.Equal((1990, 9), (back.StartYear, back.Length));
            // A range starting at -50 with length 0 must encode to a nonzero value and decode its
            // negative start.
            Assert.NotEqual(0, new YearRange(-50, 0).ToBinary());
            Assert.Equal(-50, YearRange.FromBinary(new YearRange(-50, 0).ToBinary()).StartYear);

            // Both ends are kept exactly, even though their difference does not fit in an int.
            var all = YearRangeValue.FromStartEnd(int.MinValue, int.MaxValue);
            Assert.Equal((int.MinValue, int.MaxValue), (all.StartYear, all.EndYear));
            Assert.False(YearRangeValue.Empty.HasValue);
            Assert.Null(YearRangeValue.Empty.ToYearRange());
        }
    }
}
