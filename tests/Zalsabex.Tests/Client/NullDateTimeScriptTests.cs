/*
 * Checks the script-facing time_as_string of NullDateTime: a missing hour, minute and second leave
 * the parts around the colons empty, and set values are printed as two digits each.
 */
using Zalsabex.Client;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class NullDateTimeScriptTests
    {
        [Fact]
        public void TimeAsString_OfADateWithoutTime_LeavesThePartsEmpty()
        {
            Assert.Equal("::", brooexposure_NullDateTime.property_get_time_as_string(new NullDateTime(2001, 3, 7, null, null, null)));
            Assert.Equal("14:05:09", brooexposure_NullDateTime.property_get_time_as_string(new NullDateTime(2001, 3, 7, 14, 5, 9)));
        }
    }
}
