/*
 * Unit tests of the report helpers on local data: column and report-type maps, grouping settlement
 * rows into per-order entries, date parsing under each format, reading a CSV out of a zip, and
 * loading delimited text. Each test gets its own temporary folder, created in the constructor and
 * deleted with its contents in Dispose, because xUnit builds a new instance per test.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using Integration;
using Xunit;
using Mode = Integration.AmazonIntegration.AmazonReportRequestMode;

namespace Integration.Tests
{
    public class AmazonTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "amazon-" + Guid.NewGuid().ToString("N"));

        public AmazonTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void GetReportColumn_B2BAddsBillToGstAndBuyerColumns()
        {
            var b2b = AmazonIntegration.GetReportColumn(Mode.B2B_SalesReport);
            var b2c = AmazonIntegration.GetReportColumn(Mode.B2C_SalesReport);

            // The B2B map has seven extra entries, among them the buyer name and the bill-to
            // GSTIN; each key maps to the CSV header text it is read from.
            Assert.Equal(b2c.Count + 7, b2b.Count);
            Assert.Equal("Hsn_sac", b2c["hsn"]);
            Assert.Equal("Buyer Name", b2b["Buyer_Name"]);
            Assert.Equal("Customer Bill To Gstid", b2b["Customer_Bill_To_Gstid"]);
            Assert.False(b2c.ContainsKey("Buyer_Name"));
        }

        [Fact]
        public void GetReportType_MapsEachModeAndBlankForOthers()
        {
            Assert.Equal("GET_GST_MTR_B2B_CUSTOM", AmazonIntegration.GetReportType(Mode.B2B_SalesReport));
            Assert.Equal("GET_GST_MTR_B2C_CUSTOM", AmazonIntegration.GetReportType(Mode.B2C_SalesReport));
            Assert.Equal("GET_V2_SETTLEMENT_REPORT_DATA_FLAT_FILE_V2", AmazonIntegration.GetReportType(Mode.Payment_SettlementReport));
            // A mode with no mapping, here the undefined value 9 cast to the enum, yields an empty
            // string.
            Assert.Equal("", AmazonIntegration.GetReportType((Mode)9));
        }

        private static DataTable SettlementTable()
        {
            DataTable dt = new DataTable();
            // The nine columns of a flat settlement file, all strings, in file order.
            foreach (string col in new[] { "settlement-id", "settlement-start-date", "settlement-end-date", "deposit-date", "total-amount", "order-id", "amount-type", "amount-description", "amount" })
                dt.Columns.Add(col);
            return dt;
        }

        [Fact]
        public void GetSettlementInfo_SumsEachOrderByAmountType()
        {
            DataTable dt = SettlementTable();
            dt.Rows.Add("", "", "", "", "", "407-1", "ItemPrice", "Principal", "500");
            // The header row, which carries a settlement id and no order id, sits second here, and
            // the order's earlier price line still counts, so its position does not matter.
            dt.Rows.Add("S9", "01-03-2024 00:00:00 UTC", "15-03-2024", "17/03/2024", "697", "", "", "", "");
            dt.Rows.Add("", "", "", "", "", "407-1", "ItemTCS", "TCS-IGST", "-8");
            dt.Rows.Add("", "", "", "", "", "", "other-transaction", "Storage Fee", "-15");
            dt.Rows.Add("", "", "", "", "", "407-1", "ItemFees", "Commission", "-60");
            dt.Rows.Add("", "", "", "", "", "407-1", "Promotion", "Shipping", "-20");
            dt.Rows.Add("", "", "", "", "", "407-1", "ItemPrice", "Principal", "300");
            // An apostrophe in an order id must not break the grouping. This order's sale and
            // refund cancel to zero, so it gives no entry.
            dt.Rows.Add("", "", "", "", "", "O'Brien-2", "ItemPrice", "Principal", "40");
            dt.Rows.Add("", "", "", "", "", "O'Brien-2", "ItemPrice", "Refund", "-40");

            var list = AmazonIntegration.GetSettlementInfo(dt, "", "", "ddMMyyyy");

            Assert.Equal(2, list.Count);
            var order = list[0];
            Assert.Equal("407-1", order.order_id);
            // The ItemPrice lines add up to 500 + 300 = 800, while ItemTCS feeds tcs, ItemFees
            // feeds charges and Promotion feeds promo, and net pay is 800 - 8 - 60 - 20 = 712.
            Assert.Equal(new double[] { 800, -8, -60, -20, 712 }, new[] { order.amount, order.tcs, order.charges, order.promo, order.net_pay });
            Assert.Equal("", order.narration);
            Assert.Equal("S9", order.settlement_id);
            // The start date is read day first under ddMMyyyy despite its time and trailing UTC.
            // Both dates come back in yyyy-MM-dd HH:mm:ss form, and total_amount is the header's
            // 697.
            Assert.Equal("2024-03-01 00:00:00", order.settlement_start_date);
            Assert.Equal("2024-03-17 00:00:00", order.settlement_deposite_date);
            Assert.Equal(697, order.total_amount);

            var other = list[1];
            // Lines without an order id are gathered into one OthAmount entry. Its narration lists
            // amount type, description and amount, each followed by a comma and a space.
            Assert.Equal("OthAmount", other.order_id);
            Assert.Equal(-15, other.net_pay);
            Assert.Contains("other-transaction Storage Fee -15, ", other.narration);
        }

        [Fact]
        public void GetSettlementInfo_NoHeaderRowGivesNull()
        {
            DataTable dt = SettlementTable();
            // This row carries an order id, so it is not taken as the header even though its
            // settlement-id is set, and no header is found.
            dt.Rows.Add("S9", "", "", "", "712", "407-1", "ItemPrice", "Principal", "712");

            Assert.Null(AmazonIntegration.GetSettlementInfo(dt, "", "", "ddMMyyyy"));
        }

        [Fact]
        public void ToDateTime_ReadsEachFormatAndFallsBack()
        {
            DateTime march5 = new DateTime(2024, 3, 5);
            Assert.Equal(march5, AmazonIntegration.ToDateTime("05-03-2024", "ddMMyyyy"));
            // Only the date part counts, and the time after the space is dropped.
            Assert.Equal(march5, AmazonIntegration.ToDateTime("05-03-24 10:00", "ddMMyy"));
            Assert.Equal(march5, AmazonIntegration.ToDateTime("03/05/2024", "MMddyyyy"));
            Assert.Equal(march5, AmazonIntegration.ToDateTime("03/05/24", "MMddyy"));
            Assert.Equal(march5, AmazonIntegration.ToDateTime("2024-03-05 10:00:00", "yyyyMMdd"));
            Assert.Equal(march5, AmazonIntegration.ToDateTime("24/03/05", "yyMMdd"));
            // A two-digit year under a four-digit format is lifted into the 2000s.
            Assert.Equal(march5, AmazonIntegration.ToDateTime("05/03/24", "ddMMyyyy"));

            // Unknown format, too few parts or a month out of range: the general day-first parser.
            Assert.Equal(march5, AmazonIntegration.ToDateTime("05/03/2024", "dd.MM.yyyy"));
            Assert.Equal(march5, AmazonIntegration.ToDateTime("5 March 2024", "ddMMyyyy"));
            Assert.Equal(march5, AmazonIntegration.ToDateTime("2024-03-05", "MMddyyyy"));

            // Text that no path can read, DBNull and null all give
            // IntegrationConvert.DBMinimumDate rather than an exception.
            Assert.Equal(IntegrationConvert.DBMinimumDate, AmazonIntegration.ToDateTime("not a date", "ddMMyyyy"));
            Assert.Equal(IntegrationConvert.DBMinimumDate, AmazonIntegration.ToDateTime(DBNull.Value, "ddMMyyyy"));
            Assert.Equal(IntegrationConvert.DBMinimumDate, AmazonIntegration.ToDateTime(null, "ddMMyyyy"));
        }

        private string MakeZip(string csvName, string csv)
        {
            string zip = Path.Combine(folder, "R1.zip");
            // Disposing the archive writes the zip's central directory, so the file is complete
            // only once both usings end; every call writes the same name, R1.zip.
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry(csvName).Open()))
                writer.Write(csv);
            return zip;
        }

        [Fact]
        public void GetExcelData_ReadsTheCsvNamedByModeSellerAndDates()
        {
            string zip = MakeZip("GST_MTR_B2B_CUSTOM-S1-2024_03_01-2024_03_31.csv",
                "\"Invoice Number\",\"Invoice Amount\"\n\"IN-1\",\"1180.00\"\n\"IN-2\",\"590.00\"\n");
            string error;

            // The entry name is built from the report type without its GET_ prefix, the seller and
            // both dates in yyyy_MM_dd form, joined by hyphens, and it must match the entry
            // exactly.
            DataTable dt = AmazonIntegration.GetExcelData(zip, Mode.B2B_SalesReport, "S1", new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), out error);

            Assert.Equal("", error);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("590.00", dt.Rows[1]["Invoice Amount"]);
        }

        [Fact]
        public void GetExcelData_CsvNotInZipGivesErrorAndNull()
        {
            string zip = MakeZip("GST_MTR_B2B_CUSTOM-S1-2024_03_01-2024_03_31.csv", "a\n1\n");
            string error;

            DataTable dt = AmazonIntegration.GetExcelData(zip, Mode.B2C_SalesReport, "S1", new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), out error);

            Assert.Null(dt);
            // The message names the zip and the path in the zip's own folder where the CSV was
            // expected.
            Assert.Equal("Unable to extract zip file " + zip + " into " + folder + "/GST_MTR_B2C_CUSTOM-S1-2024_03_01-2024_03_31.csv", error);
        }

        [Fact]
        public void GetDataTableFromCSV_StripsQuotesAndSlashesAndNullsOnBadFiles()
        {
            string good = Path.Combine(folder, "good.txt");
            File.WriteAllLines(good, new[] { "order-id\t\"amount/type\"", "\"407-1\"\tItemPrice\textra", "407-2\tItemFees" });
            string shortLine = Path.Combine(folder, "short.txt");
            File.WriteAllLines(shortLine, new[] { "a,b", "1" });
            string empty = Path.Combine(folder, "empty.txt");
            File.WriteAllText(empty, "");

            DataTable dt = AmazonIntegration.GetDataTableFromCSV(good, '\t');

            // Quotes are removed from headers and fields, and a slash in a header becomes an
            // underscore.
            Assert.Equal(new[] { "order-id", "amount_type" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName });
            // The first data line's field beyond the header count is dropped rather than treated
            // as an error.
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("407-1", dt.Rows[0]["order-id"]);
            Assert.Equal("ItemFees", dt.Rows[1]["amount_type"]);
            // A line with fewer fields than the header, an empty file and a missing file each give
            // null.
            Assert.Null(AmazonIntegration.GetDataTableFromCSV(shortLine, ','));
            Assert.Null(AmazonIntegration.GetDataTableFromCSV(empty, ','));
            Assert.Null(AmazonIntegration.GetDataTableFromCSV(Path.Combine(folder, "missing.csv"), ','));
        }
    }
}
