/*
 * Drives the HSBC payment class end to end. Payments built by Vendor and Payment go through
 * Transaction, whose referenceId then feeds TransactionStatus, and the day's payments later appear
 * in GetBankStatement. PaymentReceipt reads incoming notifications from files. Before every test
 * the constructor copies the client private key and the bank public key from the STUBS_DIR
 * directory into the configuration directory, overwriting any existing copies. A test that renames
 * or deletes a key therefore leaves the next test unaffected. Setup refers to these same file
 * names, so the two must stay in step.
 */
using System;
using System.IO;
using System.Linq;
using Integration;
using Xunit;

namespace Integration.Tests
{
    public class HSBCTests
    {
        /// <summary>
        /// STUBS_DIR must be set, because Path.Combine throws on a null first argument.
        /// </summary>
        private static readonly string Stubs = Environment.GetEnvironmentVariable("STUBS_DIR");
        /// <summary>
        /// Transaction looks for the key files here, as the expected "not found" messages show.
        /// </summary>
        private static readonly string Config = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Configuration);

        public HSBCTests()
        {
            foreach (string name in new[] { "Extreme_private_prod.asc", "HSBCPublicKeyPGP.asc" })
            {
                File.Copy(Path.Combine(Stubs, name), Path.Combine(Config, name), true);
            }
        }

        /// <summary>
        /// A fresh object on each call lets a test change one field without touching the others.
        /// </summary>
        private static HSBC.Setup Setup()
        {
            return new HSBC.Setup
            {
                profile_name = "Extreme", api_profile_id = "PROF-EXT-01", client_id = "ext-client-7731",
                client_secret = "ext-secret-5c2e9d", hsbc_public_key_file_name = "HSBCPublicKeyPGP.asc",
                client_private_key_file_name = "Extreme_private_prod.asc"
            };
        }

        /// <summary>
        /// Every reference is derived from id. For example, "I1" gives customer_ref_no "CI1",
        /// payment_ref_no "EI1" and account "9100I1". Each vendor gets one invoice whose invoice
        /// amount and net amount equal the transfer amount. The currency defaults to INR.
        /// </summary>
        private static HSBC.RTGSPaymentInputVendorInfo Vendor(string id, double amount, string code, string currency = "INR")
        {
            HSBC.RTGSPaymentInputVendorInfo vendor = new HSBC.RTGSPaymentInputVendorInfo
            {
                customer_ref_no = "C" + id, payment_ref_no = "E" + id, transaction_amount = amount, charges = "DEBT",
                beneficiary_rtgs_code = code, beneficiary_name = "Vendor " + id, beneficiary_country_code = "IN",
                beneficiary_address1 = "12 MG Road", beneficiary_address2 = "Pune", beneficiary_account_no = "9100" + id,
                cur_code = currency, unstructured_advice_line = "Invoice " + id
            };
            vendor.invoices.Add(new HSBC.RTGSInvoice { liability_document_no = "INV" + id, invoice_document_date = "2024-05-01", invoice_amount = amount, net_amount = amount });
            return vendor;
        }

        /// <summary>
        /// The header takes file_ref and batch_ref_no from the first vendor, so at least one vendor
        /// is needed. is_foreign_currency is true only when that first vendor's currency is not
        /// INR.
        /// </summary>
        private static HSBC.RTGSPaymentInput Payment(params HSBC.RTGSPaymentInputVendorInfo[] vendors)
        {
            HSBC.RTGSPaymentInput info = new HSBC.RTGSPaymentInput
            {
                file_ref = "F" + vendors[0].payment_ref_no, file_date_time = "2024-05-02 10:00:00", hex_abc_id = "EXTRHEX01",
                batch_ref_no = "B" + vendors[0].payment_ref_no, payment_method_identification = "TRF", payment_type = "NURG",
                date_of_transaction = "2024-05-02", customer_detail = "Extreme Traders", country_code = "IN",
                hsbc_account_no = "003123456001", hsbc_swift_code = "HSBCINBB", hsbc_country_code = "IN",
                is_foreign_currency = vendors[0].cur_code != "INR"
            };
            info.vendors.AddRange(vendors);
            return info;
        }

        [Theory]
        [InlineData("INR1")]
        [InlineData("USD1")]
        [InlineData("BULK")]
        public void Transaction_AcceptedPaymentGivesReferenceAndDecryptedReport(string kind)
        {
            // The three cases are one INR transfer with an IFSC code, one USD transfer with a
            // SWIFT-style code, and a bulk payment to three INR vendors.
            HSBC.RTGSPaymentInput info = kind == "USD1" ? Payment(Vendor("U1", 2500, "CHASUS33XXX", "USD"))
                : kind == "INR1" ? Payment(Vendor("I1", 15000, "HDFC0001234"))
                : Payment(Vendor("B1", 1000, "ICIC0000104"), Vendor("B2", 2000, "SBIN0004567"), Vendor("B3", 3000, "UTIB0000456"));

            IntegrationRetObject ret = HSBC.Transaction(info, Setup());

            // The message is passed so that a failure shows the service's own text.
            Assert.True(ret.ReturnCode == IntegrationReturnCode.Ok, ret.Message);
            dynamic result = IntegrationConvert.JsonToDynamicObject(ret.JsonDataTable);
            // The result JSON holds the payment reference in referenceId and the decrypted status
            // report in response.
            Assert.StartsWith("HSBCIN", (string)result.referenceId);
            string report = result.response;
            Assert.Contains("<GrpSts>ACCP</GrpSts>", report);
            Assert.EndsWith("</Document>", report.TrimEnd(), StringComparison.Ordinal);
            // Each vendor's payment_ref_no must appear as an accepted end-to-end entry, so in the
            // bulk case all three transfers are accepted one by one.
            Assert.All(info.vendors, v => Assert.Contains("<OrgnlEndToEndId>" + v.payment_ref_no + "</OrgnlEndToEndId><TxSts>ACCP", report));
        }

        [Fact]
        public void Transaction_BadBeneficiaryCodeGivesAddtlInf()
        {
            // "HDFC12" is too short to be an IFSC. The message names the code and the end-to-end
            // id, which is "E" plus the vendor id.
            IntegrationRetObject ret = HSBC.Transaction(Payment(Vendor("R1", 500, "HDFC12")), Setup());

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.StartsWith("Beneficiary bank code HDFC12 is not a valid IFSC for ER1", ret.Message);
        }

        [Fact]
        public void Transaction_UnreadablePaymentDateIsAnErrorNotAnEmptyPayment()
        {
            HSBC.RTGSPaymentInput info = Payment(Vendor("D1", 300, "HDFC0001234"));
            // PrepareTransactionXML gives an empty string for unreadable dates. Transaction must
            // turn that into this error instead of sending an empty payment.
            info.date_of_transaction = "next Friday";

            IntegrationRetObject ret = HSBC.Transaction(info, Setup());

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.Equal("Unable to prepare the payment XML: check the dates and the invoices", ret.Message);
        }

        [Fact]
        public void Transaction_RefusedForMissingKeyFileOrWrongClient()
        {
            HSBC.Setup setup = Setup();
            setup.hsbc_public_key_file_name = "absent.asc";
            IntegrationRetObject ret = HSBC.Transaction(Payment(Vendor("K1", 100, "HDFC0001234")), setup);
            // The expected path joins the directory and the file name with a backslash.
            Assert.Equal("HSBC Public file " + Config + "\\absent.asc not found", ret.Message);

            setup = Setup();
            // Only the secret is wrong here; the key files are in place, so the refusal comes from
            // client authentication.
            setup.client_secret = "wrong";
            ret = HSBC.Transaction(Payment(Vendor("K2", 100, "HDFC0001234")), setup);
            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.Equal("Client authentication failed: unknown profile, client id or secret", ret.Message);
        }

        [Fact]
        public void TransactionStatus_KnownAndUnknownReference()
        {
            // A real payment is made first, so the status query has a reference the service knows.
            dynamic paid = IntegrationConvert.JsonToDynamicObject(HSBC.Transaction(Payment(Vendor("S1", 700, "HDFC0001234")), Setup()).JsonDataTable);
            string reference = paid.referenceId;

            IntegrationRetObject ret = HSBC.TransactionStatus(Setup(), new HSBC.RTGSStatusInput { reference_id = reference, message_id = "FES1" });

            Assert.True(ret.ReturnCode == IntegrationReturnCode.Ok, ret.Message);
            dynamic result = IntegrationConvert.JsonToDynamicObject(ret.JsonDataTable);
            Assert.Equal(reference, (string)result.referenceId);
            // The report echoes the message_id that was sent as OrgnlMsgId.
            Assert.Contains("<OrgnlMsgId>FES1</OrgnlMsgId>", (string)result.response);

            // Without a message_id, an unknown reference gives this plain message.
            ret = HSBC.TransactionStatus(Setup(), new HSBC.RTGSStatusInput { reference_id = "HSBCIN99999999" });
            Assert.Equal("No payment with reference HSBCIN99999999", ret.Message);
        }

        [Fact]
        public void TransactionStatus_ReportThatCannotBeDecryptedIsAnError()
        {
            dynamic paid = IntegrationConvert.JsonToDynamicObject(HSBC.Transaction(Payment(Vendor("S2", 800, "HDFC0001234")), Setup()).JsonDataTable);
            HSBC.Setup setup = Setup();
            // After the copy and delete below, only the renamed key file exists. The test expects
            // the status call to fail on the original file name. The constructor of the next test
            // copies the original back.
            setup.client_private_key_file_name = "Extreme_private_renamed.asc";
            File.Copy(Path.Combine(Config, "Extreme_private_prod.asc"), Path.Combine(Config, setup.client_private_key_file_name), true);
            File.Delete(Path.Combine(Config, "Extreme_private_prod.asc"));

            IntegrationRetObject ret = HSBC.TransactionStatus(setup, new HSBC.RTGSStatusInput { reference_id = (string)paid.referenceId });

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.Equal("File not found: " + Config + "\\Extreme_private_prod.asc", ret.Message);
        }

        [Fact]
        public void GetBankStatement_GivesTheAccountsTransactionsOfTheDay()
        {
            // Adds a 4321.5 transfer on 2024-05-02, so the statement for that day includes it as
            // reference "CT1" with a negative amount.
            HSBC.Transaction(Payment(Vendor("T1", 4321.5, "HDFC0001234")), Setup());

            IntegrationRetObject ret = HSBC.GetBankStatement(Setup(), new HSBC.GetBankStatementInput { transactionDate = "2024-05-02", accountNumber = "003123456001" });

            Assert.True(ret.ReturnCode == IntegrationReturnCode.Ok, ret.Message);
            dynamic rows = IntegrationConvert.JsonToDynamicObject(ret.JsonDataTable);
            // Invariant formatting keeps the decimal point, so 18250.5 reads the same under any
            // culture.
            string[] refs = ((System.Collections.Generic.IEnumerable<dynamic>)rows).Select(r => FormattableString.Invariant($"{(string)r.transactionReference} {(double)r.transactionAmount}")).ToArray();
            Assert.Contains("STM240501A 125000", refs);
            Assert.Contains("STM240502B -18250.5", refs);
            Assert.Contains("CT1 -4321.5", refs);
            // The account's other entries must be left out of this day's statement.
            Assert.DoesNotContain(refs, r => r.StartsWith("STM240503C") || r.StartsWith("STM240502D"));
            // The booking time is the bank's own text, not a date rewritten month-first.
            Assert.Contains(((System.Collections.Generic.IEnumerable<dynamic>)rows), r => (string)r.transactionReference == "STM240501A" && (string)r.bookingDateTime == "2024-05-02T10:15:00");
        }

        [Fact]
        public void GetBankStatement_ReadsAStatementLargerThan64KB()
        {
            // 400 vendors with amounts 101 to 500 on a date of their own. The statement for that
            // day holds only these transfers and runs past 64 KB.
            HSBC.RTGSPaymentInput info = Payment(Enumerable.Range(1, 400).Select(i => Vendor("L" + i, 100 + i, "HDFC0001234")).ToArray());
            info.date_of_transaction = "2024-05-09";
            Assert.Equal(IntegrationReturnCode.Ok, HSBC.Transaction(info, Setup()).ReturnCode);

            IntegrationRetObject ret = HSBC.GetBankStatement(Setup(), new HSBC.GetBankStatementInput { transactionDate = "2024-05-09", accountNumber = "003123456001" });

            Assert.True(ret.ReturnCode == IntegrationReturnCode.Ok, ret.Message);
            Newtonsoft.Json.Linq.JArray rows = Newtonsoft.Json.Linq.JArray.Parse(ret.JsonDataTable);
            Assert.Equal(400, rows.Count);
            // The last row is vendor L400, whose amount is 100 + 400 = 500, shown as the debit
            // -500. The rows therefore follow the vendor order.
            Assert.Equal(-500.0, (double)rows[399]["transactionAmount"]);
        }

        [Theory]
        [InlineData("NEFT", "NEFT FROM Acme Stores N126240506001234 INV 2024-117 2024-05-06", 54000, "003123456001")]
        [InlineData("RTGS", "912020034567890 03123456001 Global Metals Ltd 2024-05-07 UTIBR52024050700987", 615000, "003123456001")]
        [InlineData("IMPS", "03123456002 412908765432 Shah and Sons Shah and Sons 10023456789/ SBIN0004567 EXTR003123456002 IMPS/ EXTR003123456002", 9350, "003123456002")]
        public void PaymentReceipt_ReadsTheBanksNotification(string mode, string narration, double amount, string account)
        {
            // Each notification is read from "camt054_" plus the mode plus ".txt" in the STUBS_DIR
            // directory. The narration, the amount, the credited account and the mode all come
            // from it.
            IntegrationRetObject ret = HSBC.PaymentReceipt(File.ReadAllText(Path.Combine(Stubs, "camt054_" + mode + ".txt")));

            Assert.True(ret.ReturnCode == IntegrationReturnCode.Ok, ret.Message);
            dynamic info = IntegrationConvert.JsonToDynamicObject(ret.JsonDataTable);
            Assert.Equal(narration, (string)info.narration);
            Assert.Equal(amount, (double)info.amount);
            Assert.Equal(account, (string)info.Acct_id);
            Assert.Equal(mode, (string)info.payment_mode);
        }

        [Fact]
        public void PaymentReceipt_TextNotBase64IsAnError()
        {
            // Input that is not base-64 fails before any parsing of the notification, and the
            // message says so.
            IntegrationRetObject ret = HSBC.PaymentReceipt("not a notification!");

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.Contains("Base-64", ret.Message);
        }
    }
}
