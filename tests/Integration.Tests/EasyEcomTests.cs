/*
 * Runs the integration against the order service the tests point at. It covers paged order and
 * return fetches filtered by marketplace, status and date kind, and bulk stock updates split into
 * batches. It also checks that failures keep the password and API key out of messages. The helpers
 * unwrap the JSON list of raw page bodies that a successful fetch returns and pull row ids out of
 * each page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Integration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Integration.Tests
{
    public class EasyEcomTests
    {
        private static EasyEcomIntegration.Setup Setup(string password = "Easy#2024")
        {
            return new EasyEcomIntegration.Setup { email = "erp@shop.example", password = password, location_key = "ne4521", api_key = "ak-7f3c91" };
        }

        // The pages GetOrder/GetReturnOrder collected, and the ids of their rows.
        private static List<string> Pages(IntegrationRetObject ret)
        {
            // The message is shown when the call failed, so a broken fetch reports why instead of
            // a bare false.
            Assert.True(ret.ReturnCode == IntegrationReturnCode.Ok, ret.Message);
            return JsonConvert.DeserializeObject<List<string>>(ret.JsonDataTable);
        }

        private static int[] Ids(List<string> pages, string list, string id)
        {
            // Ids run across pages in page order, then in row order within each page.
            return pages.SelectMany(p => JObject.Parse(p)["data"][list]).Select(o => (int)o[id]).ToArray();
        }

        [Fact]
        public void GetOrder_JoinsPagesThroughNextUrl_OnlyListedMarketplaces()
        {
            string log = Path.Combine(IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Log), "EasyEcom" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            // Only bytes appended after this point are checked, so log lines from earlier calls on
            // the same day do not count.
            int logged = File.Exists(log) ? File.ReadAllBytes(log).Length : 0;

            var pages = Pages(EasyEcomIntegration.GetOrder(Setup(), "01/03/2024", "31/03/2024", false, false));

            // Three pages come back, joined by following each page's next URL.
            Assert.Equal(3, pages.Count);
            // Statuses 7 and 10 of the listed marketplaces; 1008 at 23:30 on the last day.
            Assert.Equal(new[] { 1001, 1002, 1003, 1006, 1008 }, Ids(pages, "orders", "order_id"));
            // The token request is logged, but not the token the service handed out.
            string written = Encoding.UTF8.GetString(File.ReadAllBytes(log).Skip(logged).ToArray());
            Assert.Contains("access/token", written);
            Assert.DoesNotContain("jwt_token", written);
        }

        [Fact]
        public void GetOrder_MarketPlaceCase_SendsNoMarketplaceFilter()
        {
            var pages = Pages(EasyEcomIntegration.GetOrder(Setup(), "01/03/2024", "31/03/2024", true, false));

            // Without the marketplace filter, order 1004 from an unlisted marketplace appears as
            // well.
            Assert.Equal(new[] { 1001, 1002, 1003, 1004, 1006, 1008 }, Ids(pages, "orders", "order_id"));
        }

        [Fact]
        public void GetOrder_OnInvoiceDate_TakesInvoicedStatusOnly()
        {
            var pages = Pages(EasyEcomIntegration.GetOrder(Setup(), "01/03/2024", "31/03/2024", false, true));

            // The order here follows the service's listing by invoice date, not the order id.
            Assert.Equal(new[] { 1007, 1001, 1003 }, Ids(pages, "orders", "order_id"));
        }

        [Fact]
        public void GetOrder_RangeWithoutOrders_IsNoDataFound()
        {
            // An empty range is an error rather than an Ok result with no pages.
            var ret = EasyEcomIntegration.GetOrder(Setup(), "01/01/2023", "31/01/2023", true, false);

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.Equal("No Data Found", ret.Message);
        }

        [Fact]
        public void WrongPassword_FailsAtTheToken_WithPasswordMasked()
        {
            var ret = EasyEcomIntegration.GetOrder(Setup("wrong-pass"), "01/03/2024", "31/03/2024", false, false);

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.Contains("access/token", ret.Message);
            // The message names the token endpoint and its 401 status, so the failure happens at
            // login.
            Assert.Contains("(401)", ret.Message);
            Assert.DoesNotContain("wrong-pass", ret.Message);
        }

        [Fact]
        public void GetReturnOrder_JoinsPages()
        {
            var pages = Pages(EasyEcomIntegration.GetReturnOrder(Setup(), "01/03/2024", "31/03/2024", false));

            Assert.Equal(2, pages.Count);
            Assert.Equal(new[] { 501, 502, 503 }, Ids(pages, "credit_notes", "credit_note_id"));
        }

        [Fact]
        public void BulkInventoryUpdate_SendsBatchesOf500_AndGetItemShowsTheNewStock()
        {
            string sizesFile = Path.Combine(Environment.GetEnvironmentVariable("STUBS_DIR"), "easyecom-bulk-sizes.txt");
            // The file gets one line per batch received, and counting its lines first keeps
            // earlier runs out of the check.
            int before = File.Exists(sizesFile) ? File.ReadAllLines(sizesFile).Length : 0;
            var updates = Enumerable.Range(1, 1203)
                .Select(n => new EasyEcomIntegration.InventoryUpdateInfo { sku = "SKU-" + n.ToString("0000"), quantity = 1000 + n })
                .ToList();

            var ret = EasyEcomIntegration.BulkInventoryUpdate(Setup(), updates);

            Assert.True(ret.ReturnCode == IntegrationReturnCode.Ok, ret.Message);
            // 1203 updates split as 500 + 500 + 203.
            Assert.Equal(new[] { "500", "500", "203" }, File.ReadAllLines(sizesFile).Skip(before));
            var item = EasyEcomIntegration.GetItem(Setup());
            Assert.Equal(IntegrationReturnCode.Ok, item.ReturnCode);
            var stock = JArray.Parse(item.JsonDataTable).ToDictionary(p => (string)p["sku"], p => (double)p["inventory"]);
            // The catalog holds 1250 SKUs. Each updated SKU n carries 1000 + n, so SKU-0001 has
            // 1001 and SKU-1203 has 2203, while SKU-1204, outside the update, keeps its 25.
            Assert.Equal(1250, stock.Count);
            Assert.Equal(1001, stock["SKU-0001"]);
            Assert.Equal(2203, stock["SKU-1203"]);
            Assert.Equal(25, stock["SKU-1204"]);
        }

        [Fact]
        public void BulkInventoryUpdate_UnknownSku_IsRefused()
        {
            // A non-ASCII SKU takes more bytes than characters; the body must still reach the service.
            var updates = new List<EasyEcomIntegration.InventoryUpdateInfo>
            {
                new EasyEcomIntegration.InventoryUpdateInfo { sku = "NO-SUCH-SKU-é", quantity = 3 }
            };

            var ret = EasyEcomIntegration.BulkInventoryUpdate(Setup(), updates);

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            // The refusal arrives as HTTP 400, and the message must not contain the API key given
            // in Setup.
            Assert.Contains("(400)", ret.Message);
            Assert.DoesNotContain("ak-7f3c91", ret.Message);
        }
    }
}
