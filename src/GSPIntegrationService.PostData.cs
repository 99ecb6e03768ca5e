/*
 * Sends HTTP requests for the TaxPro calls with HttpWebRequest. PostData returns an ApiResponse
 * holding the body and IsSuccess on success. On failure it holds the error body with a message and
 * code pulled from its JSON, and the URL and request data are logged. postData keeps only the body
 * of that response, whatever the outcome, while postDataGetByteArray posts and returns the raw
 * response bytes without catching errors.
 */
using System;
using System.Net;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using RestSharp;
using Newtonsoft.Json;

namespace Integration {
    public static partial class GSPIntegrationService {
        
		public partial class TaxPro {

            private static ApiResponse PostData(string url, string dataString, requestType rtype) {
                ApiResponse resp = new ApiResponse();
                WebResponse response = null;
                Stream requestStream = null;
                try {
                    // The process-wide protocol set is widened on every call before the request is
                    // made.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    byte[] originalByteData = Encoding.UTF8.GetBytes(dataString);

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Timeout = 120000; // 2 minutes
                    request.ContentType = "application/json";
                    // The request method is the requestType name in upper case, so a value named
                    // Get becomes GET.
                    request.Method = rtype.ToString().ToUpper();

                    // A GET never sends a body, and an empty string sends none for any method.
                    if (rtype != requestType.Get && dataString.Length > 0) {
                        request.ContentLength = originalByteData.Length;
                        using (requestStream = request.GetRequestStream()) {
                            requestStream.Write(originalByteData, 0, originalByteData.Length);
                        }
                    }

                    // GetResponse throws WebException for error status codes, so non-success
                    // replies reach the catch below rather than this block.
                    using (response = request.GetResponse()) {
                        using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                            resp.Content = sr.ReadToEnd();
                            resp.IsSuccess = true;
                            return resp;
                        }
                    }
                } catch (WebException webEx) {
                    resp.IsSuccess = false;
                    if (webEx.Response != null) {
                        using (WebResponse errorResponse = webEx.Response) {
                            using (StreamReader sr = new StreamReader(errorResponse.GetResponseStream())) {
                                string errorContent = sr.ReadToEnd();
                                resp.Content = errorContent;
                                try {
                                    dynamic jsonError = JsonConvert.DeserializeObject(errorContent);
                                    // The message is looked for first under error.message, then at
                                    // the top level. A body that is not JSON lands in the catch
                                    // below with a fixed message, while Content still holds the
                                    // raw text.
                                    resp.ErrorMessage = jsonError?.error?.message ?? jsonError?.message ?? "Unknown error occurred.";
                                    resp.ErrorCode = jsonError?.error_cd ?? "Unknown";
                                } catch {
                                    resp.ErrorMessage = "Unable to parse error response.";
                                    resp.ErrorCode = "Unknown";
                                }
                            }
                        }
                    } else {
                        // With no response at all, such as after a timeout or a refused
                        // connection, the code is NetworkError and the message is the exception's
                        // own.
                        resp.ErrorMessage = webEx.Message;
                        resp.ErrorCode = "NetworkError";
                    }
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), webEx, "Error calling URL: " + url + ", Request Data: " + dataString + " , Reponse Error : " + resp.ErrorMessage, "");
                } catch (Exception ex) {
                    resp.IsSuccess = false;
                    resp.ErrorMessage = ex.Message;
                    resp.ErrorCode = "UnexpectedError";
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), ex, "Unexpected error calling URL: " + url + ", Request Data: " + dataString, "");
                } finally {
                    if (requestStream != null) requestStream.Close();
                    if (response != null) response.Close();
                }
                return resp;
            }

            private static string postData(string url, string dataString, requestType rtype) {
                // IsSuccess is dropped here, so on failure the returned text is the error body the
                // server sent.
                return PostData(url, dataString, rtype).Content;
            }

            private static byte[] postDataGetByteArray(string url, string dataString, requestType rtype) {
                byte[] buffer = new byte[4096];
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                WebRequest request = WebRequest.Create(url);
                request.Method = "POST";
                request.Timeout = 12000000;
                byte[] data = Encoding.UTF8.GetBytes(dataString);
                // Unlike PostData, the method here is always POST and no content type is set.
                if (dataString.Length > 0) {
                    request.ContentLength = data.Length;
                    using (Stream requestStream = request.GetRequestStream()) {
                        requestStream.Write(data, 0, data.Length);
                    }
                }
                using (WebResponse response = request.GetResponse()) {
                    using (Stream responseStream = response.GetResponseStream()) {
                        using (MemoryStream memory_stream = new MemoryStream()) {
                            int count = 0;
                            // The response is copied in 4096-byte reads until Read returns 0, so
                            // the whole body is held in memory before it is returned.
                            do {
                                count = responseStream.Read(buffer, 0, buffer.Length);
                                memory_stream.Write(buffer, 0, count);
                            } while (count != 0);
                            return memory_stream.ToArray();
                        }
                    }
                }
            }
		}
	}
}
