/*
 * Builds one sale as an EWayDataInput and turns it into an upload batch with EWay.GetEWayBills. It
 * then gets a token, generates the e-way bill and cancels it by the number the generation
 * returned. The calls must run in that order: the token's Message is the token both later calls
 * carry, and the cancel needs the bill number read from the generation result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Integration;
using EWay = Integration.GSPIntegrationService.TaxPro.EWay;

// Generates an e-way bill for one sale and cancels it, as the ERP does, against the GSP
// stand-in (run through stubs/run). The GSTIN and users are those of stubs/data/gsp.json.
class Program
{
    static void Main()
    {
        const string gstin = "27AAFCT4821K1ZQ", user = "trialewb_mh", password = "Ewb_2024";
        IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Temp);

        // The party's state code (29) differs from the location's (27), so the single line carries
        // its tax as IGST. That tax is 18% of the taxable 1000, which is 180, and bill_amount 1180
        // is the taxable value plus tax.
        var sale = new EWay.EWayDataInput
        {
            vid = "1", vno = "INV-1", vdate = DateTime.Today, docType = EWay.DocType.INV,
            subSupplyType = EWay.SubSupplyType.Supply, trans_type = EWay.TransactionType.Regular,
            eway_cancel_date = IntegrationConvert.DBMinimumDate, transporter_doc_date = IntegrationConvert.DBMinimumDate,
            location_name = "Trial Traders", location_gst_no = gstin, location_address = "12 Market Road",
            location_city_name = "Pune", location_pin = 411001, location_state_code = 27,
            party_name = "Rao Stores", party_gst_no = "29AAGCR7310M1Z2", party_address1 = "4 MG Road", party_address2 = "",
            party_country = "IN", destination = "Bengaluru", party_pin = 560001, party_state_code = 29,
            trans_mode = EWay.TransMode.Road, distance = 840, transporter_name = "", transporter_gstn = "",
            transporter_doc_no = "", vehicle_no = "MH12AB1234", bill_amount = 1180,
            detail = new List<EWay.EWayDataInputDetail>
            {
                new EWay.EWayDataInputDetail { sequence = 1, item_name = "Router", item_description = "Router", hsn_code = "8517",
                    qty = 2, unit_name = "nos", taxable = 1000, tax_amount = 180, igst_tax_rate = 18, igst_tax_amount = 180 }
            }
        };
        // GetEWayBills fills this table as well as returning the batch, and the same table is then
        // handed to GenerateEWayBill; the error it reports through out is not checked here.
        DataTable rows = new DataTable();
        EWay.BillUploadMain bills = EWay.GetEWayBills(new List<EWay.EWayDataInput> { sale }, rows, ProjectMode.Calveria, out string error);

        IntegrationRetObject token = EWay.GetToken(gstin, user, password);
        Console.WriteLine("Token: " + token.ReturnCode);
        IntegrationRetObject generated = EWay.GenerateEWayBill("Trial Traders", token.Message, bills, rows, "", user, password);
        // JsonDataTable holds a JSON array of result rows, and the first one belongs to the single
        // sale sent.
        var bill = Newtonsoft.Json.Linq.JArray.Parse(generated.JsonDataTable)[0];
        Console.WriteLine("E-way bill " + bill["eway_bill_no"] + " of " + bill["AckDt"] + ", valid up to " + bill["EwbValidTill"]);
        Console.WriteLine("Result rows: " + generated.Message);

        var cancel = new EWay.CancelEWayInput
        {
            userGstin = gstin, token = token.Message, eway_user_name = user, eway_password = password,
            detail = new List<EWay.CancelEWayInput.DetailInfo>
            {
                new EWay.CancelEWayInput.DetailInfo { vid = sale.vid, vno = sale.vno, eway_bill_no = (string)bill["eway_bill_no"], eway_cancel_date = IntegrationConvert.DBMinimumDate }
            }
        };
        // A fresh, empty table is passed here, so the rows filled during generation take no part
        // in the cancel.
        IntegrationRetObject cancelled = EWay.CancelEWayBill(cancel, new DataTable());
        Console.WriteLine("Cancelled: " + cancelled.Message);
    }
}
