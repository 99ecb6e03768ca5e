/*
 * Posts sales bills and credit notes through NepalCBMSIntegration and checks which ones are
 * accepted and which are refused. Bill gives a valid bill for any invoice number. Its invoice_date
 * uses the same dotted year numbering as fiscal_year, while datetimeClient is a separate client
 * timestamp. Its amounts hold together: total_sales is taxable_sales_vat plus vat, 10000 + 1300 =
 * 11300. The credit note test uses the same figures for a return.
 */
using System;
using System.IO;
using Integration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Integration.Tests
{
    public class NepalCBMSTests
    {
        private static NepalCBMSIntegration.BillInput Bill(string invoiceNumber, string password = "test@321")
        {
            return new NepalCBMSIntegration.BillInput
            {
                username = "Test_CBMS",
                password = password,
                seller_pan = "609123456",
                buyer_pan = "301554872",
                fiscal_year = "2080.081",
                buyer_name = "Himal Traders",
                invoice_number = invoiceNumber,
                invoice_date = "2080.10.15",
                total_sales = 11300,
                taxable_sales_vat = 10000,
                vat = 1300,
                isrealtime = true,
                datetimeClient = "2024-01-29 10:15:00"
            };
        }

        [Fact]
        public void PostBill_AcceptsAnInvoiceOnceAndRefusesItAgain()
        {
            NepalCBMSIntegration.BillInput bill = Bill("SI-2080-0412");
            // A Devanagari buyer name checks that non-ASCII text survives the request unchanged.
            bill.buyer_name = "हिमाल ट्रेडर्स";
            IntegrationRetObject first = NepalCBMSIntegration.PostBill(bill);
            // The second post is a fresh bill with the ASCII name but the same invoice number. It
            // is still refused, so duplicates are matched on the invoice number.
            IntegrationRetObject again = NepalCBMSIntegration.PostBill(Bill("SI-2080-0412"));

            Assert.Equal(IntegrationReturnCode.Ok, first.ReturnCode);
            Assert.Equal(IntegrationReturnCode.Error, again.ReturnCode);
            Assert.Equal("bill already exists", again.Message);
            // The Devanagari buyer name reaches CBMS as sent.
            JArray stored = JArray.Parse(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("STUBS_DIR"), "cbms_bills.json")));
            Assert.Contains(stored, b => (string)b["invoice_number"] == "SI-2080-0412" && (string)b["buyer_name"] == bill.buyer_name);
        }

        [Fact]
        public void PostBill_WrongPasswordIsRefused()
        {
            // Only the password differs from the accepted bill, so the refusal comes from the
            // credentials check.
            IntegrationRetObject ret = NepalCBMSIntegration.PostBill(Bill("SI-2080-0413", "wrong"));

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.Equal("API credentials do not match", ret.Message);
        }

        [Fact]
        public void PostReturn_CreditNoteOfAPostedBillIsAccepted()
        {
            // buyer_pan is numeric here but a string in BillInput. ref_invoice_number points to
            // SI-2080-0001, which no test in this class posts, so it must already exist in the
            // service's data.
            var credit = new NepalCBMSIntegration.ReturnInput
            {
                username = "Test_CBMS",
                password = "test@321",
                seller_pan = "609123456",
                buyer_pan = 301554872,
                fiscal_year = "2080.081",
                buyer_name = "Himal Traders",
                ref_invoice_number = "SI-2080-0001",
                credit_note_number = "CN-2080-0007",
                credit_note_date = "2080.10.20",
                reason_for_return = "Damaged in transit",
                total_sales = 11300,
                taxable_sales_vat = 10000,
                vat = 1300,
                isrealtime = true,
                datetimeClient = "2024-02-03 16:40:00"
            };

            IntegrationRetObject ret = NepalCBMSIntegration.PostReturn(credit);

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
        }
    }
}
