/*
 * Builds e-invoice upload objects from voucher input and sets aside every bill that fails a check.
 * GetEInvoice walks each input bill and first turns away bills that are unapproved, that already
 * hold a live IRN, or that mix positive and negative quantities. It then maps the seller, buyer,
 * dispatch, shipping, export, transport, line and total sections into an UploadMain, and each
 * failed check adds to a reasons string kept per bill. A bill with any reason goes to
 * AddEWayResponse with dtResult and is left out of the returned list, so that list holds only
 * bills that passed every check. project_mode changes how line amounts, unit prices, line totals
 * and invoice totals are worked out, and any exception ends the whole batch with a null result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Newtonsoft.Json;
using RestSharp;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Integration
{
    public static partial class GSPIntegrationService
    {
        public partial class TaxPro
        {
            public partial class EInvoice
            {
                /// <summary>
                /// Returns one UploadMain for each input bill that passes all checks. Bills that
                /// fail go to AddEWayResponse together with dtResult, carrying their number, IRN
                /// and the reasons text. error_message stays empty unless an exception is caught. A
                /// null result can mean two things: the input was null or empty, or the batch
                /// failed. Callers tell them apart by checking error_message.
                /// </summary>
                public static List<GSPIntegrationService.TaxPro.EInvoice.UploadMain> GetEInvoice(List<GSPIntegrationService.TaxPro.EInvoice.EInvoiceDataInput> input, DataTable dtResult, ProjectMode project_mode, out string error_message)
                {
                    // Set before anything else so the out parameter is empty on every path that
                    // does not reach the catch block.
                    error_message = string.Empty;
                    // Holds the failure messages for the bill being processed, separated by
                    // newlines. An empty value at the end of a bill is what lets it into the
                    // result.
                    string reasons = "";
                    try
                    {
                        // A null or empty input gives null rather than an empty list, and
                        // error_message stays empty. A batch where every bill is rejected gives an
                        // empty list instead.
                        if (input == null || input.Count <= 0)
                        {
                            return null;
                        }

                        // Collects only the bills that reach the end of the loop with no reasons
                        // recorded.
                        List<GSPIntegrationService.TaxPro.EInvoice.UploadMain> ret_val = new List<GSPIntegrationService.TaxPro.EInvoice.UploadMain>();

                        foreach (GSPIntegrationService.TaxPro.EInvoice.EInvoiceDataInput dataInput in input)
                        {
                            // Cleared for each bill so that reasons never carry over from the
                            // previous voucher.
                            reasons = "";
                            // billNo is the key passed to AddEWayResponse on every rejection. A
                            // null vno makes StartsWith throw further down, which ends the whole
                            // batch through the catch block.
                            string billNo = dataInput.vno;
                            GSPIntegrationService.TaxPro.EInvoice.UploadMain retVal = new GSPIntegrationService.TaxPro.EInvoice.UploadMain();
                            // The schema version is fixed at "1.0" for every bill, whatever the
                            // input says.
                            retVal.Version = "1.0";
                            // bill_id and Irn are copied through unchanged so the caller can match
                            // each returned object to its voucher.
                            retVal.bill_id = dataInput.vid;
                            retVal.Irn = dataInput.irn;

                            // The first three checks each reject the bill at once with a single
                            // reason, in a fixed order: approval, then an existing IRN, then mixed
                            // quantity signs. The checks after them add reasons and keep going, so
                            // one pass reports every remaining problem found on a bill.
                            if (dataInput.approved == false)
                            {
                                reasons += "Voucher Not approved" + Environment.NewLine;
                                AddEWayResponse(dtResult, billNo, dataInput.irn, reasons);
                                continue;
                            }

                            // An IRN counts as still live only when cancel_dt equals
                            // IntegrationConvert.DBMinimumDate. A bill whose IRN has any other
                            // cancel_dt is not stopped here and is built again.
                            if (!string.IsNullOrWhiteSpace(dataInput.irn) && dataInput.cancel_dt == IntegrationConvert.DBMinimumDate)
                            {
                                reasons += "EInvoice No. Already Generated" + Environment.NewLine;
                                AddEWayResponse(dtResult, billNo, dataInput.irn, reasons);
                                continue;
                            }

                            // Lines with zero quantity set neither flag. Only a bill holding at
                            // least one positive and at least one negative line is rejected, so a
                            // bill whose lines are all negative passes and is made positive later.
                            bool negativeqtyfound = false;
                            bool positiveqtyfound = false;
                            foreach (GSPIntegrationService.TaxPro.EInvoice.EInvoiceDataDetailInput detail in dataInput.detail)
                            {
                                if (detail.qty < 0)
                                {
                                    negativeqtyfound = true;
                                }
                                if (detail.qty > 0)
                                {
                                    positiveqtyfound = true;
                                }
                            }
                            if (negativeqtyfound && positiveqtyfound)
                            {
                                reasons += "Positive and Negative Qty in Same Bill" + Environment.NewLine;
                                AddEWayResponse(dtResult, billNo, dataInput.irn, reasons);
                                continue;
                            }

                            retVal.TranDtls.TaxSch = "GST";
                            // SupTyp and, on the next lines, DocDtls.Typ take the enum member's
                            // name as text, so renaming a SupplyType or InvoiceType member changes
                            // what is sent.
                            retVal.TranDtls.SupTyp = dataInput.supply_type.ToString();
                            // Reverse charge becomes "Y" or "N". The same flag later decides
                            // whether tax is worked out on lines that have none.
                            if (dataInput.rcm_applicable == true)
                            {
                                retVal.TranDtls.RegRev = "Y";
                            }
                            else
                            {
                                retVal.TranDtls.RegRev = "N";
                            }
                            // For an e-commerce supply the party's own GSTIN is used as the
                            // e-commerce GSTIN. Its 15-character check runs only when it is not
                            // blank.
                            if (dataInput.e_commerce_supply == true)
                            {
                                retVal.TranDtls.EcmGstin = dataInput.party_gst_no;
                                if (!string.IsNullOrWhiteSpace(retVal.TranDtls.EcmGstin) && retVal.TranDtls.EcmGstin.Length != 15)
                                {
                                    reasons += "ECommPartyGST No. Length should be 15 only" + Environment.NewLine;
                                }
                            }
                            else
                            {
                                retVal.TranDtls.EcmGstin = "";
                            }
                            // A blank e-commerce GSTIN is carried as null. The optional fields
                            // below follow the same blank-to-null rule.
                            if (string.IsNullOrWhiteSpace(retVal.TranDtls.EcmGstin))
                            {
                                retVal.TranDtls.EcmGstin = null;
                            }
                            // IgstOnIntra is always "N"; no input field changes it.
                            retVal.TranDtls.IgstOnIntra = "N";
                            retVal.DocDtls.Typ = dataInput.invoice_type.ToString();
                            // InvoiceType.None sends an empty type and records the reason, but
                            // building carries on so that later problems are reported too.
                            if (dataInput.invoice_type == GSPIntegrationService.TaxPro.EInvoice.InvoiceType.None)
                            {
                                retVal.DocDtls.Typ = "";
                                reasons += "Invalid VType " + dataInput.invoice_type.ToString() + Environment.NewLine;
                            }

                            retVal.DocDtls.No = billNo;
                            // A bill number that starts with "/" or "-", or that runs past 16
                            // characters, is recorded as a reason and not corrected.
                            if (billNo.StartsWith("/") || billNo.StartsWith("-"))
                            {
                                reasons += "Bill No start with Invalid character(/, -) " + Environment.NewLine;
                            }
                            if (billNo.Length > 16)
                            {
                                reasons += "Bill No Length should not exceed 16 digits " + Environment.NewLine;
                            }
                            // Any date in year 2000 or earlier, including the default DateTime in
                            // year 1, is treated as unset and sent as null. The batch,
                            // shipping-bill and transport dates below follow the same rule.
                            if (dataInput.vdate.Year <= 2000)
                            {
                                retVal.DocDtls.Dt = null;
                            }
                            else
                            {
                                // Formatted with the invariant culture as two-digit day, two-digit
                                // month and four-digit year separated by slashes, whatever the
                                // machine's locale.
                                retVal.DocDtls.Dt = dataInput.vdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                            }
                            retVal.SellerDtls.LglNm = dataInput.location_name;
                            retVal.SellerDtls.TrdNm = dataInput.location_name;
                            retVal.SellerDtls.Gstin = dataInput.location_gst_no;
                            // Seller addresses have carriage returns and line feeds replaced by
                            // spaces before going through IntegrationConvert.LeftString with a
                            // limit of 100. A null address becomes "" so the length checks below
                            // can run.
                            if (dataInput.location_address_1 != null)
                            {
                                retVal.SellerDtls.Addr1 = IntegrationConvert.LeftString(dataInput.location_address_1.Replace("\r", " ").Replace("\n", " "), 100);
                            }
                            else
                            {
                                retVal.SellerDtls.Addr1 = "";
                            }
                            if (dataInput.location_address_2 != null)
                            {
                                retVal.SellerDtls.Addr2 = IntegrationConvert.LeftString(dataInput.location_address_2.Replace("\r", " ").Replace("\n", " "), 100);
                            }
                            else
                            {
                                retVal.SellerDtls.Addr2 = "";
                            }
                            retVal.SellerDtls.Loc = dataInput.location_state_name;
                            retVal.SellerDtls.Pin = dataInput.location_pin;
                            // "D2" pads the state code to at least two digits, so code 7 becomes
                            // "07".
                            retVal.SellerDtls.Stcd = dataInput.location_state_code.ToString("D2");
                            retVal.SellerDtls.Ph = dataInput.location_phone;
                            retVal.SellerDtls.Em = dataInput.location_email;

                            // location_gst_no, location_name and location_state_name are read
                            // through Length without a null test. A null in any of them throws and
                            // fails the whole batch.
                            if (retVal.SellerDtls.Gstin.Length != 15)
                            {
                                reasons += "Location GSTIN length should be 15 only " + Environment.NewLine;
                            }
                            if (retVal.SellerDtls.LglNm.Length < 3 || retVal.SellerDtls.LglNm.Length > 100)
                            {
                                reasons += "Location Print name length should between 3 to 100 only " + Environment.NewLine;
                            }
                            // Address 1 is required at 3 to 100 characters. Address 2 is optional
                            // and is only turned into null when blank.
                            if (retVal.SellerDtls.Addr1.Length < 3 || retVal.SellerDtls.Addr1.Length > 100)
                            {
                                reasons += "Location Address 1 length should between 3 to 100 only " + Environment.NewLine;
                            }
                            if (string.IsNullOrWhiteSpace(retVal.SellerDtls.Addr2))
                            {
                                retVal.SellerDtls.Addr2 = null;
                            }
                            if (retVal.SellerDtls.Loc.Length < 3 || retVal.SellerDtls.Loc.Length > 50)
                            {
                                reasons += "Location State Name length should between 3 to 50 only " + Environment.NewLine;
                            }
                            // A PIN must have exactly six digits, which is what the range 100000
                            // to 999999 checks.
                            if (retVal.SellerDtls.Pin < 100000 || retVal.SellerDtls.Pin > 999999)
                            {
                                reasons += "Location Pin is not correct " + Environment.NewLine;
                            }
                            // The seller state code is checked after formatting, so a zero code
                            // ("00") reads back as 0 and is rejected.
                            if (IntegrationConvert.ToInt32(retVal.SellerDtls.Stcd) == 0)
                            {
                                reasons += "Location State Code cannot be zero " + Environment.NewLine;
                            }
                            // Phone and email are optional. When present but out of range they
                            // keep their value and add a reason, and only blank values are turned
                            // into null.
                            if (!string.IsNullOrWhiteSpace(retVal.SellerDtls.Ph) && (retVal.SellerDtls.Ph.Length < 6 || retVal.SellerDtls.Ph.Length > 12))
                            {
                                reasons += "Location Phone length should between 6 to 12 only " + Environment.NewLine;
                            }
                            else if (string.IsNullOrWhiteSpace(retVal.SellerDtls.Ph))
                            {
                                retVal.SellerDtls.Ph = null;
                            }
                            if (!string.IsNullOrWhiteSpace(retVal.SellerDtls.Em) && (retVal.SellerDtls.Em.Length < 6 || retVal.SellerDtls.Em.Length > 100))
                            {
                                reasons += "Location Email length should between 6 to 100 only " + Environment.NewLine;
                            }
                            else if (string.IsNullOrWhiteSpace(retVal.SellerDtls.Em))
                            {
                                retVal.SellerDtls.Em = null;
                            }

                            // Buyer GSTIN length is checked only for non-export bills. For most
                            // export bills the value is replaced a few lines below anyway.
                            retVal.BuyerDtls.Gstin = dataInput.party_gst_no;
                            if (dataInput.export_case == false && retVal.BuyerDtls.Gstin.Length != 15)
                            {
                                reasons += "Buyer GSTIN length should be 15 only " + Environment.NewLine;
                            }
                            retVal.BuyerDtls.LglNm = dataInput.party_name;
                            retVal.BuyerDtls.TrdNm = dataInput.party_name;
                            if (retVal.BuyerDtls.LglNm.Length < 3 || retVal.BuyerDtls.LglNm.Length > 100)
                            {
                                reasons += "Party name length should between 3 to 100 only " + Environment.NewLine;
                            }
                            // party_address_1 has no null guard, unlike address 2, so a null value
                            // throws and fails the batch.
                            retVal.BuyerDtls.Addr1 = IntegrationConvert.LeftString(dataInput.party_address_1.Replace("\r", " ").Replace("\n", " "), 100);
                            if (retVal.BuyerDtls.Addr1.Length < 3 || retVal.BuyerDtls.Addr1.Length > 100)
                            {
                                reasons += "Party Address length should between 3 to 100 only " + Environment.NewLine;
                            }
                            if (dataInput.party_address_2 == null)
                            {
                                retVal.BuyerDtls.Addr2 = "";
                            }
                            else
                            {
                                retVal.BuyerDtls.Addr2 = IntegrationConvert.LeftString(dataInput.party_address_2.Replace("\r", " ").Replace("\n", " "), 100);
                            }
                            if (string.IsNullOrWhiteSpace(retVal.BuyerDtls.Addr2))
                            {
                                retVal.BuyerDtls.Addr2 = null;
                            }
                            retVal.BuyerDtls.Ph = dataInput.party_phone;
                            if (!string.IsNullOrWhiteSpace(retVal.BuyerDtls.Ph) && (retVal.BuyerDtls.Ph.Length < 6 || retVal.BuyerDtls.Ph.Length > 12))
                            {
                                reasons += "Party Phone length should between 6 to 12 only " + Environment.NewLine;
                            }
                            else if (string.IsNullOrWhiteSpace(retVal.BuyerDtls.Ph))
                            {
                                retVal.BuyerDtls.Ph = null;
                            }
                            retVal.BuyerDtls.Em = dataInput.party_email;
                            if (!string.IsNullOrWhiteSpace(retVal.BuyerDtls.Em) && (retVal.BuyerDtls.Em.Length < 6 || retVal.BuyerDtls.Em.Length > 100))
                            {
                                reasons += "Party Email length should between 6 to 100 only " + Environment.NewLine;
                            }
                            else if (string.IsNullOrWhiteSpace(retVal.BuyerDtls.Em))
                            {
                                retVal.BuyerDtls.Em = null;
                            }
                            retVal.BuyerDtls.Loc = dataInput.party_state_name;
                            // The buyer state name allows up to 100 characters, whereas the
                            // seller's state name above allows only 50.
                            if (retVal.BuyerDtls.Loc.Length < 3 || retVal.BuyerDtls.Loc.Length > 100)
                            {
                                reasons += "Party State Name length should between 3 to 100 only " + Environment.NewLine;
                            }
                            // An export bill whose supply type is neither None nor SEZWP gets
                            // fixed buyer values: PIN 999999, GSTIN "URP", and "96" as both place
                            // of supply and state code. These overwrite the party GSTIN set
                            // earlier. Export bills of type SEZWP or None take the domestic branch
                            // instead.
                            if ((dataInput.export_case == true) && (dataInput.supply_type != GSPIntegrationService.TaxPro.EInvoice.SupplyType.None) && (dataInput.supply_type != GSPIntegrationService.TaxPro.EInvoice.SupplyType.SEZWP))
                            {
                                retVal.BuyerDtls.Pin = 999999;
                                retVal.BuyerDtls.Gstin = "URP";
                                retVal.BuyerDtls.Pos = "96";
                                retVal.BuyerDtls.Stcd = "96";
                            }
                            else
                            {
                                // The place of supply comes from place_of_supply_state_code when
                                // it is non-zero and otherwise falls back to the party's state
                                // code. The reverse-charge tax split further down reads this
                                // value.
                                if (dataInput.place_of_supply_state_code != 0)
                                {
                                    retVal.BuyerDtls.Pos = dataInput.place_of_supply_state_code.ToString("D2");
                                }
                                else
                                {
                                    retVal.BuyerDtls.Pos = dataInput.party_state_code.ToString("D2");
                                }
                                // With "D2" formatting only codes outside 0 to 99 fail here. For
                                // example, 105 gives "105" and -5 gives "-05", both three
                                // characters long.
                                if (retVal.BuyerDtls.Pos.Length < 1 || retVal.BuyerDtls.Pos.Length > 2)
                                {
                                    reasons += "Destination Code length should between 1 to 2 only " + Environment.NewLine;
                                }
                                retVal.BuyerDtls.Pin = dataInput.party_pin;
                                if (retVal.BuyerDtls.Pin < 100000 || retVal.BuyerDtls.Pin > 999999)
                                {
                                    reasons += "Party Pin is not correct " + Environment.NewLine;
                                }
                                // The buyer state code always uses party_state_code, even when the
                                // place of supply above came from a different code.
                                retVal.BuyerDtls.Stcd = dataInput.party_state_code.ToString("D2");
                                if (dataInput.party_state_code == 0)
                                {
                                    reasons += "Party State Code cannot be zero " + Environment.NewLine;
                                }
                            }


                            // Dispatch details are sent only when a dispatch-from name is given.
                            // Address 2 is always null, and none of these fields go through the
                            // length or range checks applied to seller and buyer.
                            if (string.IsNullOrWhiteSpace(dataInput.dispatch_from_name))
                            {
                                retVal.DispDtls = null;
                            }
                            else
                            {
                                retVal.DispDtls.Nm = dataInput.dispatch_from_name;
                                retVal.DispDtls.Addr1 = IntegrationConvert.LeftString(dataInput.dispatch_from_address_1.Replace("\r", " ").Replace("\n", " "), 100);
                                retVal.DispDtls.Addr2 = null;
                                retVal.DispDtls.Loc = dataInput.dispatch_from_city_name;
                                retVal.DispDtls.Stcd = dataInput.dispatch_from_state_code.ToString("D2");
                                retVal.DispDtls.Pin = dataInput.dispatch_from_pin;
                            }

                            bool valid_shipping_gst = true;
                            // Shipping details are sent only when a shipping state name is
                            // present, so a shipping name or address without a state name is
                            // dropped.
                            if (string.IsNullOrWhiteSpace(dataInput.party_shipping_state_name))
                            {
                                retVal.ShipDtls = null;
                            }
                            else
                            {
                                // For e-commerce supplies a non-blank e_comm_party_gst takes
                                // priority over the shipping party's GSTIN.
                                if (dataInput.e_commerce_supply == true && !string.IsNullOrWhiteSpace(dataInput.e_comm_party_gst))
                                {
                                    retVal.ShipDtls.Gstin = dataInput.e_comm_party_gst;
                                }
                                else
                                {
                                    retVal.ShipDtls.Gstin = dataInput.party_shipping_gst_no;
                                }

                                retVal.ShipDtls.LglNm = dataInput.party_shipping_name;
                                retVal.ShipDtls.TrdNm = dataInput.party_shipping_name;
                                retVal.ShipDtls.Addr1 = IntegrationConvert.LeftString(dataInput.party_shipping_address_1.Replace("\r", " ").Replace("\n", " "), 100);
                                // The input object itself is updated here: its
                                // party_shipping_address_2 is replaced by the
                                // IntegrationConvert.ToString result before being cut to 100
                                // characters.
                                dataInput.party_shipping_address_2 = IntegrationConvert.ToString(dataInput.party_shipping_address_2);
                                retVal.ShipDtls.Addr2 = IntegrationConvert.LeftString(dataInput.party_shipping_address_2.Replace("\r", " ").Replace("\n", " "), 100);
                                retVal.ShipDtls.Loc = dataInput.party_shipping_state_name;
                                retVal.ShipDtls.Pin = dataInput.party_shipping_pin;
                                retVal.ShipDtls.Stcd = dataInput.party_shipping_state_code.ToString("D2");

                                if (string.IsNullOrWhiteSpace(retVal.ShipDtls.Addr2))
                                {
                                    retVal.ShipDtls.Addr2 = null;
                                }
                                // "URP" passes the GSTIN check in place of a 15-character GSTIN.
                                // The shipping GSTIN has no null guard, so a null value throws
                                // here.
                                if (valid_shipping_gst == true && retVal.ShipDtls.Gstin.Length != 15 && retVal.ShipDtls.Gstin != "URP")
                                {
                                    reasons += "Shipping GSTIN length should be 15 only " + Environment.NewLine;
                                }
                                if (retVal.ShipDtls.Loc.Length < 3 || retVal.ShipDtls.Loc.Length > 100)
                                {
                                    reasons += "Shipping Party State Name length should between 3 to 100 only " + Environment.NewLine;
                                }
                                if (retVal.ShipDtls.Pin < 100000 || retVal.ShipDtls.Pin > 999999)
                                {
                                    reasons += "Shipping Party Pin is not correct " + Environment.NewLine;
                                }
                                if (IntegrationConvert.ToInt32(retVal.ShipDtls.Stcd) == 0)
                                {
                                    reasons += "Shipping Party State Code cannot be zero " + Environment.NewLine;
                                }
                            }

                            // Payment and reference details are always sent as null.
                            retVal.PayDtls = null;
                            retVal.RefDtls = null;

                            // Export details are filled only for export bills and are null
                            // otherwise. Every export bill gets refund claim "N" and an export
                            // duty of 0.
                            if (dataInput.export_case == true)
                            {
                                // A blank shipping-bill number clears both the number and its
                                // date. The date is only considered when a number is present.
                                if (string.IsNullOrWhiteSpace(IntegrationConvert.ToString(dataInput.export_transporter_doc_no)))
                                {
                                    retVal.ExpDtls.ShipBNo = null;
                                    retVal.ExpDtls.ShipBDt = null;
                                }
                                else
                                {
                                    retVal.ExpDtls.ShipBNo = dataInput.export_transporter_doc_no;
                                    if (retVal.ExpDtls.ShipBNo.Length < 1 || retVal.ExpDtls.ShipBNo.Length > 20)
                                    {
                                        reasons += "Shipping Tracking No length should be between 1 to 20 only" + Environment.NewLine;
                                        AddEWayResponse(dtResult, billNo, dataInput.irn, reasons);
                                        retVal.ExpDtls.ShipBNo = null;
                                        retVal.ExpDtls.ShipBDt = null;
                                    }
                                    if (dataInput.export_transporter_doc_date.Year <= 2000)
                                    {
                                        retVal.ExpDtls.ShipBDt = null;
                                    }
                                    else
                                    {
                                        retVal.ExpDtls.ShipBDt = dataInput.export_transporter_doc_date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                    }
                                }
                                // Port of discharge is optional. A blank port becomes null, and a
                                // present one must be 2 to 10 characters long.
                                retVal.ExpDtls.Port = dataInput.port_of_discharge;
                                if (!string.IsNullOrWhiteSpace(retVal.ExpDtls.Port))
                                {
                                    if (retVal.ExpDtls.Port.Length < 2 || retVal.ExpDtls.Port.Length > 10)
                                    {
                                        reasons += "Port Of Discharge length should be between 2 to 10 only" + Environment.NewLine;
                                    }
                                }
                                else
                                {
                                    retVal.ExpDtls.Port = null;
                                }
                                retVal.ExpDtls.RefClm = "N";
                                // The currency code is checked for 3 to 16 characters only when
                                // present. A blank value is passed on as it stands and is not
                                // turned into null.
                                retVal.ExpDtls.ForCur = dataInput.currency_code;
                                if (!string.IsNullOrWhiteSpace(retVal.ExpDtls.ForCur))
                                {
                                    if (retVal.ExpDtls.ForCur.Length < 3 || retVal.ExpDtls.ForCur.Length > 16)
                                    {
                                        reasons += "Currency Code length should be between 3 to 16 only" + Environment.NewLine;
                                    }
                                }
                                retVal.ExpDtls.CntCode = dataInput.party_country;
                                if (!string.IsNullOrWhiteSpace(retVal.ExpDtls.CntCode) && retVal.ExpDtls.CntCode.Length != 2)
                                {
                                    reasons += "Country Code length should be 2 only" + Environment.NewLine;
                                }
                                retVal.ExpDtls.ExpDuty = 0;
                            }
                            else
                            {
                                retVal.ExpDtls = null;
                            }

                            // A transporter id is sent only with a transporter GSTIN. The
                            // transporter name is kept either way, or null when blank.
                            if (!string.IsNullOrWhiteSpace(dataInput.transporter_gstn))
                            {
                                retVal.EwbDtls.TransId = dataInput.transporter_gstn;
                                retVal.EwbDtls.TransName = dataInput.transporter_name;
                            }
                            else
                            {
                                retVal.EwbDtls.TransId = null;
                                retVal.EwbDtls.TransName = null;
                                if (!string.IsNullOrWhiteSpace(dataInput.transporter_name))
                                {
                                    retVal.EwbDtls.TransName = dataInput.transporter_name;
                                }
                            }

                            // Road sets mode "1" and vehicle type "R". The non-road branch sets
                            // Rail to "2", Air to "3" and Ship to "4". Any other trans_mode leaves
                            // TransMode unassigned here.
                            if (dataInput.trans_mode == EWay.TransMode.Road)
                            {
                                retVal.EwbDtls.TransMode = "1";
                                retVal.EwbDtls.VehNo = dataInput.vehicle_no;
                                retVal.EwbDtls.VehType = "R";
                                retVal.EwbDtls.TransDocNo = dataInput.transporter_doc_no;
                                if (dataInput.transporter_doc_date.Year <= 2000)
                                {
                                    retVal.EwbDtls.TransDocDt = null;
                                }
                                else
                                {
                                    retVal.EwbDtls.TransDocDt = dataInput.transporter_doc_date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                }

                                // A road bill with no vehicle number drops all of its transport
                                // document, vehicle and mode fields, but keeps any transporter id,
                                // name and distance.
                                if (string.IsNullOrWhiteSpace(retVal.EwbDtls.VehNo))
                                {
                                    retVal.EwbDtls.VehNo = null;
                                    retVal.EwbDtls.VehType = null;
                                    retVal.EwbDtls.TransDocNo = null;
                                    retVal.EwbDtls.TransDocDt = null;
                                    retVal.EwbDtls.TransMode = null;
                                }
                            }
                            else
                            {
                                // Non-road bills never carry a vehicle number or type. The
                                // transport document number and date still come from the input.
                                retVal.EwbDtls.VehNo = null;
                                retVal.EwbDtls.VehType = null;
                                retVal.EwbDtls.TransDocNo = dataInput.transporter_doc_no;
                                if (dataInput.transporter_doc_date.Year <= 2000)
                                {
                                    retVal.EwbDtls.TransDocDt = null;
                                }
                                else
                                {
                                    retVal.EwbDtls.TransDocDt = dataInput.transporter_doc_date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                }

                                if (dataInput.trans_mode == EWay.TransMode.Air)
                                {
                                    retVal.EwbDtls.TransMode = "3";
                                }
                                else if (dataInput.trans_mode == EWay.TransMode.Rail)
                                {
                                    retVal.EwbDtls.TransMode = "2";
                                }
                                else if (dataInput.trans_mode == EWay.TransMode.Ship)
                                {
                                    retVal.EwbDtls.TransMode = "4";
                                }
                            }

                            // Distance is copied from the input without checking its range.
                            retVal.EwbDtls.Distance = dataInput.distance;

                            // A final pass that turns blank transport values into null, whichever
                            // branch set them.
                            if (string.IsNullOrWhiteSpace(retVal.EwbDtls.VehNo))
                            {
                                retVal.EwbDtls.VehNo = null;
                            }

                            if (string.IsNullOrWhiteSpace(retVal.EwbDtls.TransDocNo))
                            {
                                retVal.EwbDtls.TransDocNo = null;
                            }

                            if (string.IsNullOrWhiteSpace(retVal.EwbDtls.TransDocDt))
                            {
                                retVal.EwbDtls.TransDocDt = null;
                            }

                            // row_no counts added lines, so SlNo runs "1", "2", "3" and so on in
                            // detail order.
                            int row_no = 0;
                            foreach (GSPIntegrationService.TaxPro.EInvoice.EInvoiceDataDetailInput detail in dataInput.detail)
                            {
                                // The quantity is made positive on the input detail itself, so the
                                // caller's objects change. After the mixed-sign check, an
                                // all-negative bill is sent with positive quantities, and the cess
                                // checks below also use the absolute quantity.
                                detail.qty = Math.Abs(detail.qty);
                                GSPIntegrationService.TaxPro.EInvoice.UploadItemDetail itemDetail = new GSPIntegrationService.TaxPro.EInvoice.UploadItemDetail();

                                itemDetail.SlNo = (row_no + 1).ToString();
                                // The description goes through RemoveSpecialCharacter before its
                                // length is checked. The detail-level reasons have no trailing
                                // newline, so several of them run together in one line.
                                itemDetail.PrdDesc = RemoveSpecialCharacter(detail.item_description);
                                if (itemDetail.PrdDesc.Length < 3 || itemDetail.PrdDesc.Length > 300)
                                {
                                    reasons += "Detail: Item Description Length should be between 3 to 300 only";
                                }
                                // Service lines are marked "Y", goods lines "N".
                                if (detail.is_service_item)
                                {
                                    itemDetail.IsServc = "Y";
                                }
                                else
                                {
                                    itemDetail.IsServc = "N";
                                }
                                itemDetail.HsnCd = detail.hsn_code;
                                // The HSN code must be 4 to 8 characters. Null HSN, barcode or
                                // unit values throw on Length or ToUpper and fail the batch.
                                if (itemDetail.HsnCd.Length < 4 || itemDetail.HsnCd.Length > 8)
                                {
                                    reasons += "Detail: HSN Code Length should be between 3 to 8 only";
                                }
                                itemDetail.Barcde = detail.barcode;
                                if (itemDetail.Barcde.Length < 3 || itemDetail.Barcde.Length > 30)
                                {
                                    reasons += "Detail: Item Code Length should be between 3 to 30 only";
                                }
                                // Quantity and free quantity are rounded to 3 places, the same
                                // precision as the unit price.
                                itemDetail.Qty = Math.Round(detail.qty, 3);
                                itemDetail.FreeQty = Math.Round(detail.free_qty, 3);
                                // The unit name is upper-cased before its length is checked, so
                                // "nos" is sent as "NOS".
                                itemDetail.Unit = detail.unit_name.ToUpper();
                                if (itemDetail.Unit.Length < 3 || itemDetail.Unit.Length > 8)
                                {
                                    reasons += "Detail: Unit Length should be between 3 to 8 only";
                                }
                                {
                                    // TotAmt is the gross line amount. In ElriviaPlus it is
                                    // taxable plus before-tax charges plus before-tax discount;
                                    // for example, taxable 900, charges 50 and discount 100 give
                                    // 1050. Other modes use taxable alone for inclusive bills, and
                                    // amount plus before-tax charges otherwise.
                                    if (project_mode == ProjectMode.ElriviaPlus)
                                    {
                                        // The ElriviaPlus sum is not rounded until after the
                                        // branch. The other modes round the base amount first and
                                        // add the before-tax charge afterwards.
                                        itemDetail.TotAmt = detail.taxable;
                                        itemDetail.TotAmt += detail.othchrg_before_tax;
                                        itemDetail.TotAmt += detail.discount_before_tax;
                                    }
                                    else
                                    {
                                        if (dataInput.inclusive_case == true)
                                        {
                                            itemDetail.TotAmt = Math.Round(detail.taxable, 2);
                                        }
                                        else
                                        {
                                            itemDetail.TotAmt = Math.Round(detail.amount, 2);
                                            itemDetail.TotAmt += detail.othchrg_before_tax;
                                        }
                                    }
                                    // Rounding again to 2 places makes both branches leave TotAmt
                                    // at the same precision.
                                    itemDetail.TotAmt = Math.Round(itemDetail.TotAmt, 2);
                                    // For ElriviaPlus, or for any line with a before-tax charge,
                                    // the unit price is worked out again as TotAmt divided by
                                    // quantity, so the charge is included. For example, TotAmt
                                    // 1050 over quantity 4 gives 262.5. A zero quantity falls back
                                    // to the input rate to avoid dividing by zero.
                                    if (project_mode == ProjectMode.ElriviaPlus || detail.othchrg_before_tax != 0)
                                    {
                                        if (itemDetail.Qty != 0)
                                        {
                                            itemDetail.UnitPrice = Math.Round(itemDetail.TotAmt / itemDetail.Qty, 3);
                                        }
                                        else
                                        {
                                            itemDetail.UnitPrice = Math.Round(detail.rate, 3);
                                        }
                                    }
                                    else
                                    {
                                        itemDetail.UnitPrice = Math.Round(detail.rate, 3);
                                    }
                                    // The unit price is made positive whichever way it was found,
                                    // matching the positive quantity.
                                    itemDetail.UnitPrice = Math.Abs(itemDetail.UnitPrice);
                                    // Tax-inclusive bills send no line discount, because their
                                    // TotAmt is already the taxable value.
                                    if (dataInput.inclusive_case == true)
                                    {
                                        itemDetail.Discount = 0;
                                    }
                                    else
                                    {
                                        itemDetail.Discount = Math.Round(detail.discount_before_tax, 2);
                                    }
                                    // Only the after-tax charge goes into the line's OthChrg. The
                                    // before-tax charge is folded into TotAmt above.
                                    itemDetail.OthChrg = Math.Round(detail.othchrg_after_tax, 2);
                                    itemDetail.PreTaxVal = 0;
                                    // The assessable amount is the detail's taxable value as
                                    // given, rounded to 2 places. It is not derived from TotAmt
                                    // minus Discount.
                                    itemDetail.AssAmt = Math.Round(detail.taxable, 2);
                                    itemDetail.GstRt = Math.Round(detail.tax_rate, 2);
                                    itemDetail.CgstAmt = Math.Round(detail.cgst_tax_amount, 2);
                                    itemDetail.SgstAmt = Math.Round(detail.sgst_tax_amount, 2);
                                    itemDetail.IgstAmt = Math.Round(detail.igst_tax_amount, 2);

                                    // Under reverse charge, a line with a rate but no tax amounts
                                    // gets its tax worked out here from the taxable value.
                                    // Example: taxable 1000 at rate 18 gives IGST 180 between
                                    // states, or CGST 90 plus SGST 90 within one state. The
                                    // compare uses the buyer's place of supply as sent, so a zero
                                    // code counts as the party's state.
                                    if (dataInput.rcm_applicable == true && itemDetail.IgstAmt == 0 && itemDetail.SgstAmt == 0 && itemDetail.CgstAmt == 0 && detail.tax_rate != 0)
                                    {
                                        // The place of supply is converted back to a number and
                                        // compared with the seller's state code.
                                        if (IntegrationConvert.ToInt32(retVal.BuyerDtls.Pos) != dataInput.location_state_code)
                                        {
                                            itemDetail.IgstAmt = Math.Round(((detail.taxable * detail.tax_rate) / 100), 2);
                                        }
                                        else
                                        {
                                            // Each half is rounded on its own. For example,
                                            // taxable 333.33 at rate 5 gives 8.33325, so CGST and
                                            // SGST are 8.33 each.
                                            itemDetail.CgstAmt = Math.Round(((detail.taxable * detail.tax_rate) / 200), 2);
                                            itemDetail.SgstAmt = Math.Round(((detail.taxable * detail.tax_rate) / 200), 2);
                                        }
                                    }


                                    // The cess is sent as a fixed amount when any of three tests
                                    // holds, because && binds tighter than ||: a zero rate with a
                                    // non-zero amount; quantity times rate equal to the amount
                                    // after rounding to whole numbers; or a non-zero MRP where
                                    // quantity times MRP times rate over 100 equals the amount.
                                    // For example, quantity 10, rate 5 and amount 50 match the
                                    // second test, giving CesNonAdvlAmt 50. Zero rate with zero
                                    // amount also matches the second test, because 0 equals 0.
                                    if (detail.cess_rate == 0 && detail.cess_amount != 0 || Math.Round(detail.qty * detail.cess_rate, 0) == Math.Round(detail.cess_amount, 0) || (detail.mrp != 0 && Math.Round((detail.qty * detail.mrp * detail.cess_rate) / 100, 0) == Math.Round(detail.cess_amount, 0)))
                                    {
                                        itemDetail.CesNonAdvlAmt = Math.Round(detail.cess_amount, 2);
                                    }
                                    else
                                    {
                                        // Otherwise it is sent as a percentage cess. For example,
                                        // quantity 2, rate 12, amount 120 and MRP 0 fail all three
                                        // tests, giving CesRt 12 and CesAmt 120.
                                        itemDetail.CesRt = Math.Round(detail.cess_rate, 2);
                                        itemDetail.CesAmt = Math.Round(detail.cess_amount, 2);
                                    }
                                    // State cess is always zero on every line, so it adds nothing
                                    // to the invoice cess total below.
                                    itemDetail.StateCesRt = 0;
                                    itemDetail.StateCesAmt = 0;
                                    itemDetail.StateCesNonAdvlAmt = 0;
                                    // The line total depends on mode and export. ElriviaPlus
                                    // export adds tax_amount to taxable. ElriviaPlus domestic adds
                                    // the three GST amounts but no cess or charges. Other modes
                                    // send taxable alone for export, and otherwise taxable +
                                    // tax_amount + cess + after-tax charges. All of these read the
                                    // detail's own fields, so tax filled in by the reverse-charge
                                    // step is not counted.
                                    if (project_mode == ProjectMode.ElriviaPlus)
                                    {
                                        if (dataInput.export_case == true)
                                        {
                                            itemDetail.TotItemVal = Math.Round(detail.taxable + detail.tax_amount, 2);
                                        }
                                        else
                                        {
                                            itemDetail.TotItemVal = Math.Round(detail.taxable + detail.cgst_tax_amount + detail.sgst_tax_amount + detail.igst_tax_amount, 2);
                                        }
                                    }
                                    else
                                    {
                                        if (dataInput.export_case == true)
                                        {
                                            itemDetail.TotItemVal = Math.Round(detail.taxable, 2);
                                        }
                                        else
                                        {
                                            itemDetail.TotItemVal = Math.Round(detail.taxable + detail.tax_amount + detail.cess_amount + detail.othchrg_after_tax, 2);
                                        }

                                    }

                                    // The order number is an optional line reference. A blank
                                    // value becomes null, and only values longer than 50
                                    // characters add a reason.
                                    itemDetail.OrdLineRef = detail.order_no;
                                    if (string.IsNullOrWhiteSpace(itemDetail.OrdLineRef))
                                    {
                                        itemDetail.OrdLineRef = null;
                                    }
                                    else if (itemDetail.OrdLineRef.Length < 1 || itemDetail.OrdLineRef.Length > 50)
                                    {
                                        reasons += "Detail: OrdLineRef Length should be between 1 to 50 only";
                                    }

                                    // Batch details are sent only when a batch number exists. The
                                    // same expiry date is used for both the expiry and warranty
                                    // dates, and a date in year 2000 or earlier clears both.
                                    if (string.IsNullOrWhiteSpace(detail.batch_no))
                                    {
                                        itemDetail.BchDtls = null;
                                    }
                                    else
                                    {
                                        itemDetail.BchDtls.Nm = detail.batch_no;
                                        if (detail.batch_expiry_date.Year <= 2000)
                                        {
                                            itemDetail.BchDtls.ExpDt = null;
                                            itemDetail.BchDtls.WrDt = null;
                                        }
                                        else
                                        {
                                            itemDetail.BchDtls.ExpDt = detail.batch_expiry_date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                            itemDetail.BchDtls.WrDt = detail.batch_expiry_date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    // Attribute details are always null.
                                    itemDetail.AttribDtls = null;
                                    // A line is added even when it produced reasons. The whole
                                    // bill is dropped at the end if any reason exists, so it never
                                    // reaches the result half-built.
                                    retVal.ItemList.Add(itemDetail);
                                    row_no++;
                                }
                            }


                            // The totals start from zero for each bill before the lines are summed
                            // into them.
                            retVal.ValDtls.CgstVal = 0;
                            retVal.ValDtls.SgstVal = 0;
                            retVal.ValDtls.IgstVal = 0;
                            retVal.ValDtls.CesVal = 0;
                            retVal.ValDtls.StCesVal = 0;
                            retVal.ValDtls.TotInvVal = 0;
                            retVal.ValDtls.AssVal = 0;
                            retVal.ValDtls.Discount = 0;
                            retVal.ValDtls.OthChrg = 0;

                            // The totals are summed from the built lines rather than from the
                            // input details, so tax filled in by the reverse-charge step does
                            // count here. For example, two lines with IGST 90 each give IgstVal
                            // 180. The cess total adds the percentage, fixed and state cess parts
                            // of every line.
                            foreach (GSPIntegrationService.TaxPro.EInvoice.UploadItemDetail item in retVal.ItemList)
                            {
                                retVal.ValDtls.AssVal += Math.Round(item.AssAmt, 2);
                                retVal.ValDtls.CgstVal += Math.Round(item.CgstAmt, 2);
                                retVal.ValDtls.SgstVal += Math.Round(item.SgstAmt, 2);
                                retVal.ValDtls.IgstVal += Math.Round(item.IgstAmt, 2);
                                retVal.ValDtls.CesVal += Math.Round(item.CesAmt + item.CesNonAdvlAmt + item.StateCesAmt + item.StateCesNonAdvlAmt, 2);
                            }

                            // Some bills get the summed IGST added onto bill_amount: those with no
                            // tax charged to the party and not tax-inclusive. Their
                            // foreign-currency total is set to the same figure; for example, 10000
                            // + 1800 = 11800. ElriviaPlus applies this to SEZWP and EXPWP, other
                            // modes to SEZWP only. All other bills send bill_amount and
                            // cur_bill_amount as they stand.
                            if (project_mode == ProjectMode.ElriviaPlus)
                            {
                                if ((dataInput.supply_type == SupplyType.SEZWP || dataInput.supply_type == SupplyType.EXPWP) && dataInput.tax_charge_from_party == false && dataInput.inclusive_case == false)
                                {
                                    // ElriviaPlus sets the foreign-currency total equal to the
                                    // rupee total here and does not use cur_bill_amount.
                                    retVal.ValDtls.TotInvVal = Math.Round(dataInput.bill_amount + retVal.ValDtls.IgstVal, 2);
                                    retVal.ValDtls.TotInvValFc = retVal.ValDtls.TotInvVal;
                                }
                                else
                                {
                                    retVal.ValDtls.TotInvVal = Math.Round(dataInput.bill_amount, 2);
                                    retVal.ValDtls.TotInvValFc = Math.Round(dataInput.cur_bill_amount, 2);
                                }
                            }
                            else
                            {
                                if (dataInput.supply_type == SupplyType.SEZWP && dataInput.tax_charge_from_party == false && dataInput.inclusive_case == false)
                                {
                                    retVal.ValDtls.TotInvVal = Math.Round(dataInput.bill_amount + retVal.ValDtls.IgstVal, 2);
                                    retVal.ValDtls.TotInvValFc = retVal.ValDtls.TotInvVal;
                                }
                                else
                                {
                                    // Every other bill sends bill_amount and cur_bill_amount as
                                    // they stand, each rounded to 2 places, without checking them
                                    // against the line totals.
                                    retVal.ValDtls.TotInvVal = Math.Round(dataInput.bill_amount, 2);
                                    retVal.ValDtls.TotInvValFc = Math.Round(dataInput.cur_bill_amount, 2);
                                }
                            }

                            // A zero invoice total is a reason; a negative one is not rejected
                            // here.
                            if (retVal.ValDtls.TotInvVal == 0)
                            {
                                reasons += "Bill Amount cannot be zero" + Environment.NewLine;
                            }
                            // The summed totals are rounded again to 2 places after the loop.
                            retVal.ValDtls.AssVal = Math.Round(retVal.ValDtls.AssVal, 2);
                            retVal.ValDtls.CgstVal = Math.Round(retVal.ValDtls.CgstVal, 2);
                            retVal.ValDtls.SgstVal = Math.Round(retVal.ValDtls.SgstVal, 2);
                            retVal.ValDtls.IgstVal = Math.Round(retVal.ValDtls.IgstVal, 2);
                            retVal.ValDtls.CesVal = Math.Round(retVal.ValDtls.CesVal, 2);
                            // The invoice-level discount is sent as a positive value whatever sign
                            // discount_after_tax has. After-tax charges and round-off are copied
                            // with their sign.
                            retVal.ValDtls.Discount = Math.Round(Math.Abs(dataInput.discount_after_tax), 2);
                            retVal.ValDtls.OthChrg = Math.Round(dataInput.othchrg_after_tax, 2);
                            // A zero assessable total is rejected. Because it is summed from the
                            // line taxable values, a bill whose lines all have taxable 0 fails
                            // here.
                            if (retVal.ValDtls.AssVal == 0)
                            {
                                reasons += "Ass. Value cannot be zero" + Environment.NewLine;
                            }
                            retVal.ValDtls.RndOffAmt = Math.Round(dataInput.round_off, 2);

                            // Any reason from the earlier checks, the line loop or the totals
                            // rejects the bill. It is handed to AddEWayResponse with the full
                            // reasons text and skipped, so the returned list never contains a bill
                            // that had a reason.
                            if (!string.IsNullOrWhiteSpace(reasons))
                            {
                                AddEWayResponse(dtResult, billNo, dataInput.irn, reasons);
                                continue;
                            }
                            ret_val.Add(retVal);
                        }

                        // The list may be empty when every bill was rejected, which differs from
                        // the null returned for empty input.
                        return ret_val;
                    }
                    catch (Exception ex)
                    {
                        // Any exception, such as a null field read through Length or Replace,
                        // drops the whole batch. Bills already built are lost along with the list,
                        // and the caller gets null with the exception message.
                        error_message = ex.Message;
                        return null;
                    }
                }
            }
        }
    }
}
