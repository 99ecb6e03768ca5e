/*
 * Checks the payment XML that the HSBC class writes. Each result is loaded into an XmlDocument,
 * and elements are read by tag name and position in document order. Vendor and Payment fill fixed
 * values that include characters XML must escape, so each test shows both the escaping and which
 * input field lands in which element. For example, the "Nm" at index 0 is the payer and the one at
 * index 1 is the first beneficiary.
 */
using System.Xml;
using Integration;
using Xunit;

namespace Integration.Tests
{
    public class HSBCXmlTests
    {
        /// <summary>
        /// Every vendor transfers 1500.5 whatever its invoices add up to, and its currency is USD.
        /// Each amount becomes an invoice numbered name/1, name/2 and so on, with a deduction of 1
        /// and a net amount one less.
        /// </summary>
        private static HSBC.RTGSPaymentInputVendorInfo Vendor(string name, params double[] amounts)
        {
            var vendor = new HSBC.RTGSPaymentInputVendorInfo
            {
                customer_ref_no = "C-" + name,
                payment_ref_no = "P-" + name,
                transaction_amount = 1500.5,
                charges = "DEBT",
                beneficiary_rtgs_code = "HDFC0000123",
                beneficiary_name = name,
                beneficiary_country_code = "IN",
                beneficiary_address1 = "12 Ring Road",
                beneficiary_address2 = "Pune",
                beneficiary_account_no = "5010" + name.Length,
                unstructured_advice_line = "March bills - batch 7",
                cur_code = "USD",
            };
            // The prefix increment makes the invoice numbering start at 1.
            int n = 0;
            foreach (double amount in amounts)
                vendor.invoices.Add(new HSBC.RTGSInvoice { liability_document_no = name + "/" + ++n, invoice_document_date = "2024-03-01", invoice_amount = amount, deduction_amount = 1, net_amount = amount - 1 });
            return vendor;
        }

        private static HSBC.RTGSPaymentInput Payment(params HSBC.RTGSPaymentInputVendorInfo[] vendors)
        {
            // customer_detail contains "&", "<" and ">" to test escaping in the payer name.
            var info = new HSBC.RTGSPaymentInput
            {
                file_ref = "F1",
                file_date_time = "2024-03-05 10:20:30",
                hex_abc_id = "ABC01",
                batch_ref_no = "B1",
                payment_method_identification = "TRF",
                payment_type = "URGP",
                date_of_transaction = "2024-03-06",
                customer_detail = "Acme & Sons <India>",
                country_code = "IN",
                hsbc_account_no = "001-234567",
                hsbc_swift_code = "HSBCINBB",
                hsbc_country_code = "IN",
            };
            info.vendors.AddRange(vendors);
            return info;
        }

        private static XmlDocument Load(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        private static string Text(XmlDocument doc, string name, int index = 0)
        {
            // The list gives null past its end, so a missing element fails with a
            // NullReferenceException.
            return doc.GetElementsByTagName(name)[index].InnerText;
        }

        [Fact]
        public void PrepareTransactionXML_WritesPaymentInvoicesAndEscapes()
        {
            var vendor = Vendor("R & D <Traders>", 1000.25, 500.25);
            vendor.advicing_type = "EMAL";
            vendor.email_address = "a@r.in";

            string xml = HSBC.PrepareTransactionXML(Payment(vendor), new HSBC.Setup());

            // The raw string proves the escaping, and the parsed values below prove it reads back
            // unchanged.
            Assert.Contains("<Nm>R &amp; D &lt;Traders&gt;</Nm>", xml);
            XmlDocument doc = Load(xml);
            // "2024-03-05 10:20:30" is rewritten in ISO form with a "T".
            Assert.Equal("2024-03-05T10:20:30", Text(doc, "CreDtTm"));
            Assert.Equal("1", Text(doc, "NbOfTxs"));
            // For this vendor the invoices also total 1000.25 + 500.25 = 1500.5; the multi-vendor
            // test shows that the sum comes from transaction_amount.
            Assert.Equal("1500.5", Text(doc, "CtrlSum"));
            Assert.Equal("2024-03-06", Text(doc, "ReqdExctnDt"));
            Assert.Equal("Acme & Sons <India>", Text(doc, "Nm"));
            Assert.Equal("R & D <Traders>", Text(doc, "Nm", 1));
            XmlElement amount = (XmlElement)doc.GetElementsByTagName("InstdAmt")[0];
            // The domestic XML writes INR even though the vendor's cur_code is USD.
            Assert.Equal("INR", amount.GetAttribute("Ccy"));
            Assert.Equal("1500.5", amount.InnerText);
            Assert.Equal("HDFC0000123", Text(doc, "MmbId"));
            Assert.Equal("a@r.in", Text(doc, "RmtLctnElctrncAdr"));
            // advicing_type "EMAL" with an email address gives one advice entry carrying that
            // address.
            Assert.Equal(1, doc.GetElementsByTagName("RltdRmtInf").Count);
            Assert.Equal("March bills - batch 7", Text(doc, "Ustrd"));
            Assert.Equal(2, doc.GetElementsByTagName("Strd").Count);
            // "Nb" appears only for invoices, so index 1 is the second invoice.
            Assert.Equal("R & D <Traders>/2", Text(doc, "Nb", 1));
            Assert.Equal("/Deduction/1", Text(doc, "Prtry"));
            // The first invoice's net amount is 1000.25 - 1 = 999.25.
            Assert.Equal("/NetAmount/999.25", Text(doc, "Ref"));
        }

        [Fact]
        public void PrepareTransactionXML_BlankOnUnreadableDateOrNoInvoiceList()
        {
            var info = Payment(Vendor("V", 10));
            info.file_date_time = "someday";
            var noInvoices = Vendor("V");
            noInvoices.invoices = null;

            // An unreadable file_date_time, or a null invoice list, gives an empty string rather
            // than partial XML.
            Assert.Equal("", HSBC.PrepareTransactionXML(info, new HSBC.Setup()));
            Assert.Equal("", HSBC.PrepareTransactionXML(Payment(noInvoices), new HSBC.Setup()));
        }

        [Fact]
        public void PrepareTransactionForeignCurrencyXML_UsesCurrencyBicAndAdviceBeforeDash()
        {
            var vendor = Vendor("Globex <US>", 700, 800.5);

            XmlDocument doc = Load(HSBC.PrepareTransactionForeignCurrencyXML(Payment(vendor), new HSBC.Setup()));

            Assert.Equal("1", Text(doc, "NbOfTxs"));
            Assert.Equal("1500.5", Text(doc, "CtrlSum"));
            Assert.Equal("USD", ((XmlElement)doc.GetElementsByTagName("InstdAmt")[0]).GetAttribute("Ccy"));
            // BIC index 0 is the payer's swift code, and index 1 is the beneficiary's code.
            Assert.Equal("HDFC0000123", Text(doc, "BIC", 1));
            Assert.Equal("Globex <US>", Text(doc, "Nm", 1));
            Assert.Equal("12 Ring Road", Text(doc, "StrtNm"));
            // Only the advice text before the dash is kept, with the trailing space trimmed:
            // "March bills - batch 7" becomes "March bills".
            Assert.Equal("March bills", Text(doc, "Ustrd"));
            // The foreign-currency XML writes no structured invoice entries.
            Assert.Equal(0, doc.GetElementsByTagName("Strd").Count);
        }

        [Fact]
        public void PrepareTransactionXML_HeaderCountsTheOneTransferWithNoInvoices()
        {
            // A vendor with no invoices still counts as one transfer of its transaction_amount, in
            // both the domestic and the foreign-currency forms.
            var vendor = Vendor("Solo");

            foreach (string xml in new[] { HSBC.PrepareTransactionXML(Payment(vendor), new HSBC.Setup()), HSBC.PrepareTransactionForeignCurrencyXML(Payment(vendor), new HSBC.Setup()) })
            {
                XmlDocument doc = Load(xml);
                Assert.Equal("1", Text(doc, "NbOfTxs"));
                Assert.Equal("1500.5", Text(doc, "CtrlSum"));
            }
        }

        [Fact]
        public void PrepareTransactionXMLMultiple_OneTransferPerVendorCountedInTheHeader()
        {
            var info = Payment(Vendor("Alpha & Co", 100, 200), Vendor("Beta", 300.75));
            // Beta's invoice is 300.75, but its transfer is 299.75. The header sum of 1500.5 +
            // 299.75 = 1800.25 shows that CtrlSum adds the transaction_amount values, not the
            // invoices.
            info.vendors[1].transaction_amount = 299.75;

            XmlDocument doc = Load(HSBC.PrepareTransactionXMLMultiple(info, new HSBC.Setup()));

            Assert.Equal("2", Text(doc, "NbOfTxs"));
            Assert.Equal("1800.25", Text(doc, "CtrlSum"));
            Assert.Equal(2, doc.GetElementsByTagName("CdtTrfTxInf").Count);
            Assert.Equal(new[] { "P-Alpha & Co", "P-Beta" }, new[] { Text(doc, "EndToEndId"), Text(doc, "EndToEndId", 1) });
            // Invoice numbering restarts for each vendor: "Nb" index 1 is Alpha's second invoice,
            // and index 2 is Beta's first.
            Assert.Equal("Alpha & Co/2", Text(doc, "Nb", 1));
            Assert.Equal("Beta/1", Text(doc, "Nb", 2));
            Assert.Equal(0, doc.GetElementsByTagName("RltdRmtInf").Count);
        }
    }
}
