/*
 * Fetches inquiry leads from the Trade India service for a date range and returns them as an
 * IntegrationRetObject. SaveLead drives the flow: postData gets the request URL from GetURL, which
 * rewrites both dates through ConvertDateFromFCA, then sends a GET and returns either the body or
 * error text starting with "Exception". SaveLead sorts that text into an error or an Ok result by
 * keywords, by whether it is a JSON array, and by whether IntegrationConvert can parse it. GetDate
 * separately turns "day MonthName year" text into a DateTime. Log writes nothing unless its target
 * file already exists.
 */
using System;
using System.Net;
using System.Web;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Data.SqlTypes;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Integration
{
    public static class TradeIndiaIntegration
    {
        /// <summary>
        /// Credentials that GetURL places into the query string as they are, without escaping.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            //URL access credentials...
            [DataMember]
            public string user_id;
            [DataMember]
            public string profile_id;
            [DataMember]
            public string key;
        }

        /// <summary>
        /// Appends one line per call, but only when the file is already present, so creating the
        /// file is what turns logging on.
        /// </summary>
        private static void Log(string message)
        {
            string logfile = @"E:\TI.txt";
            if (!System.IO.File.Exists(logfile))
                return;

            File.AppendAllText(logfile, message + Environment.NewLine);
        }
        /// <summary>
        /// Keeps the text before the first space and reorders its slash parts, so "a/b/c hh:mm:ss"
        /// becomes "c-b-a". Input with fewer than three parts throws, and GetURL catches that.
        /// </summary>
        private static string ConvertDateFromFCA(string date)
        {
            //FCA posts date as dd/MM/yyyy HH:mm:ss....which normally breaks Ecrm queries/sp
            string[] dateparts = date.Split(' ')[0].Split('/');
            return dateparts[2] + "-" + dateparts[1] + "-" + dateparts[0];
        }

        private enum url_type { GetLead };
        /// <summary>
        /// Reports a bad date as a returned string starting with "Exception" instead of throwing,
        /// and postData checks for that word. A url_type with no case falls through to an empty
        /// string.
        /// </summary>
        private static string GetURL(url_type urltype, IntegrationSetup setup, string from_date, string to_date)
        {
            try
            {
                from_date = ConvertDateFromFCA(from_date);
                to_date = ConvertDateFromFCA(to_date);
            }
            catch
            {
                // If only to_date fails, from_date in this message is already in yyyy-MM-dd form.
                return "Exception: Trade India GetURL Converting Date " + from_date + " to format (yyyy-MM-dd)";
            }
            switch (urltype)
            {
                case url_type.GetLead:
                    return "https://www.tradeindia.com/utils/my_inquiry.html?userid=" + setup.user_id + "&profile_id=" + setup.profile_id + "&key=" + setup.key + "&from_date=" + from_date + "&to_date=" + to_date;
            }

            return "";
        }
        private static string postData(url_type urltype, IntegrationSetup setup, string from_date, string to_date)
        {
            string url = GetURL(urltype, setup, from_date, to_date);
            // Masks the key before logging. The mask is skipped for a null setup or an empty key,
            // because string.Replace throws on an empty old value.
            Log("postData: url " + (setup == null || string.IsNullOrEmpty(setup.key) ? url : url.Replace(setup.key, "****")));

            if (url.Contains("Exception"))
                return url;

            var response = string.Empty;
            WebResponse resp = null;
            Stream dataStream = null;
            try
            {
                // ServicePointManager is process-wide, so this sets TLS 1.2 for every later
                // request in the same application domain.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                WebRequest req = WebRequest.Create(url);
                // The timeout is in milliseconds, so 12000000 ms is 200 minutes.
                req.Timeout = 12000000;
                req.ContentType = "application/json";
                req.Method = "GET";

                using (var reader = new StreamReader(req.GetResponse().GetResponseStream()))
                {
                    response = reader.ReadToEnd();
                }

                return response;
            }
            catch (Exception ex)
            {
                // The error text is returned in place of the response; SaveLead reports it as an
                // error by the word "Exception".
                Log("postData: ex " + ex.Message);
                response = "Exception: " + ex.Message;
            }
            finally
            {
                if (dataStream != null)
                    dataStream.Close();
                if (resp != null)
                    resp.Close();
            }
            return response;
        }
        public static IntegrationRetObject SaveLead(IntegrationSetup setup, string from_date, string to_date)
        {
            try
            {
                Log("Step 1: setup: " + (setup == null ? "" : "user_id: " + setup.user_id + ", profile_id: " + setup.profile_id) + ", from_date: " + from_date + ", to_date: " + to_date);
                string result = postData(url_type.GetLead, setup, from_date, to_date);
                Log("Step 2: response: " + result);

                // From here on, the error checks run before any parsing, so only text that passes
                // them reaches IntegrationConvert.
                if (string.IsNullOrWhiteSpace(result))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Trade India");

                // These substring checks treat any body with an error marker, the empty array "[]"
                // (no leads), or postData's "Exception" text as an error, and pass it back as the
                // message.
                if (result.Contains("Error_Message") || result.Contains("Error Message") || result == "[]" || result.Contains("Exception"))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, result);

                // Only a body that is a JSON array counts as a lead list.
                if (!result.Trim().StartsWith("["))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, result);

                // Parsing here only checks the JSON; the Ok result carries the raw response text,
                // not the parsed object.
                var jsonObj = IntegrationConvert.JsonToDynamicObject(result);
                if (jsonObj == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Trade India SaveLead Failure : " + result, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + result);
                }

                return new IntegrationRetObject(IntegrationReturnCode.Ok, result);
            }
            catch (Exception ex)
            {
                // Anything thrown below, such as a null setup reaching GetURL, becomes an Error
                // result carrying the exception message.
                return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
            }
        }

        /// <summary>
        /// Blank input gives DBMinimumDate. Input with fewer than three space-separated parts is
        /// tried with DateTime.TryParse under the current culture.
        /// </summary>
        public static DateTime GetDate(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return IntegrationConvert.DBMinimumDate;

            string[] theDate = value.Split(' ');
            if (theDate.Length < 3)
            {
                try
                {
                    DateTime d = new DateTime();

                    if (DateTime.TryParse(value, out d))
                        return d;
                }
                catch (Exception) { }
            }
            // Expects day, English month name and year, so "d March y" gives month 3.
            int day = IntegrationConvert.ToInt32(theDate[0]);
            string monthstr = theDate[1];
            int year = IntegrationConvert.ToInt32(theDate[2]);
            int month = 0;
            switch(monthstr)
            {
                case "January": month = 1; break;
                case "February":month = 2;break;
                case "March":month = 3;break;

                case "April":month = 4;break;
                case "May":month = 5;break;
                case "June":month = 6;break;

                case "July":month = 7;break;
                case "August":month = 8;break;
                case "September":month = 9;break;

                case "October":month = 10;break;
                case "November":month = 11;break;
                case "December":month = 12;break;
            }
            // Month names match only in exact case. An unmatched name leaves month at 0, and the
            // DateTime constructor then throws.
            return new DateTime(year, month, day);
        }
    }
}
