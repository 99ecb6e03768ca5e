/*
 * Moves payments and account data between this program and the bank's corporate REST API.
 * Transaction and TransactionStatus build ISO 20022 XML strings, and GetBankStatement serialises a
 * JSON request. All three pass that text through SignAndEncrypt, send the result as the single
 * data member of a JSON body with the headers from PrepareAPIHeader, and POST it to the address
 * GetURL picks from the Setup's production flag. A reply counts only when its statusCode is ACCP,
 * and its encrypted Base64 field is then decrypted by ParseHSBCOutput. PaymentReceipt uses the
 * same decryption for an incoming notification and flattens its XML into a receipt with a composed
 * narration. Every public call reports through IntegrationRetObject and carries its data as JSON
 * in JsonDataTable.
 */
namespace Integration
{
    using System;
    using System.Collections.Generic;
    using Microsoft.CSharp.RuntimeBinder;
    using RestSharp;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Net;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Security;

    /// <summary>
    /// All members are static and there is no instance state. The only shared state is the three
    /// static fields at the end, which ParseHSBCOutput reads, and the process-wide TLS setting that
    /// each outgoing call writes.
    /// </summary>
    public static class HSBC
    {
        /// <summary>
        /// Replaces &lt;, &gt;, &amp;, double quotes and apostrophes with entities, so "A&amp;B"
        /// becomes "A&amp;amp;B" and the value fits in element text or an attribute. Null stays
        /// null, and concatenating null adds nothing, so a null field produces an empty element
        /// instead of an exception.
        /// </summary>
        private static string XmlEscape(string value)
        {
            return value == null ? null : SecurityElement.Escape(value);
        }

        /// <summary>
        /// Joins the base host chosen by is_production with the path for urltype. The single and
        /// bulk initiation paths switch between a prod and a cert proxy segment. The status and
        /// statement paths have one form each, which is appended to whichever host was picked.
        /// </summary>
        private static string GetURL(url_type urltype, bool is_production)
        {
            string strURL = is_production ? "https://corporate-api.hsbc.com" : "https://devcluster.api.p2g.netd2.hsbc.com.hk";
            switch (urltype)
            {
                case url_type.InitiateTransaction:
                    if (is_production)
                    {
                        return strURL + "/cmb-connect-payments-pa-payment-prod-proxy/v1/payments/instant-receipt";
                    }
                    else
                    {
                        return strURL + "/cmb-connect-payments-pa-payment-cert-proxy/v1/payments/instant-receipt";
                    }

                // Bulk endpoint, which Transaction selects whenever more than one vendor is
                // present.
                case url_type.InitiateTransactionMultiple:
                    if (is_production)
                    {
                        return strURL + "/cmb-connect-payments-pa-payment-prod-proxy/v1/bulk-payments/instant-receipt";
                    }
                    else
                    {
                        return strURL + "/cmb-connect-payments-pa-payment-cert-proxy/v1/bulk-payments/instant-receipt";
                    }

                case url_type.TransactionStatus:
                    return strURL + "/cmb-connect-payments-pa-payment-prod-proxy/v1/payments/status";

                case url_type.GetBankStatement:
                    return strURL + "/cmb-connect-payments-pa-account-prod-proxy/v2/transactions";
            }
            // Reached only for an enum value that has no case here; callers hand the empty string
            // to RestClient unchanged.
            return "";
        }

        /// <summary>
        /// Sends one payment instruction and returns the bank's reference for it. It builds the
        /// XML, signs and encrypts it, POSTs it, requires statusCode ACCP, and then decrypts
        /// responseBase64. On success, JsonDataTable holds a RequestResponse with the referenceId
        /// and the decrypted reply. Every failure, including any thrown exception, comes back as an
        /// Error object with a message instead of propagating.
        /// </summary>
        public static IntegrationRetObject Transaction(RTGSPaymentInput info, Setup setup)
        {
            try
            {
                // profile_name is read before any check, so a null setup throws here and is turned
                // into an Error by the catch below.
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 1: info " + IntegrationConvert.ClassToJson(info) + " setup: " + setup.profile_name, "HSBC_");
                string xml = string.Empty;
                url_type urltype = url_type.InitiateTransaction;
                // More than one vendor selects the bulk builder and endpoint. One vendor, or none,
                // takes the single path; with none, the builder's vendors[0] access throws, is
                // caught there, and its empty result is reported below.
                if (info.vendors.Count > 1)
                {
                    xml = PrepareTransactionXMLMultiple(info, setup);
                    urltype = url_type.InitiateTransactionMultiple;
                }
                else
                {
                    // is_foreign_currency matters only for single payments; the bulk builder
                    // always writes INR amounts and has no foreign variant.
                    if (info.is_foreign_currency)
                    {
                        xml = PrepareTransactionForeignCurrencyXML(info, setup);
                    }
                    else
                    {

                        xml = PrepareTransactionXML(info, setup);
                    }
                    urltype = url_type.InitiateTransaction;
                }

                // Every builder returns an empty string when anything throws during building, such
                // as a date Convert.ToDateTime cannot parse. An empty result is therefore the only
                // sign of a build failure.
                if (string.IsNullOrEmpty(xml))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to prepare the payment XML: check the dates and the invoices");
                }

                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 2: urltype " + urltype.ToString() + " xml: " + xml, "HSBC_");
                // When a key file is missing, SignAndEncrypt returns a non-Ok result whose Message
                // is the error. On success, Message carries the encrypted payload instead, which
                // is why it is read as outData.
                IntegrationRetObject retObj = SignAndEncrypt(xml, setup);
                if (retObj.ReturnCode != IntegrationReturnCode.Ok)
                {
                    return retObj;
                }
                string outData = retObj.Message;

                string url = GetURL(urltype, setup.is_production);
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 3: url: " + url + ", SignAndEncrypt Body " + outData, "HSBC_");
                RestRequest request = new RestRequest(Method.POST);          
                PrepareAPIHeader(request, setup);
                request.RequestFormat = DataFormat.Json;
                // The encrypted text is sent as the only member, data, of the JSON body.
                request.AddBody(new
                {
                    data = outData
                });
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 4: after body and header", "HSBC_");
                // SecurityProtocol is a process-wide static, so this also affects every later
                // connection in the process. It has to be set before Execute opens the connection.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                RestClient client = new RestClient(url) { Timeout = -1 };
                IRestResponse response = client.Execute(request);
                // An empty body means no usable reply arrived, so RestSharp's ErrorMessage is
                // passed back. A non-empty error page passes this check and is handled by the JSON
                // step below.
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, response.ErrorMessage);
                }

                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 6: response.Content: " + response.Content, "HSBC_");
                dynamic jsonResponse = IntegrationConvert.JsonToDynamicObject(response.Content);
                if (jsonResponse == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response in dynamic object");
                }

                string error = "";
                // Decryption happens before the status check so that a rejection can be explained
                // from the decrypted payload. Its error output is not consulted here.
                string strOutput = ParseHSBCOutput(response.Content, "responseBase64", out error);
                // Any statusCode other than ACCP is treated as a failure.
                if (IntegrationConvert.ToString(jsonResponse.statusCode) != "ACCP")
                {
                    // When the decrypted reply contains <AddtlInf>, the text after the first
                    // occurrence, with every </AddtlInf> removed, becomes the message:
                    // "x<AddtlInf>Invalid account</AddtlInf>" gives "Invalid account". Otherwise
                    // statusDesc from the outer JSON is used.
                    if (strOutput.Contains("<AddtlInf>"))
                    {
                        string[] result = strOutput.Split(new string[] { "<AddtlInf>" }, StringSplitOptions.None);
                        return new IntegrationRetObject(IntegrationReturnCode.Error, result[1].Replace("</AddtlInf>", ""));
                    }

                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(jsonResponse.statusDesc));
                }

                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 7: response.responseBase64: " + strOutput, "HSBC_");
                RequestResponse reqRes = new RequestResponse();
                // referenceId comes from the outer JSON reply, not from the decrypted payload.
                reqRes.referenceId = IntegrationConvert.ToString(jsonResponse.referenceId);
                reqRes.response = strOutput;
                return new IntegrationRetObject(IntegrationReturnCode.Ok, "")
                {
                    JsonDataTable = IntegrationConvert.ClassToJson(reqRes)
                };
            }
            catch (Exception e)
            {
                // Any exception in the steps above becomes an Error that carries only the
                // exception message.
                return new IntegrationRetObject(IntegrationReturnCode.Error, e.Message);
            }
        }

        /// <summary>
        /// Asks the bank about an earlier payment. The enquiry is keyed by profile id plus
        /// reference, message, batch and transaction ids; the other RTGSStatusInput fields are not
        /// sent. Unlike Transaction, this method checks statusCode before decrypting and turns a
        /// decryption error into an Error result. Success returns the same RequestResponse shape.
        /// The log call sits outside the try, so a null setup throws to the caller instead of
        /// becoming an Error.
        /// </summary>
        public static IntegrationRetObject TransactionStatus(Setup setup, RTGSStatusInput info)
        {
            ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 1: info " + IntegrationConvert.ClassToJson(info) + " setup: " + setup.profile_name, "HSBC_");
            try
            {
                // Built by plain concatenation with no XML declaration. Each id goes through
                // XmlEscape, so a null id yields an empty element such as an empty BatchID.
                string xml = "";
                xml += "<StatusEnquiry>";
                xml += "<ProfileID>" + XmlEscape(setup.api_profile_id) + "</ProfileID>";
                xml += "<Key>";
                xml += "<ReferenceID>" + XmlEscape(info.reference_id) + "</ReferenceID>";
                xml += "<MessageID>" + XmlEscape(info.message_id) + "</MessageID>";
                xml += "<BatchID>" + XmlEscape(info.batch_id) + "</BatchID>";
                xml += "<TransactionID>" + XmlEscape(info.transaction_id) + "</TransactionID>";
                xml += "</Key>";
                xml += "</StatusEnquiry>";
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 2: xml " + xml, "HSBC_");
                IntegrationRetObject retObj = SignAndEncrypt(xml, setup);
                if (retObj.ReturnCode != IntegrationReturnCode.Ok)
                {
                    return retObj;
                }
                string outData = retObj.Message;
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 3: SignAndEncrypt " + outData, "HSBC_");
                string url = GetURL(url_type.TransactionStatus, setup.is_production);
                RestRequest request = new RestRequest(Method.POST);
                PrepareAPIHeader(request, setup);
                request.RequestFormat = DataFormat.Json;
                request.AddBody(new
                {
                    data = outData
                });

                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 4: url " + url, "HSBC_");
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                RestClient client = new RestClient(url) { Timeout = -1 };
                IRestResponse response = client.Execute(request);
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, response.ErrorMessage);
                }

                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 5: response.Content: " + response.Content, "HSBC_");
                dynamic jsonResponse = IntegrationConvert.JsonToDynamicObject(response.Content);
                if (jsonResponse == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response in dynamic object");
                }

                // Checked before decrypting, so a rejected enquiry returns statusDesc without ever
                // touching the key file.
                if (IntegrationConvert.ToString(jsonResponse.statusCode) != "ACCP")
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(jsonResponse.statusDesc));
                }

                string error = "";
                string strOutput = ParseHSBCOutput(response.Content, "responseBase64", out error);
                // Unlike Transaction, a failed decryption stops here with the reason from
                // ParseHSBCOutput.
                if (!string.IsNullOrWhiteSpace(error))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, error);
                }

                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 7: response.responseBase64: " + strOutput, "HSBC_");
                RequestResponse reqRes = new RequestResponse();
                reqRes.referenceId = IntegrationConvert.ToString(jsonResponse.referenceId);
                reqRes.response = strOutput;
                return new IntegrationRetObject(IntegrationReturnCode.Ok, "")
                {
                    JsonDataTable = IntegrationConvert.ClassToJson(reqRes)
                };
            }
            catch (Exception e)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, e.Message);
            }
        }
        
        /// <summary>
        /// Result shape that Transaction and TransactionStatus put in JsonDataTable: referenceId
        /// from the outer reply and response as the decrypted text. utr is not assigned by any
        /// method here, so it keeps its default.
        /// </summary>
        [DataContract]
        public class RequestResponse
        {
            [DataMember]
            public string referenceId;
            [DataMember]
            public string response;
            [DataMember]
            public string utr;
        }

        /// <summary>
        /// Turns an incoming notification into a PaymentReceiptInput. eventParam must be the raw
        /// Base64 of the encrypted message, not JSON, because the empty tag tells ParseHSBCOutput
        /// to decode it directly. Decryption failures are returned as Error, but this method has no
        /// try/catch, so malformed XML throws from LoadXml to the caller.
        /// </summary>
        public static IntegrationRetObject PaymentReceipt(string eventParam)
        {
            string error = "";
            // An empty tag means the whole eventParam is decoded as Base64 with no JSON parsing.
            string outputDeserialize = ParseHSBCOutput(eventParam, "", out error);
            if (!string.IsNullOrWhiteSpace(error))
            {
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Error in parsing: " + error, "HSBCPay_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, error);
            }

            // Keeps everything up to the first </Document> and appends the tag again, so bytes
            // after the document are dropped before LoadXml. For "<Document>..</Document>xyz",
            // only "<Document>..</Document>" is parsed.
            outputDeserialize = outputDeserialize.Split(new string[] { "</Document>" }, StringSplitOptions.None)[0] + "</Document>";
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(outputDeserialize);
            XmlNodeList xmlNode = doc.ChildNodes;
            // Every lookup below is a dotted element path under this prefix, which follows the ISO
            // 20022 debit/credit notification layout of Document, BkToCstmrDbtCdtNtfctn and
            // Ntfctn.
            string key = "Document.BkToCstmrDbtCdtNtfctn.Ntfctn";
            PaymentReceiptInput info = new PaymentReceiptInput();
            info.id = IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Id");
            info.CreDtTm = IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".CreDtTm");
            info.Acct_id = IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Acct.Id.Othr.Id");
            info.amount = IntegrationConvert.ToDouble(IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Ntry.Amt"));
            info.booking_date = IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Ntry.BookgDt.Dt");
            info.InstdAmt = IntegrationConvert.ToDouble(IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Ntry.NtryDtls.TxDtls.AmtDtls.InstdAmt.Amt"));
            info.CdtrAcct_id = IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Ntry.NtryDtls.TxDtls.RltdPties.CdtrAcct.Id.Othr.Id");
            info.payment_mode = IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Ntry.NtryDtls.TxDtls.AddtlNtryInf");
            // These three values feed only the narration below and are not stored as fields.
            string dbtrName = IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Ntry.NtryDtls.TxDtls.RltdPties.Dbtr.Pty.Nm");
            string acctSvcrRef = IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Ntry.NtryDtls.TxDtls.Refs.AcctSvcrRef");
            string dbtrAcctId = IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Ntry.NtryDtls.TxDtls.RltdPties.DbtrAcct.Id.Othr.Id");
            // Ids of 11 or more characters are passed through RightString with 11, and shorter
            // ones are used as read. Length is read directly, so the creditor account id has to be
            // present.
            string cdtrAcct_id_strip11 = info.CdtrAcct_id;
            if (cdtrAcct_id_strip11.Length >= 11)
            {
                cdtrAcct_id_strip11 = IntegrationConvert.RightString(cdtrAcct_id_strip11, 11);
            }
            // The narration layout depends on AddtlNtryInf: NEFT, RTGS and IAT each have their own
            // format, and every other value falls to the last branch.
            if (info.payment_mode == "NEFT")
            {
                // For payer P, servicer reference R1, remittance text INV7 and booking date D,
                // this gives "NEFT FROM P R1 INV7 D".
                info.narration = "NEFT FROM " + dbtrName + " " + acctSvcrRef + " " + IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Ntry.NtryDtls.TxDtls.RmtInf.Ustrd") + " " + info.booking_date;
            }
            else if (info.payment_mode == "RTGS")
            {
                // Debtor account, trimmed creditor account, payer name, booking date and servicer
                // reference, each separated by a single space.
                info.narration = dbtrAcctId + " " + cdtrAcct_id_strip11 + " " + dbtrName + " " + info.booking_date + " " + acctSvcrRef;
            }
            else if (info.payment_mode == "IAT")
            {
                // With reference R1, trimmed account 12345678901 and payer P, this gives "R1 TFR+
                // 12345678901 P".
                info.narration = acctSvcrRef + " TFR+ " + cdtrAcct_id_strip11 + " " + dbtrName;
            }
            else
            {
                // Fallback layout. The payer name appears twice, the debtor agent's clearing
                // member id is read only here, and the full untrimmed creditor account id is used
                // twice, around the literal IMPS/.
                info.narration = cdtrAcct_id_strip11 + " " + acctSvcrRef + " " + dbtrName + " " + dbtrName + " " + dbtrAcctId + "/ " + IntegrationConvert.GetXMLNodeValue(xmlNode, key + ".Ntry.NtryDtls.TxDtls.RltdAgts.DbtrAgt.FinInstnId.ClrSysMmbId.MmbId") + " " + info.CdtrAcct_id + " IMPS/ " + info.CdtrAcct_id;
            }

            // JsonDataTable holds the receipt. JsonDataTableExtn holds the trimmed XML that was
            // parsed, so callers can still read fields not copied into PaymentReceiptInput.
            return new IntegrationRetObject(IntegrationReturnCode.Ok, "")
            {
                JsonDataTable = IntegrationConvert.ClassToJson(info),
                JsonDataTableExtn = outputDeserialize
            };
        }

        /// <summary>
        /// Fetches statement transactions. The input is changed in place before use: the time
        /// bounds are cleared and country, account type, institution and transaction type are
        /// fixed. Only transactionDate and accountNumber therefore come from the caller, and the
        /// caller sees the altered object afterwards. The JSON of that object is signed and
        /// encrypted like the XML requests, and the decrypted reportBase64 is flattened into a list
        /// of GetBankStatementResponse.
        /// </summary>
        public static IntegrationRetObject GetBankStatement(Setup setup, GetBankStatementInput inp)
        {
            inp.transactionTimeFrom = "";
            inp.transactionTimeTo = "";
            inp.accountCountry = "IN";
            inp.accountType = "CA";
            inp.institutionCode = "HBAP";
            inp.bankTransationType = "BAI";
            try
            {
                string url = GetURL(url_type.GetBankStatement, setup.is_production);
                RestRequest request = new RestRequest(Method.POST);
                // Uses the same header set as the payment calls, including the fixed payload type.
                PrepareAPIHeader(request, setup);
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 8: input " + IntegrationConvert.ClassToJson(inp) + " setup: " + setup.profile_name, "HSBC_");
                // Unlike the payment calls, the text signed and encrypted here is JSON, not XML.
                IntegrationRetObject retObj = SignAndEncrypt(IntegrationConvert.ClassToJson(inp), setup);
                if (retObj.ReturnCode != IntegrationReturnCode.Ok)
                {
                    return retObj;
                }
                string outData = retObj.Message;

                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 9: outData " + outData, "HSBC_");

                request.RequestFormat = DataFormat.Json;
                request.AddBody(new
                {
                    data = outData
                });

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                RestClient client = new RestClient(url) { Timeout = -1 };
                IRestResponse response = client.Execute(request);
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, response.ErrorMessage);
                }

                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 10: BnkStatement::response.Content: " + response.Content, "HSBC_");
                dynamic jsonResponse = IntegrationConvert.JsonToDynamicObject(response.Content);
                if (jsonResponse == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response in dynamic object");
                }

                if (IntegrationConvert.ToString(jsonResponse.statusCode) != "ACCP")
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(jsonResponse.statusDesc));
                }

                string error = "";
                // The reply field is reportBase64 here, not responseBase64 as in the payment
                // replies.
                string strOutput = ParseHSBCOutput(response.Content, "reportBase64", out error);
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 11: BnkStatement::result.reportBase64: " + strOutput, "HSBC_");
                dynamic result = IntegrationConvert.JsonToDynamicObject(strOutput);
                if (result == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
                }

                // Each level is checked separately so that the error names the one that is
                // missing.
                if (result.transactions == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "transactions is null in dynamic object");
                }

                if (result.transactions.transaction == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "transactions.transaction is null in dynamic object");
                }

                List<GetBankStatementResponse> list = new List<GetBankStatementResponse>();
                // Each element is expected to carry an items object with transactionReference,
                // statementReference, bookingDateTime, transactionInformation and a nested
                // transactionAmount.amount. The amount becomes a double and the rest become
                // strings.
                foreach (dynamic item in result.transactions.transaction)
                {
                    GetBankStatementResponse entry = new GetBankStatementResponse
                    {
                        transactionReference = IntegrationConvert.ToString(item.items.transactionReference),
                        statementReference = IntegrationConvert.ToString(item.items.statementReference),
                        bookingDateTime = IntegrationConvert.ToString(item.items.bookingDateTime),
                        transactionInformation = IntegrationConvert.ToString(item.items.transactionInformation),
                        transactionAmount = IntegrationConvert.ToDouble(item.items.transactionAmount.amount)
                    };
                    list.Add(entry);
                }

                // The whole list is returned as JSON, so an empty transaction array gives an Ok
                // result with an empty list.
                return new IntegrationRetObject(IntegrationReturnCode.Ok, "")
                {
                    JsonDataTable = IntegrationConvert.ClassToJson(list)
                };
            }
            catch (Exception e)
            {
                // Exceptions thrown inside the try, including during the loop over dynamic items,
                // become an Error holding only the message.
                return new IntegrationRetObject(IntegrationReturnCode.Error, e.Message);
            }
        }

        /// <summary>
        /// Adds the headers every request here carries: a fixed country code, the profile id, the
        /// client id and secret from Setup, and a fixed pain.001.001.03 payload type. That payload
        /// type is also sent with status and statement requests.
        /// </summary>
        private static void PrepareAPIHeader(RestRequest request, Setup setup)
        {
            request.AddHeader("x-hsbc-country-code", "IN");
            request.AddHeader("x-hsbc-profile-id", setup.api_profile_id);
            request.AddHeader("x-hsbc-client-id", setup.client_id);
            request.AddHeader("x-hsbc-client-secret", setup.client_secret);
            request.AddHeader("x-payload-type", "pain.001.001.03");
        }

        /// <summary>
        /// Both key files are resolved against the configuration directory, joined with a
        /// backslash, so the names in Setup are file names relative to that directory. Each path is
        /// checked before any crypto work starts, and a missing file gives an Error naming the full
        /// path. On success, the output of EncryptFileAndSign is returned in Message of an Ok
        /// object, which is where every caller reads the payload.
        /// </summary>
        public static IntegrationRetObject SignAndEncrypt(string strInput, Setup setup)
        {
            string strHSBCPublicKeyFile = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Configuration, false) + "\\" + setup.hsbc_public_key_file_name;
            string strClientPrivateKeyFile = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Configuration, false) + "\\" + setup.client_private_key_file_name;
            if (!File.Exists(strHSBCPublicKeyFile))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "HSBC Public file " + strHSBCPublicKeyFile + " not found");
            }

            if (!File.Exists(strClientPrivateKeyFile))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Client Private file " + strClientPrivateKeyFile + " not found");
            }

            // The helper is disposed when the using block ends; the string it returned is produced
            // before that and stays usable.
            using (ABPGPEncryptDecrypt pgp = new ABPGPEncryptDecrypt())
            {
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 2.1: HSBCPublicKeyPath " + strHSBCPublicKeyFile + " Extreme_private: " + strClientPrivateKeyFile, "HSBC_");
                // Arguments go in the order input text, public key path, private key path,
                // passphrase.
                string outData = pgp.EncryptFileAndSign(strInput, strHSBCPublicKeyFile, strClientPrivateKeyFile, "<PRIVATE_KEY_PASSPHRASE>");
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Step 2.2: EncryptFileAndSign " + outData, "HSBC_");
                return new IntegrationRetObject(IntegrationReturnCode.Ok, outData);
            }
        }

        /// <summary>
        /// Decrypts a Base64 payload and returns it as UTF-8 text. With tag_no blank, strJson
        /// itself is the Base64; otherwise strJson must be a JSON object and tag_no names the
        /// property that holds the Base64. Failures never throw: each one returns an empty string
        /// with the reason in error, and error is empty on success.
        /// </summary>
        public static string ParseHSBCOutput(string strJson, string tag_no, out string error)
        {
            try
            {
                error = "";
                if (string.IsNullOrEmpty(strJson))
                {
                    error = "strOutput is empty";
                    return "";
                }

                string responseBase64 = "";
                if (string.IsNullOrWhiteSpace(tag_no))
                {
                    responseBase64 = strJson;
                }
                else
                {
                    // The cast requires a JSON object, so an array or scalar throws
                    // InvalidCastException. A missing property makes GetValue return null, and the
                    // ToString call then throws. Both are caught below, with the message placed in
                    // error.
                    Newtonsoft.Json.Linq.JObject jsonResponse = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(strJson);
                    if (jsonResponse == null)
                    {
                        error = "jsonResponse is null";
                        return "";
                    }

                    responseBase64 = jsonResponse.GetValue(tag_no).ToString();
                }

                if (string.IsNullOrEmpty(responseBase64))
                {
                    error = "tag_value is empty";
                    return "";
                }

                // Text that is not valid Base64 throws FormatException, which also ends up in
                // error.
                byte[] decoded = Convert.FromBase64String(responseBase64);
                byte[] decodedOutput;
                // The decryption key comes from m_clientPrivateKeyFile with .asc appended, under
                // the configuration directory, not from any Setup. Every caller therefore decrypts
                // with this one file.
                string clientPrivateKeyFile = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Configuration, false) + "\\" + m_clientPrivateKeyFile + ".asc";
                if (!File.Exists(clientPrivateKeyFile))
                {
                    error = "File not found: " + clientPrivateKeyFile;
                    return "";
                }

                // Decrypt writes into the in-memory output stream. The input stream is closed
                // before ToArray copies the decrypted bytes out.
                using (ABPGPEncryptDecrypt pgp = new ABPGPEncryptDecrypt())
                {
                    using (MemoryStream outFileStream = new MemoryStream())
                    {
                        using (Stream inputStream = new MemoryStream(decoded))
                        {
                            pgp.Decrypt(inputStream, outFileStream, clientPrivateKeyFile, m_clientPrivateKeyPass);
                        }
                        decodedOutput = outFileStream.ToArray();
                    }
                }

                return System.Text.Encoding.UTF8.GetString(decodedOutput);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Connection settings handed to every outgoing call. api_profile_id goes into the headers
        /// and into the status enquiry. The two key file names are relative to the configuration
        /// directory and are used only by SignAndEncrypt. is_production picks the host in GetURL,
        /// and profile_name appears only in log lines.
        /// </summary>
        [DataContract]
        public class Setup
        {
            [DataMember]
            public string profile_name;
            [DataMember]
            public string api_profile_id;
            [DataMember]
            public string client_id;
            [DataMember]
            public string client_secret;
            [DataMember]
            public bool is_production;
            [DataMember]
            public string hsbc_public_key_file_name;
            [DataMember]
            public string client_private_key_file_name;
        }

        /// <summary>
        /// Builds a single-transaction pain.001 document for a non-INR payment from vendors[0].
        /// Compared with PrepareTransactionXML, the currency comes from cur_code and the charge
        /// bearer sits at payment level. The creditor agent is given by BIC and country, the
        /// address uses street and building elements, and no invoices or advice addresses are
        /// written. Any exception, such as an unparseable date or an empty vendor list, is logged
        /// and yields an empty string.
        /// </summary>
        public static string PrepareTransactionForeignCurrencyXML(RTGSPaymentInput info, Setup setup)
        {
            string xml = "";
            try
            {
                xml += "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                xml += "<Document  xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                xml += "<CstmrCdtTrfInitn>";
                xml += "<GrpHdr>";
                xml += "<MsgId>" + XmlEscape(info.file_ref) + "</MsgId>";
                // Convert.ToDateTime parses with the current culture, and the output pattern has
                // no time zone part.
                xml += "<CreDtTm>" + Convert.ToDateTime(info.file_date_time).ToString("yyyy-MM-ddTHH:mm:ss") + "</CreDtTm>";
                xml += "<Authstn>";
                xml += "<Cd>ILEV</Cd>";
                xml += "</Authstn>";
                // Always one transaction; Transaction calls this builder only when there is
                // exactly one vendor.
                xml += "<NbOfTxs>1</NbOfTxs>";
                // The double is concatenated with its default ToString, so the decimal separator
                // follows the current culture: 1500.5 is written as 1500.5 or as 1500,5. CtrlSum
                // repeats the single transaction amount.
                xml += "<CtrlSum>" + info.vendors[0].transaction_amount + "</CtrlSum>";
                xml += "<InitgPty>";
                xml += "<Id>";
                xml += "<OrgId>";
                xml += "<Othr>";
                xml += "<Id>" + XmlEscape(info.hex_abc_id) + "</Id>";
                xml += "</Othr>";
                xml += "</OrgId>";
                xml += "</Id>";
                xml += "</InitgPty>";
                xml += "</GrpHdr>";
                xml += "<PmtInf>";
                xml += "<PmtInfId>" + XmlEscape(info.batch_ref_no) + "</PmtInfId>";
                xml += "<PmtMtd>" + XmlEscape(info.payment_method_identification) + "</PmtMtd>";
                xml += "<PmtTpInf>";
                xml += "<SvcLvl>";
                xml += "<Cd>" + XmlEscape(info.payment_type) + "</Cd>";
                xml += "</SvcLvl>";
                xml += "</PmtTpInf>";
                xml += "<ReqdExctnDt>" + Convert.ToDateTime(info.date_of_transaction).ToString("yyyy-MM-dd") + "</ReqdExctnDt>";               
                xml += "<Dbtr>";
                xml += "<Nm>" + XmlEscape(info.customer_detail) + "</Nm>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlEscape(info.country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</Dbtr>";
                xml += "<DbtrAcct>";
                xml += "<Id>";
                xml += "<Othr>";
                xml += "<Id>" + XmlEscape(info.hsbc_account_no) + "</Id>";
                xml += "</Othr>";
                xml += "</Id>";
                xml += "</DbtrAcct>";
                xml += "<DbtrAgt>";
                xml += "<FinInstnId>";
                xml += "<BIC>" + XmlEscape(info.hsbc_swift_code) + "</BIC>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlEscape(info.hsbc_country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</FinInstnId>";
                xml += "</DbtrAgt>";
                // Placed before CdtTrfTxInf, so the charge bearer applies to the whole payment
                // information block.
                xml += "<ChrgBr>" + XmlEscape(info.vendors[0].charges) + "</ChrgBr>";
                xml += "<CdtTrfTxInf>";
                xml += "<PmtId>";
                xml += "<InstrId>" + XmlEscape(info.vendors[0].customer_ref_no) + "</InstrId>";
                xml += "<EndToEndId>" + XmlEscape(info.vendors[0].payment_ref_no) + "</EndToEndId>";
                xml += "</PmtId>";
                xml += "<Amt>";
                xml += "<InstdAmt Ccy=\"" + XmlEscape(info.vendors[0].cur_code) + "\">" + info.vendors[0].transaction_amount + "</InstdAmt>";
                xml += "</Amt>";
                xml += "<CdtrAgt>";
                xml += "<FinInstnId>";
                // beneficiary_rtgs_code is written as a BIC here, whereas the domestic builders
                // put it in ClrSysMmbId.
                xml += "<BIC>" + XmlEscape(info.vendors[0].beneficiary_rtgs_code) + "</BIC>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlEscape(info.vendors[0].beneficiary_country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</FinInstnId>";
                xml += "</CdtrAgt>";
                xml += "<Cdtr>";
                xml += "<Nm>" + XmlEscape(info.vendors[0].beneficiary_name) + "</Nm>";               
                xml += "<PstlAdr>";
                xml += "<StrtNm>" + XmlEscape(info.vendors[0].beneficiary_address1) + "</StrtNm>";
                xml += "<BldgNb>" + XmlEscape(info.vendors[0].beneficiary_address2) + "</BldgNb>";
                xml += "<Ctry>" + XmlEscape(info.vendors[0].beneficiary_country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</Cdtr>";

                xml += "<CdtrAcct>";
                xml += "<Id>";
                xml += "<Othr>";
                xml += "<Id>" + XmlEscape(info.vendors[0].beneficiary_account_no) + "</Id>";
                xml += "</Othr>";
                xml += "</Id>";
                xml += "</CdtrAcct>";

                xml += "<RmtInf>";
                // Only the part before the first hyphen is sent, trimmed, so "INV 42 - freight"
                // becomes "INV 42". Without an advice line, RmtInf is written empty.
                if (!string.IsNullOrEmpty(info.vendors[0].unstructured_advice_line))
                {
                    string strUstrd = info.vendors[0].unstructured_advice_line.Split('-')[0].Trim();
                    xml += "<Ustrd>" + XmlEscape(strUstrd) + "</Ustrd>";
                }
                xml += "</RmtInf>";
                xml += "</CdtTrfTxInf>";
                xml += "</PmtInf>";
                xml += "</CstmrCdtTrfInitn>";
                xml += "</Document>";
            }
            catch (Exception e)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), e, "Payment XML not prepared", "HSBC_");
                return "";
            }

            return xml;
        }

        /// <summary>
        /// Builds a single domestic payment from vendors[0] with the currency fixed to INR. It adds
        /// up to two remittance advice blocks and one structured remittance entry per invoice. Any
        /// exception yields an empty string after logging.
        /// </summary>
        public static string PrepareTransactionXML(RTGSPaymentInput info, Setup setup)
        {
            string xml = "";
            try
            {
                xml += "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                xml += "<Document  xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                xml += "<CstmrCdtTrfInitn>";
                xml += "<GrpHdr>";
                xml += "<MsgId>" + XmlEscape(info.file_ref) + "</MsgId>";
                xml += "<CreDtTm>" + Convert.ToDateTime(info.file_date_time).ToString("yyyy-MM-ddTHH:mm:ss") + "</CreDtTm>";
                xml += "<Authstn>";
                xml += "<Cd>ILEV</Cd>";
                xml += "</Authstn>";
                // Header totals describe the one transaction taken from vendors[0].
                xml += "<NbOfTxs>1</NbOfTxs>";
                xml += "<CtrlSum>" + info.vendors[0].transaction_amount + "</CtrlSum>";
                xml += "<InitgPty>";
                xml += "<Id>";
                xml += "<OrgId>";
                xml += "<Othr>";
                xml += "<Id>" + XmlEscape(info.hex_abc_id) + "</Id>";
                xml += "</Othr>";
                xml += "</OrgId>";
                xml += "</Id>";
                xml += "</InitgPty>";
                xml += "</GrpHdr>";
                xml += "<PmtInf>";
                xml += "<PmtInfId>" + XmlEscape(info.batch_ref_no) + "</PmtInfId>";
                xml += "<PmtMtd>" + XmlEscape(info.payment_method_identification) + "</PmtMtd>";
                xml += "<PmtTpInf>";
                xml += "<SvcLvl>";
                xml += "<Cd>" + XmlEscape(info.payment_type) + "</Cd>";
                xml += "</SvcLvl>";
                xml += "</PmtTpInf>";
                xml += "<ReqdExctnDt>" + Convert.ToDateTime(info.date_of_transaction).ToString("yyyy-MM-dd") + "</ReqdExctnDt>";
                xml += "<Dbtr>";
                xml += "<Nm>" + XmlEscape(info.customer_detail) + "</Nm>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlEscape(info.country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</Dbtr>";
                xml += "<DbtrAcct>";
                xml += "<Id>";
                xml += "<Othr>";
                xml += "<Id>" + XmlEscape(info.hsbc_account_no) + "</Id>";
                xml += "</Othr>";
                xml += "</Id>";
                xml += "</DbtrAcct>";
                xml += "<DbtrAgt>";
                xml += "<FinInstnId>";
                xml += "<BIC>" + XmlEscape(info.hsbc_swift_code) + "</BIC>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlEscape(info.hsbc_country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</FinInstnId>";
                xml += "</DbtrAgt>";
                xml += "<CdtTrfTxInf>";
                xml += "<PmtId>";
                xml += "<InstrId>" + XmlEscape(info.vendors[0].customer_ref_no) + "</InstrId>";
                xml += "<EndToEndId>" + XmlEscape(info.vendors[0].payment_ref_no) + "</EndToEndId>";
                xml += "</PmtId>";
                xml += "<Amt>";
                // The currency attribute is the literal INR whatever cur_code holds.
                xml += "<InstdAmt Ccy=\"" + "INR" + "\">" + info.vendors[0].transaction_amount + "</InstdAmt>";
                xml += "</Amt>";
                xml += "<ChrgBr>" + XmlEscape(info.vendors[0].charges) + "</ChrgBr>";
                xml += "<CdtrAgt>";
                xml += "<FinInstnId>";
                xml += "<ClrSysMmbId>";
                // The beneficiary code goes into ClrSysMmbId, and the creditor agent's country is
                // fixed to IN.
                xml += "<MmbId>" + XmlEscape(info.vendors[0].beneficiary_rtgs_code) + "</MmbId>";
                xml += "</ClrSysMmbId>";
                xml += "<PstlAdr>";
                xml += "<Ctry>IN</Ctry>";
                xml += "</PstlAdr>";
                xml += "</FinInstnId>";
                xml += "</CdtrAgt>";
                xml += "<Cdtr>";
                xml += "<Nm>" + XmlEscape(info.vendors[0].beneficiary_name) + "</Nm>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlEscape(info.vendors[0].beneficiary_country_code) + "</Ctry>";
                xml += "<AdrLine>" + XmlEscape(info.vendors[0].beneficiary_address1) + "</AdrLine>";
                xml += "<AdrLine>" + XmlEscape(info.vendors[0].beneficiary_address2) + "</AdrLine>";
                xml += "</PstlAdr>";
                xml += "</Cdtr>";

                xml += "<CdtrAcct>";
                xml += "<Id>";
                xml += "<Othr>";
                xml += "<Id>" + XmlEscape(info.vendors[0].beneficiary_account_no) + "</Id>";
                xml += "</Othr>";
                xml += "</Id>";
                xml += "</CdtrAcct>";

                // Each advice block is written only when its e-mail address is non-empty. The
                // advicing type is written even when null, which gives an empty RmtLctnMtd.
                if (!string.IsNullOrEmpty(info.vendors[0].email_address))
                {
                    xml += "<RltdRmtInf>";
                    xml += "<RmtLctnMtd>" + XmlEscape(info.vendors[0].advicing_type) + "</RmtLctnMtd>";
                    xml += "<RmtLctnElctrncAdr>" + XmlEscape(info.vendors[0].email_address) + "</RmtLctnElctrncAdr>";
                    xml += "</RltdRmtInf>";
                }

                if (!string.IsNullOrEmpty(info.vendors[0].email_address2))
                {
                    xml += "<RltdRmtInf>";
                    xml += "<RmtLctnMtd>" + XmlEscape(info.vendors[0].advicing_type2) + "</RmtLctnMtd>";
                    xml += "<RmtLctnElctrncAdr>" + XmlEscape(info.vendors[0].email_address2) + "</RmtLctnElctrncAdr>";
                    xml += "</RltdRmtInf>";
                }

                // Unlike the foreign builder, the full advice line is sent without splitting on
                // hyphens.
                xml += "<RmtInf>";
                if (!string.IsNullOrEmpty(info.vendors[0].unstructured_advice_line))
                {
                    xml += "<Ustrd>" + XmlEscape(info.vendors[0].unstructured_advice_line) + "</Ustrd>";
                }

                // One Strd block per invoice, in list order. An empty list adds nothing; a null
                // list throws, and the whole build then returns empty.
                foreach (RTGSInvoice invoice in info.vendors[0].invoices)
                {
                    xml += "<Strd>";
                    xml += "<RfrdDocInf>";
                    xml += "<Nb>" + XmlEscape(invoice.liability_document_no) + "</Nb>";
                    // An invoice date that Convert.ToDateTime cannot parse fails the whole
                    // document, which Transaction reports as its dates-and-invoices error.
                    xml += "<RltdDt>" + Convert.ToDateTime(invoice.invoice_document_date).ToString("yyyy-MM-dd") + "</RltdDt>";
                    xml += "</RfrdDocInf>";
                    xml += "<RfrdDocAmt>";
                    xml += "<DuePyblAmt Ccy=\"" + "INR" + "\">" + invoice.invoice_amount + "</DuePyblAmt>";
                    xml += "</RfrdDocAmt>";
                    xml += "<CdtrRefInf>";
                    xml += "<Tp>";
                    xml += "<CdOrPrtry>";
                    // Amounts are written unchanged after fixed prefixes: deduction 20 and net 980
                    // become /Deduction/20 and /NetAmount/980. Nothing here compares them with
                    // invoice_amount.
                    xml += "<Prtry>/Deduction/" + invoice.deduction_amount + "</Prtry>";
                    xml += "</CdOrPrtry>";
                    xml += "</Tp>";
                    xml += "<Ref>/NetAmount/" + invoice.net_amount + "</Ref>";
                    xml += "</CdtrRefInf>";
                    xml += "</Strd>";
                }

                xml += "</RmtInf>";

                xml += "</CdtTrfTxInf>";
                xml += "</PmtInf>";
                xml += "</CstmrCdtTrfInitn>";
                xml += "</Document>";
            }
            catch (Exception e)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), e, "Payment XML not prepared", "HSBC_");
                return "";
            }

            return xml;
        }

        /// <summary>
        /// Builds one bulk document with a CdtTrfTxInf block per vendor under a single header and
        /// payment information block. Each vendor block has the PrepareTransactionXML layout and is
        /// always in INR. Any exception yields an empty string after logging.
        /// </summary>
        public static string PrepareTransactionXMLMultiple(RTGSPaymentInput info, Setup setup)
        {
            string xml = "";
            try
            {
                // The amounts are summed first so the header can carry the control total. Vendors
                // of 1000 and 250.5 give CtrlSum 1250.5 and NbOfTxs 2, formatted by the current
                // culture like the other amounts.
                double transferAmt = 0;
                foreach (RTGSPaymentInputVendorInfo vendor in info.vendors)
                {
                    transferAmt += vendor.transaction_amount;
                }

                xml += "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                xml += "<Document  xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                xml += "<CstmrCdtTrfInitn>";
                xml += "<GrpHdr>";
                xml += "<MsgId>" + XmlEscape(info.file_ref) + "</MsgId>";
                xml += "<CreDtTm>" + Convert.ToDateTime(info.file_date_time).ToString("yyyy-MM-ddTHH:mm:ss") + "</CreDtTm>";
                xml += "<Authstn>";
                xml += "<Cd>ILEV</Cd>";
                xml += "</Authstn>";
                xml += "<NbOfTxs>" + info.vendors.Count + "</NbOfTxs>";
                xml += "<CtrlSum>" + transferAmt + "</CtrlSum>";
                xml += "<InitgPty>";
                xml += "<Id>";
                xml += "<OrgId>";
                xml += "<Othr>";
                xml += "<Id>" + XmlEscape(info.hex_abc_id) + "</Id>";
                xml += "</Othr>";
                xml += "</OrgId>";
                xml += "</Id>";
                xml += "</InitgPty>";
                xml += "</GrpHdr>";
                xml += "<PmtInf>";
                xml += "<PmtInfId>" + XmlEscape(info.batch_ref_no) + "</PmtInfId>";
                xml += "<PmtMtd>" + XmlEscape(info.payment_method_identification) + "</PmtMtd>";
                xml += "<PmtTpInf>";
                xml += "<SvcLvl>";
                xml += "<Cd>" + XmlEscape(info.payment_type) + "</Cd>";
                xml += "</SvcLvl>";
                xml += "</PmtTpInf>";
                xml += "<ReqdExctnDt>" + Convert.ToDateTime(info.date_of_transaction).ToString("yyyy-MM-dd") + "</ReqdExctnDt>";
                xml += "<Dbtr>";
                xml += "<Nm>" + XmlEscape(info.customer_detail) + "</Nm>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlEscape(info.country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</Dbtr>";
                xml += "<DbtrAcct>";
                xml += "<Id>";
                xml += "<Othr>";
                xml += "<Id>" + XmlEscape(info.hsbc_account_no) + "</Id>";
                xml += "</Othr>";
                xml += "</Id>";
                xml += "</DbtrAcct>";
                xml += "<DbtrAgt>";
                xml += "<FinInstnId>";
                xml += "<BIC>" + XmlEscape(info.hsbc_swift_code) + "</BIC>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlEscape(info.hsbc_country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</FinInstnId>";
                xml += "</DbtrAgt>";

                // Vendors appear in list order, and all share the debtor, execution date and
                // payment method written above.
                foreach (RTGSPaymentInputVendorInfo vendor in info.vendors)
                {
                    xml += "<CdtTrfTxInf>";
                    xml += "<PmtId>";
                    xml += "<InstrId>" + XmlEscape(vendor.customer_ref_no) + "</InstrId>";
                    xml += "<EndToEndId>" + XmlEscape(vendor.payment_ref_no) + "</EndToEndId>";
                    xml += "</PmtId>";
                    xml += "<Amt>";
                    xml += "<InstdAmt Ccy=\"" + "INR" + "\">" + vendor.transaction_amount + "</InstdAmt>";
                    xml += "</Amt>";
                    xml += "<ChrgBr>" + XmlEscape(vendor.charges) + "</ChrgBr>";
                    xml += "<CdtrAgt>";
                    xml += "<FinInstnId>";
                    xml += "<ClrSysMmbId>";
                    xml += "<MmbId>" + XmlEscape(vendor.beneficiary_rtgs_code) + "</MmbId>";
                    xml += "</ClrSysMmbId>";
                    xml += "<PstlAdr>";
                    xml += "<Ctry>IN</Ctry>";
                    xml += "</PstlAdr>";
                    xml += "</FinInstnId>";
                    xml += "</CdtrAgt>";
                    xml += "<Cdtr>";
                    xml += "<Nm>" + XmlEscape(vendor.beneficiary_name) + "</Nm>";
                    xml += "<PstlAdr>";
                    xml += "<Ctry>" + XmlEscape(vendor.beneficiary_country_code) + "</Ctry>";
                    xml += "<AdrLine>" + XmlEscape(vendor.beneficiary_address1) + "</AdrLine>";
                    xml += "<AdrLine>" + XmlEscape(vendor.beneficiary_address2) + "</AdrLine>";
                    xml += "</PstlAdr>";
                    xml += "</Cdtr>";

                    xml += "<CdtrAcct>";
                    xml += "<Id>";
                    xml += "<Othr>";
                    xml += "<Id>" + XmlEscape(vendor.beneficiary_account_no) + "</Id>";
                    xml += "</Othr>";
                    xml += "</Id>";
                    xml += "</CdtrAcct>";

                    if (!string.IsNullOrEmpty(vendor.email_address))
                    {
                        xml += "<RltdRmtInf>";
                        xml += "<RmtLctnMtd>" + XmlEscape(vendor.advicing_type) + "</RmtLctnMtd>";
                        xml += "<RmtLctnElctrncAdr>" + XmlEscape(vendor.email_address) + "</RmtLctnElctrncAdr>";
                        xml += "</RltdRmtInf>";
                    }

                    if (!string.IsNullOrEmpty(vendor.email_address2))
                    {
                        xml += "<RltdRmtInf>";
                        xml += "<RmtLctnMtd>" + XmlEscape(vendor.advicing_type2) + "</RmtLctnMtd>";
                        xml += "<RmtLctnElctrncAdr>" + XmlEscape(vendor.email_address2) + "</RmtLctnElctrncAdr>";
                        xml += "</RltdRmtInf>";
                    }

                    xml += "<RmtInf>";
                    if (!string.IsNullOrEmpty(vendor.unstructured_advice_line))
                    {
                        xml += "<Ustrd>" + XmlEscape(vendor.unstructured_advice_line) + "</Ustrd>";
                    }

                    // A vendor with no invoices gets a RmtInf holding only the optional Ustrd, or
                    // nothing at all.
                    foreach (RTGSInvoice invoice in vendor.invoices)
                    {
                        xml += "<Strd>";
                        xml += "<RfrdDocInf>";
                        xml += "<Nb>" + XmlEscape(invoice.liability_document_no) + "</Nb>";
                        xml += "<RltdDt>" + Convert.ToDateTime(invoice.invoice_document_date).ToString("yyyy-MM-dd") + "</RltdDt>";
                        xml += "</RfrdDocInf>";
                        xml += "<RfrdDocAmt>";
                        xml += "<DuePyblAmt Ccy=\"" + "INR" + "\">" + invoice.invoice_amount + "</DuePyblAmt>";
                        xml += "</RfrdDocAmt>";
                        xml += "<CdtrRefInf>";
                        xml += "<Tp>";
                        xml += "<CdOrPrtry>";
                        xml += "<Prtry>/Deduction/" + invoice.deduction_amount + "</Prtry>";
                        xml += "</CdOrPrtry>";
                        xml += "</Tp>";
                        xml += "<Ref>/NetAmount/" + invoice.net_amount + "</Ref>";
                        xml += "</CdtrRefInf>";
                        xml += "</Strd>";
                    }

                    xml += "</RmtInf>";

                    xml += "</CdtTrfTxInf>";
                }

                xml += "</PmtInf>";
                xml += "</CstmrCdtTrfInitn>";
                xml += "</Document>";
            }
            catch (Exception e)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), e, "Payment XML not prepared", "HSBC_");
                return "";
            }

            return xml;
        }

        /// <summary>
        /// One beneficiary of a payment. transaction_amount is summed by the bulk builder, and
        /// cur_code is read only by the foreign-currency builder. The domestic builders write the
        /// two address lines as AdrLine elements, while the foreign builder uses them as street
        /// name and building number.
        /// </summary>
        [DataContract]
        public class RTGSPaymentInputVendorInfo
        {
            [DataMember]
            public string customer_ref_no;
            [DataMember]
            public string payment_ref_no;
            [DataMember]
            public double transaction_amount;
            [DataMember]
            public string charges;
            [DataMember]
            public string beneficiary_rtgs_code;
            [DataMember]
            public string beneficiary_name;
            [DataMember]
            public string beneficiary_country_code;
            [DataMember]
            public string beneficiary_address1;
            [DataMember]
            public string beneficiary_address2;
            [DataMember]
            public string beneficiary_account_no;
            [DataMember]
            public string advicing_type;
            [DataMember]
            public string email_address;
            [DataMember]
            public string advicing_type2;

            [DataMember]
            public string email_address2;
            [DataMember]
            public string unstructured_advice_line;
            /// <summary>
            /// Structured invoice lines that the domestic builders write as Strd blocks; the
            /// foreign builder does not read them.
            /// </summary>
            [DataMember]
            public List<RTGSInvoice> invoices;
            [DataMember]
            public string cur_code;

            /// <summary>
            /// Starts with an empty list so the invoice loops have something to iterate when the
            /// caller adds none.
            /// </summary>
            public RTGSPaymentInputVendorInfo()
            {
                invoices = new List<RTGSInvoice>();
            }
        }

        /// <summary>
        /// TransactionStatus sends only reference_id, message_id, batch_id and transaction_id; no
        /// method here reads the remaining fields.
        /// </summary>
        [DataContract]
        public class RTGSStatusInput
        {
            [DataMember]
            public string reference_id;
            [DataMember]
            public string message_id;
            [DataMember]
            public string batch_id;
            [DataMember]
            public string transaction_id;
            [DataMember]
            public string transaction_date;
            [DataMember]
            public string bank_account_no;
            [DataMember]
            public string customer_ref_no;
        }

        /// <summary>
        /// One flattened statement line, which GetBankStatement builds from the items object of
        /// each transactions.transaction element.
        /// </summary>
        [DataContract]
        public class GetBankStatementResponse
        {
            [DataMember]
            public string transactionReference;
            [DataMember]
            public string statementReference;
            [DataMember]
            public string bookingDateTime;
            [DataMember]
            public string transactionInformation;
            [DataMember]
            public double transactionAmount;
        }

        /// <summary>
        /// Request body for GetBankStatement, serialised to JSON before encryption.
        /// GetBankStatement overwrites every field except transactionDate and accountNumber.
        /// </summary>
        [DataContract]
        public class GetBankStatementInput
        {
            [DataMember]
            public string transactionDate;
            [DataMember]
            public string transactionTimeFrom;
            [DataMember]
            public string transactionTimeTo;
            [DataMember]
            public string accountNumber;
            [DataMember]
            public string accountCountry;
            [DataMember]
            public string accountType;
            [DataMember]
            public string institutionCode;
            [DataMember]
            public string bankTransationType;
        }

        /// <summary>
        /// Flattened notification built by PaymentReceipt. Every field comes straight from the
        /// decrypted XML except narration, which is composed from several elements according to
        /// payment_mode.
        /// </summary>
        [DataContract]
        public class PaymentReceiptInput
        {
            [DataMember]
            public string id;
            [DataMember]
            public string CreDtTm;
            [DataMember]
            public string Acct_id;
            [DataMember]
            public double amount;
            [DataMember]
            public double InstdAmt;
            [DataMember]
            public string booking_date;
            [DataMember]
            public string CdtrAcct_id;
            [DataMember]
            public string payment_mode;
            [DataMember]
            public string narration;
        }

        /// <summary>
        /// Payment batch passed to Transaction. Its header fields become GrpHdr and PmtInf
        /// elements, and its date strings must parse with Convert.ToDateTime. The vendor count
        /// picks the route: more than one goes to the bulk builder, and is_foreign_currency is
        /// consulted only for a single vendor.
        /// </summary>
        [DataContract]
        public class RTGSPaymentInput
        {
            [DataMember]
            public string file_ref;
            [DataMember]
            public string file_date_time;
            [DataMember]
            public string hex_abc_id;
            [DataMember]
            public string batch_ref_no;
            [DataMember]
            public string payment_method_identification;
            [DataMember]
            public string payment_type;
            [DataMember]
            public string date_of_transaction;
            [DataMember]
            public string customer_detail;
            [DataMember]
            public string country_code;
            [DataMember]
            public string hsbc_account_no;
            [DataMember]
            public string hsbc_swift_code;
            [DataMember]
            public string hsbc_country_code;
            [DataMember]
            public bool is_foreign_currency;
            [DataMember]
            public List<RTGSPaymentInputVendorInfo> vendors;

            /// <summary>
            /// vendors starts empty; left that way, it routes to the single-payment builder, which
            /// then fails on vendors[0].
            /// </summary>
            public RTGSPaymentInput()
            {
                vendors = new List<RTGSPaymentInputVendorInfo>();
            }
        }

        /// <summary>
        /// One referenced document in a payment's structured remittance information. Its date must
        /// parse with Convert.ToDateTime, and the three amounts are written unchanged.
        /// </summary>
        public class RTGSInvoice
        {
            [DataMember]
            public string liability_document_no;
            [DataMember]
            public string invoice_document_date;
            [DataMember]
            public double invoice_amount;
            [DataMember]
            public double deduction_amount;
            [DataMember]
            public double net_amount;
        }

        /// <summary>
        /// Selects the endpoint path in GetURL.
        /// </summary>
        enum url_type
        {
            InitiateTransaction,
            InitiateTransactionMultiple,
            TransactionStatus,
            GetBankStatement
        }

        /// <summary>
        /// Base file name of the key ParseHSBCOutput decrypts with; .asc is appended and the file
        /// is looked up in the configuration directory.
        /// </summary>
        private static string m_clientPrivateKeyFile = "Extreme_private_prod";
        private static string m_hsbcPublicKeyFile = "HSBCPublicKeyPGP";
        /// <summary>
        /// Passphrase handed to Decrypt together with that key file.
        /// </summary>
        private static string m_clientPrivateKeyPass = "<PRIVATE_KEY_PASSPHRASE>";
    }
}
