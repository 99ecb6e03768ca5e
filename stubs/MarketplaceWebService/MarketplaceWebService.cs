// Stand-in for Amazon's MWS client library (MarketplaceWebService), which can't be had here.
// It holds only the members the library calls: the config, the client's GetReport and its
// request and response. GetReport posts a signed (signature version 2, HmacSHA256) GetReport
// call to the configured service URL and copies the report body into the request's stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using MarketplaceWebService.Model;

namespace MarketplaceWebService
{
    /// <summary>
    /// Where the client sends its calls, and the user agent it sends
    /// </summary>
    public class MarketplaceWebServiceConfig
    {
        public string ServiceURL { get; set; }

        public string UserAgent { get; private set; } = "MarketplaceWebService/1 (Language=C#)";

        public void SetUserAgentHeader(string applicationName, string applicationVersion, string programmingLanguage)
        {
            UserAgent = applicationName + "/" + applicationVersion + " (Language=" + programmingLanguage + ")";
        }
    }

    /// <summary>
    /// The service's refusal, with the text it answered
    /// </summary>
    public class MarketplaceWebServiceException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public MarketplaceWebServiceException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }
    }

    /// <summary>
    /// Signs and posts calls with the seller's access key and secret key
    /// </summary>
    public class MarketplaceWebServiceClient
    {
        private readonly string m_accessKey;
        private readonly string m_secretKey;
        private readonly MarketplaceWebServiceConfig m_config;

        public MarketplaceWebServiceClient(string accessKey, string secretKey, MarketplaceWebServiceConfig config)
        {
            m_accessKey = accessKey;
            m_secretKey = secretKey;
            m_config = config;
        }

        public GetReportResponse GetReport(GetReportRequest request)
        {
            var parameters = new Dictionary<string, string>
            {
                { "Action", "GetReport" },
                { "Merchant", request.Merchant },
                { "MWSAuthToken", request.MWSAuthToken },
                { "ReportId", request.ReportId },
            };
            byte[] body = Post(parameters);
            request.Report.Write(body, 0, body.Length);
            request.Report.Flush();
            using (var md5 = MD5.Create())
            {
                return new GetReportResponse { ContentMD5 = Convert.ToBase64String(md5.ComputeHash(body)) };
            }
        }

        private byte[] Post(Dictionary<string, string> parameters)
        {
            parameters["AWSAccessKeyId"] = m_accessKey;
            parameters["Timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            parameters["Version"] = "2009-01-01";
            parameters["SignatureVersion"] = "2";
            parameters["SignatureMethod"] = "HmacSHA256";
            var uri = new Uri(m_config.ServiceURL);
            string query = string.Join("&", parameters.Where(p => p.Value != null)
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => Encode(p.Key) + "=" + Encode(p.Value)));
            string path = string.IsNullOrEmpty(uri.AbsolutePath) ? "/" : uri.AbsolutePath;
            string toSign = "POST\n" + uri.Host.ToLowerInvariant() + "\n" + path + "\n" + query;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(m_secretKey)))
            {
                query += "&Signature=" + Encode(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(toSign))));
            }

            var web = (HttpWebRequest)WebRequest.Create(uri);
            web.Method = "POST";
            web.UserAgent = m_config.UserAgent;
            web.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            byte[] data = Encoding.UTF8.GetBytes(query);
            using (Stream stream = web.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            try
            {
                using (var response = web.GetResponse())
                {
                    return ReadAll(response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)ex.Response)
                {
                    string text = Encoding.UTF8.GetString(ReadAll(response));
                    Match message = Regex.Match(text, "<Message>(.*?)</Message>", RegexOptions.Singleline);
                    throw new MarketplaceWebServiceException(message.Success ? WebUtility.HtmlDecode(message.Groups[1].Value) : text, response.StatusCode);
                }
            }
        }

        private static byte[] ReadAll(WebResponse response)
        {
            using (var memory = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static string Encode(string value)
        {
            var text = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
                    text.Append(c);
                else
                    text.Append('%').Append(b.ToString("X2"));
            }
            return text.ToString();
        }
    }
}

namespace MarketplaceWebService.Model
{
    /// <summary>
    /// A report to fetch, and the stream its body is written to
    /// </summary>
    public class GetReportRequest
    {
        public string Merchant { get; set; }
        public string MWSAuthToken { get; set; }
        public string ReportId { get; set; }
        public Stream Report { get; set; }
    }

    /// <summary>
    /// The answer to GetReport: the MD5 of the body written
    /// </summary>
    public class GetReportResponse
    {
        public string ContentMD5 { get; set; }
    }
}
