/*
 * Looks up e-invoice details for each requested document by filling its number and date into a GET
 * URL, calling the service and parsing the JSON reply. Each document gets a row in the caller's
 * table through AddEWayResponse, and each success also becomes an EWayResponse. The table and the
 * success list are returned as two separate JSON strings.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using MarketplaceWebService;
using MarketplaceWebService.Model;

namespace Integration
{
    public static partial class GSPIntegrationService
    {
        public partial class TaxPro
        {
            public partial class EInvoice
            {
                public static IntegrationRetObject GetEInvoiceInfo(EInvoice.GetInfoInput input, DataTable dtResult)
                {
                    try
                    {
                        var responseList = new List<EWayResponse>();

                        foreach (var item in input.detail)
                        {
                            // The URL template's [docnum] and [docdate] placeholders are replaced
                            // for each item, and the other slots are passed as empty strings.
                            string invInfoUrl = TaxPro.getUrl(TaxPro.urlType.EInvGetInfo, input.userGstin, input.token, "", "", "", "", input.einv_user_name, input.einv_password).Replace("[docnum]", item.docNum).Replace("[docdate]", item.docDate);

                            var strInvoiceResp = TaxPro.postData(invInfoUrl, "", TaxPro.requestType.Get);

                            dynamic resp = IntegrationConvert.JsonToDynamicObject(strInvoiceResp);

                            if (resp == null)
                            {
                                AddEWayResponse(dtResult, item.docNum, "", "Error: Resp is null " + strInvoiceResp);
                                continue;
                            }

                            // A Status other than "1", or a Data value that serializes to "null",
                            // is recorded with the raw reply and the next document is tried.
                            if (resp.Status != "1" || IntegrationConvert.ToString(resp.Data) == "null")
                            {
                                AddEWayResponse(dtResult, item.docNum, "", "Error: Resp is null " + strInvoiceResp);
                                continue;
                            }

                            // Data holds a JSON string, so its Value is parsed again to reach Irn
                            // and the acknowledgement fields.
                            var data = IntegrationConvert.JsonToDynamicObject(resp.Data.Value);

                            AddEWayResponse(dtResult, item.docNum, IntegrationConvert.ToString(data.Irn), "Success|" + resp.Data);

                            var result = new EWayResponse();
                            result.Success = true;
                            result.Irn = data.Irn;
                            result.bill_id = item.bill_id;
                            result.AckDt = data.AckDt;
                            result.AckNo = data.AckNo;
                            result.SignedInvoice = data.SignedInvoice;
                            result.SignedQRCode = data.SignedQRCode;
                            result.QrCodeImage = IntegrationConvert.ToString(data.QrCodeImage);
                            result.JwtIssuer = IntegrationConvert.ToString(data.JwtIssuer);
                            responseList.Add(result);
                        }

                        // dtResult holds a row for every document, failures included, while
                        // JsonDataTable lists only successes, so their counts can differ.
                        return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.DataTableToJSon(dtResult)) { JsonDataTable = IntegrationConvert.ClassToJson(responseList) };
                    }
                    catch (Exception ex)
                    {
                        // One exception ends the whole batch and drops responseList, but rows
                        // already added to dtResult stay in the caller's table.
                        ABLogger.LogException(MethodBase.GetCurrentMethod(), ex, ex.Message, "");
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "API: " + MethodBase.GetCurrentMethod() + Environment.NewLine + ex.Message);
                    }
                }
            }
        }
    }
}
