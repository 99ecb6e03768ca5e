/*
 * Turns marketplace report requests and downloaded report files into data the rest of the program
 * can use. GetReportType and GetReportColumn choose the service report code and the column
 * headings for a request mode. GetReport downloads a report by id into a file, using the static
 * service settings declared in the class. GetExcelData unzips such a file and passes the expected
 * CSV to GetDataTableFromCSV, which loads every cell as a string. GetSettlementInfo reduces a
 * settlement DataTable to one summary per order, parsing the header's dates through ToDateTime;
 * the nested DataContract classes carry requests, statistics, orders and settlement results.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Integration
{
    public static class AmazonIntegration
    {
        /// <summary>
        /// Chooses the report being requested; GetReportType and GetReportColumn branch on it, and
        /// only B2B_SalesReport adds extra columns.
        /// </summary>
        [SmartAssembly.Attributes.Integration.DoNotObfuscateType]
        [SmartAssembly.Attributes.Integration.DoNotObfuscate]
        public enum AmazonReportRequestMode
        {
            B2B_SalesReport = 0,
            B2C_SalesReport = 1,
            Payment_SettlementReport = 2,
        }

        /// <summary>
        /// Stages of a report request, numbered explicitly so stored integer values keep their
        /// meaning even if the members are reordered.
        /// </summary>
        public enum RequestStatus
        {
            Request_Generated = 0,
            Request_Done = 1,
            Report_Generated = 2,
            Report_Fetched = 3,
            Report_Cancelled = 4
        }

        /// <summary>
        /// Builds a new dictionary on each call that maps a column key, with underscores, to its
        /// heading text. The shared columns are added for every mode, and the B2B block adds seven
        /// more. Callers may change the result freely because it is never reused. Keys must stay
        /// unique, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        public static Dictionary<string, string> GetReportColumn(AmazonReportRequestMode mode)
        {
            Dictionary<string, string> dictColumn = new Dictionary<string, string>();
            dictColumn.Add("Seller_Gstin", "Seller Gstin");
            dictColumn.Add("Invoice_Number", "Invoice Number");
            dictColumn.Add("Invoice_Date", "Invoice Date");
            dictColumn.Add("Transaction_Type", "Transaction Type");
            dictColumn.Add("Order_Id", "Order Id");
            dictColumn.Add("Shipment_Id", "Shipment Id");
            dictColumn.Add("Shipment_Date", "Shipment Date");
            dictColumn.Add("Order_Date", "Order Date");
            dictColumn.Add("Shipment_Item_Id", "Shipment Item Id");
            dictColumn.Add("Quantity", "Quantity");
            dictColumn.Add("Item_Description", "Item Description");
            dictColumn.Add("Asin", "Asin");
            // The key and the heading differ here, unlike most entries, so code that looks columns
            // up by heading must use the heading text.
            dictColumn.Add("hsn", "Hsn_sac");
            dictColumn.Add("sku", "sku");
            dictColumn.Add("Item_Serial_No", "Item Serial No.");
            dictColumn.Add("Product_Tax_Code", "Product Tax Code");
            dictColumn.Add("Bill_From_City", "Bill From City");
            dictColumn.Add("Bill_From_State", "Bill From State");
            dictColumn.Add("Bill_From_Country", "Bill From Country");
            dictColumn.Add("Bill_From_Postal_Code", "Bill From Postal Code");
            dictColumn.Add("Ship_From_City", "Ship From City");
            dictColumn.Add("Ship_From_State", "Ship From State");
            dictColumn.Add("Ship_From_Country", "Ship From Country");
            dictColumn.Add("Ship_From_Postal_Code", "Ship From Postal Code");
            dictColumn.Add("Ship_To_City", "Ship To City");
            dictColumn.Add("Ship_To_State", "Ship To State");
            dictColumn.Add("Ship_To_Country", "Ship To Country");
            dictColumn.Add("Ship_To_Postal_Code", "Ship To Postal Code");
            dictColumn.Add("Invoice_Amount", "Invoice Amount");
            dictColumn.Add("Tax_Exclusive_Gross", "Tax Exclusive Gross");
            dictColumn.Add("Total_Tax_Amount", "Total Tax Amount");
            dictColumn.Add("Cgst_Rate", "Cgst Rate");
            dictColumn.Add("Sgst_Rate", "Sgst Rate");
            dictColumn.Add("Utgst_Rate", "Utgst Rate");
            dictColumn.Add("Igst_Rate", "Igst Rate");
            dictColumn.Add("Compensatory_Cess_Rate", "Compensatory Cess Rate");
            dictColumn.Add("Principal_Amount", "Principal Amount");
            dictColumn.Add("Principal_Amount_Basis", "Principal Amount Basis");
            dictColumn.Add("Cgst_Tax", "Cgst Tax");
            dictColumn.Add("Sgst_Tax", "Sgst Tax");
            dictColumn.Add("Igst_Tax", "Igst Tax");
            dictColumn.Add("Utgst_Tax", "Utgst Tax");
            dictColumn.Add("Compensatory_Cess_Tax", "Compensatory Cess Tax");
            dictColumn.Add("Shipping_Amount", "Shipping Amount");
            dictColumn.Add("Shipping_Amount_Basis", "Shipping Amount Basis");
            dictColumn.Add("Shipping_Cgst_Tax", "Shipping Cgst Tax");
            dictColumn.Add("Shipping_Sgst_Tax", "Shipping Sgst Tax");
            dictColumn.Add("Shipping_Utgst_Tax", "Shipping Utgst Tax");
            dictColumn.Add("Shipping_Igst_Tax", "Shipping Igst Tax");
            dictColumn.Add("Shipping_Cess_Tax_Amount", "Shipping Cess Tax Amount");
            dictColumn.Add("Gift_Wrap_Amount", "Gift Wrap Amount");
            dictColumn.Add("Gift_Wrap_Amount_Basis", "Gift Wrap Amount Basis");
            dictColumn.Add("Gift_Wrap_Cgst_Tax", "Gift Wrap Cgst Tax");
            dictColumn.Add("Gift_Wrap_Sgst_Tax", "Gift Wrap Sgst Tax");
            dictColumn.Add("Gift_Wrap_Utgst_Tax", "Gift Wrap Utgst Tax");
            dictColumn.Add("Gift_Wrap_Igst_Tax", "Gift Wrap Igst Tax");
            dictColumn.Add("Gift_Wrap_Compensatory_Cess_Tax", "Gift Wrap Compensatory Cess Tax");
            dictColumn.Add("Item_Promo_Discount", "Item Promo Discount");
            dictColumn.Add("Item_Promo_Discount_Basis", "Item Promo Discount Basis");
            dictColumn.Add("Item_Promo_Tax", "Item Promo Tax");
            dictColumn.Add("Shipping_Promo_Discount", "Shipping Promo Discount");
            dictColumn.Add("Shipping_Promo_Discount_Basis", "Shipping Promo Discount Basis");
            dictColumn.Add("Shipping_Promo_Tax", "Shipping Promo Tax");
            dictColumn.Add("Gift_Wrap_Promo_Discount", "Gift Wrap Promo Discount");
            dictColumn.Add("Gift_Wrap_Promo_Discount_Basis", "Gift Wrap Promo Discount Basis");
            dictColumn.Add("Gift_Wrap_Promo_Tax", "Gift Wrap Promo Tax");
            dictColumn.Add("Tcs_Cgst_Rate", "Tcs Cgst Rate");
            dictColumn.Add("Tcs_Cgst_Amount", "Tcs Cgst Amount");
            dictColumn.Add("Tcs_Sgst_Rate", "Tcs Sgst Rate");
            dictColumn.Add("Tcs_Sgst_Amount", "Tcs Sgst Amount");
            dictColumn.Add("Tcs_Utgst_Rate", "Tcs Utgst Rate");
            dictColumn.Add("Tcs_Utgst_Amount", "Tcs Utgst Amount");
            dictColumn.Add("Tcs_Igst_Rate", "Tcs Igst Rate");
            dictColumn.Add("Tcs_Igst_Amount", "Tcs Igst Amount");
            dictColumn.Add("Warehouse_Id", "Warehouse Id");
            dictColumn.Add("Fulfillment_Channel", "Fulfillment Channel");
            dictColumn.Add("Payment_Method_Code", "Payment Method Code");
            dictColumn.Add("Credit_Note_No", "Credit Note No");
            dictColumn.Add("Credit_Note_Date", "Credit Note Date");
            dictColumn.Add("Irn_Number", "Irn Number");
            dictColumn.Add("Irn_Filing_Status", "Irn Filing Status");
            dictColumn.Add("Irn_Date", "Irn Date");
            dictColumn.Add("Irn_Error_Code", "Irn Error Code");

            // Bill-to address, customer GST ids and buyer name exist only in the B2B report, so a
            // B2C or settlement request gets the shared list alone.
            if (mode == AmazonReportRequestMode.B2B_SalesReport)
            {
                dictColumn.Add("Bill_To_City", "Bill To City");
                dictColumn.Add("Bill_To_State", "Bill To State");
                dictColumn.Add("Bill_To_Country", "Bill To Country");
                dictColumn.Add("Bill_To_Postalcode", "Bill To Postalcode");
                dictColumn.Add("Customer_Bill_To_Gstid", "Customer Bill To Gstid");
                dictColumn.Add("Customer_Ship_To_Gstid", "Customer Ship To Gstid");
                dictColumn.Add("Buyer_Name", "Buyer Name");
            }
            return dictColumn;
        }

        /// <summary>
        /// Maps a request mode to the report type code sent to the service; each defined enum value
        /// has its own case.
        /// </summary>
        public static string GetReportType(AmazonReportRequestMode mode)
        {
            switch (mode)
            {
                case AmazonReportRequestMode.B2B_SalesReport:
                    return "GET_GST_MTR_B2B_CUSTOM";

                case AmazonReportRequestMode.B2C_SalesReport:
                    return "GET_GST_MTR_B2C_CUSTOM";

                case AmazonReportRequestMode.Payment_SettlementReport:
                    return "GET_V2_SETTLEMENT_REPORT_DATA_FLAT_FILE_V2";
            }
            // Reached only for an integer cast to the enum that matches no member, so callers get
            // an empty code instead of an exception.
            return "";
        }

        /// <summary>
        /// Expects a settlement table whose rows carry amount-type, order-id, amount and header
        /// columns. It returns null when no header row is found. Otherwise it returns one detail
        /// per distinct order-id, in order of first appearance, and each detail repeats the
        /// header's settlement fields. The from_date and to_date arguments are not read.
        /// </summary>
        public static List<amazon_generate_settlement_response_detail> GetSettlementInfo(DataTable dt, string from_date, string to_date, string date_format)
        {
            List<amazon_generate_settlement_response_detail> details = new List<amazon_generate_settlement_response_detail>();
            DataRow objHeaderRow = null;
            int headerRowIndex = -1;
            // The first row with no amount-type, no order-id and a zero amount is taken as the
            // settlement header; it supplies settlement-id, the three dates and total-amount for
            // every detail.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                if (IntegrationConvert.ToString(row["amount-type"]) == "" && IntegrationConvert.ToString(row["order-id"]) == "" && IntegrationConvert.ToDouble(row["amount"]) == 0)
                {
                    objHeaderRow = row;
                    headerRowIndex = i;
                    break;
                }
            }
            // Without a header there are no settlement fields to copy, so null is returned rather
            // than an empty list.
            if (objHeaderRow == null)
                return null;

            // Records each order-id once it has been summed, so later rows of the same order are
            // skipped; the empty id is tracked too, giving at most one group for rows without an
            // order.
            List<string> lstProcessedOrder = new List<string>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (i != headerRowIndex)
                {
                    string order_id = IntegrationConvert.ToString(dt.Rows[i]["order-id"]);
                    if (!lstProcessedOrder.Contains(order_id))
                    {
                        lstProcessedOrder.Add(order_id);
                        // Single quotes are doubled so an id containing a quote still forms a
                        // valid DataTable filter expression. With an empty id the filter also
                        // matches the header row, which adds zero to amount.
                        DataRow[] rows = dt.Select("[order-id] = '" + order_id.Replace("'", "''") + "'");

                        double amount = 0, tcs = 0, charges = 0, promo = 0;
                        string narration = "";
                        foreach (var row in rows)
                        {
                            // Sorts each row's amount into one of four buckets by amount-type, and
                            // any type not listed counts toward amount. For example, rows
                            // ItemPrice 500, ItemTCS -5, ItemFees -60 and Promotion -20 give
                            // amount 500, tcs -5, charges -60 and promo -20.
                            if (IntegrationConvert.ToString(row["amount-type"]) == "ItemPrice")
                                amount += IntegrationConvert.ToDouble(row["amount"]);
                            else if (IntegrationConvert.ToString(row["amount-type"]) == "ItemTCS")
                                tcs += IntegrationConvert.ToDouble(row["amount"]);
                            else if (IntegrationConvert.ToString(row["amount-type"]) == "ItemFees")
                                charges += IntegrationConvert.ToDouble(row["amount"]);
                            else if (IntegrationConvert.ToString(row["amount-type"]) == "Promotion")
                                promo += IntegrationConvert.ToDouble(row["amount"]);
                            else
                                amount += IntegrationConvert.ToDouble(row["amount"]);

                            // Only the group without an order-id gets a narration, built as "type
                            // description amount, " for each row, so the individual entries remain
                            // visible after they are summed into one line.
                            if (string.IsNullOrWhiteSpace(order_id))
                                narration += IntegrationConvert.ToString(row["amount-type"]) + " " + IntegrationConvert.ToString(row["amount-description"]) + " " + IntegrationConvert.ToDouble(row["amount"]) + ", ";
                        }
                        // A group whose four totals are all zero produces no detail, so order-ids
                        // whose amounts cancel out, or are all zero, are left out of the result.
                        if (amount != 0 || tcs != 0 || charges != 0 || promo != 0)
                        {
                            amazon_generate_settlement_response_detail detail = new amazon_generate_settlement_response_detail();
                            detail.settlement_id = IntegrationConvert.ToString(objHeaderRow["settlement-id"]);
                            detail.settlement_start_date = IntegrationConvert.ToDateTimeString(ToDateTime(objHeaderRow["settlement-start-date"], date_format));
                            detail.settlement_end_date = IntegrationConvert.ToDateTimeString(ToDateTime(objHeaderRow["settlement-end-date"], date_format));
                            detail.settlement_deposite_date = IntegrationConvert.ToDateTimeString(ToDateTime(objHeaderRow["deposit-date"], date_format));
                            detail.total_amount = IntegrationConvert.ToDouble(objHeaderRow["total-amount"]);
                            // Rows without an order-id are reported under the fixed id OthAmount.
                            detail.order_id = order_id == "" ? "OthAmount" : order_id;
                            detail.amount = amount;
                            detail.tcs = tcs;
                            detail.charges = charges;
                            detail.promo = promo;
                            // The net payment is the plain sum of the buckets, because fees and
                            // promotions arrive with their own signs; with the example above, 500
                            // - 5 - 60 - 20 = 415.
                            detail.net_pay = amount + tcs + charges + promo;
                            detail.narration = narration;
                            details.Add(detail);
                        }
                    }
                }
            }

            return details;
        }

        /// <summary>
        /// Month-to-date counts and amounts for invoices, returns, collections, charges and TCS,
        /// serialized as a data contract.
        /// </summary>
        [DataContract]
        public class AmazonStatstics
        {
            [DataMember]
            public int TotalInvMTD_Count;
            [DataMember]
            public double TotalInvMTD_Amount;
            [DataMember]
            public int BookedInvMTD_Count;
            [DataMember]
            public double BookedInvMTD_Amount;
            [DataMember]
            public int TotalReturnMTD_Count;
            [DataMember]
            public double TotalReturnMTD_Amount;
            [DataMember]
            public int BookedReturnMTD_Count;
            [DataMember]
            public double BookedReturnMTD_Amount;
            [DataMember]
            public double PendingCollectionMTD;
            [DataMember]
            public double CollectionMTD;
            [DataMember]
            public double ChargesMTD;
            [DataMember]
            public double TCSMTD;
        }
        /// <summary>
        /// Identifies a requested report by its id, its report type code and the date range it
        /// covers.
        /// </summary>
        [DataContract]
        public class AmazonReportRequestInfo
        {
            [DataMember]
            public string ReportRequestId;
            [DataMember]
            public string ReportType;
            [DataMember]
            public DateTime StartDate;
            [DataMember]
            public DateTime EndDate;
        }

        /// <summary>
        /// Per-seller connection settings, including the seller id, the party id and two
        /// authorization tokens.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            [DataMember]
            public string seller_id;
            [DataMember]
            public string auth_token;
            [DataMember]
            public string party_id;
            [DataMember]
            public string auth_token_spapi;
        }

        /// <summary>
        /// Result of a settlement report request: the report type, the date range as strings, the
        /// generated report id and the per-order details built by GetSettlementInfo.
        /// </summary>
        [DataContract]
        public class amazon_generate_settlement_response
        {
            [DataMember]
            public string report_type;
            [DataMember]
            public string start_date;
            [DataMember]
            public string end_date;
            [DataMember]
            public string generated_report_id;
            [DataMember]
            public List<amazon_generate_settlement_response_detail> detail;
        }

        /// <summary>
        /// One per-order settlement line. The date fields hold text produced by
        /// IntegrationConvert.ToDateTimeString, and net_pay equals amount + tcs + charges + promo.
        /// </summary>
        [DataContract]
        public class amazon_generate_settlement_response_detail
        {
            [DataMember]
            public string settlement_id;
            [DataMember]
            public string settlement_start_date;
            [DataMember]
            public string settlement_end_date;
            [DataMember]
            public string settlement_deposite_date;
            [DataMember]
            public double total_amount;
            [DataMember]
            public string order_id;
            [DataMember]
            public double amount;
            [DataMember]
            public double tcs;
            [DataMember]
            public double charges;
            [DataMember]
            public double promo;
            [DataMember]
            public double net_pay;
            [DataMember]
            public string narration;
        }

        /// <summary>
        /// Pairs an order header with its line items.
        /// </summary>
        [DataContract]
        public class AmazonOrder
        {
            [DataMember]
            public AmazonOrderHeader ord;
            [DataMember]
            public List<AmazonOrderDetail> lstOrderItem;
        }

        /// <summary>
        /// Wraps a batch of orders together with a success flag and a message for the caller.
        /// </summary>
        [DataContract]
        public class AmazonOrderResp
        {
            [DataMember]
            public List<AmazonOrder> lstOrders;
            [DataMember]
            public string Message;
            [DataMember]
            public bool Success;
        }

        /// <summary>
        /// Order-level fields; the shipping address and purchase date are kept as text, not as
        /// structured values.
        /// </summary>
        [DataContract]
        public class AmazonOrderHeader
        {
            [DataMember]
            public string BuyerName;
            [DataMember]
            public string BuyerEmail;
            [DataMember]
            public string MarketplaceId;
            [DataMember]
            public string PaymentMethod;
            [DataMember]
            public double NumberOfItemsShipped;
            [DataMember]
            public double OrderTotal;
            [DataMember]
            public string ShippingAddress;
            [DataMember]
            public string OrderStatus;
            [DataMember]
            public string PurchaseDate;
            [DataMember]
            public string PurchaseOrderNumber;
            [DataMember]
            public string OrderType;
            [DataMember]
            public string RefVNo;
        }

        /// <summary>
        /// One order line, holding its quantities, price, promotion discount and tax as doubles.
        /// </summary>
        [DataContract]
        public class AmazonOrderDetail
        {
            [DataMember]
            public string ASIN;
            [DataMember]
            public string SellerSKU;
            [DataMember]
            public string Title;
            [DataMember]
            public double QuantityShipped;
            [DataMember]
            public double QuantityOrdered;
            [DataMember]
            public double ItemPrice;
            [DataMember]
            public double PromotionDiscount;
            [DataMember]
            public double ItemTax;
            [DataMember]
            public string OrderItemId;
            [DataMember]
            public string DestinationType;
        }

        /// <summary>
        /// Public static settings that GetReport reads on each call; any code that assigns them
        /// changes every later request.
        /// </summary>
        public static string m_ServiceURL = "https://mws.amazonservices.in";
        public static string m_MarketPlaceID = "A21TJRUUN4KGV";

        public static string m_DeveleoperAccessKey = "YOUR_ACCESS_KEY";
        public static string m_DeveleoperSecretKey = "YOUR_SECRET_KEY";

        public static string m_ApplicationName = "FenteMexIntegration";

        public static string m_SellerID = "YOUR_SELLER_ID";
        public static string m_AuthTokenForABSellerToABDeveloper = "YOUR_MWS_AUTH_TOKEN";

        /// <summary>
        /// Downloads a report by id into a file named report_id.ext in the report directory, then
        /// returns that path in both the message and JsonDataTable. Any exception closes the file
        /// stream and turns into an Error result that carries the exception message.
        /// </summary>
        public static IntegrationRetObject GetReport(string report_id, String ext = "zip")
        {
            Stream reportStream = null;
            try
            {
                MarketplaceWebService.MarketplaceWebServiceConfig config = new MarketplaceWebService.MarketplaceWebServiceConfig();
                config.ServiceURL = m_ServiceURL;
                config.SetUserAgentHeader(m_ApplicationName, "1", "C#");

                MarketplaceWebService.Model.GetReportRequest request = new MarketplaceWebService.Model.GetReportRequest();
                request.Merchant = m_SellerID;
                request.MWSAuthToken = m_AuthTokenForABSellerToABDeveloper;
                request.ReportId = report_id;

                // For example, report id 123 with the default extension gives a path ending in
                // \123.zip; an existing file with that name is opened and reused, not replaced.
                string strReportPath = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.AmazonReport) + "\\" + report_id + "." + ext;
                // The stream is kept in reportStream as well, so the catch block can close it if
                // the request throws.
                request.Report = reportStream = File.Open(strReportPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                MarketplaceWebService.MarketplaceWebServiceClient client = new MarketplaceWebService.MarketplaceWebServiceClient(
                                         m_DeveleoperAccessKey, m_DeveleoperSecretKey, config);
                var response = client.GetReport(request);
                System.Threading.Thread.Sleep(3000);
                request.Report.Close();
                if (File.Exists(strReportPath))
                    return new IntegrationRetObject(IntegrationReturnCode.Ok, strReportPath) { JsonDataTable = strReportPath };
                else
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error in file generating");
            }
            catch (Exception e)
            {
                // Closing the stream here releases the file handle, so a later call for the same
                // report id can open the file again.
                if (reportStream != null)
                    reportStream.Close();
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error in generating report: " + e.Message);
            }
        }

        /// <summary>
        /// Parses a date cell using one of six day, month and year orders. Null, DBNull and inputs
        /// that fail every parse attempt give IntegrationConvert.DBMinimumDate. When the manual
        /// parse throws, for example on an unknown format that leaves the month at 0, the text goes
        /// to IntegrationConvert.ToDateTimeFromString.
        /// </summary>
        public static DateTime ToDateTime(object objDate, string date_format)
        {
            if (objDate == null || objDate == DBNull.Value)
                return IntegrationConvert.DBMinimumDate;

            DateTime date = IntegrationConvert.DBMinimumDate;
            try
            {
                // Dashes become slashes and any time part is dropped. For example, "25-03-2021
                // 10:00:00" becomes "25/03/2021", then parts [25, 03, 2021]; with ddMMyyyy this
                // yields year 2021, month 3, day 25.
                string[] parts = IntegrationConvert.ToString(objDate).Replace("-", "/").Split(' ');
                parts = parts[0].Split('/');
                int yyyy = 0;
                int MM = 0;
                int dd = 0;

                if (date_format == "ddMMyyyy")
                {
                    yyyy = IntegrationConvert.ToInt32(parts[2]);
                    MM = IntegrationConvert.ToInt32(parts[1]);
                    dd = IntegrationConvert.ToInt32(parts[0]);
                }
                else if (date_format == "ddMMyy")
                {
                    yyyy = 2000 + IntegrationConvert.ToInt32(parts[2]);
                    MM = IntegrationConvert.ToInt32(parts[1]);
                    dd = IntegrationConvert.ToInt32(parts[0]);
                }
                else if (date_format == "MMddyyyy")
                {
                    yyyy = IntegrationConvert.ToInt32(parts[2]);
                    MM = IntegrationConvert.ToInt32(parts[0]);
                    dd = IntegrationConvert.ToInt32(parts[1]);
                }
                else if (date_format == "MMddyy")
                {
                    yyyy = 2000 + IntegrationConvert.ToInt32(parts[2]);
                    MM = IntegrationConvert.ToInt32(parts[0]);
                    dd = IntegrationConvert.ToInt32(parts[1]);
                }
                else if (date_format == "yyyyMMdd")
                {
                    yyyy = IntegrationConvert.ToInt32(parts[0]);
                    MM = IntegrationConvert.ToInt32(parts[1]);
                    dd = IntegrationConvert.ToInt32(parts[2]);
                }
                else if (date_format == "yyMMdd")
                {
                    yyyy = 2000 + IntegrationConvert.ToInt32(parts[0]);
                    MM = IntegrationConvert.ToInt32(parts[1]);
                    dd = IntegrationConvert.ToInt32(parts[2]);
                }

                // A year below 2000 is treated as two digits, so a 21 read under a four-digit
                // format becomes 2021. A format name not handled above leaves year 0, which
                // becomes 2000.
                if (yyyy < 2000)
                    yyyy = yyyy + 2000;
                
                date = new DateTime(yyyy, MM, dd);
                // A parse that lands exactly on the minimum date is retried through the general
                // string converter before it is returned.
                if (date == IntegrationConvert.DBMinimumDate)
                {
                    date = IntegrationConvert.ToDateTimeFromString(IntegrationConvert.ToString(objDate));
                }
                return date;
            }
            catch (Exception)
            {
                // The fallback has its own try so that a second failure still returns
                // DBMinimumDate instead of throwing to the caller.
                try
                {
                    date = IntegrationConvert.ToDateTimeFromString(IntegrationConvert.ToString(objDate));
                }
                catch (Exception)
                {
                    return IntegrationConvert.DBMinimumDate;
                }
                return date;
            }
        }

        /// <summary>
        /// Parses the first 8 characters as dd/MM/yy in en-US culture, so "25/03/21 10:00" gives 25
        /// March 2021. Blank input returns DBMinimumDate.
        /// </summary>
        public static DateTime ToDateTimeFromString(string strDate)
        {
            DateTime dtDate = IntegrationConvert.DBMinimumDate;

            if (string.IsNullOrWhiteSpace(strDate))
                return dtDate;
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US");
            // On failure TryParseExact sets dtDate to DateTime.MinValue, so DBMinimumDate is
            // returned only for blank input.
            DateTime.TryParseExact(IntegrationConvert.LeftString(strDate, 8), "dd/MM/yy", provider, System.Globalization.DateTimeStyles.None, out dtDate);
            return dtDate;
        }
        /// <summary>
        /// Same as ToDateTimeFromString, but reads the first 10 characters as dd.MM.yyyy, so
        /// "25.03.2021" gives 25 March 2021.
        /// </summary>
        public static DateTime ToDateTimeFromStringTenDigit(string strDate)
        {
            DateTime dtDate = IntegrationConvert.DBMinimumDate;

            if (string.IsNullOrWhiteSpace(strDate))
                return dtDate;
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US");
            DateTime.TryParseExact(IntegrationConvert.LeftString(strDate, 10), "dd.MM.yyyy", provider, System.Globalization.DateTimeStyles.None, out dtDate);
            return dtDate;
        }
        /// <summary>
        /// Appends a one-cell row holding the message. The description column is created only when
        /// the table has no columns, so a table that already has columns must include description,
        /// or the row assignment throws.
        /// </summary>
        public static void AddErrorResponse(DataTable dtResult, string response)
        {
            if (dtResult.Columns.Count == 0)
                dtResult.Columns.Add("description");
            DataRow row = dtResult.NewRow();
            row["description"] = response;
            dtResult.Rows.Add(row);
        }

        /// <summary>
        /// Unzips the report next to the zip file and loads the CSV whose name is built from the
        /// mode, the seller id and the two dates. Error is set when that CSV is missing, and the
        /// method still returns the result of GetDataTableFromCSV, which is null when the file
        /// cannot be read.
        /// </summary>
        public static DataTable GetExcelData(string ReportZipFilePath, AmazonReportRequestMode mode, string SellerID, DateTime FromDate, DateTime ToDate, out string Error)
        {
            Error = "";
            try
            {
                // Extraction errors are ignored, for example when files from an earlier extraction
                // already exist, so an existing CSV can still be loaded below.
                System.IO.Compression.ZipFile.ExtractToDirectory(ReportZipFilePath, System.IO.Path.GetDirectoryName(ReportZipFilePath));
            }
            catch (Exception)
            { }

            // The expected name is prefix, SellerID, "-", FromDate as yyyy_MM_dd, "-", ToDate as
            // yyyy_MM_dd, then ".csv". Settlement mode adds no prefix, so the name starts with the
            // seller id.
            string filePath = System.IO.Path.GetDirectoryName(ReportZipFilePath) + "/";
            if (mode == AmazonReportRequestMode.B2B_SalesReport)
                filePath += "GST_MTR_B2B_CUSTOM-";
            else if (mode == AmazonReportRequestMode.B2C_SalesReport)
                filePath += "GST_MTR_B2C_CUSTOM-";

            filePath += (SellerID + "-");
            filePath += FromDate.ToString("yyyy_MM_dd") + "-" + ToDate.ToString("yyyy_MM_dd");
            filePath += ".csv";

            // The missing file is only recorded in Error, so callers must check both Error and a
            // null table.
            if (!File.Exists(filePath))
                Error = "Unable to extract zip file " + ReportZipFilePath + " into " + filePath;
            return GetDataTableFromCSV(filePath, ',');
        }

        /// <summary>
        /// Loads a delimited text file into a DataTable with string columns, named from the first
        /// line. Quotes are removed and slashes in headers become underscores. An empty file
        /// returns null, and so does any exception, such as a missing file or a repeated header
        /// name.
        /// </summary>
        public static DataTable GetDataTableFromCSV(string CSVFilePath, char seperator)
        {
            try
            {
                DataTable dtCSV = new DataTable();
                var lines = File.ReadAllLines(CSVFilePath);
                if (lines == null || lines.Length == 0)
                    return null;
                // Splitting on the separator is plain text splitting, so a field that contains the
                // separator inside quotes is split into two fields.
                var columnHeader = lines[0].Split(seperator);

                foreach (string header in columnHeader)
                    dtCSV.Columns.Add(header.Replace("\"", "").Replace("/", "_"));

                for (int i = 1; i < lines.Length; i++)
                {
                    DataRow dr = dtCSV.NewRow();
                    var fields = lines[i].Split(seperator);
                    int j = 0;
                    foreach (string col in columnHeader)
                    {
                        // Each header is cleaned the same way as above, so it finds the column
                        // created for it. Fields are assigned by position, and quotes are removed
                        // from each value.
                        dr[col.Replace("\"", "").Replace("/", "_")] = IntegrationConvert.ToString(fields[j]).Replace("\"", "");
                        j++;
                    }
                    dtCSV.Rows.Add(dr);
                }
                return dtCSV;
            }
            catch (Exception)
            {
                // Every failure ends here as null, so callers cannot tell a read error from an
                // empty file without looking at the file itself.
                return null;
            }
        }
    }
}
