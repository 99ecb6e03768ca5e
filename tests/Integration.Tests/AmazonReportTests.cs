/*
 * Runs GetReport end to end against the report service the tests point at and feeds each
 * downloaded file into the parsers. A zipped B2B sales CSV goes into GetExcelData, and a
 * tab-separated settlement text goes into GetDataTableFromCSV and GetSettlementInfo. Unknown
 * report ids and a wrong secret key must come back as error results.
 */
using System;
using System.Data;
using System.Linq;
using Integration;
using Xunit;
using Mode = Integration.AmazonIntegration.AmazonReportRequestMode;

namespace Integration.Tests
{
    public class AmazonReportTests
    {
        [Fact]
        public void GetReport_B2BReportIsZipThatGetExcelDataReads()
        {
            IntegrationRetObject ret = AmazonIntegration.GetReport("50512345001");

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            // JsonDataTable carries the path of the downloaded file, named after the report id.
            Assert.EndsWith("50512345001.zip", ret.JsonDataTable);
            DataTable dt = AmazonIntegration.GetExcelData(ret.JsonDataTable, Mode.B2B_SalesReport, AmazonIntegration.m_SellerID,
                new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), out string error);
            Assert.Equal("", error);
            Assert.Equal(new[] { "IN-PNQ2-1001", "IN-PNQ2-1002" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["Invoice Number"]));
            Assert.Equal("29AAFCK2345L1Z2", dt.Rows[0]["Customer Bill To Gstid"]);
            // Cell values stay strings as read from the CSV, so the amount keeps its two decimals.
            Assert.Equal("2832.00", dt.Rows[0]["Invoice Amount"]);

            // The CSV is looked for under the name of the mode, seller and period asked for.
            Assert.Null(AmazonIntegration.GetExcelData(ret.JsonDataTable, Mode.B2C_SalesReport, AmazonIntegration.m_SellerID,
                new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), out error));
            Assert.StartsWith("Unable to extract zip file", error);
        }

        [Fact]
        public void GetReport_SettlementTextFeedsGetSettlementInfo()
        {
            // The second argument gives the file extension, and this text uses tab as its column
            // separator.
            IntegrationRetObject ret = AmazonIntegration.GetReport("50512345003", "txt");
            DataTable dt = AmazonIntegration.GetDataTableFromCSV(ret.JsonDataTable, '\t');

            var list = AmazonIntegration.GetSettlementInfo(dt, "", "", "yyyyMMdd");

            // The refunded order sums to zero and gives no entry.
            Assert.Equal(new[] { "171-4400001-1000001", "171-4400002-1000002", "OthAmount" }, list.Select(s => s.order_id));
            var first = list[0];
            // Net pay is the sum of the other four: 800 - 8 - 60 - 20 = 712.
            Assert.Equal(new[] { 800.0, -8, -60, -20, 712 }, new[] { first.amount, first.tcs, first.charges, first.promo, first.net_pay });
            Assert.Equal("13579024681", first.settlement_id);
            Assert.Equal("2024-03-01 00:00:00", first.settlement_start_date);
            Assert.Equal("2024-03-17 00:00:00", first.settlement_deposite_date);
            // total_amount and the settlement dates come from the settlement header row, not from
            // the order's own lines.
            Assert.Equal(1562, first.total_amount);
            Assert.Equal(-50, list[2].net_pay);
            Assert.Contains("other-transaction Storage Fee -50", list[2].narration);
        }

        [Fact]
        public void GetReport_UnknownReportOrWrongSecretKeyIsError()
        {
            IntegrationRetObject unknown = AmazonIntegration.GetReport("50599999999");
            Assert.Equal(IntegrationReturnCode.Error, unknown.ReturnCode);
            Assert.Contains("50599999999 does not exist", unknown.Message);
            // Asked again, the report file of the failed call is free to open.
            Assert.Contains("50599999999 does not exist", AmazonIntegration.GetReport("50599999999").Message);

            string secret = AmazonIntegration.m_DeveleoperSecretKey;
            // The key is a static field shared by every call, so finally restores it even when an
            // assertion fails, keeping later tests on the right key.
            AmazonIntegration.m_DeveleoperSecretKey = "wrong secret";
            try
            {
                IntegrationRetObject ret = AmazonIntegration.GetReport("50512345002");
                Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
                Assert.Contains("signature", ret.Message);
            }
            finally
            {
                AmazonIntegration.m_DeveleoperSecretKey = secret;
            }
        }
    }
}
