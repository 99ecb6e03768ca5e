/*
 * Drives the WhatsAppIntegration calls against stub services and checks both the returned
 * IntegrationRetObject and what the stubs recorded. Received reads the JSON array a stub left in
 * the STUBS_DIR directory, so assertions see the request bodies actually sent. The send test buys
 * a plan for its sender before sending. The plan test reads back through CheckStatus what
 * PurchasePlan just set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Integration;
using Newtonsoft.Json.Linq;
using Xunit;
using WA = Integration.WhatsAppIntegration;

namespace Integration.Tests
{
    public class WhatsAppTests
    {
        private static JArray Received(string name)
        {
            // If STUBS_DIR is unset, GetEnvironmentVariable returns null and Path.Combine throws,
            // so the test fails before any assertion.
            return JArray.Parse(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("STUBS_DIR"), name)));
        }

        [Fact]
        public void SendWhatsAppMessage_SendsNumbersAndIdsApartWithAttachment()
        {
            string file = Path.Combine(Path.GetTempPath(), "INV-1042.pdf");
            // A real file gives the attachment a known name and size: these 25 characters are the
            // size of 25 the stub reports below.
            File.WriteAllText(file, "%PDF-1.4 invoice INV-1042");
            WA.PurchasePlan(new WA.WebPurchasePlanInfo { customerUsername = "shreeganesh_traders", plan = "MONTHLY" });
            IntegrationRetObject ret = WA.SendWhatsAppMessage(new WA.RequestInfo
            {
                url = "https://app.messageautosender.com/api/v1/message/create",
                user_name = "shreeganesh_traders",
                password = "Sg@2024",
                phone_no = "9876543210,120363041234567890@g.us,9123456780",
                message = "Invoice INV-1042",
                attachment_paths = new List<string> { file, "" }
            });

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            JArray sent = Received("whatsapp_messages.json");
            // The mixed phone_no list is split by kind: both plain numbers travel together in one
            // message's receiverMobileNo, and the group id goes alone into the second message's
            // recipientIds.
            Assert.Equal(2, sent.Count);
            Assert.Equal("9876543210,9123456780", (string)sent[0]["receiverMobileNo"]);
            // The leading '|' means the group message carries no receiverMobileNo value.
            Assert.Equal("|120363041234567890@g.us", sent[1]["receiverMobileNo"] + "|" + sent[1]["recipientIds"]);
            Assert.All(sent, s => Assert.Equal("200 Invoice INV-1042 INV-1042.pdf 25",
                string.Join(" ", s["status"], s["message"], s["files"][0]["name"], s["files"][0]["size"])));

            // A number the service refuses is an error, not a message reported as sent.
            IntegrationRetObject refused = WA.SendWhatsAppMessage(new WA.RequestInfo
            {
                url = "https://app.messageautosender.com/api/v1/message/create",
                user_name = "shreeganesh_traders",
                password = "Sg@2024",
                phone_no = "98765",
                message = "Invoice INV-1043"
            });
            Assert.Equal(IntegrationReturnCode.Error, refused.ReturnCode);
            Assert.Contains("receiverMobileNo must be numbers of 10 to 12 digits", refused.Message);
        }

        [Fact]
        public void MyOperator_PostsToDefaultAddressWithDefaultKeyOrToGivenAddress()
        {
            // With an empty apiKey and, in the first call, an empty address, both defaults apply,
            // and the stub records the configured default key text checked below.
            var info = new WA.MyOperatorInfo { apiKey = "", campaignName = "invoice_share", destination = "9822012345", userName = "Shree Ganesh Traders" };
            info.templateParams.AddRange(new[] { "INV-1042", "12,400.00", "15/03/2024" });
            info.media.filename = "INV-1042.pdf";

            IntegrationRetObject ret = WA.MyOperator("", info);
            // The same info object is changed and reused, so the second recorded request shows the
            // given key and address replacing the defaults.
            info.apiKey = "mo-live-4f1c9a2e7b";
            info.campaignName = "payment_reminder";
            info.templateParams.RemoveAt(2);
            WA.MyOperator("https://backend.api-wa.co/campaign/myoperator/api/v2", info);

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            Assert.True((bool)JObject.Parse(ret.JsonDataTable)["success"]);
            JArray sent = Received("myoperator_messages.json");
            Assert.Equal("/campaign/myoperator/api <MYOPERATOR_API_KEY> invoice_share INV-1042.pdf",
                string.Join(" ", sent[0]["path"], sent[0]["apiKey"], sent[0]["campaignName"], sent[0]["media"]["filename"]));
            Assert.Equal("/campaign/myoperator/api/v2 mo-live-4f1c9a2e7b", sent[1]["path"] + " " + sent[1]["apiKey"]);
        }

        [Fact]
        public void WebRegister_CreatesNewCustomerThenConflictsForSameOne()
        {
            var info = new WA.WebRegisterInfo { customerUsername = "patil_agencies", customerPassword = "Pa!9090", contactNumber = "9765012345", emailId = "patil@example.in" };

            // Registering the same info twice: the first call echoes the new customer back, and
            // the second is refused with the conflict text as Message.
            IntegrationRetObject ret = WA.WebRegister(info);
            IntegrationRetObject again = WA.WebRegister(info);

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            Assert.Equal("patil_agencies", (string)JObject.Parse(ret.JsonDataTable)["customerUsername"]);
            Assert.Equal(IntegrationReturnCode.Error, again.ReturnCode);
            Assert.Equal("User Already exist in third party server - Conflict message received", again.Message);
        }

        [Fact]
        public void PurchasePlan_AppliesToKnownCustomerSeenByCheckStatus_UnknownIsError()
        {
            IntegrationRetObject ret = WA.PurchasePlan(new WA.WebPurchasePlanInfo { customerUsername = "mehta_hardware", plan = "QUARTERLY", note = "Renewal" });
            IntegrationRetObject unknown = WA.PurchasePlan(new WA.WebPurchasePlanInfo { customerUsername = "no_such_customer", plan = "QUARTERLY" });
            IntegrationRetObject status = WA.CheckStatus(new WA.WebCheckStatusInfo { customerUsername = "mehta_hardware" });

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            Assert.Equal(IntegrationReturnCode.Error, unknown.ReturnCode);
            // A failed HTTP call surfaces its status code in parentheses inside Message.
            Assert.Contains("(404)", unknown.Message);
            JObject detail = JObject.Parse(status.JsonDataTable);
            // A QUARTERLY plan expires 90 days from today, written yyyy-MM-dd, so the test and the
            // stub must agree on the current day.
            Assert.Equal("9898011122 QUARTERLY " + DateTime.Today.AddDays(90).ToString("yyyy-MM-dd"),
                string.Join(" ", detail["contactNumber"], detail["plan"], detail["planExpiry"]));
        }

        [Fact]
        public void MobileLinkage_GivesQrImage()
        {
            IntegrationRetObject ret = WA.MobileLinkage(new WA.WebMobileLinkageInfo { customerUsername = "mehta_hardware", channelId = "CH-7101" });

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            // The QR image comes back as a PNG data URI in JsonDataTable, not as JSON.
            Assert.StartsWith("data:image/png;base64,", ret.JsonDataTable);
            // 22 is the length of the prefix checked above; the rest must be valid base64 whose
            // first four bytes match the ones listed.
            byte[] png = Convert.FromBase64String(ret.JsonDataTable.Substring(22));
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4));
        }
    }
}
