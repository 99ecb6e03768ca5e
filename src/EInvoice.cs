/*
 * Decides whether a GSTIN may use e-invoicing and declares the data shapes around an e-invoice:
 * the authentication reply, the lookup and voucher inputs, the upload document with its nested
 * sections, and the document and supply type codes. GSTNAllowedForEInvoice is a pure lookup. It
 * normalizes its argument, matches it against a fixed list and returns an Ok or Error
 * IntegrationRetObject, with no shared state. The input classes carry no serialization attributes.
 * The reply and upload classes opt in through DataContract, so only DataMember fields travel, and
 * members marked EmitDefaultValue = false drop out when null. UploadMain and UploadItemDetail
 * allocate their nested sections in their constructors, so a new instance can be filled field by
 * field.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace Integration
{
    public static partial class GSPIntegrationService
    {
        public partial class TaxPro
        {
            public partial class EInvoice
            {
                /// <summary>
                /// Returns Ok with an empty message when the normalized argument equals one of the
                /// listed values, and Error otherwise. The result depends only on the argument. A
                /// null argument throws NullReferenceException at the ToUpper call instead of
                /// returning Error.
                /// </summary>
                public static IntegrationRetObject GSTNAllowedForEInvoice(string GSTIN)
                {
                    // Uppercasing and then trimming makes the match ignore letter case and
                    // surrounding white space; for example " ab1 " becomes "AB1" before it is
                    // compared. A string switch compares whole values with ordinal equality, so a
                    // partial or embedded match never succeeds.
                    switch (GSTIN.ToUpper().Trim())
                    {
                        // Every label down to the return falls through to the single Ok result.
                        // Because the switch value has already been uppercased and trimmed, a new
                        // entry must be written in uppercase with no surrounding spaces to be
                        // reachable. C# rejects a duplicate case label, so each value can appear
                        // only once.
                        case "06AAACU5133D1ZS":
                        case "06AACCC4073A1Z9":
                        case "06AADCS6186R1ZJ":
                        case "06AALCA0192M1ZH":
                        case "07AAAFA5919L1ZD":
                        case "07AAGCA0642P1ZJ":
                        case "06ABIFA7146A1ZT":
                        case "07AAICA9693C1ZF":
                        case "36AAICA9693C1ZE":
                        case "06AAICA9693C1ZH":
                        case "07ABYFA3422D1ZI":
                        case "06ABYFA3422D1ZK":
                        case "09AACCC1846R1Z5":
                        case "09AAJCC8953A1ZJ":
                        case "07AAICD7549Q1ZS":
                        case "08AACFD8331K1ZC":
                        case "02AACFD8331K1ZO":
                        case "26AACFD7493E1ZE":
                        case "33AACCE1748C1Z6":
                        case "29AACCE1748C1ZV":
                        case "27AACCE1748C1ZZ":
                        case "24AACCE1748C1Z5":
                        case "06AACCE1748C1Z3":
                        case "09AACCE1748C1ZX":
                        case "19AACCE1748C1ZW":
                        case "06AAGCC7277A1ZT":
                        case "07AAGCC7277A1ZR":
                        case "37AADCE9043K1ZC":
                        case "07AADCE9043K1ZF":
                        case "06AADCE9043K1ZH":
                        case "29AADCE9043K1Z9":
                        case "08AADCE9043K1ZD":
                        case "36AADCE9043K1ZE":
                        case "09AADCE9043K1ZB":
                        case "10AADCE9043K1ZS":
                        case "27AADCE9043K1ZD":
                        case "01AADCE9043K1ZR":
                        case "06AAAFE2120P1ZO":
                        case "06AAAFE2738F1ZT":
                        case "09AAGCE6853J1Z6":
                        case "07AAACE0097Q1ZA":
                        case "03AAACE0097Q1ZI":
                        case "06AAACE0097Q1ZC":
                        case "06AAACE0097Q2ZB":
                        case "06AAACE5315R1ZF":
                        case "29AAECE3081A1ZZ":
                        case "33AAECE3081A1ZA":
                        case "07AAECE3081A1Z5":
                        case "36AAECE3081A1Z4":
                        case "06AAECE3081A1Z7":
                        case "27AAECE3081A1Z3":
                        case "09AAECE3081A1Z1":
                        case "07AACCE1745R1Z9":
                        case "08AABCG8539N1Z0":
                        case "09AABCG8539N1ZY":
                        case "10AABCG8539N1ZF":
                        case "18AABCG8539N4ZW":
                        case "19AABCG8539N1ZX":
                        case "20AABCG8539N1ZE":
                        case "21AABCG8539N2ZB":
                        case "36AABCG8539N1Z1":
                        case "16AABCG8539N1Z3 ":
                        case "22AABCG8539N1ZA":
                        case "16AABCG8539N1Z3":
                        case "07AARCS0410Q1ZY":
                        case "09AAECG0157D1ZY":
                        case "07AAECG0157D1Z2":
                        case "06AAICB5017B1Z8":
                        case "07AAICB5017B1Z6":
                        case "09AAICB5017B1Z2":
                        case "19AAICB5017B1Z1":
                        case "08AAICB5017B1Z4":
                        case "10AAICB5017B1ZJ":
                        case "05AAICB5017B1ZA":
                        case "03AAICB5017B1ZE":
                        case "27AAICB5017B1Z4":
                        case "18AAICB5017B1Z3":
                        case "04AAICB5017B1ZC":
                        case "23AAICB5017B1ZC":
                        case "03AACCS2144N1ZG":
                        case "09AAACI8084P1ZT":
                        case "09AACCS2144N1Z4":
                        case "09AAFCI6395G1Z5":
                        case "09AYMPA2362H1ZH":
                        case "27AAACI8084P1ZV":
                        case "03AAACI8084P1Z5":
                        case "07AADCI0964K1ZF":
                        case "09AADCI0964K1ZB":
                        case "06AADCI0964K1ZH":
                        case "19AADCI0964K1ZA":
                        case "06AACCI2749D1ZU":
                        case "07AACCI2749D2ZR":
                        case "19AACCI2749D1ZN":
                        case "27AACCI2749D1ZQ":
                        case "29AACCI2749D1ZM":
                        case "33AACCI2749D1ZX":
                        case "36AACCI2749D1ZR":
                        case "07AAFFC7896P1ZI":
                        case "06AAFCI5222G2ZU":
                        case "33AAFFC7896P1ZN":
                        case "06AAFFC7896P1ZK":
                        case "09AADCK7381G1Z9":
                        case "10AADCK8850G1ZQ":
                        case "09AAHCK8411F1ZI":
                        case "10AADCK7381G1ZQ":
                        case "06AAPFK3731K1Z2":
                        case "07AAPFK3731K1Z0":
                        case "08AAPFK3731K1ZY":
                        case "09AAPFK3731K2ZV":
                        case "19AAPFK3731K1ZV":
                        case "23AAPFK3731K1Z6":
                        case "27AAPFK3731K1ZY":
                        case "29AAPFK3731K1ZU":
                        case "33AAPFK3731K1Z5":
                        case "36AAPFK3731K1ZZ":
                        case "09AADCK6179L1ZW":
                        case "05AAECM3059J1ZG":
                        case "07AACCM2555K1ZD":
                        case "09AACCM2555K1Z9":
                        case "06ABVFM7411M1ZN":
                        case "05AABCM1164B1Z6":
                        case "06AABCM1164B1Z4":
                        case "08AABCM1164B1Z0":
                        case "24AABCM1164B1Z6":
                        case "27AABCM1164B1Z0":
                        case "01AADCN5660R1Z5":
                        case "02AADCN5660R1Z3":
                        case "03AADCN5660R1Z1":
                        case "04AADCN5660R1ZZ":
                        case "05AADCN5660R1ZX":
                        case "06AADCN5660R1ZV":
                        case "07AADCN5660R1ZT":
                        case "08AADCN5660R1ZR":
                        case "09AADCN5660R1ZP":
                        case "10AADCN5660R1Z6":
                        case "13AADCN5660R1Z0":
                        case "16AADCN5660R1ZU":
                        case "17AADCN5660R1ZS":
                        case "18AADCN5660R1ZQ":
                        case "19AADCN5660R1ZO":
                        case "20AADCN5660R1Z5":
                        case "21AADCN5660R1Z3":
                        case "22AADCN5660R1Z1":
                        case "23AADCN5660R1ZZ":
                        case "24AADCN5660R1ZX":
                        case "27AADCN5660R1ZR":
                        case "29AADCN5660R1ZN":
                        case "32AADCN5660R1Z0":
                        case "33AADCN5660R1ZY":
                        case "36AADCN5660R1ZS":
                        case "37AADCN5660R1ZQ":
                        case "06AADCN5660R2ZU":
                        case "01AACCI2749D1Z4":
                        case "02AACCI2749D1Z2":
                        case "03AACCI2749D1Z0":
                        case "04AACCI2749D1ZY":
                        case "05AACCI2749D1ZW":
                        case "08AACCI2749D1ZQ":
                        case "09AACCI2749D1ZO":
                        case "10AACCI2749D1Z5":
                        case "11AACCI2749D1Z3":
                        case "12AACCI2749D1Z1":
                        case "13AACCI2749D1ZZ":
                        case "14AACCI2749D1ZX":
                        case "15AACCI2749D1ZV":
                        case "16AACCI2749D1ZT":
                        case "17AACCI2749D1ZR":
                        case "18AACCI2749D1ZP":
                        case "20AACCI2749D1Z4":
                        case "21AACCI2749D1Z2":
                        case "22AACCI2749D1Z0":
                        case "23AACCI2749D1ZY":
                        case "24AACCI2749D1ZW":
                        case "26AACCI2749D1ZS":
                        case "32AACCI2749D1ZZ":
                        case "33AACCI2749D2ZW":
                        case "34AACCI2749D1ZV":
                        case "37AACCI2749D1ZP":
                        case "36AAACH4581J1ZF":
                        case "34AADFN1499B1ZI":
                        case "36AAGCN7489R1ZA":
                        case "24AAACN3776B1ZS":
                        case "06AAACN3776B1ZQ":
                        case "27AAACN3776B1ZM":
                        case "19AAGCN7090L1ZT":
                        case "29AAGCN7090L1ZS":
                        case "06AABCN9298H1Z0":
                        case "09AGGPG3254Q1ZY":
                        case "09AANFN5906H1ZX":
                        case "09AAICN1664J1Z4":
                        case "23AAICN1664J1ZE":
                        case "08AAGCN7090L1ZW":
                        case "02AAGCN7090L1Z8":
                        case "26AAGCN7090L1ZY":
                        case "24AAGCN7090L1Z2":
                        case "07AACCO2600HZW":
                        case "09AACCO2600H1ZS":
                        case "09AACCO2600H2ZR":
                        case "09AAKCA5715D1ZS":
                        case "06AAACA2031L1Z4":
                        case "07AAACA2031L1Z2":
                        case "09AAACA2031L2ZX":
                        case "19AAACA2031L1ZX":
                        case "07AAKCA5715D1ZW":
                        case "02AACCN3798F1ZI":
                        case "03AACCN3798F1ZG":
                        case "05AACCN3798F1ZC":
                        case "06AACCN3798F1ZA":
                        case "07AACCN3798F2Z7":
                        case "08AACCN3798F1Z6":
                        case "09AACCN3798F1Z4":
                        case "10AACCN3798F1ZL":
                        case "18AACCN3798F1Z5":
                        case "21AACCN3798F1ZI":
                        case "23AACCN3798F1ZE":
                        case "27AACCN3798F1Z6":
                        case "32AACCN3798F1ZF":
                        case "02AACCN3798F3ZG":
                        case "02AEUPG5792H1Z6":
                        case "07AEUPG5792H1ZW":
                        case "09AEUPG5792H1ZS":
                        case "18AEUPG5792H1ZT":
                        case "07AAACP3947J1Z8":
                        case "19AAACP3947J1Z3":
                        case "07AAHCC5192P1Z1":
                        case "29AAICR3936M1ZP":
                        case "24AAICR3936M1ZZ":
                        case "06AAICR3936M1ZX":
                        case "03AAICR3936M1Z3":
                        case "07AAICR3936M1ZV":
                        case "07AAHCR0510J1ZM":
                        case "06AAACS0343R1Z7":
                        case "08AASCS3036P1ZL":
                        case "07AASCS3036P2ZM":
                        case "09AASCS3036P1ZJ":
                        case "06AASCS3036P1ZP":
                        case "01AASCS3036P1ZZ":
                        case "01AASCS3036P2ZY":
                        case "37AASCS3036P1ZK":
                        case "08ABMCS3698A1Z0":
                        case "07ABMCS3698A1Z2":
                        case "36AANFG5292K1ZT":
                        case "29AANFG5292K1ZO":
                        case "09AANFG5292K1ZQ":
                        case "27AANFG5292K1ZS":
                        case "19AANFG5292K1ZP":
                        case "06AANFG5292K1ZW":
                        case "07AANFG5292K1ZU":
                        case "06APGPA1086F1ZC":
                        case "27APGPA1086F1Z8":
                        case "06AABCE5525C1Z5":
                        case "27AAECS2076D1ZI":
                        case "06AAGCT9610C1ZJ":
                        case "27AAGCT9610C1ZF":
                        case "06AAECS2076D1ZM":
                        case "07BIBPK4833R1ZS":
                        case "07AAGPK9173Q1ZW":
                        case "07AANCS9323A1ZD":
                        case "10AANCS9323A1ZQ":
                        case "20AANCS9323A1ZP":
                        case "22AANCS9323A1ZL":
                        case "09AANCS9323A1Z9":
                        case "21AANCS9323A1ZN":
                        case "06ABKCS0486Q1ZL":
                        case "06AACCT3567A1ZN":
                        case "07AACCT3567A1ZL":
                        case "09AACCT3567A1ZH":
                        case "23AACCT3567A1ZR":
                        case "24AACCT3567A1ZP":
                        case "33AACCT3567A1ZQ":
                        case "36AACCT3567A1ZK":
                        case "27AACCT3567A1ZJ":
                        case "29AACCT3567A1ZF":
                        case "05AAACT1628E1ZT":
                        case "07AAQFT2153F1Z3":
                        case "09AAQFT2153F1ZZ":
                        case "07AACCP7628J1Z4":
                        case "07AAACT1628E1ZP":
                        case "27AAACT1628E1ZN":
                        case "19AAACT1628E1ZK":
                        case "33AAACT1628E1ZU":
                        case "36AAACT1628E1ZO":
                        case "30AAACT1628E1Z0":
                        case "29AAACT1628E1ZJ":
                        case "32AAACT1628E1ZW":
                        case "35AAACT1628E1ZQ":
                        case "23AAACT1628E1ZV":
                        case "02AAACT1628E1ZZ":
                        case "08AAACT1628E2ZM":
                        case "20AABCU5277H1ZG":
                        case "04AADCH8900N2ZF":
                        case "06AADCH8900N1ZC":
                        case "03AADCH8900N1ZI":
                        case "09AADCH8900N1Z6":
                        case "08AADCH8900N1Z8":
                        case "36AADCH8900N1Z9":
                        case "27AADCH8900N1Z8":
                        case "19AADCH8900N1Z5":
                        case "29AADCH8900N1Z4":
                        case "03AAACU4484D1ZM":
                        case "04AAACU4484D1ZK":
                        case "08AAACU4484D1ZC":
                        case "01AACCV5763A1ZT":
                        case "02AACCV5763A1ZR":
                        case "03AACCV5763A1ZP":
                        case "04AACCV5763A1ZN":
                        case "05AACCV5763A1ZL":
                        case "06AACCV5763A1ZJ":
                        case "07AACCV5763A2ZG":
                        case "08AACCV5763A1ZF":
                        case "09AACCV5763A1ZD":
                        case "10AACCV5763A1ZU":
                        case "18AACCV5763A1ZE":
                        case "19AACCV5763A1ZC":
                        case "20AACCV5763A1ZT":
                        case "21AACCV5763A1ZR":
                        case "22AACCV5763A1ZP":
                        case "23AACCV5763A1ZN":
                        case "24AACCV5763A1ZL":
                        case "27AACCV5763A1ZF":
                        case "29AACCV5763A1ZB":
                        case "32AACCV5763A1ZO":
                        case "33AACCV5763A1ZM":
                        case "36AACCV5763A1ZG":
                        case "37AACCV5763A1ZE":
                        case "05AAQFT2153F1Z7":
                        case "29AAQFT2153F1ZX":
                        case "33AAQFT2153F1Z8":
                        case "27AAQFT2153F1Z1":
                        case "19AAQFT2153F1ZY":
                        case "03AAQFT2153F1ZB":
                        case "06AAQFT2153F1Z5":
                        case "24AAQFT2153F1Z7":
                        case "36AAQFT2153F1Z2":
                        case "06AAFCV0662F1ZI":
                        case "01AAUCS4558G1Z3":
                        case "07AAUCS4558G2ZQ":
                        case "09AAUCS4558G1ZN":
                        case "20AAUCS4558G2Z2":
                        case "27AAUCS4558G1ZP":
                        case "29AAUCS4558G2ZK":
                        case "09AEGFS8273M1Z6":
                        case "27AEGFS8273M1Z8":
                        case "29AEGFS8273M1Z4":
                        case "01AEGFS8273M1ZM":
                        case "06AEGFS8273M1ZC":
                        case "07AEGFS8273M1ZA":
                            // Success carries an empty message, so a caller learns nothing beyond
                            // the Ok code.
                            return new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                    }
                    // Reached for every value not in the list, including an empty or all-blank
                    // argument, which trims to an empty string. The message quotes the argument as
                    // it was passed, before uppercasing and trimming. For " abc " it reads:
                    // E-Invoice is restricted for GSTIN: ' abc '.
                    return new IntegrationRetObject(IntegrationReturnCode.Error, @"E-Invoice is restricted for GSTIN: '" + GSTIN + @"'");
                }

                #region EInvoice Responses
                /// <summary>
                /// Authentication reply. A Status of 0 or a blank Data.AuthToken is treated as
                /// failure.
                /// </summary>
                [DataContract]
                public class RespAuthPl
                {
                    /// <summary>
                    /// When the key is missing from the reply, this keeps the int default of 0
                    /// after deserialization. That lands in the failure case.
                    /// </summary>
                    [DataMember]
                    public int Status;
                    /// <summary>
                    /// Null when the reply has no Data object, so readers must check it before
                    /// touching AuthToken.
                    /// </summary>
                    [DataMember]
                    public RespAuthDataPl Data;
                }

                /// <summary>
                /// The Data part of RespAuthPl.
                /// </summary>
                [DataContract]
                public class RespAuthDataPl
                {
                    /// <summary>
                    /// Kept exactly as received; this class does no trimming or validation, so a
                    /// blank token is only caught by whoever reads it.
                    /// </summary>
                    [DataMember]
                    public string AuthToken;
                }
                #endregion

                #region EInvoice Inputs
                /// <summary>
                /// Lookup request: the credentials plus one row per document to fetch.
                /// </summary>
                public class GetInfoInput
                {
                    /// <summary>
                    /// None of these fields carry serialization attributes, so a field-based
                    /// serializer would write every public member of this class, credentials
                    /// included.
                    /// </summary>
                    public string userGstin;
                    public string token;
                    /// <summary>
                    /// Held as plain text on the request object alongside the token, with no
                    /// masking in this class.
                    /// </summary>
                    public string einv_user_name;
                    public string einv_password;
                    /// <summary>
                    /// Null until a caller assigns it, because nothing here creates the list; a
                    /// caller must allocate it before adding rows.
                    /// </summary>
                    public List<DetailInfo> detail;

                    /// <summary>
                    /// One document to look up. docNum and docDate are put into the URL as given.
                    /// </summary>
                    public class DetailInfo
                    {
                        /// <summary>
                        /// A plain string with no format check here; it travels with its row's
                        /// docNum and docDate.
                        /// </summary>
                        public string bill_id;
                        public string docNum;
                        public string docDate;
                    }
                }

                /// <summary>
                /// One voucher to turn into an UploadMain. Pins and state codes are plain integers;
                /// dates in the year 2000 or earlier count as not set.
                /// </summary>
                public class EInvoiceDataInput
                {
                    /// <summary>
                    /// Like every member of this class, a plain public field with no attributes and
                    /// no defaults beyond the language's own.
                    /// </summary>
                    public string vid;
                    public string vno;
                    /// <summary>
                    /// A DateTime field that is never assigned holds DateTime.MinValue (year 1),
                    /// which falls in the not-set range above.
                    /// </summary>
                    public DateTime vdate;
                    public string irn;
                    /// <summary>
                    /// Same default rule as vdate: an unassigned value is DateTime.MinValue and
                    /// counts as not set.
                    /// </summary>
                    public DateTime cancel_dt;
                    public bool approved;
                    /// <summary>
                    /// An unassigned field holds InvoiceType.None, the enum's value 0, so callers
                    /// must set it explicitly.
                    /// </summary>
                    public InvoiceType invoice_type;
                    /// <summary>
                    /// An unassigned field holds SupplyType.None, the enum's value 0.
                    /// </summary>
                    public SupplyType supply_type;
                    public bool rcm_applicable;
                    public bool e_commerce_supply;
                    /// <summary>
                    /// A plain string with no link to e_commerce_supply in this class; either can
                    /// be set without the other.
                    /// </summary>
                    public string e_comm_party_gst;
                    public bool export_case;
                    public bool inclusive_case;
                    public bool tax_charge_from_party;

                    public string location_name;
                    public string location_gst_no;
                    public string location_address_1;
                    public string location_address_2;
                    public string location_state_name;
                    /// <summary>
                    /// An int, so a missing pin is 0 rather than null.
                    /// </summary>
                    public int location_pin;
                    /// <summary>
                    /// Held as a number, while UploadSellerDetail.Stcd holds text; a value of 7
                    /// corresponds to the text "07" there.
                    /// </summary>
                    public int location_state_code;
                    public string location_phone;
                    public string location_email;

                    public string party_name;
                    public string party_gst_no;
                    public string party_address_1;
                    public string party_address_2;
                    public string party_state_name;
                    /// <summary>
                    /// An int with default 0, as for location_pin.
                    /// </summary>
                    public int party_pin;
                    public int party_state_code;
                    /// <summary>
                    /// Kept separate from party_state_code, matching the separate Pos and Stcd
                    /// members of UploadBuyerDetail; 27 here corresponds to the text "27" in Pos.
                    /// </summary>
                    public int place_of_supply_state_code;
                    public string party_phone;
                    public string party_email;
                    public string party_country;

                    public string dispatch_from_name;
                    public string dispatch_from_address_1;
                    public string dispatch_from_city_name;
                    /// <summary>
                    /// Pins and state codes in this block follow the same integer rules as the
                    /// location and party blocks.
                    /// </summary>
                    public int dispatch_from_pin;
                    public int dispatch_from_state_code;

                    public string party_shipping_name;
                    public string party_shipping_gst_no;
                    public string party_shipping_address_1;
                    public string party_shipping_address_2;
                    public string party_shipping_state_name;
                    public int party_shipping_pin;
                    /// <summary>
                    /// Corresponds to the text Stcd of UploadShipDetail, in the same two-digit
                    /// form.
                    /// </summary>
                    public int party_shipping_state_code;

                    public string export_transporter_doc_no;
                    /// <summary>
                    /// An unassigned value is DateTime.MinValue, which falls in the not-set range
                    /// above; UploadExpDetail.ShipBDt is the text counterpart.
                    /// </summary>
                    public DateTime export_transporter_doc_date;
                    public string port_of_discharge;
                    public string currency_code;

                    /// <summary>
                    /// Typed by EWay.TransMode, while UploadEwbDetail.TransMode carries the mode as
                    /// text.
                    /// </summary>
                    public EWay.TransMode trans_mode;
                    /// <summary>
                    /// Held as an int, the same type as UploadEwbDetail.Distance, so no conversion
                    /// is needed between them.
                    /// </summary>
                    public int distance;
                    public string transporter_name;
                    public string transporter_gstn;
                    public string transporter_doc_no;
                    /// <summary>
                    /// Unassigned means DateTime.MinValue, in the not-set range above.
                    /// </summary>
                    public DateTime transporter_doc_date;
                    public string vehicle_no;

                    /// <summary>
                    /// Amounts are doubles with a default of 0, so an unset amount cannot be told
                    /// apart from a true zero.
                    /// </summary>
                    public double bill_amount;
                    public double cur_bill_amount;
                    public double discount_after_tax;
                    public double othchrg_after_tax;
                    public double round_off;
                    /// <summary>
                    /// Null until assigned, like GetInfoInput.detail; item lines are added only
                    /// after the caller creates the list.
                    /// </summary>
                    public List<EInvoiceDataDetailInput> detail;
                }

                /// <summary>
                /// One item line of an EInvoiceDataInput.
                /// </summary>
                public class EInvoiceDataDetailInput
                {
                    public string item_description;
                    /// <summary>
                    /// A bool here, while UploadItemDetail.IsServc is a string, so the flag must
                    /// become text on the upload side.
                    /// </summary>
                    public bool is_service_item;
                    public string hsn_code;
                    public string barcode;
                    public string unit_name;
                    /// <summary>
                    /// Quantities are doubles, so fractional values such as 2.5 are allowed;
                    /// UploadItemDetail.Qty and FreeQty are doubles too.
                    /// </summary>
                    public double qty;
                    public double free_qty;
                    public double rate;
                    public double mrp;
                    public double amount;
                    public double taxable;
                    public double discount_before_tax;
                    public double othchrg_before_tax;
                    public double othchrg_after_tax;
                    public double tax_rate;
                    public double tax_amount;
                    /// <summary>
                    /// Separate CGST, SGST and IGST amounts line up one-to-one with CgstAmt,
                    /// SgstAmt and IgstAmt of UploadItemDetail.
                    /// </summary>
                    public double cgst_tax_amount;
                    public double sgst_tax_amount;
                    public double igst_tax_amount;
                    public double cess_rate;
                    public double cess_amount;
                    public string order_no;
                    /// <summary>
                    /// Pairs with UploadBatchDetail.Nm on the upload side.
                    /// </summary>
                    public string batch_no;
                    /// <summary>
                    /// Unassigned means DateTime.MinValue, in the not-set range above.
                    /// </summary>
                    public DateTime batch_expiry_date;
                }
                #endregion

                #region EInvoice Upload
                /// <summary>
                /// One invoice as uploaded. Member names are the e-invoice schema's keys. bill_id
                /// and Irn have no DataMember and are not sent. Optional sections are left out
                /// when null.
                /// </summary>
                [DataContract]
                public class UploadMain
                {
                    /// <summary>
                    /// Written even when null, because this member lacks EmitDefaultValue = false.
                    /// </summary>
                    [DataMember]
                    public string Version;
                    /// <summary>
                    /// Without DataMember, serializers that honor DataContract leave this member
                    /// out entirely, whatever its value.
                    /// </summary>
                    public string bill_id;
                    public string Irn;
                    [DataMember]
                    public UploadTranDetail TranDtls;
                    [DataMember]
                    public UploadDocDetail DocDtls;
                    [DataMember]
                    public UploadSellerDetail SellerDtls;
                    [DataMember]
                    public UploadBuyerDetail BuyerDtls;
                    /// <summary>
                    /// With EmitDefaultValue = false, the key is omitted only while the field is
                    /// null. The constructor allocates this section, so it is sent unless a caller
                    /// sets it back to null.
                    /// </summary>
                    [DataMember(EmitDefaultValue = false)]
                    public UploadDispDetail DispDtls;
                    [DataMember(EmitDefaultValue = false)]
                    public UploadShipDetail ShipDtls;
                    /// <summary>
                    /// The constructor never allocates this, so it stays null and is omitted unless
                    /// assigned. Even if assigned, the class has no members and would be written as
                    /// an empty object.
                    /// </summary>
                    [DataMember(EmitDefaultValue = false)]
                    public UploadPayDetail PayDtls;
                    /// <summary>
                    /// Same rule as PayDtls: never allocated here, so it is omitted while null.
                    /// </summary>
                    [DataMember(EmitDefaultValue = false)]
                    public UploadRefDetail RefDtls;
                    /// <summary>
                    /// Allocated by the constructor, so it goes out with null strings and ExpDuty 0
                    /// unless it is cleared to null.
                    /// </summary>
                    [DataMember(EmitDefaultValue = false)]
                    public UploadExpDetail ExpDtls;
                    /// <summary>
                    /// Allocated by the constructor, so clearing it to null is the only way to
                    /// leave the section out.
                    /// </summary>
                    [DataMember(EmitDefaultValue = false)]
                    public UploadEwbDetail EwbDtls;
                    /// <summary>
                    /// Written even when empty, as an empty array, since an empty list is not a
                    /// default value and the member has no EmitDefaultValue setting.
                    /// </summary>
                    [DataMember]
                    public List<UploadItemDetail> ItemList;
                    /// <summary>
                    /// Always written; its doubles all default to 0.
                    /// </summary>
                    [DataMember]
                    public UploadValDetail ValDtls;

                    /// <summary>
                    /// Every section that GetEInvoice fills is allocated, so it can be filled
                    /// without null checks; PayDtls and RefDtls stay null.
                    /// </summary>
                    public UploadMain()
                    {
                        TranDtls = new UploadTranDetail();
                        DocDtls = new UploadDocDetail();
                        SellerDtls = new UploadSellerDetail();
                        BuyerDtls = new UploadBuyerDetail();
                        // The four optional sections allocated here (dispatch, shipping, export,
                        // e-way bill) would be sent as objects of default values. A document
                        // without that data needs each one reset to null.
                        DispDtls = new UploadDispDetail();
                        ShipDtls = new UploadShipDetail();
                        ExpDtls = new UploadExpDetail();
                        EwbDtls = new UploadEwbDetail();
                        // Starting with an empty list lets callers Add items directly, without
                        // checking for null.
                        ItemList = new List<UploadItemDetail>();
                        ValDtls = new UploadValDetail();
                    }
                }

                [DataContract]
                public class UploadTranDetail
                {
                    /// <summary>
                    /// Every member here is a plain DataMember, so a null string is written as null
                    /// rather than omitted.
                    /// </summary>
                    [DataMember]
                    public string TaxSch;
                    /// <summary>
                    /// Carries a SupplyType name as text; SupplyType.SEZWOP would appear as
                    /// "SEZWOP".
                    /// </summary>
                    [DataMember]
                    public string SupTyp;
                    [DataMember]
                    public string RegRev;
                    /// <summary>
                    /// Null strings are still written here, so a document without an e-commerce
                    /// party carries this key with a null value.
                    /// </summary>
                    [DataMember]
                    public string EcmGstin;
                    [DataMember]
                    public string IgstOnIntra;
                }

                [DataContract]
                public class UploadDocDetail
                {
                    /// <summary>
                    /// Carries an InvoiceType name as text; InvoiceType.CRN appears as "CRN".
                    /// </summary>
                    [DataMember]
                    public string Typ;
                    /// <summary>
                    /// Text, so any leading zeros in a document number are kept exactly.
                    /// </summary>
                    [DataMember]
                    public string No;
                    /// <summary>
                    /// Text in the dd/MM/yyyy pattern, or null when the date is not set.
                    /// </summary>
                    [DataMember]
                    public string Dt;
                }

                [DataContract]
                public class UploadSellerDetail
                {
                    /// <summary>
                    /// As with the other sections, unset strings here are written as null rather
                    /// than omitted.
                    /// </summary>
                    [DataMember]
                    public string Gstin;
                    [DataMember]
                    public string LglNm;
                    [DataMember]
                    public string TrdNm;
                    [DataMember]
                    public string Addr1;
                    [DataMember]
                    public string Addr2;
                    [DataMember]
                    public string Loc;
                    /// <summary>
                    /// An int, so an unset pin goes out as 0 rather than being left out.
                    /// </summary>
                    [DataMember]
                    public int Pin;
                    /// <summary>
                    /// The state code as two-digit text, for example "07".
                    /// </summary>
                    [DataMember]
                    public string Stcd;
                    [DataMember]
                    public string Ph;
                    [DataMember]
                    public string Em;
                }

                [DataContract]
                public class UploadBuyerDetail
                {
                    /// <summary>
                    /// Unset strings are written as null, the same as in the seller section.
                    /// </summary>
                    [DataMember]
                    public string Gstin;
                    [DataMember]
                    public string LglNm;
                    [DataMember]
                    public string TrdNm;
                    /// <summary>
                    /// The place-of-supply state code as two-digit text.
                    /// </summary>
                    [DataMember]
                    public string Pos;
                    [DataMember]
                    public string Addr1;
                    [DataMember]
                    public string Addr2;
                    [DataMember]
                    public string Loc;
                    /// <summary>
                    /// An int, written as 0 when not set.
                    /// </summary>
                    [DataMember]
                    public int Pin;
                    /// <summary>
                    /// The buyer's own state as two-digit text, separate from Pos; the two may hold
                    /// different codes.
                    /// </summary>
                    [DataMember]
                    public string Stcd;
                    [DataMember]
                    public string Ph;
                    [DataMember]
                    public string Em;
                }

                [DataContract]
                public class UploadDispDetail
                {
                    /// <summary>
                    /// This section's members are all plain DataMembers, so its nulls are written
                    /// out whenever the section itself is present.
                    /// </summary>
                    [DataMember]
                    public string Nm;
                    [DataMember]
                    public string Addr1;
                    [DataMember]
                    public string Addr2;
                    [DataMember]
                    public string Loc;
                    /// <summary>
                    /// An int, written as 0 when not set.
                    /// </summary>
                    [DataMember]
                    public int Pin;
                    /// <summary>
                    /// Two-digit text, as in the seller section.
                    /// </summary>
                    [DataMember]
                    public string Stcd;
                }

                [DataContract]
                public class UploadShipDetail
                {
                    /// <summary>
                    /// Like the other sections, null strings are written out while the section
                    /// itself is present.
                    /// </summary>
                    [DataMember]
                    public string Gstin;
                    [DataMember]
                    public string LglNm;
                    [DataMember]
                    public string TrdNm;
                    [DataMember]
                    public string Addr1;
                    [DataMember]
                    public string Addr2;
                    [DataMember]
                    public string Loc;
                    /// <summary>
                    /// An int, written as 0 when not set.
                    /// </summary>
                    [DataMember]
                    public int Pin;
                    [DataMember]
                    public string Stcd;
                }

                /// <summary>
                /// Payment details are never filled by this code, so no members are defined.
                /// </summary>
                [DataContract]
                public class UploadPayDetail
                {
                }

                /// <summary>
                /// Reference details are never filled by this code, so no members are defined.
                /// </summary>
                [DataContract]
                public class UploadRefDetail
                {
                }

                [DataContract]
                public class UploadExpDetail
                {
                    /// <summary>
                    /// Text, so a shipping bill number keeps any leading zeros.
                    /// </summary>
                    [DataMember]
                    public string ShipBNo;
                    /// <summary>
                    /// Text in the dd/MM/yyyy pattern, or null when not set.
                    /// </summary>
                    [DataMember]
                    public string ShipBDt;
                    [DataMember]
                    public string Port;
                    /// <summary>
                    /// A plain string with no fixed values set in this class.
                    /// </summary>
                    [DataMember]
                    public string RefClm;
                    /// <summary>
                    /// A plain string; nothing here checks it against a currency list.
                    /// </summary>
                    [DataMember]
                    public string ForCur;
                    [DataMember]
                    public string CntCode;
                    /// <summary>
                    /// A double, so it is always written, as 0 when not set.
                    /// </summary>
                    [DataMember]
                    public double ExpDuty;
                }

                [DataContract]
                public class UploadEwbDetail
                {
                    /// <summary>
                    /// Null strings here are written rather than omitted while the section is
                    /// present.
                    /// </summary>
                    [DataMember]
                    public string TransId;
                    [DataMember]
                    public string TransName;
                    /// <summary>
                    /// The transport mode code as text: "1" road, "2" rail, "3" air, "4" ship.
                    /// </summary>
                    [DataMember]
                    public string TransMode;
                    /// <summary>
                    /// An int, so 0 is written when no distance is set.
                    /// </summary>
                    [DataMember]
                    public int Distance;
                    [DataMember]
                    public string TransDocNo;
                    /// <summary>
                    /// Text with no pattern set in this class, unlike DocDtls.Dt and ShipBDt.
                    /// </summary>
                    [DataMember]
                    public string TransDocDt;
                    [DataMember]
                    public string VehNo;
                    /// <summary>
                    /// A plain string with no fixed values set in this class.
                    /// </summary>
                    [DataMember]
                    public string VehType;
                }

                /// <summary>
                /// One item line. BchDtls is allocated up front and set to null when there is no
                /// batch.
                /// </summary>
                [DataContract]
                public class UploadItemDetail
                {
                    /// <summary>
                    /// Text rather than a number; a numbering such as 1, 2, 3 has to be turned into
                    /// "1", "2", "3".
                    /// </summary>
                    [DataMember]
                    public string SlNo;
                    [DataMember]
                    public string PrdDesc;
                    /// <summary>
                    /// A string, while the input uses a bool, so the flag goes out as text.
                    /// </summary>
                    [DataMember]
                    public string IsServc;
                    [DataMember]
                    public string HsnCd;
                    [DataMember]
                    public string Barcde;
                    /// <summary>
                    /// Doubles here match the input quantities, so fractional quantities go out
                    /// unchanged.
                    /// </summary>
                    [DataMember]
                    public double Qty;
                    [DataMember]
                    public double FreeQty;
                    [DataMember]
                    public string Unit;
                    [DataMember]
                    public double UnitPrice;
                    /// <summary>
                    /// Every amount on the line is a double DataMember, so each is written, 0 when
                    /// unset.
                    /// </summary>
                    [DataMember]
                    public double TotAmt;
                    [DataMember]
                    public double Discount;
                    [DataMember]
                    public double PreTaxVal;
                    [DataMember]
                    public double AssAmt;
                    [DataMember]
                    public double GstRt;
                    [DataMember]
                    public double IgstAmt;
                    [DataMember]
                    public double CgstAmt;
                    [DataMember]
                    public double SgstAmt;
                    [DataMember]
                    public double CesRt;
                    [DataMember]
                    public double CesAmt;
                    /// <summary>
                    /// Non-ad-valorem cess members have no counterpart in EInvoiceDataDetailInput,
                    /// so they stay 0 unless set directly.
                    /// </summary>
                    [DataMember]
                    public double CesNonAdvlAmt;
                    [DataMember]
                    public double StateCesRt;
                    [DataMember]
                    public double StateCesAmt;
                    /// <summary>
                    /// With no input counterpart, the state cess members stay 0 unless set
                    /// directly.
                    /// </summary>
                    [DataMember]
                    public double StateCesNonAdvlAmt;
                    [DataMember]
                    public double OthChrg;
                    [DataMember]
                    public double TotItemVal;
                    [DataMember]
                    public string OrdLineRef;
                    /// <summary>
                    /// Omitted when null. The constructor allocates it, so a line with no batch
                    /// data that is not cleared goes out with null Nm, ExpDt and WrDt.
                    /// </summary>
                    [DataMember(EmitDefaultValue = false)]
                    public UploadBatchDetail BchDtls;
                    /// <summary>
                    /// Never allocated, so it stays null and is omitted unless a caller assigns a
                    /// list.
                    /// </summary>
                    [DataMember(EmitDefaultValue = false)]
                    public List<UploadAttribDetail> AttribDtls;

                    public UploadItemDetail()
                    {
                        // Allocating here lets batch fields be set without a null check; clearing
                        // it afterwards is the way to drop the batch.
                        BchDtls = new UploadBatchDetail();
                    }
                }

                [DataContract]
                public class UploadBatchDetail
                {
                    /// <summary>
                    /// Plain DataMembers, so null values are written whenever the batch section is
                    /// present.
                    /// </summary>
                    [DataMember]
                    public string Nm;
                    /// <summary>
                    /// Text with no pattern set in this class.
                    /// </summary>
                    [DataMember]
                    public string ExpDt;
                    [DataMember]
                    public string WrDt;
                }

                /// <summary>
                /// Attribute details are never filled by this code, so no members are defined.
                /// </summary>
                [DataContract]
                public class UploadAttribDetail
                {
                }

                [DataContract]
                public class UploadValDetail
                {
                    /// <summary>
                    /// All totals are double DataMembers with no EmitDefaultValue setting, so each
                    /// is always written, as 0 when unset.
                    /// </summary>
                    [DataMember]
                    public double AssVal;
                    [DataMember]
                    public double CgstVal;
                    [DataMember]
                    public double SgstVal;
                    [DataMember]
                    public double IgstVal;
                    [DataMember]
                    public double CesVal;
                    /// <summary>
                    /// Has no counterpart among the EInvoiceDataInput amounts, so it stays 0 unless
                    /// set directly.
                    /// </summary>
                    [DataMember]
                    public double StCesVal;
                    [DataMember]
                    public double Discount;
                    [DataMember]
                    public double OthChrg;
                    /// <summary>
                    /// A negative value is representable, since it is a plain double.
                    /// </summary>
                    [DataMember]
                    public double RndOffAmt;
                    [DataMember]
                    public double TotInvVal;
                    /// <summary>
                    /// A double like the other totals, written as 0 when no foreign-currency total
                    /// is set.
                    /// </summary>
                    [DataMember]
                    public double TotInvValFc;
                }
                #endregion

                #region EInvoice Codes
                /// <summary>
                /// Sent by name as DocDtls.Typ. None is refused.
                /// </summary>
                public enum InvoiceType
                {
                    /// <summary>
                    /// The first member, value 0, so it is what an unassigned InvoiceType field
                    /// holds.
                    /// </summary>
                    None,
                    /// <summary>
                    /// Enum names convert to text as written; INV gives "INV".
                    /// </summary>
                    INV,
                    CRN,
                    DBN
                }

                /// <summary>
                /// Sent by name as TranDtls.SupTyp.
                /// </summary>
                public enum SupplyType
                {
                    /// <summary>
                    /// The first member, value 0, so it is what an unassigned SupplyType field
                    /// holds.
                    /// </summary>
                    None,
                    /// <summary>
                    /// Converts to the text "B2B" by name, and the rest follow the same pattern.
                    /// </summary>
                    B2B,
                    SEZWP,
                    SEZWOP,
                    EXPWP,
                    EXPWOP,
                    DEXP
                }
                #endregion
            }
        }
    }
}
