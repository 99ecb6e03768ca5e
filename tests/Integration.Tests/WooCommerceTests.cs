/*
 * Runs WooCommerceIntegration.DownloadOrder and DownloadOrder_Old against the same stubbed shop
 * and expects the same answer from both: only completed orders inside the whole days of the range,
 * newest first. Ids fails the test with the returned message when the call is not Ok, then reads
 * Message as a JSON array of orders and keeps their ids.
 */
using System;
using System.Linq;
using Integration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Integration.Tests
{
    public class WooCommerceTests
    {
        private const string Key = "ck_4a1e90c2", Secret = "cs_b73f5d18";

        private static int[] Ids(IntegrationRetObject ret)
        {
            Assert.True(ret.ReturnCode == IntegrationReturnCode.Ok, ret.Message);
            return JArray.Parse(ret.Message).Select(o => (int)o["id"]).ToArray();
        }

        [Fact]
        public void DownloadOrder_GetsCompletedOrdersOfTheWholeDays()
        {
            var ret = WooCommerceIntegration.DownloadOrder(Key, Secret, "https://shop.example.com", "01/03/2024", "15/03/2024");

            // 701 at 00:05 on the first day, 705 at 23:55 on the last; 702 and 704 are not completed.
            Assert.Equal(new[] { 705, 703, 701 }, Ids(ret));
        }

        [Fact]
        public void DownloadOrder_Old_GetsCompletedOrdersOfTheWholeDays()
        {
            // The base address here ends in a slash and still reaches the same orders, so the
            // trailing slash is tolerated.
            var ret = WooCommerceIntegration.DownloadOrder_Old(Key, Secret, "https://shop.example.com/", "01/03/2024", "15/03/2024");

            Assert.Equal(new[] { 705, 703, 701 }, Ids(ret));
        }

        [Fact]
        public void BareShopName_IsCalledAsHttpsNameDotCom()
        {
            Assert.Equal(new[] { 41 }, Ids(WooCommerceIntegration.DownloadOrder("ck_91d0aa37", "cs_0c6e2b54", "myshop", "01/03/2024", "31/03/2024")));
            Assert.Equal(new[] { 41 }, Ids(WooCommerceIntegration.DownloadOrder_Old("ck_91d0aa37", "cs_0c6e2b54", "/myshop/", "01/03/2024", "31/03/2024")));
        }

        [Fact]
        public void WrongSecret_IsAnErrorNamingTheStatusCode()
        {
            var downloads = new Func<string, string, string, string, string, IntegrationRetObject>[]
            {
                WooCommerceIntegration.DownloadOrder, WooCommerceIntegration.DownloadOrder_Old
            };
            // Both methods go through one Func list, so each must report a rejected secret as
            // Error with the fixed prefix and the Unauthorized status in Message.
            foreach (var download in downloads)
            {
                var ret = download(Key, "cs_wrong", "https://shop.example.com", "01/03/2024", "15/03/2024");

                Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
                Assert.StartsWith("Response Status Code is not OK", ret.Message);
                Assert.Contains("Unauthorized", ret.Message);
            }
        }
    }
}
