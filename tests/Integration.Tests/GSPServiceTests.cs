/*
 * Runs the e-way bill and e-invoice calls end to end for the registered taxpayer. Each test logs
 * in for a token, builds inputs, calls the service, and checks two things: the JSON array returned
 * in JsonDataTable and the rows written into the DataTable it passed in. Voucher builds one input.
 * Generate runs GetEWayBills, requires that it wrote no validation row, then uploads the batch
 * with a fresh token into the same table. NewDocNo gives each run document numbers the service has
 * not seen before, except where a test reuses one on purpose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Integration;
using Newtonsoft.Json.Linq;
using Xunit;
using EInvoice = Integration.GSPIntegrationService.TaxPro.EInvoice;
using EWay = Integration.GSPIntegrationService.TaxPro.EWay;

namespace Integration.Tests
{
    public class GSPServiceTests
    {
        // A taxpayer and its users registered in stubs/data/gsp.json.
        private const string Gstin = "27AAFCT4821K1ZQ";
        private const string EwbUser = "trialewb_mh";
        private const string EwbPassword = "Ewb_2024";
        private const string EInvUser = "trialeinv_mh";
        private const string EInvPassword = "Einv_2024";

        /// <summary>
        /// Asserts Ok so a failed login stops the test here rather than surfacing later as an
        /// upload error. The token itself comes back in Message.
        /// </summary>
        private static string EwbToken()
        {
            IntegrationRetObject ret = EWay.GetToken(Gstin, EwbUser, EwbPassword);
            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            return ret.Message;
        }

        /// <summary>
        /// "T" followed by the first ten hex digits of a new GUID in upper case, an 11-character
        /// number such as "T3F9A0C1B2D".
        /// </summary>
        private static string NewDocNo()
        {
            return "T" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();
        }

        /// <summary>
        /// An interstate sale from state code 27 to 29 with a single line: 1000 taxable plus 180
        /// IGST gives the 1180 bill amount. Only the number and the distance vary, because the
        /// validity check depends on distance. eway_cancel_date at DBMinimumDate marks the voucher
        /// as not cancelled.
        /// </summary>
        private static EWay.EWayDataInput Voucher(string vno, double distance)
        {
            return new EWay.EWayDataInput
            {
                vid = "V" + vno, vno = vno, vdate = DateTime.Today, docType = EWay.DocType.INV,
                subSupplyType = EWay.SubSupplyType.Supply, trans_type = EWay.TransactionType.Regular,
                eway_cancel_date = IntegrationConvert.DBMinimumDate,
                location_name = "Trial Traders", location_gst_no = Gstin, location_address = "12 Market Road",
                location_city_name = "Pune", location_pin = 411001, location_state_code = 27,
                party_name = "Rao Stores", party_gst_no = "29AAGCR7310M1Z2", party_address1 = "4 MG Road",
                party_address2 = "", party_country = "IN", destination = "Bengaluru", party_pin = 560001,
                party_state_code = 29, trans_mode = EWay.TransMode.Road, distance = distance,
                transporter_name = "", transporter_gstn = "", transporter_doc_no = "",
                transporter_doc_date = IntegrationConvert.DBMinimumDate, vehicle_no = "MH 12-AB 1234", bill_amount = 1180,
                detail = new List<EWay.EWayDataInputDetail>
                {
                    new EWay.EWayDataInputDetail
                    {
                        sequence = 1, item_name = "Router", item_description = "Router (dual band)", hsn_code = "8517",
                        qty = 2, unit_name = "nos", taxable = 1000, tax_amount = 180, igst_tax_rate = 18, igst_tax_amount = 180
                    }
                }
            };
        }

        /// <summary>
        /// Reuses dtResult for both steps, so the upload's rows line up one to one with the
        /// vouchers only if the build step added none.
        /// </summary>
        private static IntegrationRetObject Generate(DataTable dtResult, params EWay.EWayDataInput[] vouchers)
        {
            string error;
            EWay.BillUploadMain bills = EWay.GetEWayBills(vouchers.ToList(), dtResult, ProjectMode.Calveria, out error);
            // GetEWayBills adds a row for each validation problem. An empty table therefore means
            // every voucher passed and the upload below is testing the service, not the input.
            Assert.Equal(0, dtResult.Rows.Count);
            return EWay.GenerateEWayBill("Trial Traders", EwbToken(), bills, dtResult, "", EwbUser, EwbPassword);
        }

        [Fact]
        public void EWayGetToken_GivesTokenToRegisteredUserOnly()
        {
            Assert.False(string.IsNullOrWhiteSpace(EwbToken()));

            // A wrong password for a registered user must give Error with this exact message, not
            // an empty Ok token.
            IntegrationRetObject wrong = EWay.GetToken(Gstin, EwbUser, "Ewb_2025");
            Assert.Equal(IntegrationReturnCode.Error, wrong.ReturnCode);
            Assert.Equal("Access token not found.", wrong.Message);
        }

        [Fact]
        public void GenerateEWayBill_GivesEachBillNumberDatesValidityByDistanceAndPdf()
        {
            // The directory where the upload is expected to save each bill's PDF under its e-way
            // bill number.
            string temp = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Temp);
            DataTable dt = new DataTable();

            // 150 km and 401 km are used so the two bills are expected to get different validity
            // periods.
            IntegrationRetObject ret = Generate(dt, Voucher(NewDocNo(), 150), Voucher(NewDocNo(), 401));

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            JArray bills = JArray.Parse(ret.JsonDataTable);
            Assert.Equal(2, bills.Count);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(2, ret.ListDocumentFile.Count);
            // Expected whole days from the acknowledgement date to the validity date, for 150 km
            // and 401 km respectively.
            int[] days = { 1, 3 };
            for (int i = 0; i < 2; i++)
            {
                string no = (string)bills[i]["eway_bill_no"];
                Assert.True((bool)bills[i]["Success"]);
                // An e-way bill number is exactly twelve digits.
                Assert.Matches("^[0-9]{12}$", no);
                Assert.Equal(no, dt.Rows[i]["eway_bill_no"]);
                // The table's response cell joins "Success", the acknowledgement date and the
                // validity date with pipes, repeating what the JSON holds.
                Assert.Equal("Success|" + bills[i]["AckDt"] + "|" + bills[i]["EwbValidTill"], dt.Rows[i]["response"]);
                DateTime date = IntegrationConvert.ToDateTimeFromString((string)bills[i]["AckDt"]);
                DateTime valid = IntegrationConvert.ToDateTimeFromString((string)bills[i]["EwbValidTill"]);
                // Compares only the date parts, so the time of day at which the bill was
                // acknowledged does not shift the count.
                Assert.Equal(days[i], (valid.Date - date.Date).Days);

                // ASCII decoding is enough to find the PDF header and the plain text that carries
                // the bill number.
                string pdf = Encoding.ASCII.GetString(ret.ListDocumentFile[i]);
                Assert.StartsWith("%PDF-", pdf);
                Assert.Contains("E-Way Bill No: " + no, pdf);
                // The bytes returned must equal the file written to the temp directory, so both
                // copies are the same document.
                Assert.Equal(ret.ListDocumentFile[i], File.ReadAllBytes(Path.Combine(temp, no + ".pdf")));
            }
        }

        [Fact]
        public void GenerateEWayBill_RefusesUsedDocumentNumberAndGoesOnWithTheNext()
        {
            string used = NewDocNo();
            // The first upload uses up the number; its result is ignored.
            Generate(new DataTable(), Voucher(used, 80));
            DataTable dt = new DataTable();

            // The second batch repeats the used number first, so the test can show the service
            // keeps going after a refusal.
            IntegrationRetObject ret = Generate(dt, Voucher(used, 80), Voucher(NewDocNo(), 80));

            JArray bills = JArray.Parse(ret.JsonDataTable);
            // A refused voucher still gets its row, keeping its document number but with a blank
            // e-way bill number.
            Assert.Equal(used, dt.Rows[0]["bill_no"]);
            Assert.Equal("", dt.Rows[0]["eway_bill_no"]);
            Assert.Contains("already generated", (string)dt.Rows[0]["response"]);
            Assert.False((bool)bills[0]["Success"]);
            Assert.True((bool)bills[1]["Success"]);
            // The second voucher's bill number appears both in the JSON and in the row at the same
            // position, so one refusal does not shift later rows.
            Assert.Equal(bills[1]["eway_bill_no"].ToString(), dt.Rows[1]["eway_bill_no"]);
        }

        [Fact]
        public void CancelEWayBill_CancelsOnceAndSkipsBlankOrCancelledRows()
        {
            // Generates one fresh bill and takes its number from the first JSON entry.
            string no = (string)JArray.Parse(Generate(new DataTable(), Voucher(NewDocNo(), 50)).JsonDataTable)[0]["eway_bill_no"];
            // Three rows: a live bill, a blank number and a row whose eway_cancel_date is already
            // set. Only the first should reach the service.
            EWay.CancelEWayInput input = new EWay.CancelEWayInput
            {
                userGstin = Gstin, token = EwbToken(), eway_user_name = EwbUser, eway_password = EwbPassword,
                detail = new List<EWay.CancelEWayInput.DetailInfo>
                {
                    new EWay.CancelEWayInput.DetailInfo { vid = "1", vno = "A1", eway_bill_no = no, eway_cancel_date = IntegrationConvert.DBMinimumDate },
                    new EWay.CancelEWayInput.DetailInfo { vid = "2", vno = "A2", eway_bill_no = " ", eway_cancel_date = IntegrationConvert.DBMinimumDate },
                    new EWay.CancelEWayInput.DetailInfo { vid = "3", vno = "A3", eway_bill_no = no, eway_cancel_date = DateTime.Today }
                }
            };
            DataTable dt = new DataTable();

            IntegrationRetObject ret = EWay.CancelEWayBill(input, dt);

            // The JSON lists only cancellations that succeeded; bill_id carries the row's vid.
            JArray done = JArray.Parse(ret.JsonDataTable);
            Assert.Single(done);
            Assert.Equal("1", (string)done[0]["bill_id"]);
            Assert.Equal(no, dt.Rows[0]["eway_bill_no"]);
            Assert.Equal("Success|" + done[0]["AckDt"], dt.Rows[0]["response"]);
            // The cancellation is acknowledged with today's date.
            Assert.Equal(DateTime.Today, IntegrationConvert.ToDateTimeFromString((string)done[0]["AckDt"]).Date);
            // The blank and locally cancelled rows are answered without a call. Their messages use
            // the spelling "Canceled", while the service's refusal below uses "cancelled".
            Assert.Equal("Error: EWay bill No. Blank", dt.Rows[1]["response"]);
            Assert.Equal("Error: EWay bill already Canceled", dt.Rows[2]["response"]);

            // Keeps only the first row, whose bill the service has now cancelled, so the second
            // call shows the service's own refusal.
            input.detail.RemoveRange(1, 2);
            dt = new DataTable();
            ret = EWay.CancelEWayBill(input, dt);
            // Nothing succeeded, so the JSON is an empty array while the table still gets a row
            // with a blank bill number.
            Assert.Equal("[]", ret.JsonDataTable);
            Assert.Equal("", dt.Rows[0]["eway_bill_no"]);
            Assert.Contains("already cancelled", (string)dt.Rows[0]["response"]);
        }

        [Fact]
        public void EInvoiceGetToken_GivesAuthTokenToRegisteredUserOnly()
        {
            // The e-invoice login uses its own user and returns the auth token in Message, as the
            // e-way login does.
            IntegrationRetObject ret = EInvoice.GetToken(Gstin, EInvUser, EInvPassword);
            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            Assert.False(string.IsNullOrWhiteSpace(ret.Message));

            Assert.Equal(IntegrationReturnCode.Error, EInvoice.GetToken(Gstin, EInvUser, "Einv_2025").ReturnCode);
        }

        [Fact]
        public void GetEInvoiceInfo_GivesSignedDetailsOfKnownDocumentsAndARowForAnUnknownOne()
        {
            // Three lookups in one call; the middle document number is unknown to the service.
            EInvoice.GetInfoInput input = new EInvoice.GetInfoInput
            {
                userGstin = Gstin, token = EInvoice.GetToken(Gstin, EInvUser, EInvPassword).Message,
                einv_user_name = EInvUser, einv_password = EInvPassword,
                detail = new List<EInvoice.GetInfoInput.DetailInfo>
                {
                    new EInvoice.GetInfoInput.DetailInfo { bill_id = "11", docNum = "MH/24/0101", docDate = "05/04/2024" },
                    new EInvoice.GetInfoInput.DetailInfo { bill_id = "12", docNum = "MH/24/0999", docDate = "05/04/2024" },
                    new EInvoice.GetInfoInput.DetailInfo { bill_id = "13", docNum = "MH/24/0102", docDate = "06/04/2024" }
                }
            };
            DataTable dt = new DataTable();

            IntegrationRetObject ret = EInvoice.GetEInvoiceInfo(input, dt);

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            // The table gets one row per input in input order, the unknown document included,
            // marked with a response starting "Error:".
            Assert.Equal(3, dt.Rows.Count);
            Assert.Equal("MH/24/0999", dt.Rows[1]["bill_no"]);
            Assert.StartsWith("Error:", (string)dt.Rows[1]["response"]);
            JArray docs = JArray.Parse(ret.JsonDataTable);
            // The JSON keeps only the documents that were found, still in input order.
            Assert.Equal(new[] { "11", "13" }, docs.Select(d => (string)d["bill_id"]));
            Assert.Equal(new[] { "112410045872101", "112410045880417" }, docs.Select(d => (string)d["AckNo"]));
            Assert.Equal("2024-04-06 16:02:09", (string)docs[1]["AckDt"]);
            for (int i = 0; i < 2; i++)
            {
                string irn = (string)docs[i]["Irn"];
                Assert.Matches("^[0-9a-f]{64}$", irn);
                // The IRN is written into the eway_bill_no column. Found documents sit at rows 0
                // and 2, hence 2 * i.
                Assert.Equal(irn, dt.Rows[2 * i]["eway_bill_no"]);
                foreach (string jwt in new[] { (string)docs[i]["SignedInvoice"], (string)docs[i]["SignedQRCode"] })
                {
                    // A JWT's middle segment is base64url: "-" and "_" become "+" and "/", then it
                    // is padded with "=" to a multiple of four. For example, a length of 10 rounds
                    // up to (10 + 3) / 4 * 4 = 12.
                    string part = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
                    string payload = Encoding.UTF8.GetString(Convert.FromBase64String(part.PadRight((part.Length + 3) / 4 * 4, '=')));
                    // Both the signed invoice and the signed QR code must carry this document's
                    // IRN in their payload.
                    Assert.Contains(irn, payload);
                }
            }
        }
    }
}
