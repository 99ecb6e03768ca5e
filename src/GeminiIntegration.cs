/*
 * Sends a bank statement's text to the Gemini generateContent endpoint with an instruction to
 * return its transaction rows as a JSON array, and hands back the model's reply text.
 * GetBankStatement builds the request with the key from Setup, pulls the statement text with
 * ExtractTextFromPdf, posts it, and passes the reply body to ExtractAnswerText. The answer lands
 * in IntegrationRetObject.JsonDataTable. An HTTP failure or an empty answer comes back as an Error
 * result instead.
 */
using System;
using System.Runtime.Serialization;
using UglyToad.PdfPig;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RestSharp;
using System.Net;

namespace Integration
{
    public static class GeminiIntegration
    {

        /// <summary>
        /// Yields Ok only when the status is 200 and a non-empty answer is found. Otherwise it
        /// returns Error, carrying either the transport message and status description, or the
        /// whole reply body when no answer text is found.
        /// </summary>
        public static IntegrationRetObject GetBankStatement(Setup setup, string file_Path)
        {
            var client = new RestClient("https://generativelanguage.googleapis.com/v1/models/gemini-pro:generateContent");
            var request = new RestRequest("", Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("x-goog-api-key", setup.api_key);
            var statementText = "";
            // The check ignores case, so "Statement.Pdf" matches. Any other extension leaves
            // statementText empty, and the instruction is sent with no statement data after it.
            if (file_Path.ToUpper().EndsWith(".PDF"))
            {
                statementText = ExtractTextFromPdf(file_Path);
            }
            // The body holds one user turn with one text part. The statement text is appended
            // after two newlines at the end of the instruction.
            var jsonBody = JsonConvert.SerializeObject(new
            {
                contents = new[]
                {
                    new
                    {
                        role="user",
                        parts = new[]
                        {
                            new { text = " You are an expert in understanding bank account statements in all languages particularly in English "+
                                "Given text input abstracted from PDF file of Bank Statement give only Detail part of bank statement not the header or footer.  "+
                                "Return the details in a structured JSON format Array of (string id,string txn_date,debit_credit,double amount,string cheque_no,Datestring value_date,string remark,string trans_id,string type). all Date type like txn_date or value_date  should be converted to 'yyyy-mm-dd hh:mm:ss' format. string you can take nearest maching column from input for these value "+
                                " Some of bank statement may have separate column for Debit Amount/withdrawl  and Credit Amount/Deposit and you may need to abstract Debit_Credit based on amount is in Debit Amount/withdrawl column then 'Dr.' else 'Cr.' column while some may have direct debit_credit/dr_cr column and then only one amount column. "+
                                " Debit Amount/withdrawl  and Credit Amount/Deposit are two separate column , take amount from these where available "+
                                "  need to identify Cheque number column can have different heading like ref no etc need to match nearest. you are intelligent to identify cheque/bank reference column in data "+
                                "Remark may also have different headings like description , details etc should be more than 20 character text column, trans_id is short of unique id, some bank will have while other may not try to identify best match id is also short of unique id, some bank will have while other may not try to identify best match \n\n"+ statementText }
                        }
                    }
                }
            });

            request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);
            var response = client.Execute(request);
            // Any status but 200 counts as failure, including other 2xx codes and a request that
            // got no response at all.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(response.ErrorMessage) + " " +
                    IntegrationConvert.ToString(response.StatusDescription));
            }
            var ret_obj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");  
            // The reply is stored as given. It is not checked to be valid JSON here.
            ret_obj.JsonDataTable = ExtractAnswerText(response.Content);
            if (ret_obj.JsonDataTable == "")
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "No answer text in the response: " + response.Content);
            }
            return ret_obj;


        }

        /// <summary>
        /// Follows candidates[0].content.parts[0].text, and the null-conditional steps yield null
        /// when any level is missing. A body that is not a JSON object makes Parse throw. Both
        /// cases, and empty text, return "", which GetBankStatement turns into an Error.
        /// </summary>
        private static string ExtractAnswerText(string jsonResponse)
        {
            try
            {
                var jsonObject = JObject.Parse(jsonResponse);
                var answerText = jsonObject["candidates"]?[0]?["content"]?["parts"]?[0]?["text"]?.ToString();
                if (!string.IsNullOrEmpty(answerText))
                {
                    return answerText;
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Joins every page's text in page order with no separator, so the last word of one page
        /// runs straight into the first word of the next. The document is disposed when the using
        /// block exits.
        /// </summary>
        private static string ExtractTextFromPdf(string file_path)
        {
            string text = string.Empty;
            using (UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(file_path))
            {
                foreach (var page in document.GetPages())
                {
                    text += page.Text;
                }
                return text;
            }
        }

        /// <summary>
        /// Carries the key sent in the x-goog-api-key header.
        /// </summary>
        [DataContract]
        public class Setup
        {
            [DataMember]
            public string api_key;
        }
    }
}
