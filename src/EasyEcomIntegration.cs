/*
 * Wraps a remote commerce REST service behind four public calls: paged order and return-order
 * downloads, a product master download, and a batched inventory upload. Each public call first
 * runs GetToken, which posts the Setup credentials and returns a jwt token in its Message. The
 * call then passes that token and the Setup api_key to postData for every request it makes.
 * postData picks the endpoint, query string and HTTP verb from url_type and sends the request. It
 * returns the raw body, or a text starting with "Exception" that every caller checks for. Results
 * go back in an IntegrationRetObject, whose JsonDataTable holds either a JSON list of raw page
 * responses or the re-serialized data part.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;

namespace Integration
{
    public static class EasyEcomIntegration
    {
        #region Embedded classes and Enums

        /// <summary>
        /// GetToken sends email, password and location_key in the token request body; postData
        /// sends api_key both as the x-api-key header and, for the bulk inventory call, in the
        /// query string.
        /// </summary>
        [DataContract]
        public class Setup
        {
            [DataMember]
            public string email;
            [DataMember]
            public string password;
            [DataMember]
            public string location_key;
            [DataMember]
            public string api_key;

        }
        /// <summary>
        /// GetEShopIDs joins these numeric values into the marketplaceId filter for order
        /// downloads, so a member only takes part in filtering once it is also added there.
        /// </summary>
        public enum marketplaceID
        {
            Shopify = 26,
            Shopify1 = 111,
            Shopify2 = 112,
            Shopify3 = 151,
            Shopify4 = 170,
            Shopify5 = 171,
            Shopify6 = 172,
            Shopify7 = 173,
            Shopify8 = 174,
            Shopify9 = 175,
            Shopify10 = 176,
            Shopify11 = 177,
            Shopify12 = 178,
            Shopify13 = 179,
            Shopify14 = 180,
            ShopifyPOS = 220,
            Shopify_2 = 365,
            Woocommerce = 38,
            Woocommerce2 = 157,
            Woocommerce3 = 158,
            Woocommerce4 = 159,
            Woocommerce5 = 160,
            Woocommerce6 = 161,
            Woocommerce11 = 275
        };
        /// <summary>
        /// Selects the endpoint in GetURL, and in postData it also selects the verb, the query
        /// parameters and whether auth headers are sent.
        /// </summary>
        public enum url_type
        {
            AccessToken = 0,
            GetOrder = 1,
            GetReturnOrder = 2,
            GetItem = 3,
            BulkInventoryUpdate = 4,
        };

        #endregion

        #region Public APIs
        /// <summary>
        /// Concatenates all 24 enum values in declaration order, comma-separated with no trailing
        /// comma, so the result begins "26,111,112" and ends "161,275"; a new enum member is not
        /// picked up unless added to this list.
        /// </summary>
        public static string GetEShopIDs()
        {
            return
                ((int)marketplaceID.Shopify).ToString() + "," +
                ((int)marketplaceID.Shopify1).ToString() + "," +
                ((int)marketplaceID.Shopify2).ToString() + "," +
                ((int)marketplaceID.Shopify3).ToString() + "," +
                ((int)marketplaceID.Shopify4).ToString() + "," +
                ((int)marketplaceID.Shopify5).ToString() + "," +
                ((int)marketplaceID.Shopify6).ToString() + "," +
                ((int)marketplaceID.Shopify7).ToString() + "," +
                ((int)marketplaceID.Shopify8).ToString() + "," +
                ((int)marketplaceID.Shopify9).ToString() + "," +
                ((int)marketplaceID.Shopify10).ToString() + "," +
                ((int)marketplaceID.Shopify11).ToString() + "," +
                ((int)marketplaceID.Shopify12).ToString() + "," +
                ((int)marketplaceID.Shopify13).ToString() + "," +
                ((int)marketplaceID.Shopify14).ToString() + "," +
                ((int)marketplaceID.ShopifyPOS).ToString() + "," +
                ((int)marketplaceID.Shopify_2).ToString() + "," +
                ((int)marketplaceID.Woocommerce).ToString() + "," +
                ((int)marketplaceID.Woocommerce2).ToString() + "," +
                ((int)marketplaceID.Woocommerce3).ToString() + "," +
                ((int)marketplaceID.Woocommerce4).ToString() + "," +
                ((int)marketplaceID.Woocommerce5).ToString() + "," +
                ((int)marketplaceID.Woocommerce6).ToString() + "," +
                ((int)marketplaceID.Woocommerce11).ToString();
        }

        /// <summary>
        /// Sends the items in batches of at most 500, one POST each; for example 1,201 items become
        /// batches of 500, 500 and 201, so three requests. It stops at the first failing batch, and
        /// the batches posted before it have already been sent.
        /// </summary>
        public static IntegrationRetObject BulkInventoryUpdate(Setup setup, List<InventoryUpdateInfo> details)
        {
            if (setup == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: setup");
            // An empty list is rejected like null, so a successful return always means at least
            // one batch was posted.
            if (details == null || details.Count <= 0)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: details");
            IntegrationRetObject ret_val;

            ret_val = GetToken(setup);
            if (ret_val.ReturnCode != IntegrationReturnCode.Ok)
                return ret_val;

            string token = ret_val.Message;
            // The token is masked so it never reaches the log.
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Transaction Step 1: BulkInventoryUpdate: Token: ***", "EasyEcom");

            List<List<InventoryUpdateInfo>> batches = new List<List<InventoryUpdateInfo>>();
            List<InventoryUpdateInfo> list = new List<InventoryUpdateInfo>();
            foreach (var item in details)
            {
                list.Add(item);
                // Closes a batch once it is full at 500 items; the next item starts a new list.
                if (list.Count == 500)
                {
                    batches.Add(list);
                    list = new List<InventoryUpdateInfo>();
                }
            }
            // Keeps the remainder; without this, any count not a multiple of 500 would lose its
            // last items.
            if (list.Count > 0)
                batches.Add(list);


            foreach (var batch in batches)
            {
                // Wraps the serialized batch as {"skus":[...]}, each element carrying the sku and
                // quantity fields marked DataMember.
                string dataString = @"{""skus"":" + IntegrationConvert.ClassToJson(batch) + "}";

                var response = postData(
                    url_type.BulkInventoryUpdate,
                    dataString,
                    token,
                    setup.api_key
                );
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Transaction Step 2: BulkInventoryUpdate: response: " + response, "EasyEcom");

                // Only a blank body or an "Exception"-prefixed text from postData counts as
                // failure here; the JSON content of a successful response is not inspected.
                if (String.IsNullOrWhiteSpace(response))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "response is blank");
                if (response.StartsWith("Exception"))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, response);
            }
            return new IntegrationRetObject(IntegrationReturnCode.Ok, "");
        }

        [DataContract]
        public class InventoryUpdateInfo
        {
            [DataMember]
            public string sku;
            [DataMember]
            public double quantity;
        }

        /// <summary>
        /// Follows the service's nextUrl paging until no further page is given and keeps each
        /// page's raw JSON body. MarketPlaceCase false limits the first query to the GetEShopIDs
        /// list; true adds no marketplace filter. filter_on_invoice_date switches postData to
        /// invoice-date parameters.
        /// </summary>
        public static IntegrationRetObject GetOrder(Setup setup,
                                            string from_date,
                                            string to_date,
                                            bool MarketPlaceCase,
        bool filter_on_invoice_date)
        {
            if (setup == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: setup");
            if (from_date == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: from_date");
            if (to_date == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: to_date");

            IntegrationRetObject ret_val;

            ret_val = GetToken(setup);
            if (ret_val.ReturnCode != IntegrationReturnCode.Ok)
                return ret_val;

            string token = ret_val.Message;
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Transaction Step 1: Token: ***", "EasyEcom");

            List<string> jlist = new List<string>();
            // Left empty for the first request so that postData builds the date query; later
            // iterations carry the server-supplied path instead.
            string nextUrl = "";
            string eShopIDString = "";
            if (MarketPlaceCase == false)
                eShopIDString = GetEShopIDs();

            // The loop ends only when a page has no usable nextUrl, or by returning an error from
            // inside.
            while (true)
            {
                var response = postData(
                    url_type.GetOrder,
                    "",
                    token,
                    setup.api_key,
                    from_date,
                    to_date,
                    nextUrl,
                    eShopIDString,
                    filter_on_invoice_date
                );

                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Transaction Step 2: response: " + response, "EasyEcom");

                if (String.IsNullOrWhiteSpace(response))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "response is blank");
                if (response.StartsWith("Exception"))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, response);
                // Checked on every page, so a later page reporting this also returns an error, and
                // the pages collected so far are not handed back.
                if (response.Contains("No Data Found"))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "No Data Found");

                dynamic result = IntegrationConvert.JsonToDynamicObject(response);

                if (result == null)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "result is null");
                if (result.data == null)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "result.data is null");

                // A plain text match on the exact spelling "data":[] with no whitespace; an empty
                // array written any other way falls through to the orders check.
                if (response.Contains("\"data\":[]"))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(result.message));

                if (result.data.orders == null)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "result.data.orders is null");

                // The status code is tested only after the shape checks, so a non-200 reply
                // without data or orders reports those messages instead of the service message.
                if (result.code != 200)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(result.message));

                jlist.Add(response);
                // A null, empty or whitespace nextUrl ends paging; any other value becomes the
                // path of the next request.
                if (result.data.nextUrl != null && string.IsNullOrWhiteSpace(IntegrationConvert.ToString(result.data.nextUrl)) == false)
                    nextUrl = IntegrationConvert.ToString(result.data.nextUrl);
                else
                    break;
            }

            // The token call's result object is reused, and its Message is cleared so the token is
            // not passed back to the caller.
            IntegrationRetObject ret2 = ret_val;
            ret2.ReturnCode = IntegrationReturnCode.Ok;
            ret2.Message = "";

            // Produces a JSON array of strings, one raw response per page in fetch order, so the
            // caller must parse each element again.
            ret2.JsonDataTable = IntegrationConvert.ClassToJson(jlist);
            return ret2;
        }

        /// <summary>
        /// This api will get the list of return orders (credit notes) from EasyEcom for a time range
        /// </summary>
        /// <param name="setup"></param>
        /// <param name="from_date"></param>
        /// <param name="to_date"></param>
        /// <param name="MarketPlaceCase"></param>
        /// <returns>IntegrationRetObj: JsonDataTable = Json list of responses</returns>
        public static IntegrationRetObject GetReturnOrder(Setup setup,
                            string from_date,
                            string to_date,
                            bool MarketPlaceCase)

        {
            if (setup == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: setup");
            if (from_date == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: from_date");
            if (to_date == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: to_date");

            IntegrationRetObject ret_val;

            ret_val = GetToken(setup);
            if (ret_val.ReturnCode != IntegrationReturnCode.Ok)
                return ret_val;

            string token = ret_val.Message;
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Transaction Step 1: Token: ***", "EasyEcom");

            List<string> jlist = new List<string>();
            string nextUrl = "";

            while (true)
            {
                var response = postData(
                    url_type.GetReturnOrder,
                    "",
                    token,
                    setup.api_key,
                    from_date,
                    to_date,
                    nextUrl
                );

                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Transaction Step 2: response: " + response, "EasyEcom");

                if (String.IsNullOrWhiteSpace(response))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "response is blank");
                if (response.StartsWith("Exception"))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, response);
                if (response.Contains("No Data Found"))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "No Data Found");

                dynamic result = IntegrationConvert.JsonToDynamicObject(response);

                if (result == null)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "result is null");
                if (result.data == null)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "result.data is null");

                if (response.Contains("\"data\":[]"))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(result.message));

                // Return pages are validated on credit_notes, where order pages are validated on
                // orders; apart from that the loop matches GetOrder.
                if (result.data.credit_notes == null)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "result.data.credit_notes is null");

                if (result.code != 200)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(result.message));

                jlist.Add(response);
                if (result.data.nextUrl != null && string.IsNullOrWhiteSpace(IntegrationConvert.ToString(result.data.nextUrl)) == false)
                    nextUrl = IntegrationConvert.ToString(result.data.nextUrl);
                else
                    break;
            }

            IntegrationRetObject ret2 = ret_val;
            ret2.ReturnCode = IntegrationReturnCode.Ok;
            ret2.Message = "";

            ret2.JsonDataTable = IntegrationConvert.ClassToJson(jlist);
            return ret2;
        }

        /// <summary>
        /// Fetches the product master with a single GET and no paging, and returns only the data
        /// part of the response.
        /// </summary>
        public static IntegrationRetObject GetItem(Setup setup)
        {
            if (setup == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: setup");

            IntegrationRetObject ret_val;

            ret_val = GetToken(setup);
            if (ret_val.ReturnCode != IntegrationReturnCode.Ok)
                return ret_val;

            string token = ret_val.Message;
            // The empty date arguments are not used for this url_type; only the token and api_key
            // matter here.
            var response = postData(
                url_type.GetItem,
                "",
                token,
                setup.api_key,
                "",
                ""
            );

            if (String.IsNullOrWhiteSpace(response))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "response is blank");
            if (response.StartsWith("Exception"))
                return new IntegrationRetObject(IntegrationReturnCode.Error, response);

            dynamic result = IntegrationConvert.JsonToDynamicObject(response);

            if (result == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "result is null");
            if (result.data == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "result.data is null");

            IntegrationRetObject ret2 = ret_val;
            ret2.ReturnCode = IntegrationReturnCode.Ok;
            ret2.Message = "";

            // The data node is serialized again on its own, so code and message from the response
            // are dropped.
            ret2.JsonDataTable = IntegrationConvert.ClassToJson(result.data);
            return ret2;
        }

        #endregion

        #region Local Methods

        /// <summary>
        /// Maps each url_type to an absolute endpoint on a fixed base; every current enum value has
        /// a case, and the default returns an empty string.
        /// </summary>
        private static string GetURL(url_type urltype)
        {
            string url;
            string prefix = "https://api.easyecom.io/";
            switch (urltype)
            {
                case url_type.AccessToken:
                    url = prefix + "access/token";
                    break;
                case url_type.GetOrder:
                    url = prefix + "orders/V2/getAllOrders";
                    break;
                case url_type.GetReturnOrder:
                    url = prefix + "orders/getAllReturns";
                    break;
                case url_type.GetItem:
                    // The query string is already part of the path, so postData adds nothing
                    // further for this type.
                    url = prefix + "Products/GetProductMaster?custom_fields=1";
                    break;
                case url_type.BulkInventoryUpdate:
                    // Ends with an open "xapikey=" parameter, which postData completes by
                    // appending api_key.
                    url = prefix + "inventory/bulkInventoryUpdate?xapikey=";
                    break;
                default:
                    return "";
            }
            return url;
        }


        /// <summary>
        /// Returns the response body, or on a WebException a text beginning "Exception: url" that
        /// includes the masked URL, the logged body and the error message. Exceptions of other
        /// types are not caught here and reach the caller.
        /// </summary>
        private static string postData(url_type urltype,
                                        string dataString,
                                        string login_token = "",
                                        string api_key = "",
                                        string from_date = "",
                                        string to_date = "",
                                        string nextUrl = "",
                                        string market_place_ids = "",
                    bool filter_on_invoice_date = false)
        {
            string url = GetURL(urltype);
            if (urltype == url_type.GetOrder)
            {
                // A non-empty nextUrl is treated as a path relative to the base address and
                // replaces the whole date query.
                if (!String.IsNullOrWhiteSpace(nextUrl))
                {
                    url = "https://api.easyecom.io/" + nextUrl;
                }
                else
                {
                    // Only the day part of each date is kept: to_date is widened to 23:59:59 and
                    // from_date to 00:00:00, so both end days are fully included. The invoice
                    // variant filters status_id 7 and the other filters 7 and 10.
                    if (filter_on_invoice_date)
                        url = url + "?invoice_end_date=" + IntegrationConvert.ToDateTimeFromString(to_date).ToString("yyyy-MM-dd 23:59:59") +
                                        "&invoice_start_date=" + IntegrationConvert.ToDateTimeFromString(from_date).ToString("yyyy-MM-dd 00:00:00") + "&status_id=7";
                    else
                        url = url + "?end_date=" + IntegrationConvert.ToDateTimeFromString(to_date).ToString("yyyy-MM-dd 23:59:59") +
                                        "&start_date=" + IntegrationConvert.ToDateTimeFromString(from_date).ToString("yyyy-MM-dd 00:00:00") + "&status_id=7,10";
                    // Added only when the first-page URL is built; a page URL taken from nextUrl
                    // is used exactly as received.
                    if (!string.IsNullOrWhiteSpace(market_place_ids))
                        url = url + "&marketplaceId=" + market_place_ids;
                }
            }
            else if (urltype == url_type.GetReturnOrder)
            {
                // Return orders page the same way, with the date range sent as
                // credit_note_start_date and credit_note_end_date.
                if (!String.IsNullOrWhiteSpace(nextUrl))
                    url = "https://api.easyecom.io/" + nextUrl;
                else
                    url = url + "?credit_note_end_date=" + IntegrationConvert.ToDateTimeFromString(to_date).ToString("yyyy-MM-dd 23:59:59") +
                                    "&credit_note_start_date=" + IntegrationConvert.ToDateTimeFromString(from_date).ToString("yyyy-MM-dd 00:00:00");
            }

            else if (urltype == url_type.BulkInventoryUpdate)
            {
                // Appends the key to the open parameter left by GetURL.
                url += api_key;
            }

            // For the bulk call the URL is rebuilt without the key and masked, so the api key does
            // not appear in logs or error text.
            string logUrl = urltype == url_type.BulkInventoryUpdate ? GetURL(urltype) + "***" : url;
            // The token request body holds the password and its response the token, so both are
            // masked in the logs.
            string logData = urltype == url_type.AccessToken ? "***" : dataString;

            // creating request
            string returnString = string.Empty;
            try
            {
                // These ServicePointManager settings are process-wide, so every later request in
                // the process is also forced to TLS 1.2.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                var request = WebRequest.Create(url);
                // The value is in milliseconds, giving a limit of 200 minutes per request.
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                bool POST = true;
                // The three download types use GET with no body; the token and bulk inventory
                // calls use POST.
                if (urltype == url_type.GetOrder ||
                    urltype == url_type.GetReturnOrder ||
                    urltype == url_type.GetItem)
                {
                    POST = false;
                    request.Method = "GET";
                }
                else
                {
                    request.Method = "POST";
                }

                // The token request carries no auth headers because no token exists yet; every
                // other call sends both the bearer token and the api key.
                if (urltype != url_type.AccessToken)
                {
                    request.Headers.Add("Authorization", "Bearer " + login_token);
                    request.Headers.Add("x-api-key", api_key);
                }

                if (POST)
                {
                    // The length is counted in UTF-8 bytes to match the StreamWriter's default
                    // UTF-8 encoding; counting characters would be short for non-ASCII text.
                    request.ContentLength = System.Text.Encoding.UTF8.GetByteCount(dataString);
                    using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        streamWriter.Write(dataString);
                    }

                    // GetResponse throws a WebException for an error HTTP status, which lands in
                    // the catch below rather than returning a body.
                    using (var urlResponse = new StreamReader(request.GetResponse().GetResponseStream()))
                    {
                        returnString = urlResponse.ReadToEnd();
                    }
                }
                else
                {
                    using (var urlResponse = new StreamReader(request.GetResponse().GetResponseStream()))
                    {
                        returnString = urlResponse.ReadToEnd();
                    }
                }

                // The token response is masked along with the request body, since it contains the
                // jwt token.
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "EasyEcom Post Data: url2 " + logUrl + ", dataString: " + logData + " Response: " + (urltype == url_type.AccessToken ? "***" : returnString), "EasyEcom");
                return returnString;
            }
            catch (WebException ex)
            {
                // Closes the error response, if one was received, so its connection is released
                // before returning.
                if (ex.Response != null) ex.Response.Close();
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "EasyEcom Post Data: url " + logUrl + ", dataString: " + logData + " Exception: " + ex.Message, "EasyEcom");
                // The "Exception" prefix is the signal every caller tests with StartsWith.
                return "Exception: url " + logUrl + ", dataString: " + logData + " Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Builds a compact JSON body from the three credential fields and posts it to the token
        /// endpoint. On success it returns Ok with data.token.jwt_token as the Message, which each
        /// public method then reads as its bearer token.
        /// </summary>
        private static IntegrationRetObject GetToken(EasyEcomIntegration.Setup setup)
        {
            // A dynamic JObject allows the properties to be set by name, and each assignment
            // becomes a JSON field.
            dynamic dataJson = new Newtonsoft.Json.Linq.JObject();

            dataJson.email = setup.email;
            dataJson.password = setup.password;
            dataJson.location_key = setup.location_key;

            // Formatting.None keeps the body on one line with no whitespace.
            string jsonData = dataJson.ToString(Newtonsoft.Json.Formatting.None);
            string response = postData(url_type.AccessToken, jsonData);
            if (string.IsNullOrWhiteSpace(response))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "response is blank");
            if (response.StartsWith("Exception"))
                return new IntegrationRetObject(IntegrationReturnCode.Error, response);

            dynamic result = IntegrationConvert.JsonToDynamicObject(response);

            if (result == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "result is null");
            // These failure messages include the raw response so the service's own error text is
            // kept; the successful token response is never logged.
            if (result.data == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "result.data is null " + response);
            if (result.data.token == null)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "token key not exist: " + response);

            return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.ToString(result.data.token.jwt_token));
        }
        #endregion
    }
}
