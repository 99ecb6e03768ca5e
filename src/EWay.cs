using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Integration
{
    public static partial class GSPIntegrationService
    {
        public partial class TaxPro
        {
            public partial class EWay
            {
                #region JSON
                /// <summary>
                /// Serializes one bill under its data contract, so only DataMember fields are
                /// written and itemList follows the members that have no order.
                /// </summary>
                public static string GetBillDataJson(BillUpload bill)
                {
                    return IntegrationConvert.ClassToJson(bill);
                }
                #endregion

                #region EWay Responses
                /// <summary>
                /// Authentication reply. A status of 0 or a blank authtoken is treated as failure.
                /// </summary>
                [DataContract]
                public class AccessTokenResponse
                {
                    [DataMember]
                    public int status;
                    [DataMember]
                    public string authtoken;
                }

                /// <summary>
                /// Generation reply. A blank ewayBillNo is treated as failure; the dates are kept
                /// as the text the provider sends.
                /// </summary>
                [DataContract]
                public class GenerateSuccessResponse
                {
                    [DataMember]
                    public string ewayBillNo;
                    [DataMember]
                    public string ewayBillDate;
                    [DataMember]
                    public string validUpto;
                }

                /// <summary>
                /// Cancellation reply. A blank ewayBillNo is treated as failure.
                /// </summary>
                [DataContract]
                public class CancelSuccessResponse
                {
                    [DataMember]
                    public string ewayBillNo;
                    [DataMember]
                    public string cancelDate;
                }
                #endregion

                #region EWay Inputs
                /// <summary>
                /// Cancellation request: the credentials plus one row per bill to cancel.
                /// </summary>
                public class CancelEWayInput
                {
                    public string userGstin;
                    public string token;
                    public string eway_user_name;
                    public string eway_password;
                    public List<DetailInfo> detail;

                    /// <summary>
                    /// One bill to cancel. A cancel date other than IntegrationConvert.DBMinimumDate
                    /// with a year after 2000 marks the bill as already cancelled.
                    /// </summary>
                    public class DetailInfo
                    {
                        public string vid;
                        public string vno;
                        public string eway_bill_no;
                        public DateTime eway_cancel_date;
                    }
                }

                /// <summary>
                /// One voucher to turn into a BillUpload. Pins and state codes are plain integers;
                /// a zero actual or port state code counts as not given.
                /// </summary>
                public class EWayDataInput
                {
                    public string vid;
                    public string vno;
                    public DateTime vdate;
                    public DocType docType;
                    public SubSupplyType subSupplyType;
                    public TransactionType trans_type;
                    public string eway_bill_no;
                    public DateTime eway_cancel_date;

                    public string location_name;
                    public string location_gst_no;
                    public string location_address;
                    public string location_city_name;
                    public int location_pin;
                    public int location_state_code;
                    public int actual_from_state_code;

                    public string party_name;
                    public string party_gst_no;
                    public string party_address1;
                    public string party_address2;
                    public string party_country;
                    public string destination;
                    public int party_pin;
                    public int party_state_code;
                    public int actual_to_state_code;
                    public int port_pin;
                    public int port_state_code;

                    public TransMode trans_mode;
                    public double distance;
                    public string transporter_name;
                    public string transporter_gstn;
                    public string transporter_doc_no;
                    public DateTime transporter_doc_date;
                    public string vehicle_no;

                    public double bill_amount;
                    public List<EWayDataInputDetail> detail;
                }

                /// <summary>
                /// One item line of an EWayDataInput.
                /// </summary>
                public class EWayDataInputDetail
                {
                    public int sequence;
                    public string item_name;
                    public string item_description;
                    public string hsn_code;
                    public double qty;
                    public string unit_name;
                    public double taxable;
                    public double tax_amount;
                    public double cgst_tax_rate;
                    public double cgst_tax_amount;
                    public double sgst_tax_rate;
                    public double sgst_tax_amount;
                    public double igst_tax_rate;
                    public double igst_tax_amount;
                    public double cess_amount;
                }
                #endregion

                #region EWay Codes
                /// <summary>
                /// The numbers are the e-way bill sub-supply codes that are sent, so they must not
                /// change.
                /// </summary>
                public enum SubSupplyType
                {
                    Supply = 1,
                    Import = 2,
                    Export = 3,
                    JobWork = 4,
                    ForOwnUse = 5,
                    JobWorkReturns = 6,
                    SalesReturn = 7,
                    Others = 8,
                    SKDCKD = 9,
                    LineSales = 10,
                    RecipientNotKnown = 11,
                    ExhibitionOrFairs = 12
                }

                /// <summary>
                /// The numbers are the transport mode codes that are sent.
                /// </summary>
                public enum TransMode
                {
                    Road = 1,
                    Rail = 2,
                    Air = 3,
                    Ship = 4
                }

                /// <summary>
                /// The numbers are the transaction type codes that are sent.
                /// </summary>
                public enum TransactionType
                {
                    Regular = 1,
                    BillToShipTo = 2,
                    BillFromDispatchFrom = 3,
                    Combination = 4
                }

                /// <summary>
                /// Sent by name, so the member names are the document type codes.
                /// </summary>
                public enum DocType
                {
                    INV,
                    BIL,
                    BOE,
                    CHL,
                    OTH
                }
                #endregion

                public partial class BillUploadMain
                {
                    /// <summary>
                    /// billLists starts empty, so bills can be added without a null check.
                    /// </summary>
                    public BillUploadMain()
                    {
                        billLists = new List<BillUpload>();
                    }
                }
            }
        }
    }
}
