/*
 * Checks runtime bit values. A declared bit reads its default until an override is set and is
 * clamped to its floor. A stored value of the wrong type falls back to the caller's default, and
 * an override that JSON cannot carry is refused while the old value stays. Every override is
 * cleared in finally so the process-wide state returns to its defaults.
 */
using System;
using Zalsabex.BitsManagement;
using Zalsabex.BitsManagement.Contracts;
using Xunit;

namespace Zalsabex.Tests.Broker
{
    // Bits is process-wide state: these tests set and clear overrides, so they run one at a time.
    [Collection("Bits")]
    public class BitsTests
    {
        /// <summary>
        /// The name under which Bits stores the value that BitsModel.Account.HeartbeatInterval
        /// reads.
        /// </summary>
        const string HeartbeatPath = "zalsabex.broker.account.heartbeat_interval";

        [Fact]
        public void DeclaredBit_ReadsItsDeclaredDefaultUntilAValueIsSetAtRunTime()
        {
            Assert.Equal(300, BitsModel.Account.HeartbeatInterval);
            Assert.Equal(BitProvenance.Default, Bits.ProvenanceOf(HeartbeatPath));

            Bits.SetOverride(HeartbeatPath, 120);
            try
            {
                Assert.Equal(120, BitsModel.Account.HeartbeatInterval);
                Assert.Equal(BitProvenance.Override, Bits.ProvenanceOf(HeartbeatPath));
            }
            finally
            {
                Bits.ClearOverride(HeartbeatPath);
            }

            // After clearing, the declared default is read again, not the last override.
            Assert.Equal(300, BitsModel.Account.HeartbeatInterval);
        }

        [Fact]
        public void DeclaredBit_ClampsASetValueToItsDeclaredFloor()
        {
            Bits.SetOverride(HeartbeatPath, 0);
            try
            {
                // 0 is below the declared floor, so the read gives 1.
                Assert.Equal(1, BitsModel.Account.HeartbeatInterval);
            }
            finally
            {
                Bits.ClearOverride(HeartbeatPath);
            }
        }

        [Fact]
        public void Bit_FallsBackToTheDefaultOnAValueOfTheWrongType()
        {
            const string name = "zalsabex.tests.broker.bits.wrong_type";
            Bits.SetOverride(name, "many");
            try
            {
                // A string stored where an int is asked for yields the given fallback of 30.
                Assert.Equal(30, Bits.Get(name).GetInt(30));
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
            Bits.SetOverride(name, 2.5);
            try
            {
                // NaN has no JSON form, so SetOverride throws and 2.5 stays in place.
                Assert.Throws<ArgumentException>(() => Bits.SetOverride(name, double.NaN));
                Assert.Equal(2.5, Bits.Get(name).GetDouble(1.0));
            }
            finally
            {
                Bits.ClearOverride(name);
            }
        }
    }
}
