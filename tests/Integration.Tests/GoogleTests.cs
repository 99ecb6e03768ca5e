/*
 * Calls GoogleIntegration against the geocoding service. GetCoodinates turns a PIN code into
 * latitude and longitude, and GetLocation turns a coordinate pair back into a place. Each test
 * checks the success shape, the message for blank input and the message for a refused or empty
 * answer.
 */
using Integration;
using Xunit;

namespace Integration.Tests
{
    public class GoogleTests
    {
        [Fact]
        public void GetCoodinates_GivesLatitudeAndLongitudeOfThePin()
        {
            // The latitude comes back as a string in JsonDataTable and the longitude in
            // JsonDataTableExtn.
            IntegrationRetObject ret = GoogleIntegration.GetCoodinates("560001", "erp-maps-key-7f3c21");

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            Assert.Equal("12.9716", ret.JsonDataTable);
            Assert.Equal("77.5946", ret.JsonDataTableExtn);
        }

        [Fact]
        public void GetCoodinates_UnknownOrBlankPinIsAnError()
        {
            IntegrationRetObject unknown = GoogleIntegration.GetCoodinates("999999", "erp-maps-key-7f3c21");
            // Called without a key; whitespace alone counts as a missing pin code.
            IntegrationRetObject blank = GoogleIntegration.GetCoodinates(" ");

            Assert.Equal(IntegrationReturnCode.Error, unknown.ReturnCode);
            Assert.Contains("Status is not OK", unknown.Message);
            Assert.Contains("ZERO_RESULTS", unknown.Message);
            Assert.Equal("pin_code missing", blank.Message);
        }

        [Fact]
        public void GetLocation_GivesAddressCityAndStateOfTheNearestPlace()
        {
            // The key comes first, then the longitude and then the latitude, as the values show.
            IntegrationRetObject ret = GoogleIntegration.GetLocation("erp-maps-key-7f3c21", "77.6010", "12.9750");
            IntegrationRetObject blank = GoogleIntegration.GetLocation("", "77.6010", "12.9750");
            IntegrationRetObject refused = GoogleIntegration.GetLocation("no-such-key", "77.6010", "12.9750");

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            // Formatted address, city and state are joined with spaces, the same shape that
            // ParseGoogleMapsResponse gives.
            Assert.Equal("Mahatma Gandhi Road, Bengaluru, Karnataka 560001, India Bengaluru Karnataka", ret.JsonDataTable);
            Assert.Equal(IntegrationReturnCode.Error, blank.ReturnCode);
            // A blank key is reported by name.
            Assert.Equal("google_api_key missing", blank.Message);
            Assert.Equal(IntegrationReturnCode.Error, refused.ReturnCode);
            Assert.Contains("REQUEST_DENIED", refused.Message);
        }
    }
}
