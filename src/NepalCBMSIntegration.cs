/*
 * Reports sales bills and credit-note returns to the CBMS API as JSON and turns the numeric reply
 * into an IntegrationRetObject. PostBill and PostReturn serialize their input with ClassToJson,
 * take the endpoint from GetURL, and send it through postData. postData logs the request and reply
 * with the password masked by MaskSecrets. It returns the reply body, or an empty string after a
 * WebException, and the callers report that empty string as "Blank response". A reply of 200 is
 * the only success, and the known codes 100 to 104 map to fixed messages.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Net;
using System.Data;
using System.Reflection;
using static System.Net.Mime.MediaTypeNames;
using System.Runtime;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading;
using System.Text.RegularExpressions;
using System.Net.Http.Headers;

namespace Integration
{
    public class NepalCBMSIntegration
    {

        /// <summary>
        /// Picks the endpoint. GetURL maps each listed value to its full address and returns an
        /// empty string for any value it does not list.
        /// </summary>
        private enum URLType
        {
            PostBill,
            PostReturn,
        }
        private static string GetURL(URLType url_type)
        {
            switch (url_type)
            {
                case URLType.PostBill:      return "https://cbapi.ird.gov.np/api/bill";
                case URLType.PostReturn:    return "https://cbapi.ird.gov.np/api/billreturn";
                default:                    return "";
            }
        }
        private static string NepalpostData(string url, string dataString)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.BaseAddress = new Uri("https://cbapi.ird.gov.np");
                    var content = new StringContent(dataString, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = client.PostAsync("api/bill", content).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        Task<string> retString = response.Content.ReadAsStringAsync();
                        if (retString.Result == "200")
                        {
                            Console.Write(retString.Result);
                            Console.ReadLine();
                        }
                        else
                        {
                            Console.Write("Error code " + retString.Result);
                            Console.ReadLine();
                        }
                    }
                    else
                    {
                        Console.Write("Error");
                        Console.ReadLine();
                    }
                }
            }
            catch (Exception)
            {

            }
            return "OK";
        }
        /// <summary>
        /// Replaces the value of every "password" key in a JSON string with three asterisks and
        /// keeps the surrounding quotes: {"password":"abc","x":1} becomes {"password":"***","x":1}.
        /// The replaced value is the text up to the next quote. Null or empty input is returned
        /// unchanged.
        /// </summary>
        private static string MaskSecrets(string data)
        {
            if (string.IsNullOrEmpty(data)) return data;
            return Regex.Replace(data, "(\"password\"\\s*:\\s*\")[^\"]*(\")", "$1***$2");
        }
        /// <summary>
        /// Posts the JSON synchronously and returns the reply body. Only WebException is caught: it
        /// is logged, and the method falls through to return the still-empty strResult, so an error
        /// status from the server yields "" rather than its body. Other exceptions reach the
        /// caller. The finally block closes the request stream and response on every path.
        /// </summary>
        private static string postData(string url, string dataString)
        {

            string strResult = string.Empty;

            WebResponse response = null;
            Stream dataStream = null;

            try
            {
                // This is a process-wide setting, so it also applies to every later request made
                // through ServicePointManager, not just this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The body is encoded as UTF-8, so a buyer name in Devanagari is sent as written.
                byte[] byteArray = Encoding.UTF8.GetBytes(dataString);
                WebRequest request = WebRequest.Create(url);
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                request.Method = "POST";
                // The body is written only when dataString is non-empty. The request stream is
                // closed before GetResponse so the request is complete when it is sent.
                // ContentLength uses the byte count, which exceeds the character count for
                // non-ASCII text.
                if (dataString.Length > 0) { request.ContentLength = byteArray.Length; dataStream = request.GetRequestStream(); dataStream.Write(byteArray, 0, byteArray.Length); dataStream.Close(); }
                // Logged before the response is read, so the request is on record even if the call
                // then fails.
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Class: " + url + ", Datastring: " + MaskSecrets(dataString), "CBMS_");
                // GetResponse throws WebException for a non-success status, which sends control to
                // the catch block below.
                response = request.GetResponse();
                if (response != null)
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    { strResult = reader.ReadToEnd(); }

                // Logged a second time with the reply attached, so the request and the response
                // appear together.
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Class: " + url + ", Datastring: " + MaskSecrets(dataString) + ", Response: " + strResult, "CBMS_");

                return strResult;
            }
            catch (WebException ex)
            {
                // The error response is closed here because the finally block only sees the
                // response variable, and that is set only on success.
                if (ex.Response != null) ex.Response.Close();
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), ex, ex.Message + " postData: url " + url + ", dataString: " + MaskSecrets(dataString), "");
            }
            finally
            {
                if (dataStream != null) dataStream.Close();
                if (response != null) response.Close();
            }
            // Reached only after a WebException, when strResult is still empty.
            return strResult;
        }

        /// <summary>
        /// Credentials held in data-contract form.
        /// </summary>
        [DataContract]
        public class Setup
        {
            [DataMember]
            public string username;
            [DataMember]
            public string password;

        }

        /// <summary>
        /// Serialized by ClassToJson into the body of a bill post. The credentials travel inside
        /// that body, which is why every logged copy of it goes through MaskSecrets.
        /// </summary>
        [DataContract]
        public class BillInput
        {
            [DataMember]
            public string username;
            [DataMember]
            public string password;
            [DataMember]
            public string seller_pan;
            [DataMember]
            public string buyer_pan;
            [DataMember]
            public string fiscal_year;
            [DataMember]
            public string buyer_name;
            [DataMember]
            public string invoice_number;
            [DataMember]
            public string invoice_date;
            [DataMember]
            public double total_sales;
            [DataMember]
            public double taxable_sales_vat;
            [DataMember]
            public double vat;
            [DataMember]
            public double excisable_amount;
            [DataMember]
            public double excise;
            [DataMember]
            public double taxable_sales_hst;
            [DataMember]
            public double hst;
            [DataMember]
            public double amount_for_esf;
            [DataMember]
            public double esf;
            [DataMember]
            public double export_sales;
            [DataMember]
            public double tax_exempted_sales;
            [DataMember]
            public bool isrealtime;
            [DataMember]
            public string datetimeClient;
        }
        /// <summary>
        /// Body of a credit-note post. ref_invoice_number ties it to the bill being returned.
        /// </summary>
        [DataContract]
        public class ReturnInput
        {
            [DataMember]
            public string username;
            [DataMember]
            public string password;
            [DataMember]
            public string seller_pan;
            [DataMember]
            public int buyer_pan;
            [DataMember]
            public string fiscal_year;
            [DataMember]
            public string buyer_name;
            [DataMember]
            public string ref_invoice_number;
            [DataMember]
            public string credit_note_number;
            [DataMember]
            public string credit_note_date;
            [DataMember]
            public string reason_for_return;
            [DataMember]
            public double total_sales;
            [DataMember]
            public double taxable_sales_vat;
            [DataMember]
            public double vat;
            [DataMember]
            public double excisable_amount;
            [DataMember]
            public double excise;
            [DataMember]
            public double taxable_sales_hst;
            [DataMember]
            public double hst;
            [DataMember]
            public double amount_for_esf;
            [DataMember]
            public double esf;
            [DataMember]
            public double export_sales;
            [DataMember]
            public double tax_exempted_sales;
            [DataMember]
            public bool isrealtime;
            [DataMember]
            public string datetimeClient;
        }




        /// <summary>
        /// Logs the masked request, posts it and converts the reply code. A blank or whitespace
        /// reply, including the empty string postData returns after a WebException, is an Error
        /// with no code. For example, a reply body of "101" yields Error with "bill already
        /// exists".
        /// </summary>
        public static IntegrationRetObject PostBill(BillInput input)
        {
            string DataString = Integration.IntegrationConvert.ClassToJson(input);
            ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Class: " + MaskSecrets(DataString), "CBMS_");

            string response = postData(GetURL(URLType.PostBill), DataString);
            if (string.IsNullOrWhiteSpace(response)) return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank response");
            ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Response: " + response, "CBMS_");
            // The response body is parsed as a number and each known code maps to an error
            // message. Only 200 is a success.
            switch (IntegrationConvert.ToInt64(response))
            {
                case 100:
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "API credentials do not match");
                case 101:
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "bill already exists");
                case 102:
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "exception while saving bill details, Please check model fields and values");
                case 103:
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unknown exceptions, Please check API URL and model fields and values");
                case 104:
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "model invalid");
                case 200:
                    return new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            }
            // Any code not listed, including non-numeric text, is an error that carries the
            // response.
            return new IntegrationRetObject(IntegrationReturnCode.Error, "Unexpected response: " + response);
        }
        /// <summary>
        /// Uses the same flow and code table as PostBill, including its bill wording, but sends to
        /// the return endpoint. This method writes no log lines of its own, so only postData's
        /// logging records the call.
        /// </summary>
        public static IntegrationRetObject PostReturn(ReturnInput input)
        {
            string DataString = Integration.IntegrationConvert.ClassToJson(input);
            string response = postData(GetURL(URLType.PostReturn), DataString);
            // As in PostBill, a blank reply, including the empty one after a WebException in
            // postData, is an Error.
            if (string.IsNullOrWhiteSpace(response)) return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank response");
            // Only a value equal to a listed code picks a case. Anything else falls through to the
            // "Unexpected response" error below.
            switch (IntegrationConvert.ToInt64(response))
            {
                case 100:
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "API credentials do not match");
                case 101:
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "bill already exists");
                case 102:
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "exception while saving bill details, Please check model fields and values");
                case 103:
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unknown exceptions, Please check API URL and model fields and values");
                case 104:
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "model invalid");
                case 200:
                    return new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            }
            // Unlisted codes are errors, just as in PostBill.
            return new IntegrationRetObject(IntegrationReturnCode.Error, "Unexpected response: " + response);
        }
    }
}
