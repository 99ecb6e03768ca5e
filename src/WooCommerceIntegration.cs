/*
 * Fetches completed orders from a WooCommerce store's REST API (the wc/v3 orders endpoint) for a
 * date range, and wraps either the raw JSON body or an error message in an IntegrationRetObject.
 * The download methods widen the range to whole days and build the shop base URL. They put the key
 * and secret in the query string and log failures with the secret hidden by MaskSecret. GetDate
 * turns a store timestamp into the program's date-time string. GetData reads the orders endpoint
 * using Basic authentication instead of query credentials, and IntegrationSetup holds the
 * connection settings plus a PostingOption choice.
 */
using Newtonsoft.Json;
using RestSharp;
using SmartAssembly.Attributes.Integration;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Integration
{
    public static class WooCommerceIntegration
    {
        /// <summary>
        /// Tries DateTime.Parse first. When that throws, the value is split by hand as
        /// yyyy-MM-ddTHH:mm:ss, so a string with no 'T' throws IndexOutOfRangeException from the
        /// fallback, and that is not caught here.
        /// </summary>
        public static String GetDate(String WooCommerce_date)
        {
            DateTime? date = null;

            try
            {
                date = DateTime.Parse(WooCommerce_date);
            }
            catch (Exception)
            {
                String[] dateAndTime = WooCommerce_date.Split('T');
                String[] dateParts = dateAndTime[0].Split('-');
                String[] timeParts = dateAndTime[1].Split(':');
                // Each of the six parts goes through IntegrationConvert.ToInt32, and the DateTime
                // constructor throws on out-of-range numbers, for example a month of 13.
                date = new DateTime(IntegrationConvert.ToInt32(dateParts[0]), IntegrationConvert.ToInt32(dateParts[1]), IntegrationConvert.ToInt32(dateParts[2]), IntegrationConvert.ToInt32(timeParts[0]), IntegrationConvert.ToInt32(timeParts[1]), IntegrationConvert.ToInt32(timeParts[2]));
            }
            // The cast never sees null, because both branches either assign date or throw.
            return IntegrationConvert.ToDateTimeString((DateTime)date);
        }

        /// <summary>
        /// Each public field is a DataMember with no explicit Name, so renaming a field changes its
        /// serialized name.
        /// </summary>
        [DataContract()]
        public class IntegrationSetup
        {
            [DataMember()]
            public String Consumer_Key;

            [DataMember()]
            public String Consumer_secret;

            [DataMember()]
            public String URL;

            [DataMember()]
            public PostingOption posting_option;
        }

        [DoNotObfuscate]
        [DoNotObfuscateType]
        public enum PostingOption
        {
            /// <summary>
            /// The explicit values 0 and 1 keep the serialized number of posting_option fixed even
            /// if the members are reordered.
            /// </summary>
            POSOrder = 0,
            POSInvoice = 1
        }

        /// <summary>
        /// Only the exact substring "&amp;consumer_secret=" plus the secret is replaced with
        /// asterisks. A null URL comes back as null, so the catch blocks can still log before a URL
        /// exists.
        /// </summary>
        private static String MaskSecret(String url, String Consumer_Secret)
        {
            if (url == null)
            {
                return url;
            }
            return url.Replace("&consumer_secret=" + Consumer_Secret, "&consumer_secret=***");
        }

        /// <summary>
        /// Sends a GET to URL plus /wp-json/wc/v3/orders with key and secret in a Basic
        /// Authorization header, and returns the whole body. A WebException becomes a string
        /// starting with "Error: ", so callers must check the text, while other exceptions
        /// propagate.
        /// </summary>
        private static String GetData(String Consumer_Key, String Consumer_Secret, String URL)
        {
            String result = String.Empty;
            try
            {
                WebResponse wr = null;
                WebRequest webRequest = WebRequest.Create(URL + "/wp-json/wc/v3/orders");
                // The timeout is in milliseconds, so 12,000,000 ms is 200 minutes.
                webRequest.Timeout = 12000000;
                webRequest.ContentType = "application/json; charset=UTF-8";
                webRequest.Method = "GET";
                String svcCredentials = Consumer_Key + ":" + Consumer_Secret;
                webRequest.Headers.Add("Authorization", "Basic " + IntegrationConvert.ToBase64String(Encoding.UTF8.GetBytes(svcCredentials)));

                wr = webRequest.GetResponse();

                if (wr != null)
                {
                    using (var responseStream = new StreamReader(wr.GetResponseStream()))
                    {
                        result = responseStream.ReadToEnd();
                    }
                }
                return result;
            }
            catch (WebException e)
            {
                // Closing the error response releases its connection. The "Resp:" part holds only
                // what was read into result before the failure.
                if (e.Response != null)
                {
                    e.Response.Close();
                }
                return "Error: " + e.Message + " Resp: " + result;
            }
        }

        /// <summary>
        /// Returns Ok with the raw JSON body only for HTTP 200 with non-blank content. Every other
        /// outcome becomes Error, and each one except blank content is also logged under the
        /// "WooCom_" prefix.
        /// </summary>
        public static IntegrationRetObject DownloadOrder(String Consumer_Key, String Consumer_Secret, String setup_url, String created_at_min, String created_at_max)
        {
            // Starts empty so the catch block can log even when the failure comes before the URL
            // is built.
            String url = "";
            try
            {
                // Day start and end widen the range to whole days. The space becomes 'T' so each
                // value reads as an ISO 8601 timestamp in the after and before parameters.
                created_at_min = IntegrationConvert.ToDateTime_DayStart(created_at_min).Replace(" ", "T");
                created_at_max = IntegrationConvert.ToDateTime_DayEnd(created_at_max).Replace(" ", "T");

                // This sets the protocol for the whole process, not only for this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var baseUrl = setup_url;
                if (!baseUrl.Contains("https"))
                {
                    baseUrl = "https://" + setup_url.TrimEnd('/').Trim('/') + ".com";

                }
                // Key and secret go into the query string, so every logged URL passes through
                // MaskSecret first.
                var path = "/wp-json/wc/v3/orders?consumer_key=" + Consumer_Key + "&consumer_secret=" + Consumer_Secret + "&status=completed&after=" + created_at_min + "&before=" + created_at_max;

                url = baseUrl + path;

                var client = new RestClient(baseUrl);
                var request = new RestRequest(path, Method.GET);

                IRestResponse restResponse = client.Execute(request);

                if (restResponse.StatusCode != HttpStatusCode.OK)
                {
                    String L_S_Error = " restResponse.StatusCode " + IntegrationConvert.ToString(restResponse.StatusCode) + " ";
                    if (!String.IsNullOrWhiteSpace(restResponse.Content))
                    {
                        // Only an "errors" member of the JSON error body is appended. Other error
                        // shapes add nothing beyond the status code.
                        dynamic errorContent = IntegrationConvert.JsonToDynamicObject(restResponse.Content);
                        if (errorContent != null && errorContent.errors != null)
                        {
                            L_S_Error += errorContent.errors;
                        }
                    }
                    ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "URL: " + MaskSecret(url, Consumer_Secret) + Environment.NewLine + "Message: " + L_S_Error, "WooCom_");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Response Status Code is not OK :: " + L_S_Error);
                }

                if (String.IsNullOrWhiteSpace(restResponse.Content))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Response content is blank");
                }
                return new IntegrationRetObject(IntegrationReturnCode.Ok, restResponse.Content);
            }
            catch (Exception ex)
            {
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "URL: " + MaskSecret(url, Consumer_Secret) + Environment.NewLine + "Ex.Message: " + ex.Message, "WooCom_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
            }
        }

        /// <summary>
        /// Same flow as DownloadOrder, except the client has no base URL and the full absolute URL
        /// is the request resource. The URL parameter is overwritten step by step, so the catch
        /// logs whatever stage it had reached.
        /// </summary>
        public static IntegrationRetObject DownloadOrder_Old(String Consumer_Key, String Consumer_Secret, String URL, String created_at_min, String created_at_max)
        {
            try
            {
                created_at_min = IntegrationConvert.ToDateTime_DayStart(created_at_min).Replace(" ", "T");
                created_at_max = IntegrationConvert.ToDateTime_DayEnd(created_at_max).Replace(" ", "T");

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                RestClient restClient = new RestClient();
                // A null URL throws here and lands in the catch, where MaskSecret returns null and
                // the log shows an empty URL.
                if (!URL.Contains("https"))
                {
                    URL = "https://" + URL.TrimEnd('/').Trim('/') + ".com";

                }
                URL = URL.TrimEnd('/').Trim('/') +  "//wp-json/wc/v3/orders?consumer_key=" + Consumer_Key + "&consumer_secret=" + Consumer_Secret + "&status=completed&after=" + created_at_min + "&before=" + created_at_max;
                var request = new RestRequest(URL, Method.GET);

                IRestResponse restResponse = restClient.Execute(request);

                if (restResponse.StatusCode != HttpStatusCode.OK)
                {
                    String L_S_Error = " restResponse.StatusCode " + IntegrationConvert.ToString(restResponse.StatusCode) + " ";
                    if (!String.IsNullOrWhiteSpace(restResponse.Content))
                    {
                        dynamic errorContent = IntegrationConvert.JsonToDynamicObject(restResponse.Content);
                        if (errorContent != null && errorContent.errors != null)
                        {
                            L_S_Error += errorContent.errors;
                        }
                    }
                    ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "URL: " + MaskSecret(URL, Consumer_Secret) + Environment.NewLine + "Message: " + L_S_Error, "WooCom_");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Response Status Code is not OK :: " + L_S_Error);
                }

                if (String.IsNullOrWhiteSpace(restResponse.Content))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Response content is blank");
                }
                return new IntegrationRetObject(IntegrationReturnCode.Ok, restResponse.Content);
            }
            catch (Exception ex)
            {
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "URL: " + MaskSecret(URL, Consumer_Secret) + Environment.NewLine + "Ex.Message: " + ex.Message, "WooCom_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
            }
        }
    }
}
