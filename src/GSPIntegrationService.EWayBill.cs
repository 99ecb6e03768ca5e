/*
 * Builds, submits and cancels e-way bills through a remote service. GetEWayBills turns
 * EWayDataInput rows into a BillUploadMain of BillUpload and BillDetailUpload objects, and records
 * validation problems as rows in the caller's result DataTable. GenerateEWayBill posts each bill,
 * fetches its details and a printable PDF, and saves the PDF to a temp folder; CancelEWayBill
 * posts a cancel request for each detail row. GetToken supplies the auth token that the generate
 * call takes as a parameter, and every call builds its address with getUrl, which signals failure
 * with text starting with "Error". The shared DataTable collects status rows per document and is
 * returned as JSON beside a JSON list of EWayResponse objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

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
				/// Builds the compact single-line JSON cancel body for one bill: its e-way bill
				/// number, a fixed reason code and a fixed remark. The sek argument is not read.
				/// </summary>
				private static string GetDataForCancel(CancelEWayInput.DetailInfo dr, string sek)
				{
					dynamic body = new JObject();
					body.ewbNo = dr.eway_bill_no;
					body.cancelRsnCode = 2;
					body.cancelRmrk = "Cancelled the order";
					return body.ToString(Formatting.None);
				}
				#endregion

				#region Gets Authorization
				/// <summary>
				/// Fetches an auth token with a GET to the authenticate URL. On success the token
				/// comes back as the message of an Ok result. An Error result is returned when the
				/// URL cannot be built, the reply is blank, it does not deserialize, its status is
				/// 0 or its authtoken is blank.
				/// </summary>
				public static IntegrationRetObject GetToken(string userGstin, string eway_user_name, string eway_password)
				{
					string cn = string.Empty;
					//-------------------------------------------------------------------
					cn = getUrl(urlType.EWBAuthenticate, userGstin, "", "", "", "", "", eway_user_name, eway_password);
					if (cn.StartsWith("Error")) return new IntegrationRetObject(IntegrationReturnCode.Error, cn);

					cn = postData(cn, "", requestType.Get);
					if (string.IsNullOrWhiteSpace(cn)) return new IntegrationRetObject(IntegrationReturnCode.Error, "Access token not found");

					//------------------------------------------------------------------- 
					//Deserialize to object using Json.NET 
					AccessTokenResponse tk = IntegrationConvert.JsonToClass(typeof(AccessTokenResponse), cn) as AccessTokenResponse;
					if (tk == null || tk.status == 0 || string.IsNullOrWhiteSpace(tk.authtoken)) return new IntegrationRetObject(IntegrationReturnCode.Error, "Access token not found.");

					return new IntegrationRetObject(IntegrationReturnCode.Ok, tk.authtoken);
				}
				#endregion

				/// <summary>
				/// Posts every bill in info.billLists, one request per bill, and writes one status
				/// row per bill to dtResult. Both URLs are built once from the first bill's
				/// userGstin, so every bill in the batch is sent under that GSTIN. Any exception,
				/// including one from a network call, ends the batch; it is logged and returned as
				/// an Error naming this method.
				/// </summary>
				public static IntegrationRetObject GenerateEWayBill(string company_name, string token, BillUploadMain info, DataTable dtResult, string mail_to, string eway_user_name, string eway_password)
				{
					if (info == null || info.billLists == null || info.billLists.Count <= 0) return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: info");

					string cn = string.Empty;
					List<byte[]> mailPdfs = new List<byte[]>();
					try
					{
						string userGstin = info.billLists[0].userGstin;

						string url = string.Empty;
						cn = string.Empty;
						url = getUrl(urlType.EWBGenerate, userGstin, token, "","","","", eway_user_name, eway_password);
						if (url.StartsWith("Error")) return new IntegrationRetObject(IntegrationReturnCode.Error, url);

						// The print URL is resolved before the loop, so a bad print URL fails the
						// call before any bill is posted.
						string url_print = getUrl(urlType.EWBPrint, userGstin, token,"","","","", eway_user_name, eway_password);
						if (url_print.StartsWith("Error")) return new IntegrationRetObject(IntegrationReturnCode.Error, url_print);

						List<EWayResponse> responseList = new List<EWayResponse>();
						foreach (BillUpload bl in info.billLists)
						{
							// GetBillDataJson turns the bill into its request body; the same url
							// is reused for each bill.
							cn = GetBillDataJson(bl);
							cn = postData(url, cn, requestType.Post);

							//---------------------------------------------------------------------
							//Deserialize to object using Json.NET
							GenerateSuccessResponse generated = IntegrationConvert.JsonToClass(typeof(GenerateSuccessResponse), cn) as GenerateSuccessResponse;
							int Status = 0;
							double rate = 0;
							string msg = string.Empty;
							string request_id = string.Empty;
							EWayResponse exRes = new EWayResponse();
							// A reply counts as success only when it deserializes and carries a
							// non-blank ewayBillNo; anything else, including an error reply, goes
							// to the else branch with the raw reply text.
							if (generated != null && !string.IsNullOrWhiteSpace(generated.ewayBillNo))
							{
								exRes.Success = true;
								exRes.bill_id = bl.bill_id;
								exRes.eway_bill_no = generated.ewayBillNo;
								exRes.AckDt = generated.ewayBillDate;
								exRes.EwbValidTill = generated.validUpto;
								exRes.doc_no = bl.docNo;
								exRes.doc_date = bl.docDate;
								exRes.rate = rate;
								exRes.message = msg;
								exRes.request_id = request_id;
								exRes.status = Status;
								rate = 2;

								// The status column packs three parts split by '|': "Success", the
								// bill date and the valid-until value.
								GSPIntegrationService.AddEWayResponse(dtResult, bl.docNo, generated.ewayBillNo, "Success|" + generated.ewayBillDate + "|" + generated.validUpto);

								// The detail lookup needs the new bill number, so it can only run
								// after generation succeeds. A failure to build this URL returns
								// at once as an Error, and the EWayResponse list and PDFs gathered
								// so far are not returned; rows already written to dtResult stay
								// in the caller's table.
								string detailUrl = GSPIntegrationService.TaxPro.getUrl(GSPIntegrationService.TaxPro.urlType.EWBGetDetail, userGstin, token, "", "", generated.ewayBillNo, "", eway_user_name, eway_password);
								if (detailUrl.StartsWith("Error")) return new IntegrationRetObject(IntegrationReturnCode.Error, detailUrl);
								string details = GSPIntegrationService.TaxPro.postData(detailUrl, "", GSPIntegrationService.TaxPro.requestType.Get);

								// The detail JSON fetched just above is posted as the body of the
								// print request, which answers with the PDF bytes.
								byte[] pdfBytes = GSPIntegrationService.TaxPro.postDataGetByteArray(url_print, details, GSPIntegrationService.TaxPro.requestType.Post);

								string mail_filename = string.Empty;
								// A failure to save the PDF does not fail the bill. Its bytes are
								// then left out of ListDocumentFile, and the bill has no PDF path.
								try
								{
									// The file is named after the e-way bill number, so generating
									// the same number again overwrites the earlier file in the
									// temp folder.
									mail_filename = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Temp, false) + "\\" + generated.ewayBillNo + ".pdf";
									File.WriteAllBytes(mail_filename, pdfBytes);
									// mailPdfs gets bytes only for PDFs that saved, so its entries
									// do not line up by index with responseList.
									mailPdfs.Add(pdfBytes);
								}
								catch (Exception) { mail_filename = string.Empty; }

								// Mail text for the caller to send, naming the invoice number,
								// party and e-way bill number.
								exRes.eway_mail_message = "Dear  " + Environment.NewLine + " Enclosed with kindly find Eway Bill Generated for " + Environment.NewLine + "Invoice No : " + bl.docNo + Environment.NewLine + "Party : " + bl.toTrdName + Environment.NewLine + "EWay Bill No : " + generated.ewayBillNo + Environment.NewLine + Environment.NewLine + "Regards" + Environment.NewLine + "Team CalveRia";
								exRes.eway_mail_pdfPath = mail_filename;
							}
							else
							{
								Status = 0;
								rate = 0;
								msg = "Error: resp is null " + cn;
								GSPIntegrationService.AddEWayResponse(dtResult, bl.docNo, "", msg);
							}
							// A failed bill still adds an EWayResponse; it keeps the defaults of a
							// new object, so bill_id and doc_no stay unset.
							responseList.Add(exRes);
						}
						// The message carries dtResult as JSON, which includes any rows the caller
						// added before this call.
						return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.DataTableToJSon(dtResult))
						{
							JsonDataTable = IntegrationConvert.ClassToJson(responseList),
							ListDocumentFile = mailPdfs
						};
					}
					catch (Exception ex)
					{
						ABLogger.LogException(MethodInfo.GetCurrentMethod(), ex, ex.Message, "");
						return new IntegrationRetObject(IntegrationReturnCode.Error, "API: " + MethodInfo.GetCurrentMethod() + Environment.NewLine + ex.Message);
					}
				}

				/// <summary>
				/// Cancels each bill in info.detail with its own POST and writes one row per bill
				/// to dtResult. info is not checked for null; a null info or detail list throws
				/// inside the try and comes back as an Error result.
				/// </summary>
				public static IntegrationRetObject CancelEWayBill(CancelEWayInput info, DataTable dtResult)
				{
					try
					{
						//----------------------------------------------------------
						string url = string.Empty;
						url = getUrl(urlType.EWBCancel, info.userGstin, info.token, "", "", "", "", info.eway_user_name, info.eway_password);
						if (url.StartsWith("Error")) return new IntegrationRetObject(IntegrationReturnCode.Error, url);

						List<EWayResponse> responseList = new List<EWayResponse>();
						foreach (CancelEWayInput.DetailInfo dr in info.detail)
						{
							//---------------------------------------------------
							if (string.IsNullOrWhiteSpace(dr.eway_bill_no))
							{
								// A blank bill number is reported and skipped without a request,
								// keyed by the voucher number.
								GSPIntegrationService.AddEWayResponse(dtResult, dr.vno, "", "Error: EWay bill No. Blank");
								continue;
							}

							// A cancel date counts as set only when it differs from DBMinimumDate
							// and falls after the year 2000; such bills are reported as already
							// cancelled and skipped.
							if (dr.eway_cancel_date != IntegrationConvert.DBMinimumDate && dr.eway_cancel_date.Year > 2000)
							{
								GSPIntegrationService.AddEWayResponse(dtResult, dr.vno, "", "Error: EWay bill already Canceled");
								continue;
							}
							//---------------------------------------------------
							string json = GetDataForCancel(dr, "");

							string resp = postData(url, json, requestType.Post);

							Integration.GSPIntegrationService.TaxPro.EWay.CancelSuccessResponse cancel = IntegrationConvert.JsonToClass(typeof(Integration.GSPIntegrationService.TaxPro.EWay.CancelSuccessResponse), resp) as Integration.GSPIntegrationService.TaxPro.EWay.CancelSuccessResponse;
							// As with generation, success needs a reply that deserializes with a
							// non-blank ewayBillNo; otherwise the raw reply goes into the error
							// row.
							if (cancel != null && !string.IsNullOrWhiteSpace(cancel.ewayBillNo))
							{
								GSPIntegrationService.AddEWayResponse(dtResult, dr.vno, cancel.ewayBillNo, "Success|" + cancel.cancelDate);

								EWayResponse exRes = new EWayResponse();
								exRes.Success = true;
								exRes.bill_id = dr.vid;
								exRes.AckDt = cancel.cancelDate;
								// Unlike generation, responseList holds only the successful cancellations.
								responseList.Add(exRes);
							}
							else
							{
								GSPIntegrationService.AddEWayResponse(dtResult, dr.vno, "", "Error: Resp is null " + resp);
							}
						}
						return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.DataTableToJSon(dtResult))
						{
							JsonDataTable = IntegrationConvert.ClassToJson(responseList)
						};
					}
					catch (Exception ex)
					{
						ABLogger.LogException(MethodInfo.GetCurrentMethod(), ex, ex.Message, "");
						return new IntegrationRetObject(IntegrationReturnCode.Error, "API: " + MethodInfo.GetCurrentMethod() + Environment.NewLine + ex.Message);
					}
				}

				#region Local Functions
				/// <summary>
				/// Swaps two ints in place; SetAsPerReturn passes fields of a BillUpload by ref, so
				/// the bill itself changes.
				/// </summary>
				private static void Swap(ref int value1, ref int value2)
				{
					int tmp = value1;
					value1 = value2;
					value2 = tmp;
				}
				private static void Swap(ref string value1, ref string value2)
				{
					string tmp = value1;
					value1 = value2;
					value2 = tmp;
				}
				/// <summary>
				/// For a sales return, exchanges every from/to pair: state codes, both address
				/// lines, GSTIN, pincode, place and trade name. It compares the int stored from
				/// SubSupplyType.GetHashCode(), which for an enum is its underlying value. Any
				/// other sub supply type leaves the bill as it is. It runs after all fields are
				/// filled, so the swap sees the final values.
				/// </summary>
				private static void SetAsPerReturn(BillUpload bill)
				{
					if (bill.subSupplyType != SubSupplyType.SalesReturn.GetHashCode()) return;

					Swap(ref bill.actFromStateCode, ref bill.actToStateCode);
					Swap(ref bill.fromAddr1, ref bill.toAddr1);
					Swap(ref bill.fromAddr2, ref bill.toAddr2);
					Swap(ref bill.fromGstin, ref bill.toGstin);
					Swap(ref bill.fromPincode, ref bill.toPincode);
					Swap(ref bill.fromPlace, ref bill.toPlace);
					Swap(ref bill.fromStateCode, ref bill.toStateCode);
					Swap(ref bill.fromTrdName, ref bill.toTrdName);
				}
				#endregion
				/// <summary>
				/// Maps input rows to a BillUploadMain ready for GenerateEWayBill. Validation
				/// problems (state codes, GSTIN and transporter ID lengths, units, an existing bill
				/// number) are only added to dtResult; the bill is still built and added. A null or
				/// empty input returns null with an empty error_message, while an exception returns
				/// null with the exception message.
				/// </summary>
				public static BillUploadMain GetEWayBills(List<EWayDataInput> input, DataTable dtResult, ProjectMode project_mode, out string error_message)
				{
					error_message = string.Empty;
					try
					{
						if (input == null || input.Count <= 0) return null;

						BillUploadMain billList = new BillUploadMain();
						billList.version = "1.0.0621";

						Dictionary<string, string> unit = GSPIntegrationService.GetDefaultItemUnits(false);

						foreach (EWayDataInput dr in input)
						{
							BillUpload bill = new BillUpload();

							//----- check country -------
							if (string.IsNullOrWhiteSpace(IntegrationConvert.ToString(dr.party_country)))
							{
								// A blank country is set to "IN" on the input row itself, so the
								// caller's object changes too.
								dr.party_country = "IN";
							}

							// A bill number with no cancel date is reported as already generated,
							// but the bill is still built.
							if (dr.eway_cancel_date == IntegrationConvert.DBMinimumDate && !string.IsNullOrWhiteSpace(dr.eway_bill_no))
							{
								GSPIntegrationService.AddEWayResponse(dtResult, dr.vno, "", "EWay Bill No (" + dr.eway_bill_no + ") already generated");
							}

							bill.genMode = "Excel";

							bill.bill_id = dr.vid;
							bill.fromTrdName = dr.location_name;
							bill.userGstin = dr.location_gst_no;
							bill.fromGstin = dr.location_gst_no;
							bill.fromAddr1 = dr.location_address;
							bill.fromAddr2 = "";
							bill.fromPlace = dr.location_city_name;
							bill.fromPincode = dr.location_pin;
							bill.fromStateCode = dr.location_state_code;
							// Valid from-state codes run from 1 to 98; 0 or 99 and above are
							// flagged.
							if (bill.fromStateCode < 1 || bill.fromStateCode >= 99) GSPIntegrationService.AddEWayResponse(dtResult, dr.vno, "", "Invalid From State Code");

							// An actual from-state code of 0 means none was given, so the
							// location's state code is used.
							if (dr.actual_from_state_code != 0) bill.actFromStateCode = dr.actual_from_state_code;
							else bill.actFromStateCode = dr.location_state_code;

							// A sales return is sent as supply type "I" and every other sub type
							// as "O".
							if (dr.subSupplyType == SubSupplyType.SalesReturn) bill.supplyType = "I";
							else bill.supplyType = "O";

							bill.subSupplyType = dr.subSupplyType.GetHashCode();
							if (dr.subSupplyType == SubSupplyType.Others) bill.subSupplyDesc = "MDS";
							else bill.subSupplyDesc = "";

							bill.docType = dr.docType.ToString();

							bill.docNo = dr.vno;
							bill.docDate = dr.vdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
							//-----------------------

							//--------------
							bill.toGstin = dr.party_gst_no;
							// A blank party GSTIN becomes "URP", which is exempt from the
							// 15-character length check below.
							if (string.IsNullOrWhiteSpace(bill.toGstin)) bill.toGstin = "URP";
							if (bill.toGstin != "URP" && bill.toGstin.Length != 15)
							{
								GSPIntegrationService.AddEWayResponse(dtResult, dr.vno, "", "Party GSTNo length should be 15 only");
							}
							bill.transType = dr.trans_type.GetHashCode();
							bill.TotNonAdvolVal = 0.0;

							bill.toTrdName = dr.party_name;
							bill.toAddr1 = dr.party_address1;
							bill.toAddr2 = dr.party_address2;
							// The country matches "IN" or "INDIA" in any case. A foreign party
							// with a port state code gets toStateCode 99 and takes its actual
							// state and, if set, its pincode from the port. One without a port
							// gets fixed values with both state codes at 99.
							if (dr.party_country.ToUpper() == "IN" || dr.party_country.ToUpper() == "INDIA")
							{
								bill.toPlace = dr.destination;
								bill.toStateCode = dr.party_state_code;
								bill.actToStateCode = dr.actual_to_state_code;
								bill.toPincode = dr.party_pin;
								if (bill.toStateCode < 1 || bill.toStateCode >= 99) GSPIntegrationService.AddEWayResponse(dtResult, dr.vno, "", "Invalid To State Code");
							}
							else if (dr.port_state_code != 0)
							{
								bill.toPlace = dr.destination;
								bill.toStateCode = 99;
								if (dr.port_pin != 0) bill.toPincode = dr.port_pin;
								else bill.toPincode = dr.party_pin;
								bill.actToStateCode = dr.port_state_code;
							}
							else
							{
								bill.toPlace = "Other Countries";
								bill.toStateCode = 99;
								bill.toPincode = 999999;
								bill.actToStateCode = bill.toStateCode;
							}

							bill.transMode = dr.trans_mode.GetHashCode();
							bill.transDistance = dr.distance;
							bill.transporterName = dr.transporter_name;
							bill.transporterId = dr.transporter_gstn;
							if (!string.IsNullOrWhiteSpace(bill.transporterId) && bill.transporterId.Length != 15)
							{
								GSPIntegrationService.AddEWayResponse(dtResult, dr.vno, "", "Transporter GSTNo length should be 15 only");
							}
							bill.transDocNo = dr.transporter_doc_no;
							if (dr.transporter_doc_date != IntegrationConvert.DBMinimumDate) bill.transDocDate = dr.transporter_doc_date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
							else bill.transDocDate = "";
							// Spaces and hyphens are stripped, so "AB 12-CD 3456" becomes
							// "AB12CD3456".
							bill.vehicleNo = dr.vehicle_no.Replace(" ", "").Replace("-", "");
							bill.vehicleType = "R";

							double maxTaxableAmount = 0.0;
							double BillLineAmounts = 0;
							// Line amounts are rounded to 2 places one by one, while tax and cess
							// are summed raw and only the bill totals are rounded after the loop.
							foreach (EWayDataInputDetail item in dr.detail)
							{
								Integration.GSPIntegrationService.TaxPro.EWay.BillDetailUpload billDetail = new Integration.GSPIntegrationService.TaxPro.EWay.BillDetailUpload();

								double taxable = item.taxable;

								billDetail.itemNo = item.sequence;
								billDetail.productName = GSPIntegrationService.RemoveSpecialCharacter(item.item_name);
								billDetail.productDesc = GSPIntegrationService.RemoveSpecialCharacter(item.item_description);
								billDetail.hsnCode = item.hsn_code;
								billDetail.quantity = item.qty;
								billDetail.qtyUnit = item.unit_name.ToUpper();
								// Units are compared after upper-casing with the keys of the
								// default unit dictionary; an unknown unit is reported but still
								// sent.
								if (!unit.ContainsKey(billDetail.qtyUnit))
								{
									GSPIntegrationService.AddEWayResponse(dtResult, dr.vno + ", Item: " + billDetail.productName, "", "Invalid Unit: " + billDetail.qtyUnit);
								}
								billDetail.taxableAmount = Math.Round(taxable, 2);
								// mainHsnCode follows the line with the strictly largest rounded
								// taxable amount: with 500.00 then 500.00, the first line keeps
								// it, and if no line is above zero it stays unset.
								if (billDetail.taxableAmount > maxTaxableAmount)
								{
									maxTaxableAmount = billDetail.taxableAmount;
									bill.mainHsnCode = billDetail.hsnCode;
								}
								//---------------------------------------

								//--------------IGST as applicable for GST bill---------
								bill.cgstValue = bill.cgstValue + item.cgst_tax_amount;
								billDetail.cgstRate = item.cgst_tax_rate;
								bill.sgstValue = bill.sgstValue + item.sgst_tax_amount;
								billDetail.sgstRate = item.sgst_tax_rate;
								bill.igstValue = bill.igstValue + item.igst_tax_amount;
								billDetail.igstRate = item.igst_tax_rate;
								bill.cessValue = bill.cessValue + item.cess_amount;
								billDetail.cessRate = 0.0;
								billDetail.cessNonAdvol = 0.0;
								billDetail.cessAmount = Math.Round(item.cess_amount, 2);
								bill.totalValue = bill.totalValue + billDetail.taxableAmount;
								// Each line's gross is its rounded taxable amount plus its tax and
								// cess; the sum is used for OthValue and totInvValue.
								BillLineAmounts = BillLineAmounts + (billDetail.taxableAmount + item.tax_amount + item.cess_amount);
								//------------- END ---------------

								bill.itemList.Add(billDetail);
							}
							// OthValue holds whatever the bill amount has beyond the line totals,
							// e.g. 1180.40 - 1180.00 = 0.40; it goes negative when the lines add
							// up to more.
							bill.OthValue = Math.Round((dr.bill_amount - BillLineAmounts), 2);
							// One project mode uses the bill amount as the invoice value and the
							// other uses the summed line amounts; any other mode leaves
							// totInvValue at 0.
							if (project_mode == ProjectMode.Calveria) bill.totInvValue = dr.bill_amount;
							else if (project_mode == ProjectMode.AlignErp) bill.totInvValue = BillLineAmounts;

							bill.cgstValue = Math.Round(bill.cgstValue, 2);
							bill.sgstValue = Math.Round(bill.sgstValue, 2);
							bill.igstValue = Math.Round(bill.igstValue, 2);
							bill.cessValue = Math.Round(bill.cessValue, 2);
							bill.totalValue = Math.Round(bill.totalValue, 2);
							bill.totInvValue = Math.Round(bill.totInvValue, 2);
							SetAsPerReturn(bill);
							billList.billLists.Add(bill);
						}
						return billList;
					}
					catch (Exception ex)
					{
						error_message = ex.Message;
						return null;
					}
				}

				#region EWay Upload
				/// <summary>
				/// Request body for one bill. Serializers that honor DataContract, Json.NET among
				/// them, send only the [DataMember] fields, so genMode, bill_id, EWayBillNo and
				/// EWayCancelDate stay local.
				/// </summary>
				[DataContract]
				public class BillUpload
				{
					//user entered values
					public string genMode;
					[DataMember]
					public string userGstin;
					[DataMember]
					public string supplyType;
					[DataMember]
					public int subSupplyType;
					[DataMember(IsRequired = false)]
					public string subSupplyDesc;
					[DataMember]
					public string docType;
					[DataMember]
					public string docNo;
					[DataMember]
					public string docDate;
					[DataMember]
					public int transType;
					[DataMember]
					public string fromGstin;
					[DataMember]
					public string fromTrdName;
					[DataMember]
					public string fromAddr1;
					[DataMember]
					public string fromAddr2;
					[DataMember]
					public string fromPlace;
					[DataMember]
					public int fromPincode;
					[DataMember]
					public int fromStateCode;
					[DataMember]
					public int actFromStateCode;
					[DataMember]
					public string toGstin;
					[DataMember]
					public string toTrdName;
					[DataMember]
					public string toAddr1;
					[DataMember]
					public string toAddr2;
					[DataMember]
					public string toPlace;
					[DataMember]
					public int toPincode;
					[DataMember]
					public int toStateCode;
					[DataMember]
					public int actToStateCode;

					[DataMember]
					public double totalValue;
					[DataMember]
					public double cgstValue;
					[DataMember]
					public double sgstValue;
					[DataMember]
					public double igstValue;
					[DataMember]
					public double cessValue;
					[DataMember]
					public double TotNonAdvolVal;
					[DataMember]
					public double OthValue;
					[DataMember]
					public double totInvValue;
					[DataMember]
					public int transMode;
					[DataMember]
					public double transDistance;
					[DataMember]
					public string transporterName;
					[DataMember]
					public string transporterId;
					[DataMember]
					public string transDocNo;
					[DataMember]
					public string transDocDate;
					[DataMember]
					public string vehicleNo;
					[DataMember]
					public string vehicleType;
					[DataMember]
					public string mainHsnCode;
					/// <summary>
					/// EmitDefaultValue = false drops a null itemList from the output; the
					/// constructor starts it as an empty list.
					/// </summary>
					[DataMember(EmitDefaultValue = false, Order = 34)]
					public List<BillDetailUpload> itemList;

					public string bill_id;
					public string EWayBillNo;
					public string EWayCancelDate;
					public BillUpload()
					{
						itemList = new List<BillDetailUpload>();
					}
				}

				/// <summary>
				/// One item line of a bill; cessAmount has no [DataMember], so it is not sent even
				/// though GetEWayBills fills it.
				/// </summary>
				[DataContract]
				public class BillDetailUpload
				{
					[DataMember]
					public int itemNo;
					[DataMember]
					public string productName;
					[DataMember]
					public string productDesc;
					[DataMember]
					public string hsnCode;
					[DataMember]
					public double quantity;
					[DataMember]
					public string qtyUnit;
					[DataMember]
					public double taxableAmount;
					[DataMember]
					public double sgstRate;
					[DataMember]
					public double cgstRate;
					[DataMember]
					public double igstRate;
					[DataMember]
					public double cessRate;
					[DataMember]
					public double cessNonAdvol;
					public double cessAmount;
				}

				[DataContract]
				public partial class BillUploadMain
				{
					/// <summary>
					/// The Order values make version come before billLists in the serialized
					/// output.
					/// </summary>
					[DataMember(Order = 1)]
					public string version;
					[DataMember(Order = 2)]
					public List<BillUpload> billLists;
				}

				#endregion
			}
		}
	}
}
