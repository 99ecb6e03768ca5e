/*
 * Checks how ERP voucher inputs are turned into upload objects locally, with no service call.
 * GetEWayBills builds BillUpload objects and GetEInvoice builds UploadMain objects; both add a row
 * to the result table for each refusal or validation problem. Sale and Invoice give a baseline
 * interstate voucher that each test alters before checking the mapped fields, the normalised text,
 * the state codes, the tax split and the totals. Some calls run under de-DE to show that dates
 * still come out as dd/MM/yyyy with slashes. ProjectMode is passed through and, in the
 * sales-return test, changes how the invoice value is worked out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Integration;
using Newtonsoft.Json.Linq;
using Xunit;
using EWay = Integration.GSPIntegrationService.TaxPro.EWay;
using EInv = Integration.GSPIntegrationService.TaxPro.EInvoice;

namespace Integration.Tests
{
    public class GSPTests
    {
        /// <summary>
        /// DBMinimumDate stands for a date that is not set, such as no cancellation or no
        /// transporter document date.
        /// </summary>
        private static readonly DateTime Unset = IntegrationConvert.DBMinimumDate;

        // The result table as the ERP passes it: bill_no, eway_bill_no, response.
        private static DataTable ResultTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("bill_no");
            dt.Columns.Add("eway_bill_no");
            dt.Columns.Add("response");
            return dt;
        }

        private static string[] Rows(DataTable dt)
        {
            // Flattens each row to "bill_no|eway_bill_no|response" so a whole table can be
            // compared in one assertion.
            return dt.Rows.Cast<DataRow>().Select(r => r["bill_no"] + "|" + r["eway_bill_no"] + "|" + r["response"]).ToArray();
        }

        // Runs the call under a culture whose date separator is a dot, as the ERP's machine may be.
        private static T UnderGermanCulture<T>(Func<T> call)
        {
            // Keeps the caller's culture so it can be put back afterwards.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                return call();
            }
            finally
            {
                // Restored in finally so a failing call does not leave de-DE in place for other
                // tests on the same thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        #region E-way bill
        private static EWay.EWayDataInputDetail EWayLine(int seq, string name, string hsn, string unit, double taxable)
        {
            // 18% of the taxable value, so 500 gives 90 and 1000 gives 180. The whole tax is IGST
            // because the sale is interstate.
            double tax = taxable * 18 / 100;
            return new EWay.EWayDataInputDetail { sequence = seq, item_name = name, item_description = name, hsn_code = hsn, qty = 4, unit_name = unit, taxable = taxable, tax_amount = tax, igst_tax_rate = 18, igst_tax_amount = tax };
        }

        // A sale from Haryana (06) to Delhi (07) with two lines: 500 + 1000 taxable, 18% IGST.
        private static EWay.EWayDataInput Sale(string vno)
        {
            return new EWay.EWayDataInput
            {
                vid = "V" + vno, vno = vno, vdate = new DateTime(2024, 3, 5), docType = EWay.DocType.INV,
                subSupplyType = EWay.SubSupplyType.Supply, trans_type = EWay.TransactionType.Regular,
                eway_cancel_date = Unset, transporter_doc_date = Unset,
                location_name = "North Traders", location_gst_no = "06AAAAA1111A1Z1", location_address = "Plot 4, Sector 18",
                location_city_name = "Gurugram", location_pin = 122015, location_state_code = 6,
                party_name = "Delhi Stores", party_gst_no = "07BBBBB2222B1Z2", party_address1 = "12 Ring Road", party_address2 = "Lajpat Nagar",
                destination = "New Delhi", party_pin = 110024, party_state_code = 7, actual_to_state_code = 7,
                trans_mode = EWay.TransMode.Road, distance = 35, transporter_name = "Fast Carriers", transporter_gstn = "06CCCCC3333C1Z3",
                transporter_doc_no = "LR77", vehicle_no = "HR 26-AB 1234", bill_amount = 1770.40,
                detail = new List<EWay.EWayDataInputDetail> { EWayLine(1, "Steel (Rod)", "72142090", "nos", 500), EWayLine(2, "Bolt", "73181500", "kgs", 1000) }
            };
        }

        [Fact]
        public void GetEWayBills_Sale_BuildsBillAndItsJson()
        {
            DataTable dt = ResultTable();

            // Assigned inside the lambda, because an out argument cannot be used directly from the
            // closure, so it must be initialised first.
            string error = null;
            EWay.BillUploadMain main = UnderGermanCulture(() => EWay.GetEWayBills(new List<EWay.EWayDataInput> { Sale("S-101") }, dt, ProjectMode.Calveria, out error));

            // Success leaves error as an empty string, not null.
            Assert.Equal("", error);
            Assert.Empty(dt.Rows);
            Assert.Equal("1.0.0621", main.version);
            EWay.BillUpload bill = Assert.Single(main.billLists);
            // "O" marks an outward supply. The document date uses slashes even under de-DE, where
            // the default separator is a dot.
            Assert.Equal(new object[] { "VS-101", "06AAAAA1111A1Z1", "06AAAAA1111A1Z1", "07BBBBB2222B1Z2", "O", 1, "", "INV", "05/03/2024", 1 },
                new object[] { bill.bill_id, bill.userGstin, bill.fromGstin, bill.toGstin, bill.supplyType, bill.subSupplyType, bill.subSupplyDesc, bill.docType, bill.docDate, bill.transType });
            Assert.Equal(new[] { 6, 6, 122015, 7, 7, 110024 }, new[] { bill.fromStateCode, bill.actFromStateCode, bill.fromPincode, bill.toStateCode, bill.actToStateCode, bill.toPincode });
            Assert.Equal("New Delhi", bill.toPlace);
            // The vehicle number loses its spaces and hyphen. transDocDate is empty because the
            // input date is Unset.
            Assert.Equal(new object[] { 1, "HR26AB1234", "R", "", "06CCCCC3333C1Z3" }, new object[] { bill.transMode, bill.vehicleNo, bill.vehicleType, bill.transDocDate, bill.transporterId });
            // Parentheses are removed from the item name: "Steel (Rod)" becomes "Steel Rod".
            Assert.Equal("Steel Rod", bill.itemList[0].productName);
            // Unit names are sent in upper case.
            Assert.Equal(new[] { "NOS", "KGS" }, bill.itemList.Select(i => i.qtyUnit));
            // The HSN of the line with the largest taxable value; what the lines leave over goes to OthValue.
            Assert.Equal("73181500", bill.mainHsnCode);
            // Taxable 500 + 1000 = 1500 and IGST 90 + 180 = 270. The bill amount 1770.40 minus
            // 1770 leaves 0.4, which goes to OthValue, while totInvValue is the bill amount.
            Assert.Equal(new[] { 1500, 0, 0, 270, 0, 0.4, 1770.4 }, new[] { bill.totalValue, bill.cgstValue, bill.sgstValue, bill.igstValue, bill.cessValue, bill.OthValue, bill.totInvValue });

            // GetBillDataJson builds the JSON that is uploaded.
            JObject json = JObject.Parse(EWay.GetBillDataJson(bill));
            // itemList is written last, and genMode, bill_id and per-item cessAmount are left out
            // of the JSON entirely.
            Assert.Equal("itemList", json.Properties().Last().Name);
            Assert.Null(json["genMode"]);
            Assert.Null(json["bill_id"]);
            Assert.Null(json["itemList"][0]["cessAmount"]);
            Assert.Equal("HR26AB1234", (string)json["vehicleNo"]);
            Assert.Equal(1770.4, (double)json["totInvValue"]);
            Assert.Equal(1000, (double)json["itemList"][1]["taxableAmount"]);
        }

        [Fact]
        public void GetEWayBills_SalesReturn_SwapsFromAndToAsInward()
        {
            // Same sale, marked as a return on a delivery challan.
            EWay.EWayDataInput ret = Sale("R-7");
            ret.subSupplyType = EWay.SubSupplyType.SalesReturn;
            ret.docType = EWay.DocType.CHL;

            EWay.BillUpload bill = EWay.GetEWayBills(new List<EWay.EWayDataInput> { ret }, ResultTable(), ProjectMode.AlignErp, out string error).billLists[0];

            // A return is inward ("I"), and the document type is passed through unchanged.
            Assert.Equal(new object[] { "I", 7, "CHL" }, new object[] { bill.supplyType, bill.subSupplyType, bill.docType });
            // userGstin stays the location's GSTIN even though the party becomes the sender.
            Assert.Equal("06AAAAA1111A1Z1", bill.userGstin);
            // Party and location swap places: the party's name, address and city fill the "from"
            // side and the location's fill the "to" side.
            Assert.Equal(new[] { "07BBBBB2222B1Z2", "Delhi Stores", "12 Ring Road", "New Delhi" }, new[] { bill.fromGstin, bill.fromTrdName, bill.fromAddr1, bill.fromPlace });
            Assert.Equal(new[] { "06AAAAA1111A1Z1", "North Traders", "Plot 4, Sector 18", "Gurugram" }, new[] { bill.toGstin, bill.toTrdName, bill.toAddr1, bill.toPlace });
            // State codes and pins swap with them.
            Assert.Equal(new[] { 7, 7, 110024, 6, 6, 122015 }, new[] { bill.fromStateCode, bill.actFromStateCode, bill.fromPincode, bill.toStateCode, bill.actToStateCode, bill.toPincode });
            // AlignErp sends the sum of the lines as the invoice value, not the bill amount.
            Assert.Equal(1770, bill.totInvValue);
        }

        [Fact]
        public void GetEWayBills_ValidationRows_ReportButStillBuildTheBills()
        {
            // Six vouchers, each with a single change to the baseline, so every validation row can
            // be traced to one field.
            EWay.EWayDataInput unit = Sale("U1");
            unit.detail[1].unit_name = "xyz";
            EWay.EWayDataInput gst = Sale("G1");
            // 14 characters for the party GSTIN and 11 for the transporter's, both failing the
            // 15-character check.
            gst.party_gst_no = "07BBBBB2222B1Z";
            gst.transporter_gstn = "06CCCCC3333";
            EWay.EWayDataInput state = Sale("S1");
            state.party_state_code = 0;
            EWay.EWayDataInput done = Sale("E1");
            // A voucher that already carries an e-way bill number is reported as already
            // generated.
            done.eway_bill_no = "181234567890";
            EWay.EWayDataInput foreign = Sale("F1");
            // A foreign party with no GSTIN raises no row and is mapped as unregistered below.
            // Lower-case "us" still counts as a country other than IN.
            foreign.party_country = "us";
            foreign.party_gst_no = "";
            EWay.EWayDataInput port = Sale("P1");
            // A foreign party shipped through a port in state 27: the port's state and pin stand
            // in for the destination's.
            port.party_country = "Nepal";
            port.port_state_code = 27;
            port.port_pin = 400001;
            DataTable dt = ResultTable();

            EWay.BillUploadMain main = EWay.GetEWayBills(new List<EWay.EWayDataInput> { unit, gst, state, done, foreign, port }, dt, ProjectMode.Calveria, out string error);

            // One row per problem, two for the voucher with two bad GSTINs, none for the foreign
            // ones. The unit row names the item and shows the unit in upper case.
            Assert.Equal(new[]
            {
                "U1, Item: Bolt||Invalid Unit: XYZ",
                "G1||Party GSTNo length should be 15 only",
                "G1||Transporter GSTNo length should be 15 only",
                "S1||Invalid To State Code",
                "E1||EWay Bill No (181234567890) already generated",
            }, Rows(dt));
            // Validation rows only report problems; all six bills are still built.
            Assert.Equal(6, main.billLists.Count);
            EWay.BillUpload f = main.billLists[4];
            // An unregistered foreign buyer gets "URP", "Other Countries", state 99 and pin
            // 999999.
            Assert.Equal(new object[] { "URP", "Other Countries", 99, 999999, 99 }, new object[] { f.toGstin, f.toPlace, f.toStateCode, f.toPincode, f.actToStateCode });
            EWay.BillUpload p = main.billLists[5];
            // With a port, toStateCode is 99 but the pin and actual state are the port's, and
            // toPlace stays the destination.
            Assert.Equal(new object[] { "New Delhi", 99, 400001, 27 }, new object[] { p.toPlace, p.toStateCode, p.toPincode, p.actToStateCode });

            // A missing vehicle number abandons the whole batch.
            EWay.EWayDataInput noVehicle = Sale("V1");
            noVehicle.vehicle_no = null;
            // A null vehicle number makes the call return null with an error, so even the valid
            // first sale is not returned.
            Assert.Null(EWay.GetEWayBills(new List<EWay.EWayDataInput> { Sale("A1"), noVehicle }, ResultTable(), ProjectMode.Calveria, out error));
            Assert.NotEmpty(error);
        }
        #endregion

        #region E-invoice
        private static EInv.EInvoiceDataDetailInput EInvLine(double qty, double taxable, double igst)
        {
            // Unit rate is taxable over quantity, so 1000 over 4 gives 250.
            return new EInv.EInvoiceDataDetailInput
            {
                item_description = "Steel (Rod)", hsn_code = "7214", barcode = "SR-10", unit_name = "nos", qty = qty, rate = taxable / qty,
                amount = taxable, taxable = taxable, tax_rate = 18, tax_amount = igst, igst_tax_amount = igst, batch_expiry_date = Unset
            };
        }

        // A B2B invoice from Haryana (06) to Delhi (07): 4 x 250 at 18% IGST.
        private static EInv.EInvoiceDataInput Invoice(string vno)
        {
            return new EInv.EInvoiceDataInput
            {
                vid = "V" + vno, vno = vno, vdate = new DateTime(2024, 3, 5), cancel_dt = Unset, approved = true,
                invoice_type = EInv.InvoiceType.INV, supply_type = EInv.SupplyType.B2B,
                location_name = "North Traders", location_gst_no = "06AAAAA1111A1Z1", location_address_1 = "Plot 4\r\nSector 18",
                location_state_name = "Haryana", location_pin = 122015, location_state_code = 6,
                party_name = "Delhi Stores", party_gst_no = "07BBBBB2222B1Z2", party_address_1 = "12 Ring Road", party_state_name = "Delhi",
                party_pin = 110024, party_state_code = 7, place_of_supply_state_code = 7,
                export_transporter_doc_date = Unset, transporter_doc_date = Unset, trans_mode = EWay.TransMode.Road, distance = 35, vehicle_no = "HR26AB1234",
                bill_amount = 1180, cur_bill_amount = 1180,
                detail = new List<EInv.EInvoiceDataDetailInput> { EInvLine(4, 1000, 180) }
            };
        }

        private static EInv.UploadMain Build(EInv.EInvoiceDataInput input, DataTable dt = null)
        {
            // Fails the test on any error and on anything other than exactly one upload.
            List<EInv.UploadMain> list = EInv.GetEInvoice(new List<EInv.EInvoiceDataInput> { input }, dt ?? ResultTable(), ProjectMode.Calveria, out string error);
            Assert.Equal("", error);
            return Assert.Single(list);
        }

        [Fact]
        public void GetEInvoice_ValidBill_FillsTheUpload()
        {
            EInv.EInvoiceDataInput input = Invoice("INV-1");
            input.detail[0].batch_no = "B7";
            input.detail[0].batch_expiry_date = new DateTime(2025, 6, 30);
            // A negative after-tax discount of -5 is expected to appear as a positive Discount of
            // 5 while TotInvVal stays at 1180.
            input.discount_after_tax = -5;
            input.location_phone = "9812345678";
            input.location_email = "accounts@north.example";
            input.party_phone = "01126431234";
            input.party_email = "buy@delhistores.example";
            DataTable dt = ResultTable();

            // Run under de-DE so the document and batch dates prove their slash format.
            EInv.UploadMain up = UnderGermanCulture(() => Build(input, dt));

            Assert.Empty(dt.Rows);
            // No e-commerce GSTIN is sent as null. Reverse charge and IGST on intra-state supply
            // default to "N".
            Assert.Equal(new[] { "1.0", "VINV-1", "GST", "B2B", "N", null, "N", "INV", "INV-1", "05/03/2024" },
                new[] { up.Version, up.bill_id, up.TranDtls.TaxSch, up.TranDtls.SupTyp, up.TranDtls.RegRev, up.TranDtls.EcmGstin, up.TranDtls.IgstOnIntra, up.DocDtls.Typ, up.DocDtls.No, up.DocDtls.Dt });
            EInv.UploadSellerDetail s = up.SellerDtls;
            // The CR LF in the address becomes two spaces. A missing second address line is null,
            // not empty. State codes are two digits with a leading zero.
            Assert.Equal(new[] { "06AAAAA1111A1Z1", "North Traders", "Plot 4  Sector 18", null, "Haryana", "06" }, new[] { s.Gstin, s.LglNm, s.Addr1, s.Addr2, s.Loc, s.Stcd });
            Assert.Equal(122015, s.Pin);
            Assert.Equal(new[] { "9812345678", "accounts@north.example", "01126431234", "buy@delhistores.example" }, new[] { s.Ph, s.Em, up.BuyerDtls.Ph, up.BuyerDtls.Em });
            EInv.UploadBuyerDetail b = up.BuyerDtls;
            Assert.Equal(new[] { "07BBBBB2222B1Z2", "Delhi Stores", "07", "12 Ring Road", null, "Delhi", "07" }, new[] { b.Gstin, b.LglNm, b.Pos, b.Addr1, b.Addr2, b.Loc, b.Stcd });
            Assert.Equal(110024, b.Pin);
            // A plain domestic B2B invoice sends no dispatch, ship-to or export block.
            Assert.Null(up.DispDtls);
            Assert.Null(up.ShipDtls);
            Assert.Null(up.ExpDtls);
            // The transport mode is sent as a string. The document date and transporter id are
            // null because neither is set on the input.
            Assert.Equal(new[] { "1", "HR26AB1234", "R", null, null }, new[] { up.EwbDtls.TransMode, up.EwbDtls.VehNo, up.EwbDtls.VehType, up.EwbDtls.TransDocDt, up.EwbDtls.TransId });
            Assert.Equal(35, up.EwbDtls.Distance);

            EInv.UploadItemDetail item = Assert.Single(up.ItemList);
            // As in the e-way bill, the parentheses are dropped from the description and the unit
            // is upper-cased. No order line reference is sent.
            Assert.Equal(new[] { "1", "Steel Rod", "N", "7214", "SR-10", "NOS", null }, new[] { item.SlNo, item.PrdDesc, item.IsServc, item.HsnCd, item.Barcde, item.Unit, item.OrdLineRef });
            // 4 × 250 = 1000 for both total and assessable amount, and 1000 + 180 IGST = 1180 for
            // the item's total value.
            Assert.Equal(new double[] { 4, 250, 1000, 1000, 18, 180, 0, 0, 1180 }, new[] { item.Qty, item.UnitPrice, item.TotAmt, item.AssAmt, item.GstRt, item.IgstAmt, item.CgstAmt, item.CesAmt, item.TotItemVal });
            // The batch expiry date fills both ExpDt and WrDt, formatted dd/MM/yyyy.
            Assert.Equal(new[] { "B7", "30/06/2025", "30/06/2025" }, new[] { item.BchDtls.Nm, item.BchDtls.ExpDt, item.BchDtls.WrDt });
            EInv.UploadValDetail v = up.ValDtls;
            // Without a currency amount that differs, TotInvValFc equals TotInvVal at 1180.
            Assert.Equal(new double[] { 1000, 180, 0, 0, 0, 5, 1180, 1180 }, new[] { v.AssVal, v.IgstVal, v.CgstVal, v.SgstVal, v.CesVal, v.Discount, v.TotInvVal, v.TotInvValFc });
        }

        [Fact]
        public void GetEInvoice_Refusals_WriteTheirRowsAndLeaveTheBillOut()
        {
            // Five vouchers, each refused for a different reason, except the cancelled one.
            EInv.EInvoiceDataInput unapproved = Invoice("N1");
            unapproved.approved = false;
            unapproved.irn = "IRN-N1";
            EInv.EInvoiceDataInput generated = Invoice("I1");
            generated.irn = "IRN-I1";
            EInv.EInvoiceDataInput cancelled = Invoice("I2");
            cancelled.irn = "IRN-I2";
            // An IRN together with a cancellation date lets the invoice be built again.
            cancelled.cancel_dt = new DateTime(2024, 3, 10);
            EInv.EInvoiceDataInput mixed = Invoice("Q1");
            // A second line with quantity -1 gives the bill both positive and negative quantities.
            mixed.detail.Add(EInvLine(-1, 250, 45));
            // Starts with "-" and is 18 characters long, breaking both bill-number rules at once.
            EInv.EInvoiceDataInput lengths = Invoice("-12345678901234567");
            lengths.invoice_type = EInv.InvoiceType.None;
            lengths.location_gst_no = "06AAAAA1111A1Z";
            lengths.location_phone = "123";
            lengths.party_name = "AB";
            lengths.party_pin = 11002;
            lengths.detail[0].hsn_code = "72";
            lengths.detail[0].unit_name = "no";
            DataTable dt = ResultTable();

            List<EInv.UploadMain> list = EInv.GetEInvoice(new List<EInv.EInvoiceDataInput> { unapproved, generated, cancelled, mixed, lengths }, dt, ProjectMode.Calveria, out string error);

            // Only the cancelled-then-reissued invoice I2 is built; every other voucher is left
            // out.
            Assert.Equal("VI2", Assert.Single(list).bill_id);
            string nl = Environment.NewLine;
            string[] rows = Rows(dt);
            // Each response ends with a newline. An existing IRN is echoed in the eway_bill_no
            // column.
            Assert.Equal(new[] { "N1|IRN-N1|Voucher Not approved" + nl, "I1|IRN-I1|EInvoice No. Already Generated" + nl, "Q1||Positive and Negative Qty in Same Bill" + nl }, rows.Take(3));
            Assert.Equal(4, rows.Length);
            // All problems of one voucher are gathered into a single row rather than one row each.
            Assert.StartsWith("-12345678901234567||", rows[3]);
            foreach (string reason in new[] { "Invalid VType None", "Bill No start with Invalid character", "Bill No Length should not exceed 16", "Location GSTIN length should be 15",
                "Location Phone length", "Party name length", "Party Pin is not correct", "Detail: HSN Code Length", "Detail: Unit Length" })
            {
                Assert.Contains(reason, rows[3]);
            }
            // The party GSTIN is still 15 characters, so it adds no reason.
            Assert.DoesNotContain("Buyer GSTIN", rows[3]);
        }

        [Theory]
        [InlineData(7, 7, 180, 0)]
        [InlineData(6, 7, 0, 90)]
        // A zero place of supply is the party's state.
        [InlineData(0, 6, 0, 90)]
        public void GetEInvoice_ReverseCharge_WorksOutTheTax(int placeOfSupply, int partyState, double igst, double cgstAndSgst)
        {
            // The location is in state 6. Which of IGST or CGST plus SGST applies follows from
            // comparing it with the place of supply, or with the party's state when the place is
            // zero.
            EInv.EInvoiceDataInput input = Invoice("RC1");
            input.rcm_applicable = true;
            input.place_of_supply_state_code = placeOfSupply;
            input.party_state_code = partyState;
            // The input line carries no tax; the amounts checked below are worked out at the
            // line's 18% rate. 18% of 1000 is 180 IGST, or 90 each for CGST and SGST.
            input.detail[0] = EInvLine(4, 1000, 0);
            input.bill_amount = 1000;

            EInv.UploadMain up = Build(input);

            Assert.Equal("Y", up.TranDtls.RegRev);
            EInv.UploadItemDetail item = up.ItemList[0];
            Assert.Equal(new[] { igst, cgstAndSgst, cgstAndSgst }, new[] { item.IgstAmt, item.CgstAmt, item.SgstAmt });
            // The invoice total stays at 1000 because the worked-out tax is not added to what the
            // buyer is billed.
            Assert.Equal(new[] { igst, cgstAndSgst, cgstAndSgst, 1000 }, new[] { up.ValDtls.IgstVal, up.ValDtls.CgstVal, up.ValDtls.SgstVal, up.ValDtls.TotInvVal });
        }

        [Fact]
        public void GetEInvoice_Export_SendsUrpState96AndExportDetails()
        {
            EInv.EInvoiceDataInput input = Invoice("EX1");
            input.export_case = true;
            input.supply_type = EInv.SupplyType.EXPWOP;
            // No GSTIN, pin or state, but a foreign country, marks the buyer as unregistered.
            input.party_gst_no = "";
            input.party_pin = 0;
            input.party_state_code = 0;
            input.party_state_name = "California";
            input.party_country = "US";
            input.export_transporter_doc_no = "SB4455";
            input.export_transporter_doc_date = new DateTime(2024, 3, 6);
            input.port_of_discharge = "INNSA1";
            input.currency_code = "USD";
            input.trans_mode = EWay.TransMode.Ship;
            input.detail[0] = EInvLine(4, 1000, 0);
            input.bill_amount = 1000;
            input.cur_bill_amount = 12.5;

            EInv.UploadMain up = Build(input);

            Assert.Equal("EXPWOP", up.TranDtls.SupTyp);
            // The export buyer is sent as "URP" with place of supply and state code "96".
            Assert.Equal(new[] { "URP", "96", "96" }, new[] { up.BuyerDtls.Gstin, up.BuyerDtls.Pos, up.BuyerDtls.Stcd });
            Assert.Equal(999999, up.BuyerDtls.Pin);
            EInv.UploadExpDetail x = up.ExpDtls;
            // The shipping bill date is formatted dd/MM/yyyy. The country and currency codes pass
            // through unchanged.
            Assert.Equal(new[] { "SB4455", "06/03/2024", "INNSA1", "N", "USD", "US" }, new[] { x.ShipBNo, x.ShipBDt, x.Port, x.RefClm, x.ForCur, x.CntCode });
            Assert.Equal(0, x.ExpDuty);
            // Ship maps to transport mode "4", and no vehicle number or type is sent.
            Assert.Equal(new[] { "4", null, null }, new[] { up.EwbDtls.TransMode, up.EwbDtls.VehNo, up.EwbDtls.VehType });
            // Rupee values stay at 1000, while the foreign-currency total takes cur_bill_amount.
            Assert.Equal(new[] { 1000, 1000, 12.5 }, new[] { up.ItemList[0].TotItemVal, up.ValDtls.TotInvVal, up.ValDtls.TotInvValFc });
        }

        [Fact]
        public void GetEInvoice_Cess_PerUnitAmountIsSentAsNonAdValorem()
        {
            EInv.EInvoiceDataInput input = Invoice("CS1");
            // The first line's cess amount equals rate × quantity, 5 × 10 = 50, and is expected as
            // a non-ad-valorem amount. The second's equals 1% of 1000, expected as an ad-valorem
            // rate and amount.
            input.detail[0].qty = 10;
            input.detail[0].cess_rate = 5;
            input.detail[0].cess_amount = 50;
            EInv.EInvoiceDataDetailInput adValorem = EInvLine(2, 1000, 180);
            adValorem.cess_rate = 1;
            adValorem.cess_amount = 10;
            input.detail.Add(adValorem);
            input.bill_amount = 2420;

            EInv.UploadMain up = Build(input);

            EInv.UploadItemDetail perUnit = up.ItemList[0], rated = up.ItemList[1];
            Assert.Equal(new double[] { 50, 0, 0 }, new[] { perUnit.CesNonAdvlAmt, perUnit.CesRt, perUnit.CesAmt });
            Assert.Equal(new double[] { 0, 1, 10 }, new[] { rated.CesNonAdvlAmt, rated.CesRt, rated.CesAmt });
            // 1000 + 180 + 50 = 1230 and 1000 + 180 + 10 = 1190, which together make the 2420 bill
            // amount.
            Assert.Equal(new double[] { 1230, 1190 }, new[] { perUnit.TotItemVal, rated.TotItemVal });
            // CesVal adds both kinds of cess: 50 + 10.
            Assert.Equal(60, up.ValDtls.CesVal);
        }

        [Fact]
        public void GetEInvoice_SezWithPayment_AddsIgstToTheTotal()
        {
            EInv.EInvoiceDataInput input = Invoice("SZ1");
            input.supply_type = EInv.SupplyType.SEZWP;
            input.detail[0] = EInvLine(4, 10000, 1800);
            input.bill_amount = 10000;
            // The 10000 bill amount and a zero currency amount show the total is worked out here
            // rather than taken from the input.
            input.cur_bill_amount = 0;

            EInv.UploadMain up = Build(input);

            Assert.Equal("SEZWP", up.TranDtls.SupTyp);
            // IGST is added for a SEZ supply with payment: 10000 + 1800 = 11800, used for both
            // totals.
            Assert.Equal(new double[] { 1800, 11800, 11800 }, new[] { up.ValDtls.IgstVal, up.ValDtls.TotInvVal, up.ValDtls.TotInvValFc });
        }

        [Fact]
        public void GSTNAllowedForEInvoice_MatchesListedGstinOnlyAfterUpperCaseAndTrim()
        {
            // Lower case and surrounding spaces around a listed GSTIN must still match.
            IntegrationRetObject listed = EInv.GSTNAllowedForEInvoice(" 06aaacu5133d1zs ");
            IntegrationRetObject unlisted = EInv.GSTNAllowedForEInvoice(" 06zzzzz9999z1z9");

            Assert.Equal(IntegrationReturnCode.Ok, listed.ReturnCode);
            Assert.Equal("", listed.Message);
            Assert.Equal(IntegrationReturnCode.Error, unlisted.ReturnCode);
            // The refusal message quotes the input exactly as given, leading space and lower case
            // included.
            Assert.Equal("E-Invoice is restricted for GSTIN: ' 06zzzzz9999z1z9'", unlisted.Message);
        }
        #endregion
    }
}
