/*
 * Posts sold-device invoice lines and pages through goods-received lines with MelsavanIntegration.
 * Posting the same IMEI twice shows that the service's own message for each line comes back as the
 * error text. FetchGRN pages are numbered from 1, and JsonDataTableExtn tells the caller whether
 * another page follows.
 */
using System.Collections.Generic;
using Integration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Integration.Tests
{
    public class MelsavanTests
    {
        [Fact]
        public void PostInvoice_SavesALineAndGivesThePortalMessageForABadOne()
        {
            var line = new MelsavanIntegration.InvoiceInput
            {
                distributorId = "YOUR_DISTRIBUTOR_CODE",
                tallySerialNo = "YOUR_TALLY_SERIAL_NO",
                brand = "Villaon",
                imei = "358734125000002",
                deliveryOrderId = "SO/24/0311",
                deliveryDate = "2024-03-20",
                qty = 1,
                retailerPrice = 22990
            };
            var data = new List<MelsavanIntegration.InvoiceInput> { line };

            IntegrationRetObject ok = MelsavanIntegration.PostInvoice(data);
            // The same list is posted again. The first post has already sold this IMEI, so the
            // line is refused, and the message prefixes its 1-based line number.
            IntegrationRetObject again = MelsavanIntegration.PostInvoice(data);

            Assert.Equal(IntegrationReturnCode.Ok, ok.ReturnCode);
            Assert.Equal(IntegrationReturnCode.Error, again.ReturnCode);
            Assert.Equal("Line 1: IMEI 358734125000002 is already sold", again.Message);
        }

        [Fact]
        public void FetchGRN_PagesTheImeiLinesOfTheRangeByTenThousand()
        {
            // The range is given day-first as dd/MM/yyyy.
            IntegrationRetObject first = MelsavanIntegration.FetchGRN("01/03/2024", "31/03/2024", 1);
            IntegrationRetObject last = MelsavanIntegration.FetchGRN("01/03/2024", "31/03/2024", 2);

            // A full page of 10000 lines is marked "Continue". March holds 10000 + 2065 = 12065
            // lines, so page 2 is the last and leaves JsonDataTableExtn null.
            Assert.Equal("Continue", first.JsonDataTableExtn);
            JArray lines = JArray.Parse(first.JsonDataTable);
            Assert.Equal(10000, lines.Count);
            Assert.Equal("9100004501", (string)lines[0]["billingDocument"]);
            Assert.Equal("352018111000002", (string)lines[0]["imei1"]);
            Assert.Equal(11250.0, (double)lines[0]["price"]);
            Assert.Equal(IntegrationReturnCode.Ok, last.ReturnCode);
            Assert.Null(last.JsonDataTableExtn);
            Assert.Equal(2065, JArray.Parse(last.JsonDataTable).Count);
        }

        [Fact]
        public void FetchGRN_RangeWithoutBillingIsReportedAsZeroGRN()
        {
            // A range with no billing is an Error with the message "0 GRN", not an empty Ok page.
            IntegrationRetObject ret = MelsavanIntegration.FetchGRN("01/05/2024", "31/05/2024", 1);

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.Equal("0 GRN", ret.Message);
        }
    }
}
