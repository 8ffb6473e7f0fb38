using System;
using Zalsabex.BitsManagement;
using Xunit;

namespace Zalsabex.Tests.Broker
{
    public class BitsTests
    {
        [Fact]
        public void Bit_ReadsItsDefaultUntilAValueIsSetAtRunTime()
        {
            const string name = "zalsabex.tests.broker.bits.run_time_value";
            Bit bit = Bits.Get(name);

            Assert.Equal(30, bit.GetInt(30));

            Bits.SetOverride(name, 45);
            try
            {
                Assert.Equal(45, bit.GetInt(30));
                Assert.Equal(BitProvenance.Override, Bits.ProvenanceOf(name));
            }
            finally
            {
                Bits.ClearOverride(name);
            }

            Assert.Equal(30, bit.GetInt(30));
            Assert.Equal(BitProvenance.Default, Bits.ProvenanceOf(name));
        }

        [Fact]
        public void Bit_ClampsASetValueAndFallsBackOnAValueOfTheWrongType()
        {
            const string name = "zalsabex.tests.broker.bits.bounded_value";
            Bit bit = Bits.Get(name);

            Bits.SetOverride(name, 250);
            try
            {
                Assert.Equal(100, bit.GetInt(30, 0, 100));

                Bits.SetOverride(name, "many");
                Assert.Equal(30, bit.GetInt(30));
            }
            finally
            {
                Bits.ClearOverride(name);
            }
        }

        [Fact]
        public void SetOverride_RefusesAValueJsonCannotCarryAndKeepsTheOldOne()
        {
            const string name = "zalsabex.tests.broker.bits.refused_value";
            Bit bit = Bits.Get(name);

            Bits.SetOverride(name, 2.5);
            try
            {
                Assert.Throws<ArgumentException>(() => Bits.SetOverride(name, double.NaN));
                Assert.Equal(2.5, bit.GetDouble(1.0));
            }
            finally
            {
                Bits.ClearOverride(name);
            }
        }
    }
}
