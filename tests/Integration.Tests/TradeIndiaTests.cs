/*
 * Checks TradeIndiaIntegration.SaveLead against a fixed set of inquiries. A valid key and range
 * returns a JSON array whose rfi_id values come back in a set order. An empty range, a rejected
 * key or a date not written day/month/year each give Error, with a telltale text inside Message.
 */
using System.Linq;
using Integration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Integration.Tests
{
    public class TradeIndiaTests
    {
        /// <summary>
        /// Only the key varies between calls, so the theory can pass in a rejected one while the
        /// account ids stay fixed.
        /// </summary>
        private static TradeIndiaIntegration.IntegrationSetup Setup(string key = "f1c9a0b7e24d")
        {
            return new TradeIndiaIntegration.IntegrationSetup { user_id = "3318842", profile_id = "61190273", key = key };
        }

        [Fact]
        public void SaveLead_ReturnsTheInquiriesOfTheRange()
        {
            // The from value carries a time part and still parses, unlike the year-first date in
            // the theory below.
            var ret = TradeIndiaIntegration.SaveLead(Setup(), "01/03/2024 10:00:00", "15/03/2024");

            Assert.True(ret.ReturnCode == IntegrationReturnCode.Ok, ret.Message);
            Assert.Equal(new[] { "88120451", "88120977", "88121310" }, JArray.Parse(ret.Message).Select(i => (string)i["rfi_id"]));
        }

        [Theory]
        [InlineData("f1c9a0b7e24d", "01/05/2024", "31/05/2024", "[]")]
        [InlineData("bad-key", "01/03/2024", "15/03/2024", "Error_Message")]
        [InlineData("f1c9a0b7e24d", "2024-03-01", "15/03/2024", "Exception: Trade India GetURL Converting Date")]
        public void SaveLead_IsAnError_ForNoInquiriesABadKeyOrADateNotDayMonthYear(string key, string from, string to, string expected)
        {
            var ret = TradeIndiaIntegration.SaveLead(Setup(key), from, to);

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.Contains(expected, ret.Message);
        }
    }
}
