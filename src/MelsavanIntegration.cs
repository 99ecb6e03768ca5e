/*
 * Exchanges JSON with a remote REST service over HTTPS POST: PostInvoice uploads invoice lines and
 * FetchGRN reads one page of received-goods records. Both build a JSON body, send it through
 * GetData, append the request or reply to a log file, and then classify the reply. Empty text,
 * text beginning with "Error", JSON that cannot be parsed, or a reply reporting failure each
 * produce an Error IntegrationRetObject. GetData does not throw for request failures; it returns
 * them as an "Error: ..." string, so the prefix check is how callers tell a failed call from a
 * server reply.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Integration
{
    public static class MelsavanIntegration
    {
        /// <summary>
        /// Shape of one received-goods record as returned by FetchGRN, which fills only
        /// billingDocument, materialNumber, imei1, imei2, price, billingDate, brand and quantity;
        /// every other member stays null.
        /// </summary>
        [DataContract]
        public class ResponseGRN
        {
            [DataMember]
            public string billingDocument;
            [DataMember]
            public string billingDate;
            [DataMember]
            public string brand;
            [DataMember]
            public string materialNumber;
            [DataMember]
            public string imei1;
            [DataMember]
            public string imei2;
            [DataMember]
            public double price;
            [DataMember]
            public double quantity;
            [DataMember]
            public string loginEmployeeId;
            [DataMember]
            public string userId;
            [DataMember]
            public string authBrandCodes;
            [DataMember]
            public string authEnterpriseIds;
            [DataMember]
            public string authWarehouseIds;
            [DataMember]
            public string authShopCodes;
            [DataMember]
            public string orgIds;
            [DataMember]
            public string bindEnterpriseId;
            [DataMember]
            public string salesRegionNames;
            [DataMember]
            public string areaId;
            [DataMember]
            public string id;
            [DataMember]
            public string customerId;
            [DataMember]
            public string customerName;
            [DataMember]
            public string salesOrganization;
            [DataMember]
            public string distributionChannel;
            [DataMember]
            public string distributionChannelName;
            [DataMember]
            public string materialDescription;
            [DataMember]
            public string plant;
            [DataMember]
            public string salesDocument;
            [DataMember]
            public string salesOffice;
            [DataMember]
            public string salesOfficeDesc;
            [DataMember]
            public string accountingDocumentNumber;
            [DataMember]
            public string storageLocation;
            [DataMember]
            public string materialGroup;
            [DataMember]
            public string materialGroupDescription;
            [DataMember]
            public string billingType;
            [DataMember]
            public string priceWithTcs;
            [DataMember]
            public string createDate;
            [DataMember]
            public string model;
            [DataMember]
            public string marketingName;
            [DataMember]
            public string series;
            [DataMember]
            public string productCategory;
            [DataMember]
            public string firstCategory;
            [DataMember]
            public string enterpriseId;
            [DataMember]
            public string enterpriseCode;
            [DataMember]
            public string enterpriseName;
            [DataMember]
            public string mhsGreenFhs;
            [DataMember]
            public string sapCustomerId;
            [DataMember]
            public string netValue;
        }

        /// <summary>
        /// Envelope that puts the invoice lines under a "data" key in the posted JSON; PostInvoice
        /// replaces the list made by the constructor with the caller's list.
        /// </summary>
        [DataContract]
        public class InvoiceMainData
        {
            [DataMember]
            public List<InvoiceInput> data;

            public InvoiceMainData()
            {
                data = new List<InvoiceInput>();
            }
        }

        [DataContract]
        public class InvoiceInput
        {
            [DataMember]
            public string distributorId;
            [DataMember]
            public string distributorName;
            [DataMember]
            public string brand;
            [DataMember]
            public string model;
            [DataMember]
            public string materialId;
            [DataMember]
            public string imei;
            [DataMember]
            public string deliveryOrderId;
            [DataMember]
            public string deliveryDate;
            [DataMember]
            public string paymentMode;
            [DataMember]
            public string salesType;
            [DataMember]
            public string retailerId;
            [DataMember]
            public string marketName;
            [DataMember]
            public double qty;
            [DataMember]
            public string retailerName;
            [DataMember]
            public double retailerPrice;
            [DataMember]
            public string tallyMasterId;
            [DataMember]
            public string tallySerialNo;
            [DataMember]
            public string remark;
            [DataMember]
            public string customerType;
        }

        private enum url_type
        {
            SaveGRN,
            SaveInvoice
        }

        /// <summary>
        /// A value outside the two cases yields an empty string, which WebRequest.Create rejects,
        /// so GetData returns an Error string instead of sending anything.
        /// </summary>
        private static string GetURL(url_type urltype)
        {
            switch (urltype)
            {
                case url_type.SaveGRN:
                    return "https://dcr-portal.example/dcr-web/api/rest/v1/tally/imei/listPg";
                case url_type.SaveInvoice:
                    return "https://dcr-portal.example/dcr-web/api/rest/v1/tally/save";
            }
            return "";
        }

        private static string GetData(url_type urltype, string dataString)
        {
            string url = GetURL(urltype);
            string resp = "";

            try
            {
                // This setting is process-wide, not per request, so later requests made through
                // ServicePointManager in the same process are also limited to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                WebRequest request = WebRequest.Create(url);
                // Timeout is in milliseconds: 12000000 ms is 200 minutes, so a stalled server
                // blocks the caller that long before the call fails.
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                request.Method = "POST";
                // ContentLength must equal the bytes written below. StreamWriter's default
                // encoding is UTF-8 without a byte order mark, so counting with
                // UTF8Encoding(false) matches. Multibyte characters make it exceed
                // dataString.Length; for example "é" counts as 2 bytes.
                request.ContentLength = new UTF8Encoding(false).GetByteCount(dataString);

                // Disposing the writer closes the request stream, which must happen before
                // GetResponse sends the request and waits for the reply.
                using (StreamWriter requestWriter = new StreamWriter(request.GetRequestStream()))
                {
                    requestWriter.Write(dataString);
                }

                using (StreamReader responseReader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    resp = responseReader.ReadToEnd();
                }
                return resp;
            }
            catch (System.Exception Ex)
            {
                // An HTTP error status arrives as a WebException carrying the error response;
                // closing it releases the connection. Its body is never read, so only Ex.Message
                // describes the failure.
                if (Ex is WebException webEx && webEx.Response != null)
                {
                    webEx.Response.Close();
                }
                // The text always starts with "Error", which both callers test for. It also
                // includes the whole request body, which then reaches the log.
                string sreturn = "Error: " + Ex.Message + ", url: " + url + ", dataString: " + dataString;
                if (Ex.InnerException != null)
                {
                    sreturn = sreturn + " Inner Ex: " + Ex.InnerException.Message;
                }
                return sreturn;
            }
        }

        /// <summary>
        /// Appends only when the log file already exists; nothing here creates it, so without the
        /// file logging does nothing. Each entry is preceded by a blank line. IO errors from the
        /// append are not caught and reach the caller.
        /// </summary>
        private static void log(string message)
        {
            string logPath = @"D:\ABC.txt";
            if(!File.Exists(logPath))
            {
                return;
            }
            File.AppendAllText(logPath, Environment.NewLine + Environment.NewLine + message);
        }

        /// <summary>
        /// Returns Ok only when the reply parses and its code field is 200. Otherwise the Error
        /// result carries the transport error text, a fixed message, or the server's message field.
        /// </summary>
        public static IntegrationRetObject PostInvoice(List<InvoiceInput> data)
        {
            InvoiceMainData objData = new InvoiceMainData();
            objData.data = data;

            string dataJ = IntegrationConvert.ClassToJson(objData);
            string resp = GetData(url_type.SaveInvoice, dataJ);

            log("resp: " + resp);


            if (resp == "")
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response");
            }
            if (resp.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, resp);
            }

            dynamic result = IntegrationConvert.JsonToDynamicObject(resp);
            if (result == null)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
            }

            if (result.code != 200)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(result.message));
            }

            return new IntegrationRetObject(IntegrationReturnCode.Ok, "");
        }


        /// <summary>
        /// pageNo is sent unchanged and later compared with the reply's totalPage. To read further
        /// pages, call again with the next page number while JsonDataTableExtn is "Continue".
        /// </summary>
        public static IntegrationRetObject FetchGRN(string from_date, string to_date, int pageNo)
        {
            // The body is built by concatenation with no escaping. Both date strings are parsed by
            // IntegrationConvert.ToDateTimeFromString and re-emitted as yyyy-MM-dd, so any input
            // format that parser accepts is normalized before sending.
            string param = "{";
            param = param + "\"pageNo\": " + pageNo + ",";
            param = param + "\"pageSize\": 10000,";
            param = param + "\"paginationFlag\": true,";
            param = param + "\"params\": {";
            param = param + "\"distributorCode\":\"YOUR_DISTRIBUTOR_CODE\",";
            param = param + "\"tallySerialNo\":\"YOUR_TALLY_SERIAL_NO\",";
            param = param + "\"brand\":\"Villaon\",";
            param = param + "\"billingStartDate\":\"" + IntegrationConvert.ToDateTimeFromString(from_date).ToString("yyyy-MM-dd") + "\",";
            param = param + "\"billingEndDate\":\"" + IntegrationConvert.ToDateTimeFromString(to_date).ToString("yyyy-MM-dd") + "\"";
            param = param + "}";
            param = param + "}";

            log("json: " + param);

            string resp = GetData(url_type.SaveGRN, param);

            log("resp: " + resp);

            if (resp == "")
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response");
            }
            if (resp.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, resp);
            }

            dynamic result = IntegrationConvert.JsonToDynamicObject(resp);
            if (result == null)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
            }
            log("Cast in Object");

            dynamic objResultList = result.resultList;
            // A missing list and an empty list give the same "0 GRN" error, so an empty page and a
            // reply without resultList cannot be told apart.
            if (objResultList == null)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "0 GRN");
            }
            if (objResultList.Count <= 0)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "0 GRN");
            }
            log("obj.resultList.Count: " + result.resultList.Count);

            List<ResponseGRN> lstGRN = new List<ResponseGRN>();
            // Each dynamic member is converted to the field's type at run time. price and quantity
            // must therefore convert to double, and the string fields must hold text or null.
            foreach (dynamic o in result.resultList)
            {
                ResponseGRN rec = new ResponseGRN();
                rec.billingDocument = o.billingDocument;
                rec.materialNumber = o.materialNumber;
                rec.imei1 = o.imei1;
                rec.imei2 = o.imei2;
                rec.price = o.price;
                rec.billingDate = o.billingDate;
                rec.brand = o.brand;
                rec.quantity = o.quantity;
                lstGRN.Add(rec);
            }

            IntegrationRetObject r = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // The records go back as a JSON string in JsonDataTable rather than as objects.
            r.JsonDataTable = IntegrationConvert.ClassToJson(lstGRN);
            // With totalPage 3, pageNo 2 sets "Continue" and pageNo 3 leaves it unset, which ends
            // the paging.
            if (IntegrationConvert.ToInt32(result.totalPage) > pageNo)
            {
                r.JsonDataTableExtn = "Continue";
            }

            log("lstGRN: " + lstGRN.Count);

            return r;
        }
    }
}
