/*
 * Sends WhatsApp messages and manages reseller customer accounts over HTTP, turning every outcome
 * into an IntegrationRetObject. The four account calls are WebRegister, PurchasePlan,
 * MobileLinkage and CheckStatus. Each one stamps the static reseller credentials onto its request
 * object, serializes it to JSON and passes it to postData, which picks the endpoint through GetURL
 * and returns either the response body or a string starting with "Error: ". Each caller then
 * checks in turn for a blank reply, that prefix and a status of 200 in the parsed JSON.
 * SendWhatsAppMessage sends form posts through RestSharp, and MyOperator posts a MyOperatorInfo
 * through postDataMyOperator and returns the raw body.
 */
using Newtonsoft.Json;
using Org.BouncyCastle.Utilities;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;

namespace Integration
{
    /// <summary>
    /// Whatsapp integration
    /// </summary>
    public static class WhatsAppIntegration
    {
        /// <summary>
        /// The four account methods copy UserName and Password over whatever username and password
        /// the caller put in the request object, so callers cannot supply their own reseller
        /// credentials.
        /// </summary>
        private static String UserName = "<RESELLER_USERNAME>";
        private static String Password = "<RESELLER_PASSWORD>";
        private static String ChannelID = "<CHANNEL_ID>";
        /// <summary> Web url type </summary>
        private enum url_type
        {
            /// <summary>
            /// GetURL maps each member to a path under one shared customer API root; postData logs
            /// the member name with each call.
            /// </summary>
            Register,
            PurchasePlan,
            MobileLinkage,
            StatusChecking
        }

        /// <summary>
        /// send WhatsApp message using RestClient
        /// </summary>
        /// <param name="dataString"></param>
        /// <returns></returns>
        private static String SendWhatsAppMessageNew(String dataString)
        {
            // Posts the given string as the body to a fixed message endpoint with a fixed Basic
            // authorization header. It returns the response text, or "POSTERROR:" plus the
            // exception message when anything in the try block throws.
            string url_send_whatsapp = "https://app.messageautosender.com/api/v1/message/create";
            String reply = String.Empty;
            System.Net.WebResponse objResponse = null;
            System.IO.Stream dataStream = null;
            try
            {
                byte[] body = System.Text.Encoding.UTF8.GetBytes(dataString);
                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // applies to every later request in the application domain, not only this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                System.Net.WebRequest objRequest = System.Net.WebRequest.Create(url_send_whatsapp);
                objRequest.Timeout = 30000;
                objRequest.ContentType = "application/json,multipart/form-data";
                objRequest.Method = "POST";
                // ContentLength must match the bytes written below; it uses the UTF-8 byte count
                // of the body, not the character count.
                objRequest.ContentLength = body.Length;

                objRequest.Headers.Add("Authorization", "Basic <BASIC_AUTH_TOKEN>");
                dataStream = objRequest.GetRequestStream();
                dataStream.Write(body, 0, body.Length);
                dataStream.Close();

                // WebRequest.GetResponse throws WebException on a non-success HTTP status, so such
                // replies end in the catch block below and their body is not read.
                objResponse = objRequest.GetResponse();
                if (objResponse != null)
                {
                    using (StreamReader sr = new System.IO.StreamReader(objResponse.GetResponseStream()))
                    {
                        reply = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                reply = "POSTERROR:" + ex.Message;
            }
            finally
            {
                if (dataStream != null)
                    dataStream.Close();
                if (objResponse != null)
                    objResponse.Close();
            }
            return reply;
        }

        /// <summary>
        /// Send WhatsApp Message
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static IntegrationRetObject SendWhatsAppMessage(RequestInfo info)
        {
            // The client and recipient splitting run outside the try block, so a null phone_no or
            // an unusable url throws to the caller instead of returning an Error result.
            RestClient client = new RestClient(info.url);
            RestRequest request = new RestRequest(Method.POST);
            // Entries containing "@" are treated as recipient IDs and all others as mobile
            // numbers; each kind is sent in its own request. Example: "911,922,g1@x" gives NumList
            // "911,922," and IDList "g1@x,", so two requests are sent.
            String[] Dest_nums = info.phone_no.Split(',');
            String NumList = "";
            String IDList = "";
            foreach (String num in Dest_nums)
            {
                if (num.Contains("@"))
                {
                    IDList = IDList + num + ",";
                }
                else
                {
                    NumList = NumList + num + ",";
                }
            }
            // destList holds at most two comma-joined strings: numbers first, then IDs. An empty
            // phone_no still yields one entry: Split gives one empty item, so NumList becomes ",",
            // which is not whitespace and trims to "". A single request then goes out with an
            // empty receiverMobileNo.
            List<string> destList = new List<string>();
            if (!string.IsNullOrWhiteSpace(NumList))
            {
                // Drops the trailing comma left by the join loop above; TrimEnd later in the loop
                // is then a no-op for these strings.
                destList.Add(NumList.Remove(NumList.Length - 1));
            }
            if (!string.IsNullOrWhiteSpace(IDList))
            {
                destList.Add(IDList.Remove(IDList.Length - 1));
            }
            try
            {
                foreach (string recipients in destList)
                {

                    // A fresh request is built for each recipient group so parameters and files
                    // from the previous group do not carry over. Attachments are therefore read or
                    // downloaded again for each group.
                    request = new RestRequest(Method.POST);
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    request.RequestFormat = DataFormat.Json;
                    request.Timeout = 30000;
                    request.AddParameter("username", info.user_name);
                    request.AddParameter("password", info.password);
                    request.AddParameter("message", info.message);
                    // Each usable attachment is added as an "uploadFile" file part; blank entries,
                    // and paths that neither contain "http" nor exist on disk, are skipped without
                    // error.
                    if (info.attachment_paths != null && info.attachment_paths.Count > 0)
                    {
                        foreach (string attachment in info.attachment_paths)
                        {
                            if (!string.IsNullOrWhiteSpace(attachment))
                            {
                                if (attachment.Contains("http") || File.Exists(attachment))
                                {
                                    byte[] file;
                                    string fileName = "";
                                    // Any entry containing "http" anywhere is fetched with
                                    // WebClient rather than read from disk. Its file name is the
                                    // text after the last '/', so a query string, if present,
                                    // stays part of the name.
                                    if (attachment.Contains("http"))
                                    {
                                        using (WebClient wc = new WebClient())
                                        {
                                            file = wc.DownloadData(attachment);
                                        }
                                        var urlParts = attachment.Split('/');
                                        fileName = urlParts[urlParts.Length - 1];
                                    }
                                    else
                                    {
                                        fileName = Path.GetFileName(attachment);
                                        file = File.ReadAllBytes(attachment);
                                    }
                                    request.Files.Add(FileParameter.Create("uploadFile", file, fileName));
                                }
                            }
                        }
                    }
                    // ID groups send an empty receiverMobileNo alongside recipientIds, while
                    // number groups send only receiverMobileNo.
                    if (recipients.Contains("@"))
                    {
                        request.AddParameter("receiverMobileNo", "");
                        request.AddParameter("recipientIds", recipients.TrimEnd(','));
                    }
                    else
                    {
                        request.AddParameter("receiverMobileNo", recipients.TrimEnd(','));
                    }
                    IRestResponse response = client.Execute(request);
                    // The first unsuccessful group ends the method, so a failure on the number
                    // group means the ID group is never sent. The transport error message is
                    // preferred; the response body is used when that message is empty.
                    if (!response.IsSuccessful)
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Error, string.IsNullOrEmpty(response.ErrorMessage) ? response.Content : response.ErrorMessage);
                    }
                }
                // Ok is returned only after every group got a successful response; download, file
                // read and request errors inside the loop become Error results with the exception
                // message.
                return new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            }
            catch (Exception ex)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
            }
        }

        /// <summary>
        /// Get url according to url type 
        /// </summary>
        /// <param name="urltype">url type</param>
        /// <returns></returns>
        private static string GetURL(url_type urltype)
        {
            // All four account endpoints share this root. Any value outside the enum falls through
            // to the empty string at the end.
            string apiRoot = "https://app.messageautosender.com/api/v1/reseller/customer/";
            switch (urltype)
            {
                case url_type.Register:
                    return apiRoot + "create";
                case url_type.PurchasePlan:
                    return apiRoot + "applyPlan";
                case url_type.MobileLinkage:
                    return apiRoot + "channel/status";
                case url_type.StatusChecking:
                    return apiRoot + "detail";

            }
            return "";
        }

        /// <summary>
        /// post data to given url
        /// </summary>
        /// <param name="urltype">url type</param>
        /// <param name="dataString">message token string</param>
        /// <returns></returns>
        private static string postData(url_type urltype, string dataString)
        {
            // Posts JSON to the endpoint for urltype and returns the response body, or "Error: "
            // plus the exception message. The account methods rely on that prefix to tell failures
            // from server replies.
            string postURI = GetURL(urltype);
            string Reply = string.Empty;
            try
            {
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "urltype: " + urltype.ToString(), fileName: "WhatsAppWeb_");
                // Both ServicePointManager settings are process-wide and stay in effect for later
                // requests as well.
                System.Net.ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                System.Net.WebRequest MsgRequest = System.Net.WebRequest.Create(postURI);
                // WebRequest.Timeout is in milliseconds, so 12000000 allows 200 minutes for the
                // request.
                MsgRequest.Timeout = 12000000;
                MsgRequest.ContentType = "application/json";
                System.Net.WebResponse objMsgResponse = null;
                bool writeBody = false;
                MsgRequest.Method = "POST";
                writeBody = true;
                // StreamWriter writes UTF-8 without a byte order mark by default, which is why the
                // length is taken from a BOM-less UTF8Encoding. A BOM would add three bytes beyond
                // the declared ContentLength.
                MsgRequest.ContentLength = new UTF8Encoding(false).GetByteCount(dataString);
                if (writeBody)
                {
                    try
                    {
                        using (System.IO.StreamWriter stOut = new System.IO.StreamWriter(MsgRequest.GetRequestStream()))
                        {
                            stOut.Write(dataString);
                        }
                        Reply = string.Empty;

                        // A non-success HTTP status throws WebException here, so that status
                        // arrives at callers as "Error: " plus the exception text, never as a JSON
                        // body.
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(MsgRequest.GetResponse().GetResponseStream()))
                        {
                            Reply = sr.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and turned into a reply string rather than
                        // rethrown, so callers always get a string back from this inner block.
                        Reply = "Error: " + ex.Message;
                        ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "WhatsApp : Exception: " + urltype.ToString() + " " + ex.Message + ", Ex.Data: " + ex.Data.ToString(), "WhatsApp");
                    }
                }
                else
                {
                    objMsgResponse = MsgRequest.GetResponse();
                    if (objMsgResponse != null)
                    {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(objMsgResponse.GetResponseStream()))
                        {
                            Reply = sr.ReadToEnd();
                        }
                    }
                }

            }
            catch (HttpException ex)
            {
                Reply = "Error: " + ex.Message;
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "WhatsApp : Exception: " + urltype.ToString() + " " + ex.Message + ", Ex.Data: " + ex.Data.ToString(), "WhatsApp");
            }
            return Reply;
        }

        /// <summary>
        /// Same request and reply handling as postData, but to a caller-given url. Only an empty
        /// string is replaced by the default endpoint; null is passed on unchanged.
        /// </summary>
        private static string postDataMyOperator(string url, string dataString)
        {
            if (url == "")
            {
                url = "https://backend.api-wa.co/campaign/myoperator/api";
            }
            string _Reply = string.Empty;
            try
            {
                System.Net.ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                System.Net.WebRequest MsgRequest = System.Net.WebRequest.Create(url);
                MsgRequest.Timeout = 12000000;
                MsgRequest.ContentType = "application/json";
                System.Net.WebResponse objMsgResponse = null;
                bool writeBody = false;
                MsgRequest.Method = "POST";
                writeBody = true;
                // Length is counted with BOM-less UTF-8 to match the default encoding of the
                // StreamWriter below.
                MsgRequest.ContentLength = new UTF8Encoding(false).GetByteCount(dataString);
                if (writeBody)
                {
                    try
                    {
                        using (System.IO.StreamWriter stOut = new System.IO.StreamWriter(MsgRequest.GetRequestStream()))
                        {
                            stOut.Write(dataString);
                        }
                        _Reply = string.Empty;
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(MsgRequest.GetResponse().GetResponseStream()))
                        {
                            _Reply = sr.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        _Reply = "Error: " + ex.Message;
                        ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "WhatsAppMyOperator : Exception:  " + ex.Message + ", Ex.Data: " + ex.Data.ToString(), "WhatsApp");
                    }
                }
                else
                {
                    objMsgResponse = MsgRequest.GetResponse();
                    if (objMsgResponse != null)
                    {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(objMsgResponse.GetResponseStream()))
                        {
                            _Reply = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (HttpException ex)
            {
                _Reply = "Error: " + ex.Message;
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "WhatsAppMyOperator : Exception:  " + ex.Message + ", Ex.Data: " + ex.Data.ToString(), "WhatsApp");
            }
            return _Reply;
        }
        /// <summary>
        /// MyOperator whatsapp
        /// </summary>
        /// <param name="url"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static IntegrationRetObject MyOperator(String url, MyOperatorInfo info)
        {
            // An empty apiKey is replaced on the caller's own object, so the default key stays set
            // on that object after the call.
            if(info.apiKey == "")
            {
                info.apiKey = "<MYOPERATOR_API_KEY>";
            }
            string Reply = postDataMyOperator(url, IntegrationConvert.ClassToJson(info));
            // Only a blank reply is treated as failure here. Any other text, including an "Error:
            // " string from postDataMyOperator, is returned with Ok in JsonDataTable for the
            // caller to inspect.
            if (string.IsNullOrWhiteSpace(Reply))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from WhatsAppWeb MyOperator");
            }
            IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            ret.JsonDataTable = Reply;
            return ret;
        }

        /// <summary>
        /// Input for SendWhatsAppMessage: url is the RestSharp target, phone_no is a
        /// comma-separated list mixing mobile numbers and "@" IDs, and attachment_paths may hold
        /// local paths or http addresses.
        /// </summary>
        [DataContract]
        public class RequestInfo
        {
            [DataMember]
            public string url;
            [DataMember]
            public string user_name;
            [DataMember]
            public string password;
            [DataMember]
            public string phone_no;
            [DataMember]
            public string message;
            [DataMember]
            public List<string> attachment_paths;
        }

        /// <summary>
        /// Media part of a MyOperatorInfo, serialized as a nested object under its media member.
        /// </summary>
        [DataContract]
        public class MyOperatorMediaInfo
        {
            [DataMember]
            public string url;
            [DataMember]
            public string filename;
        }
       
        /// <summary>
        /// Serialized as a whole by IntegrationConvert.ClassToJson in MyOperator, so every
        /// DataMember here becomes a field of the posted JSON.
        /// </summary>
        [DataContract]
        public class MyOperatorInfo
        {
            /// <summary>
            /// media and templateParams are created up front, so callers can set media fields or
            /// add template parameters without null checks.
            /// </summary>
            public MyOperatorInfo()
            {
                media = new MyOperatorMediaInfo();
                templateParams = new List<string>();
            }
            [DataMember]
            public string apiKey;
            [DataMember]
            public string campaignName;
            [DataMember]
            public string destination;
            [DataMember]
            public string userName;
            [DataMember]
            public string source;
            [DataMember]
            public MyOperatorMediaInfo media;
            
            [DataMember]
            public List<string> templateParams;
            [DataMember]
            public string tags;
            [DataMember]
            public string attributes;
            [DataMember]
            public string attribute_name;
        }

        /// <summary>
        /// Body for the Register endpoint; username and password are always overwritten by
        /// WebRegister with the static reseller credentials.
        /// </summary>
        [DataContract]
        public class WebRegisterInfo
        {
            [DataMember]
            public string username;
            [DataMember]
            public string password;
            [DataMember]
            public string customerUsername;
            [DataMember]
            public string customerPassword;
            [DataMember]
            public string contactNumber;
            [DataMember]
            public string emailId;
        }

        /// <summary>
        /// Body for the applyPlan endpoint; PurchasePlan overwrites username and password before
        /// posting.
        /// </summary>
        [DataContract]
        public class WebPurchasePlanInfo
        {
            [DataMember]
            public string username;
            [DataMember]
            public string password;
            [DataMember]
            public string customerUsername;
            [DataMember]
            public string plan;
            [DataMember]
            public string note;
        }
        /// <summary>
        /// Body for the channel status endpoint; MobileLinkage overwrites username and password,
        /// and channelId is sent as the caller set it.
        /// </summary>
        [DataContract]
        public class WebMobileLinkageInfo
        {
            [DataMember]
            public string username;
            [DataMember]
            public string password;
            [DataMember]
            public string customerUsername;
            [DataMember]
            public string channelId;
        }
        /// <summary>
        /// Body for the detail endpoint; CheckStatus overwrites username and password, leaving
        /// customerUsername as the caller's only input.
        /// </summary>
        [DataContract]
        public class WebCheckStatusInfo
        {
            [DataMember]
            public string username;
            [DataMember]
            public string password;
            [DataMember]
            public string customerUsername;
        }


        /// <summary>
        /// WebRegister
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static IntegrationRetObject WebRegister(WebRegisterInfo info)
        {
            // The caller's info object is changed in place and keeps the reseller credentials
            // after the call.
            info.username = UserName;
            info.password = Password;
            string Reply = postData(url_type.Register, IntegrationConvert.ClassToJson(info));
            if (string.IsNullOrWhiteSpace(Reply))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from WhatsAppWeb Register");
            }
            else if (Reply.Contains("error") && Reply.Contains("Conflict"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "User Already exist in third party server - Conflict message received");
            }
            else if (Reply.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, Reply);
            }
            var obj_ret = IntegrationConvert.JsonToDynamicObject(Reply);
            if (obj_ret == null)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
            }
            // A parsed reply counts as success only when its status member converts to 200;
            // otherwise the raw reply is returned as the error text.
            if (IntegrationConvert.ToInt32(obj_ret.status) != 200)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, Reply);
            }
            var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // Only the result member of the reply is passed back, converted to a string.
            ret.JsonDataTable = IntegrationConvert.ToString(obj_ret.result);
            return ret;
        }

        /// <summary>
        /// PurchasePlan
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static IntegrationRetObject PurchasePlan(WebPurchasePlanInfo info)
        {

            info.username = UserName;
            info.password = Password;
            string Reply = postData(url_type.PurchasePlan, IntegrationConvert.ClassToJson(info));
            if (string.IsNullOrWhiteSpace(Reply))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from WhatsAppWeb PurchasePlan");
            }
            else if (Reply.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, Reply);
            }
            var _result = IntegrationConvert.JsonToDynamicObject(Reply);
            if (_result == null)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
            }
            if (IntegrationConvert.ToInt32(_result.status) != 200)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, Reply);
            }
            // On success no data is returned; only the status check decides the outcome.
            return new IntegrationRetObject(IntegrationReturnCode.Ok, "");
        }

        /// <summary>
        /// Mobile Linkage
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static IntegrationRetObject MobileLinkage(WebMobileLinkageInfo info)
        {

            info.username = UserName;
            info.password = Password;
            string Reply = postData(url_type.MobileLinkage, IntegrationConvert.ClassToJson(info));
            if (string.IsNullOrWhiteSpace(Reply))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from WhatsAppWeb MobileLinkage");
            }
            else if (Reply.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, Reply);
            }
            dynamic _result = null;
            // Unlike the other account calls, a parse failure here is caught and the raw reply
            // becomes the error text instead of throwing to the caller.
            try
            {
                _result = IntegrationConvert.JsonToDynamicObject(Reply);
            }
            catch (Exception)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, Reply);
            }
            if (_result == null)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
            }
            if (IntegrationConvert.ToInt32(_result.status) != 200)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, Reply);
            }
            var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // Only the image member inside result is returned, converted to a string; a reply
            // whose result lacks it fails at this point.
            ret.JsonDataTable = IntegrationConvert.ToString(_result.result.image);
            return ret;
        }

        /// <summary>
        /// Status Check
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static IntegrationRetObject CheckStatus(WebCheckStatusInfo info)
        {
            info.username = UserName;
            info.password = Password;
            string Reply = postData(url_type.StatusChecking, IntegrationConvert.ClassToJson(info));
            if (string.IsNullOrWhiteSpace(Reply))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from WhatsAppWeb StatusChecking");
            }
            else if (Reply.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, Reply);
            }
            // Same checks as WebRegister apart from the Conflict test: blank reply, "Error"
            // prefix, parse, then status 200; on success result is returned as a string.
            dynamic _result = IntegrationConvert.JsonToDynamicObject(Reply);
            if (_result == null)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
            }
            if (IntegrationConvert.ToInt32(_result.status) != 200)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, Reply);
            }
            var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            ret.JsonDataTable = IntegrationConvert.ToString(_result.result);
            return ret;
        }
    }

}
