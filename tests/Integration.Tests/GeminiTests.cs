/*
 * Builds a small one-page PDF bank statement with PdfPig, passes its path to
 * GeminiIntegration.GetBankStatement and checks the JSON transactions that come back. Both tests
 * share WriteStatement, which writes into the temp directory under the name it is given. The
 * extension of that name decides whether any statement text is sent.
 */
using System.IO;
using Integration;
using Newtonsoft.Json.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Integration.Tests
{
    public class GeminiTests
    {
        private static readonly GeminiIntegration.Setup Setup = new GeminiIntegration.Setup { api_key = "AIzaSyStandInKeyForStatementReading01" };

        /// <summary>
        /// Writes five Helvetica lines at size 10, 20 points apart from y=800 downward, so the
        /// header, the two transaction rows and the closing balance read top to bottom. It
        /// overwrites any file of the same name in the temp directory.
        /// </summary>
        private static string WriteStatement(string name)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            var page = builder.AddPage(PageSize.A4);
            string[] lines =
            {
                "Statement of account 50100012345678", "Date Narration Chq/Ref No Value Dt Amount Dr/Cr",
                "01/03/2024 NEFT-SALARY MARCH ACME LTD 000451 02/03/2024 85,000.00 Cr",
                "05/03/2024 UPI/CITY GROCERS 1,250.50 Dr", "Closing balance 83,749.50"
            };
            for (int i = 0; i < lines.Length; i++)
                page.AddText(lines[i], 10, new PdfPoint(40, 800 - 20 * i), font);
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        [Fact]
        public void GetBankStatement_GivesStatementTransactionsAsJsonArray()
        {
            // The mixed-case ".Pdf" extension is expected to be read as a PDF all the same.
            IntegrationRetObject ret = GeminiIntegration.GetBankStatement(Setup, WriteStatement("statement.Pdf"));

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            JArray txns = JArray.Parse(ret.JsonDataTable);
            // Only the two dated rows count; the account line, the column header and the closing
            // balance are not transactions.
            Assert.Equal(2, txns.Count);
            // Day-first dates come back as "yyyy-MM-dd HH:mm:ss", so 01/03/2024 becomes March 1.
            // "Cr" gains a period, and "85,000.00" loses its separators to become 85000.
            Assert.Equal("2024-03-01 00:00:00|2024-03-02 00:00:00|Cr.|85000|000451", string.Join("|", txns[0]["txn_date"],
                txns[0]["value_date"], txns[0]["debit_credit"], txns[0]["amount"], txns[0]["cheque_no"]));
            Assert.Equal("UPI/CITY GROCERS|Dr.|1250.5", string.Join("|", txns[1]["remark"], txns[1]["debit_credit"], txns[1]["amount"]));
        }

        [Fact]
        public void GetBankStatement_BlankKeyIsErrorAndNonPdfSendsNoText()
        {
            IntegrationRetObject noKey = GeminiIntegration.GetBankStatement(new GeminiIntegration.Setup { api_key = "" }, WriteStatement("s.pdf"));
            Assert.Equal(IntegrationReturnCode.Error, noKey.ReturnCode);
            Assert.Contains("Forbidden", noKey.Message);

            // A ".txt" name still gives Ok, but with the empty array "[]" rather than an error.
            IntegrationRetObject notPdf = GeminiIntegration.GetBankStatement(Setup, WriteStatement("statement.txt"));
            Assert.Equal(IntegrationReturnCode.Ok, notPdf.ReturnCode);
            Assert.Equal("[]", notPdf.JsonDataTable);
        }
    }
}
