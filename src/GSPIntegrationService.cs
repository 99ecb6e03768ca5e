/*
 * Holds helpers for GST e-way bill, e-invoice and return-filing integration: a table of item unit
 * codes, builders for a delimited header string and for per-operation request URLs, helpers that
 * append result or failure rows to DataTables, and data contracts for the responses. getUrl picks
 * a base host by urlType and appends the credentials, GSTIN, token and period as query values. The
 * authenticate actions take an OTP or a password. The save, submit, file and get actions carry an
 * authkey instead. Results go into EWayResponse objects or into rows added by AddEWayResponse and
 * AddInFail.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;
using static Integration.GSPIntegrationService;

namespace Integration
{
    public static partial class GSPIntegrationService
    {
        /// <summary>
        /// Builds a new dictionary on each call, mapping a three-letter unit code to its display
        /// name. It holds 45 codes, or 46 when with_default is true. Callers can change the
        /// returned dictionary without affecting later calls. Dictionary.Add throws
        /// ArgumentException on a repeated key, so any code added to this list must be new.
        /// </summary>
        public static Dictionary<string, string> GetDefaultItemUnits(bool with_default)
        {
            Dictionary<string, string> _list = new Dictionary<string, string>();
            // With with_default false only the unit codes are present. With true, an extra entry
            // whose key and value are both "Default" is added as well.
            if (with_default)
            {
                _list.Add("Default", "Default");
            }

            // The dictionary uses the default case-sensitive comparer, so a lookup of "kgs" does
            // not find "KGS". Every key here is three uppercase letters.
            _list.Add("BAG", "BAGS");
            _list.Add("BAL", "BALE");
            _list.Add("BDL", "BUNDLES");
            _list.Add("BKL", "BUCKLES");
            _list.Add("BOU", "BILLIONS OF UNITS");
            _list.Add("BOX", "BOX");
            _list.Add("BTL", "BOTTLES");
            _list.Add("BUN", "BUNCHES");
            _list.Add("CAN", "CANS");
            _list.Add("CBM", "CUBIC METER");
            _list.Add("CCM", "CUBIC CENTIMETER");
            _list.Add("CMS", "CENTIMETER");
            _list.Add("CTN", "CARTONS");
            _list.Add("DOZ", "DOZEN");
            _list.Add("DRM", "DRUM");
            _list.Add("GGK", "GREAT GROSS");
            _list.Add("GMS", "GRAMS");
            _list.Add("GRS", "GROSS");
            _list.Add("GYD", "GROSS YARDS");
            _list.Add("KGS", "KILOGRAMS");
            _list.Add("KLR", "KILOLITER");
            _list.Add("KME", "KILOMETRE");
            _list.Add("MLT", "MILLILITRE");
            _list.Add("MTR", "METERS");
            _list.Add("MTS", "METRIC TONS");
            _list.Add("NOS", "NUMBERS");
            _list.Add("PAC", "PACKS");
            _list.Add("PCS", "PIECES");
            _list.Add("PRS", "PAIRS");
            _list.Add("QTL", "QUINTAL");
            _list.Add("ROL", "ROLLS");
            _list.Add("SET", "SETS");
            _list.Add("SQF", "SQUARE FEET");
            _list.Add("SQM", "SQUARE METERS");
            _list.Add("SQY", "SQUARE YARDS");
            _list.Add("TBS", "TABLETS");
            _list.Add("TGM", "TEN GROSS");
            _list.Add("THD", "THOUSANDS");
            _list.Add("TON", "TONNES");
            _list.Add("TUB", "TUBES");
            _list.Add("UGS", "US GALLONS");
            _list.Add("UNT", "UNITS");
            _list.Add("YDS", "YARDS");
            _list.Add("OTH", "OTHERS");
            _list.Add("LTR", "LITER");

            return _list;
        }





        #region ProfileStructures

        /// <summary>
        /// Appends one failure row holding a sequence number, a description and a reason. The three
        /// columns are created only when the table has no columns at all. A table that already has
        /// columns but lacks Seq, Description or Reason makes the row indexer throw
        /// ArgumentException.
        /// </summary>
        private static void AddInFail(DataTable dtFailed, int seq, string description, string reason)
        {
            if (dtFailed == null)
                dtFailed = new DataTable();
            if (dtFailed.Columns.Count == 0)
            {
                dtFailed.Columns.Add("Seq");
                dtFailed.Columns.Add("Description");
                dtFailed.Columns.Add("Reason");
            }
            DataRow dr = dtFailed.NewRow();
            // Seq is stored one higher than given, so a zero-based loop index of 0 is shown as 1.
            // The columns are added by name only, so they are string columns and the number is
            // stored as text.
            dr["Seq"] = seq+1;
            dr["Description"] = description;
            dr["Reason"] = reason;
            dtFailed.Rows.Add(dr);
        }

        #endregion

        /// <summary>
        /// Strips parentheses, double quotes, single quotes, dollar signs and plus signs, and keeps
        /// every other character, including spaces. For example, "O'Neil (Pvt) $+" becomes "ONeil
        /// Pvt ". A null str throws NullReferenceException at the first Replace.
        /// </summary>
        public static string RemoveSpecialCharacter(string str)
        {
            return str.Replace("(", "").Replace(")", "").Replace("\"", "").Replace("'", "").Replace("$", "").Replace("+", "");
        }

        public partial class TaxPro
        {
            public byte[] ewayPrint;

            #region "--GST EWayBillIntegration-----"
            /// <summary>
            /// Packs the ASP credentials, GSTIN, return period, auth token and state code into one
            /// string of key:value pairs separated by semicolons. No value is escaped, so a colon
            /// or semicolon inside the token or GSTIN would blur the pair boundaries.
            /// </summary>
            private static string GetHeaderString(string gst_no, int month, int year, string token)
            {

                var keyValuePairs = new Dictionary<string, string>();
                keyValuePairs.Add("aspid", "<ASP_ID>");
                keyValuePairs.Add("username", "<ASP_ID>");
                keyValuePairs.Add("gstin", gst_no);
                // The month is padded to two digits and the year is appended as is, so month 4 and
                // year 2023 give "042023". The month is not range-checked, so 13 would yield
                // "132023".
                keyValuePairs.Add("ret_period", month.ToString("D2") + year.ToString());
                keyValuePairs.Add("authtoken", token);
                // Passes the GSTIN and 2 to IntegrationConvert.LeftString. In a GSTIN, the first
                // two digits are the state code.
                keyValuePairs.Add("state-cd", IntegrationConvert.LeftString(gst_no, 2));
                keyValuePairs.Add("password", "<ASP_PASSWORD>");
                StringBuilder header = new StringBuilder();
                foreach (var keyValuePair in keyValuePairs)
                {
                    // Each pair is written as key, colon, value and semicolon. The trailing
                    // semicolon is trimmed on return, so the result has semicolons only between
                    // pairs.
                    header.Append(keyValuePair.Key + ":" + keyValuePair.Value + ";");
                }
                return header.ToString().TrimEnd(';');
            }

            /// <summary>
            /// To Get rest client url
            /// </summary>
            /// <param name="urltype">Url Type refer to Urltype section</param>
            /// <param name="GSTN">GSTN</param>
            /// <param name="authkey">Authkey value</param>
            /// <param name="OTP">OTP value</param>
            /// <param name="ret_period">Return Period</param>
            /// <param name="eWayBillNo">E way bill no</param>
            /// <returns>RestClient Url</returns>

            private static string getUrl(urlType urltype, string GSTN, string authkey = "", string OTP = "", string ret_period = "", string eWayBillNo = "",string GSTNusername = "", string EwayUserName = "", String EwayPassword = "")
            {
                // Stays empty for any urlType that the switch does not handle, so callers get an
                // empty string rather than an exception.
                string getUrl = string.Empty;
                string aspid = "<ASP_ID>";
                string password = "<ASP_PASSWORD>";
                // Single quotes are removed from the GSTIN before it is placed in any URL. A null
                // GSTN throws here, even for aspAPIBal, which never uses it.
                GSTN = GSTN.Replace("'", "");

                // taxcore is the base for every e-way bill and e-invoice case, and taxpro for the
                // return and balance cases. SearchTaxPayer and ReturnStatus use their own fixed
                // hosts instead.
                string taxcore = "https://einvapi.charteredinfo.com";
                string taxpro = "https://gstapi.charteredinfo.com";
                switch (urltype)
                {
                    //---------------E-WAY BILL---------------
                    case urlType.EWBAuthenticate:
                        // Authentication sends EwayUserName and EwayPassword but no authkey. The
                        // later e-way bill actions send authkey as authtoken along with the same
                        // user name.
                        getUrl = taxcore + "/v1.03/dec/auth" + "?action=ACCESSTOKEN" + "&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + EwayUserName + "&ewbpwd=" + EwayPassword;

                        break;
                    case urlType.EWBGenerate:
                        getUrl = taxcore + "/v1.03/dec/ewayapi" + "?action=GENEWAYBILL&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&authtoken=" + authkey + "&username=" + EwayUserName;

                        break;
                    case urlType.EWBGetDetail:
                        // Only the detail lookup appends the e-way bill number, as ewbNo.
                        getUrl = taxcore + "/v1.03/dec/ewayapi" + "?action=GetEwayBill&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + EwayUserName + "&authtoken=" + authkey + "&ewbNo=" + eWayBillNo;

                        break;
                    case urlType.EWBCancel:
                        getUrl = taxcore + "/v1.03/dec/ewayapi" + "?action=CANEWB&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&authtoken=" + authkey + "&username=" + EwayUserName;

                        break;
                    case urlType.EWBPrint:
                        // Both print endpoints carry just aspid, password and Gstin, with no token
                        // or user name.
                        getUrl = taxcore + "/aspapi/v1.0/printewb" + "?aspid=" + aspid + "&password=" + password + "&Gstin=" + GSTN;

                        break;
                    case urlType.EWBPrintDetail:
                        getUrl = taxcore + "/aspapi/v1.0/printdetailewb" + "?aspid=" + aspid + "&password=" + password + "&Gstin=" + GSTN;

                        break;

                    case urlType.EInvAuthenticate:
                        // The e-invoice cases use different parameter names from the e-way bill
                        // ones: Gstin, AuthToken, user_name and eInvPwd. They reuse the
                        // EwayUserName and EwayPassword arguments for the e-invoice credentials.
                        getUrl = taxcore + "/eivital/dec/v1.04/auth" + "?aspid=" + aspid + "&password=" + password + "&Gstin=" + GSTN + "&user_name=" + EwayUserName + "&eInvPwd=" + EwayPassword;
                        break;
                    case urlType.EInvGenerate:
                        getUrl = taxcore + "/eicore/dec/v1.03/Invoice" + "?aspid=" + aspid + "&password=" + password + "&Gstin=" + GSTN + "&AuthToken=" + authkey + "&user_name=" + EwayUserName;
                        break;
                    case urlType.EInvCancel:
                        getUrl = taxcore + "/eicore/dec/v1.03/Invoice/Cancel" + "?aspid=" + aspid + "&password=" + password + "&Gstin=" + GSTN + "&eInvPwd=" + EwayPassword + "&AuthToken=" + authkey + "&user_name=" + EwayUserName;
                        break;
                    case urlType.EInvGetInfo:
                        // The returned URL still contains the literal [docnum] and [docdate]
                        // tokens, with doctype fixed to INV. Nothing in this method fills those
                        // tokens in.
                        getUrl = taxcore + "/eicore/dec/v1.03/Invoice/irnbydocdetails?QrCodeSize=250&aspid=" + aspid + "&password=" + password + "&Gstin=" + GSTN + "&eInvPwd=" + EwayPassword + "&AuthToken=" + authkey + "&user_name=" + EwayUserName + "&doctype=INV&docnum=[docnum]&docdate=[docdate]";
                        break;

                    //---------------GST RETURN FILE-------------
                    case urlType.SearchTaxPayer:
                        getUrl = "https://deprecatedgstapi.charteredinfo.com/commonapi/v1.1/search" + "?aspid=" + aspid + "&password=" + password + "&Action=TP" + "&Gstin=" + GSTN;
                        break;
                    case urlType.ReturnStatus:
                        // For return status, the ret_period argument is sent as the fy parameter.
                        getUrl = "https://deprecatedgstapi.charteredinfo.com/commonapi/v1.0/returns" + "?aspid=" + aspid + "&password=" + password + "&Action=RETTRACK&Gstin=" + GSTN + "&fy=" + ret_period;
                        break;
                    case urlType.GstrOTP:
                        // When the user name is empty, the method returns this error text in place
                        // of a URL. Callers must check for the "Error:" prefix before using the
                        // result. A null GSTNusername is not equal to "", so it passes this check
                        // and is concatenated as an empty value.
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        // GstrOTP and GstrOTP_gstr2b build identical URLs. The same holds for
                        // GstrAuthToken and GstrAuthToken_gstr2b, which differ from the OTP
                        // request only by action and the appended OTP.
                        getUrl = taxpro + "/taxpayerapi/dec/v1.0/authenticate" + "?action=OTPREQUEST&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername;
                        break;
                    case urlType.GstrOTP_gstr2b:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v1.0/authenticate" + "?action=OTPREQUEST&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername;
                        break;
                    case urlType.GstrAuthToken:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v1.0/authenticate" + "?action=AUTHTOKEN&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&OTP=" + OTP;
                        break;
                    case urlType.GstrAuthToken_gstr2b:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v1.0/authenticate" + "?action=AUTHTOKEN&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&OTP=" + OTP;
                        break;
                    case urlType.Gstr1Save:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v1.1/returns/gstr1" + "?action=RETSAVE&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;
                    case urlType.Gstr4Save:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        // GSTR4 save sends the same period under both rtnprd and ret_period. GSTR4
                        // submit and file send only ret_period.
                        getUrl = taxpro + "/taxpayerapi/dec/v1.1/returns/gstr4" + "?action=RETSAVE&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&rtnprd=" + ret_period + "&ret_period=" + ret_period;
                        break;
                    case urlType.Gstr1GetB2B:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v1.1/returns/gstr1" + "?action=B2B&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;
                    case urlType.Gstr1GenSummary:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v1.1/returns/gstr1" + "?action=RETSUM&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;
                    case urlType.Gstr1Submit:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v1.1/returns/gstr1" + "?action=RETSUBMIT&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;
                    case urlType.Gstr4Submit:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v1.1/returns/gstr4" + "?action=RETSUBMIT&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;
                    case urlType.Gstr1File:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v1.1/returns/gstr1" + "?action=RETFILE&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;
                    case urlType.Gstr4File:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v1.1/returns/gstr4" + "?action=RETFILE&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;

                    case urlType.aspAPIBal:

                        // The balance query needs only aspid and password, so it has no user-name
                        // check.
                        getUrl = taxpro + "/aspapi/v1.0/getapibalance" + "?aspid=" + aspid + "&password=" + password;
                        break;

                    case urlType.GSTR3BSave:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        // All GSTR3B actions use the v0.3 path. Save, offset and file differ only
                        // in the action value.
                        getUrl = taxpro + "/taxpayerapi/dec/v0.3/returns/gstr3b" + "?action=RETSAVE&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;

                    case urlType.GSTR3BRetOffSet:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v0.3/returns/gstr3b" + "?action=RETOFFSET&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;

                    case urlType.GetGstr2A:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        // The GSTR2A B2B and CDN lookups share the v2.0 path and differ only in
                        // the action.
                        getUrl =  taxpro + "/taxpayerapi/dec/v2.0/returns/gstr2a" + "?action=B2B&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;

                    case urlType.GetGstr2A_CDN:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v2.0/returns/gstr2a" + "?action=CDN&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;

                    case urlType.GetGstr2B:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        // GSTR2B uses the v4.0 path and, like GSTR4 save, sends the period as both
                        // rtnprd and ret_period.
                        getUrl = taxpro + "/taxpayerapi/dec/v4.0/returns/gstr2b" + "?action=GET2B&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&rtnprd=" + ret_period + "&ret_period=" + ret_period;
                        break;

                    case urlType.GetGstr2B_CND:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v4.0/returns/gstr2b" + "?action=CDN&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&rtnprd=" + ret_period + "&ret_period=" + ret_period;
                        break;

                    case urlType.GSTR3BFile:
                        if (GSTNusername == "") return "Error: GSTN User Name is blank";
                        getUrl = taxpro + "/taxpayerapi/dec/v0.3/returns/gstr3b" + "?action=RETFILE&aspid=" + aspid + "&password=" + password + "&gstin=" + GSTN + "&username=" + GSTNusername + "&authtoken=" + authkey + "&ret_period=" + ret_period;
                        break;

                }
                // Every value is appended as given, without URL escaping, so each one must already
                // be valid inside a query string.
                return getUrl;
            }

            #endregion
        }

 #region "Data Contracts Integration once only"

        /// <summary>
        /// Carries a taxpayer search result. Every field is a string, so dates, codes and pincodes
        /// are kept in whatever text form is received.
        /// </summary>
        [DataContract]
        public class SearchTaxPayerResponse
        {
            [DataMember]
            public string company_name;
            [DataMember]
            public string gstin;
            [DataMember]
            public string reg_date;
            [DataMember]
            public string status;
            [DataMember]
            public string gst_type;
            [DataMember]
            public string address;
            [DataMember]
            public string state_code;
            /// <summary>
            /// IsRequired = false is already the DataMember default, so state_id is treated like
            /// the other members.
            /// </summary>
            [DataMember(IsRequired = false)]
            public string state_id;
            [DataMember]
            public string city;
            [DataMember]
            public string pincode;
            [DataMember]
            public string contact_person;
            [DataMember]
            public string pan;
            [DataMember]
            public string description;
        }

        /// <summary>
        /// Carries the period totals for one GSTIN between from_date and to_date. Output tax fields
        /// come first, then imported goods and services, reverse charge, and other input tax. The
        /// dates are strings with no format enforced, and any amount not set stays 0.
        /// </summary>
        [DataContract]
        public class GSTRReturnFileFigure
        {
            [DataMember]
            public string gstn;
            [DataMember]
            public string from_date;
            [DataMember]
            public string to_date;
            [DataMember]
            public double output_taxable_register;
            [DataMember]
            public double output_taxable_zero_rate;
            [DataMember]
            public double output_taxable_nil;
            [DataMember]
            public double output_igst;
            [DataMember]
            public double output_cgst;
            [DataMember]
            public double output_sgst;
            [DataMember]
            public double output_cess;
            [DataMember]
            public double input_import_goods_taxable;
            [DataMember]
            public double input_import_goods_igst;
            [DataMember]
            public double input_import_service_taxable;
            [DataMember]
            public double input_import_service_igst;
            [DataMember]
            public double input_rev_taxable;
            [DataMember]
            public double input_rev_igst;
            [DataMember]
            public double input_rev_cgst;
            [DataMember]
            public double input_rev_sgst;
            [DataMember]
            public double input_rev_cess;
            [DataMember]
            public double other_input_taxable;
            [DataMember]
            public double other_input_igst;
            [DataMember]
            public double other_input_cgst;
            [DataMember]
            public double other_input_sgst;
            [DataMember]
            public double other_input_cess;
        }

        /// <summary>
        /// Carries the result of one e-way bill or e-invoice request. The e-way fields are bill and
        /// e-way numbers and validity, and the e-invoice fields are acknowledgement, IRN, signed
        /// data and QR code. Any field not set keeps its default: null for strings, false for
        /// Success and 0 for numbers.
        /// </summary>
        [DataContract]
        public class EWayResponse
        {
            [DataMember]
            public string bill_no;
            [DataMember]
            public string eway_bill_no;
            [DataMember]
            public string response;
            [DataMember]
            public string AckNo;
            [DataMember]
            public string AckDt;
            [DataMember]
            public string Irn;
            [DataMember]
            public string SignedInvoice;
            [DataMember]
            public string SignedQRCode;
            [DataMember]
            public string QrCodeImage; 
            [DataMember]
            public string JwtIssuer;
            [DataMember]
            public string EwbDt;
            [DataMember]
            public string EwbValidTill;
            /// <summary>
            /// Success defaults to false, so a response built without setting it reads as
            /// unsuccessful.
            /// </summary>
            [DataMember]
            public bool Success;

            [DataMember]
            public string bill_id;
            [DataMember]
            public string eway_mail_message;
            [DataMember]
            public string eway_mail_pdfPath;

            [DataMember]
            public int status;
            [DataMember]
            public double rate;
            [DataMember]
            public string doc_no;
            [DataMember]
            public string doc_date;
            [DataMember]
            public string message;

            //---- e invoice 
            [DataMember]
            public string request_id;

            /// <summary>
            /// Leaves every field at its default, for callers that fill the fields one by one.
            /// </summary>
            public EWayResponse()
            {

            }


            /// <summary>
            /// Sets only the bill number, e-way bill number and response text, which match the
            /// three columns written by AddEWayResponse.
            /// </summary>
            public EWayResponse(string _bill_no, string _eway_bill_no, string _response)
            {
                bill_no = _bill_no;
                eway_bill_no = _eway_bill_no;
                response = _response;
            }
        }

        /// <summary>
        /// Appends one row with bill_no, eway_bill_no and response, creating those three columns on
        /// the first call when the table has none. Rows are kept in call order. A null dtResult
        /// throws NullReferenceException at the first line.
        /// </summary>
        public static void AddEWayResponse(DataTable dtResult, string bill_no, string eway_bill_no, string response)
        {
            if (dtResult.Columns.Count == 0)
            {
                dtResult.Columns.Add("bill_no");
                dtResult.Columns.Add("eway_bill_no");
                dtResult.Columns.Add("response");
            }
            DataRow dr = dtResult.NewRow();
            dr["bill_no"] = bill_no;
            dr["eway_bill_no"] = eway_bill_no;
            dr["response"] = response;
            dtResult.Rows.Add(dr);
        }
        /// <summary>
        /// Holds a success flag, the response body and error details. IsSuccess defaults to false
        /// and the strings to null until they are set.
        /// </summary>
        public class ApiResponse
        {
            public bool IsSuccess { get; set; }
            public string Content { get; set; }
            public string ErrorMessage { get; set; }
            public string ErrorCode { get; set; }
        }

        #endregion

    }
}
