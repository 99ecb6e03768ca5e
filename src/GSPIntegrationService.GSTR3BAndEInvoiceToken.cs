/*
 * Defines the data contracts for a GSTR3B return and a call that fetches an EInvoice access token.
 * The DataContract classes under Save and OffSet hold the serialized payload. GSTR3BData and its
 * helper classes hold amounts grouped by return table section, plus offset rows. GSTR3BOutput
 * pairs one Save with one OffSet. GetToken builds an authentication url, sends it through
 * PostData, parses the reply into RespAuthPl and returns either the token or an error text. At
 * each failure point it logs through ABLogger.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Web;
using static Integration.GSPIntegrationService;
using static Integration.GSPIntegrationService.TaxPro;
using static Integration.GSPIntegrationService.TaxPro.EInvoice;

namespace Integration
{
    public static partial class GSPIntegrationService
    {
        public partial class TaxPro
        {            
            public partial class GSTR3B
            {
                //Inner Class
                public partial class Save
                {                    
                    [DataContractAttribute]
                    public partial class EligibleITC4
                    {
                        /// <summary>
                        /// The constructor creates all four members, so callers can add rows
                        /// straight away without null checks, and an unfilled section still exists
                        /// as an empty list or a zeroed object.
                        /// </summary>
                        public EligibleITC4()
                        {
                            itc_avl = new List<Detail>();
                            itc_rev = new List<Detail>();
                            itc_net = new NetITCDetail();
                            itc_inelg = new List<Detail>();
                        }

                        /// <summary>
                        /// None of the DataMember attributes set a Name, so the field name itself
                        /// becomes the key in serialized output. Renaming any of these fields
                        /// changes the wire format.
                        /// </summary>
                        [DataMemberAttribute] public List<Detail> itc_avl;
                        [DataMemberAttribute] public List<Detail> itc_rev;
                        [DataMemberAttribute] public NetITCDetail itc_net;
                        [DataMemberAttribute] public List<Detail> itc_inelg;

                        /// <summary>
                        /// Each row carries a free string type label plus one double per tax head.
                        /// No value of ty is checked here, so any string is accepted.
                        /// </summary>
                        [DataContractAttribute]
                        //Inner Class
                        public class Detail
                        {
                            [DataMemberAttribute] public string ty;
                            [DataMemberAttribute] public double iamt;
                            [DataMemberAttribute] public double camt;
                            [DataMemberAttribute] public double samt;
                            [DataMemberAttribute] public double csamt;                           
                        }

                        /// <summary>
                        /// Unlike Detail, this has no ty label and is held as a single object
                        /// rather than a list, so there is exactly one net row per return.
                        /// </summary>
                        [DataContractAttribute]
                        //Inner Class
                        public class NetITCDetail
                        {                            
                            [DataMemberAttribute] public double iamt;
                            [DataMemberAttribute] public double camt;
                            [DataMemberAttribute] public double samt;
                            [DataMemberAttribute] public double csamt;
                        }

                    }

                    /// <summary>
                    /// A separate nested Detail class is declared here. It is a distinct type from
                    /// EligibleITC4.Detail even though both share the name, so the two cannot be
                    /// passed for each other.
                    /// </summary>
                    [DataContractAttribute]
                    //Inner Class
                    public class InwardSupplyDetail5
                    {
                        public InwardSupplyDetail5()
                        {
                            // Initialized so that rows can be appended directly; without it
                            // isup_details would start as null.
                            isup_details = new List<Detail>();
                        }

                        [DataMemberAttribute] public List<Detail> isup_details;

                        [DataContractAttribute]
                        //Inner Class
                        public class Detail
                        {
                            [DataMemberAttribute] public string ty;
                            /// <summary>
                            /// Each row splits one amount into inter and intra parts; nothing here
                            /// checks that they are consistent with other sections.
                            /// </summary>
                            [DataMemberAttribute] public double inter;
                            [DataMemberAttribute] public double intra;
                        }
                    }

                    [DataContractAttribute]
                    //Inner Class
                    public class InterestPaid
                    {
                        /// <summary>
                        /// Both sub-objects are created up front, so an instance always serializes
                        /// with intr_details and ltfee_details present, holding zeros until they
                        /// are set.
                        /// </summary>
                        public InterestPaid()
                        {
                            intr_details = new Detail();
                            ltfee_details = new clsLateFeeDetail();
                        }

                        [DataMemberAttribute] public Detail intr_details;
                        /// <summary>
                        /// ltfee_details is typed as the sibling class clsLateFeeDetail under Save,
                        /// not a nested class. Its shape is therefore shared, not private to
                        /// InterestPaid.
                        /// </summary>
                        [DataMemberAttribute] public clsLateFeeDetail ltfee_details;
                        
                        [DataContractAttribute]
                        //Inner Class
                        public class Detail
                        {
                            [DataMemberAttribute] public double iamt;
                            [DataMemberAttribute] public double camt;
                            [DataMemberAttribute] public double samt;
                            [DataMemberAttribute] public double csamt;
                        }                                                      
                    }

                    /// <summary>
                    /// Only two amount fields exist here, so a late fee can only be expressed under
                    /// these two heads.
                    /// </summary>
                    [DataContractAttribute]
                    //Inner Class
                    public class clsLateFeeDetail
                    {
                        [DataMemberAttribute] public double camt;
                        [DataMemberAttribute] public double samt;
                    }
                }   

                /// <summary>
                /// OffSet has no constructor, so pdcash and pditc start as null. A caller must
                /// assign a list to each before adding rows.
                /// </summary>
                [DataContractAttribute]
                //Inner Class
                public class OffSet
                {
                    [DataMemberAttribute]
                    public List<PaidByCash> pdcash;

                    [DataContractAttribute]
                    //Inner Class
                    public class PaidByCash
                    {
                        /// <summary>
                        /// Each cash row is keyed by a ledger id and a transaction type string,
                        /// followed by ten doubles. All of them serialize even when zero.
                        /// </summary>
                        [DataMemberAttribute]
                        public string liab_ldg_id;
                        [DataMemberAttribute]
                        public string trans_typ;
                        [DataMemberAttribute]
                        public double ipd;
                        [DataMemberAttribute]
                        public double cpd;
                        [DataMemberAttribute]
                        public double spd;
                        [DataMemberAttribute]
                        public double cspd;       
                        [DataMemberAttribute]
                        public double i_intrpd;
                        [DataMemberAttribute]
                        public double c_intrpd;
                        [DataMemberAttribute]
                        public double s_intrpd;
                        [DataMemberAttribute]
                        public double cs_intrpd;
                        [DataMemberAttribute]
                        public double c_lfeepd;
                        [DataMemberAttribute]
                        public double s_lfeepd;
                    }

                    [DataMemberAttribute]
                    public List<PaidByCreditITC> pditc;


                    /// <summary>
                    /// Only these eight field combinations exist. Any credit split that needs
                    /// another combination has no member to hold it.
                    /// </summary>
                    [DataContractAttribute]
                    //Inner Class
                    public class PaidByCreditITC
                    {
                        [DataMemberAttribute]
                        public double i_pdi;
                        [DataMemberAttribute]
                        public double i_pdc;
                        [DataMemberAttribute]
                        public double i_pds;
                        [DataMemberAttribute]
                        public double c_pdi;
                        [DataMemberAttribute]
                        public double c_pdc;
                        [DataMemberAttribute]
                        public double s_pdi;
                        [DataMemberAttribute]
                        public double s_pds;
                        [DataMemberAttribute]
                        public double cs_pdcs;
                    }
                }

                //Class to hold GSTR3B Data
                public class GSTR3BData
                {
                    /// <summary>
                    /// The constructor creates all fifteen section objects and both lists. An
                    /// untouched section therefore reads as zero amounts rather than null, and
                    /// callers can write fields such as _4C.igst without checking first.
                    /// </summary>
                    public GSTR3BData()
                    {
                        _31A = new GSTR3BTaxDetData();
                        _31B = new GSTR3BTaxDetData();
                        _31C = new GSTR3BTaxDetData();
                        _31D = new GSTR3BTaxDetData();
                        _31E = new GSTR3BTaxDetData();
                        _4A1 = new GSTR3BTaxDetData();
                        _4A2 = new GSTR3BTaxDetData();
                        _4A3 = new GSTR3BTaxDetData();
                        _4A4 = new GSTR3BTaxDetData();
                        _4A5 = new GSTR3BTaxDetData();
                        _4B1 = new GSTR3BTaxDetData();
                        _4B2 = new GSTR3BTaxDetData();
                        _4C = new GSTR3BTaxDetData();
                        _4D1 = new GSTR3BTaxDetData();
                        _4D2 = new GSTR3BTaxDetData();
                        InterSupplyDet = new List<GSTR3BInterSupplyDet>();                        
                        offset_detail=new List<GSTR3BOffSetDet>();
                    }
                    /// <summary>
                    /// Both are plain strings with no format or date check here, so whatever text
                    /// the caller assigns is carried as is.
                    /// </summary>
                    public string gst_no;
                    public string to_date;
                    /// <summary>
                    /// Sections are named fields rather than a keyed collection. Adding a section
                    /// needs a new field here and a new line in the constructor.
                    /// </summary>
                    public GSTR3BTaxDetData _31A, _31B, _31C, _31D, _31E, _4A1, _4A2, _4A3, _4A4, _4A5, _4B1, _4B2, _4C, _4D1, _4D2;
                    public List<GSTR3BInterSupplyDet> InterSupplyDet;
                    /// <summary>
                    /// These four section 5 values are bare doubles and not GSTR3BTaxDetData
                    /// objects, so they carry no per-head split.
                    /// </summary>
                    public double _5A_InterState;
                    public double _5A_IntraState;
                    public double _5B_InterState;
                    public double _5B_IntraState;

                    /// <summary>
                    /// Holds one row per transaction type for the offset. Nothing here prevents two
                    /// rows with the same trans_typ.
                    /// </summary>
                    public List<GSTR3BOffSetDet> offset_detail;
                }

                //Tax Details
                public class GSTR3BTaxDetData
                {
                    /// <summary>
                    /// All amounts are doubles. Sums of many values can pick up binary rounding,
                    /// for example 0.1 + 0.2 gives 0.30000000000000004, so any rounding has to
                    /// happen where values are compared or sent.
                    /// </summary>
                    public double taxable;
                    public double igst;
                    public double cgst;
                    public double sgst;
                    public double cess;
                }

                //Inter State Suppply Detail
                public class GSTR3BInterSupplyDet
                {
                    public double taxable;
                    public double tax;
                    /// <summary>
                    /// The state code is held as an int, so leading zeros in a two digit code are
                    /// not kept.
                    /// </summary>
                    public int state_code;
                    public GSTR3BInterSupplyMadeTo supplies_mode_to;
                }

                /// <summary>
                /// Members have explicit numbers 0 to 2. If the value is ever stored or sent as an
                /// int, renumbering them would change its meaning.
                /// </summary>
                public enum GSTR3BInterSupplyMadeTo
                {
                    UnregisteredPerson = 0,
                    CompositionTaxablePerson = 1,
                    UINHolders = 2
                }

                public class GSTR3BOutput
                {                    
                    /// <summary>
                    /// Neither field is initialized, so a new GSTR3BOutput holds two nulls until
                    /// both are assigned.
                    /// </summary>
                    public Save data_save;
                    public OffSet data_off;
                }

                //Offset Detail
                public class GSTR3BOffSetDet
                {
                    /// <summary>
                    /// One row per transaction type, mixing the cash paid, interest, late fee and
                    /// credit used per tax head in a single flat record.
                    /// </summary>
                    public string trans_typ;
                    public double paid_in_cash;
                    public double interest;
                    public double itc_integrated_tax;
                    public double itc_central_tax;
                    public double itc_state_tax;
                    public double late_fee;
                    public double itc_cess;
                }

                //Offset Sub Detail
                public class GSTR3BOffSetSubDet
                {
                    /// <summary>
                    /// Same amounts as GSTR3BOffSetDet, but the credit heads are named igst, cgst,
                    /// sgst and cess, and there is no trans_typ, so a row does not identify its own
                    /// type.
                    /// </summary>
                    public double paid_in_cash;
                    public double interest;
                    public double igst;
                    public double cgst;
                    public double sgst;
                    public double cess;
                    public double late_fee;
                }
            }

            #region EInvoice
            [DataContractAttribute]
            public partial class EInvoice
            {
                /// <summary>
                /// Get Token from API
                /// </summary>
                /// <param name="user_gstin">User GSTIN</param>
                /// <param name="einv_user_name">Registered User Name on API</param>
                /// <param name="einv_password">Password</param>
                /// <returns>Ok with the token on success, else Error with the message</returns>
                public static IntegrationRetObject GetToken(string user_gstin,string einv_user_name,string einv_password)
                {
                    // Empty strings fill the getUrl parameters this call does not use. getUrl
                    // signals failure by returning text that starts with "Error", and that text is
                    // passed back unchanged as the error message.
                    string url = getUrl(urlType.EInvAuthenticate, user_gstin, "", "", "", "", "", einv_user_name, einv_password);
                    if (url.StartsWith("Error"))
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Error, url);
                    }
                    // The request has an empty body, so all credentials travel in the query
                    // string of the url built by getUrl.
                    ApiResponse output = PostData(url, "", requestType.Get);
                    // A failed request is logged and its ErrorMessage is returned. No retry is
                    // made, so the caller decides whether to try again.
                    if (!output.IsSuccess)
                    {
                        ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Access token not found : " + output.ErrorMessage + " ", "EInv_");
                        return new IntegrationRetObject(IntegrationReturnCode.Error, output.ErrorMessage);                           
                    }

                    // JsonToClass returns an object and the as cast gives null when the result is
                    // not a RespAuthPl. That null case is handled just below and reported along
                    // with the raw response text.
                    RespAuthPl tkn = IntegrationConvert.JsonToClass(typeof(RespAuthPl), output.Content) as RespAuthPl;
                    if(tkn ==null)
                    {
                        ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Access token not found - Unable to cast Response " + output.Content + "", "EInv_");
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "Access token not found - Unable to cast Response "+ output.Content);
                    }

                    // Only a Status of exactly 0 is treated as failure; any other value goes on to
                    // the token check.
                    if (tkn.Status==0)
                    {
                        ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Access token not found - Status code invalid, Response: "+ output.Content,"EInv_");
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "Access token not found - Status code invalid");
                    }

                    // A null, empty or whitespace-only token is rejected, so an Ok result always
                    // carries visible token text.
                    if (string.IsNullOrWhiteSpace(tkn.Data.AuthToken))
                    {
                        ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Access token not found - Token is blank, Response: " + output.Content, "EInv_");
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "Access token not found - Token is blank");
                    }

                    // On success the token string itself travels as the message of the Ok result.
                    // Callers read it from there rather than from a separate field.
                    return new IntegrationRetObject(IntegrationReturnCode.Ok, tkn.Data.AuthToken);
                }

                private static void Log(string message)
                {
                    // The entry is written only if the file already exists. Logging stays off
                    // until someone creates the file, and this method never creates it.
                    string LogPath = @"D:\EInv.txt";
                    if (File.Exists(LogPath))
                    {
                        File.AppendAllText(LogPath, message + Environment.NewLine);
                    }
                }
            }
            #endregion EInvoice
        }
    }
}
