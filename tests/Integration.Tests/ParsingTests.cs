/*
 * Checks small parsing helpers of several integrations against fixed input. These are the EasyEcom
 * marketplace id list, the TradeIndia and WooCommerce date readers, and the Google Maps response
 * parser. Each assertion pins one input shape to the exact result or exception expected for it.
 */
using System;
using Integration;
using Xunit;

namespace Integration.Tests
{
    public class ParsingTests
    {
        [Fact]
        public void EasyEcomGetEShopIDs_ListsTheMarketplacesInDeclarationOrder()
        {
            // The ids keep declaration order, which is neither numeric nor string order: 365 comes
            // before 38, and 26 before 111.
            Assert.Equal("26,111,112,151,170,171,172,173,174,175,176,177,178,179,180,220,365,38,157,158,159,160,161,275",
                EasyEcomIntegration.GetEShopIDs());
        }

        [Fact]
        public void TradeIndiaGetDate_ReadsDayMonthNameYear()
        {
            // The format is day, full English month name, then year. Anything after the year, such
            // as a time, is ignored.
            Assert.Equal(new DateTime(2020, 3, 5), TradeIndiaIntegration.GetDate("5 March 2020"));
            Assert.Equal(new DateTime(2020, 12, 31), TradeIndiaIntegration.GetDate("31 December 2020 10:15"));
            // Blank input gives DBMinimumDate rather than an exception.
            Assert.Equal(IntegrationConvert.DBMinimumDate, TradeIndiaIntegration.GetDate(" "));
            // Fewer than three parts: the general parser first.
            Assert.Equal(new DateTime(2020, 3, 5), TradeIndiaIntegration.GetDate("2020-03-05"));
        }

        [Fact]
        public void TradeIndiaGetDate_ThrowsOnUnknownMonthOrTooFewParts()
        {
            // The abbreviated month "Mar" is not recognised. A single word that the general parser
            // rejects gives an index error, because it has no second and third part.
            Assert.Throws<ArgumentOutOfRangeException>(() => TradeIndiaIntegration.GetDate("5 Mar 2020"));
            Assert.Throws<IndexOutOfRangeException>(() => TradeIndiaIntegration.GetDate("soon"));
        }

        [Fact]
        public void WooCommerceGetDate_ParsesThenSplitsByHand()
        {
            // Either path gives "yyyy-MM-dd HH:mm:ss".
            Assert.Equal("2024-03-05 10:20:30", WooCommerceIntegration.GetDate("2024-03-05T10:20:30"));
            // DateTime.Parse refuses this; the split by 'T', '-' and ':' reads it.
            Assert.Equal("2024-03-05 10:20:30", WooCommerceIntegration.GetDate("2024-03-05T10:20:30:00"));
        }

        /// <summary>
        /// Shared address components: a sublocality, the locality, the first-level administrative
        /// area and the country. Only the locality and the administrative area are expected to show
        /// up, as city and state.
        /// </summary>
        private const string Components = "\"address_components\":[" +
            "{\"long_name\":\"Andheri East\",\"types\":[\"sublocality\"]}," +
            "{\"long_name\":\"Mumbai\",\"types\":[\"locality\",\"political\"]}," +
            "{\"long_name\":\"Maharashtra\",\"types\":[\"administrative_area_level_1\",\"political\"]}," +
            "{\"long_name\":\"India\",\"types\":[\"country\"]}]";

        [Fact]
        public void GoogleParseGoogleMapsResponse_GivesPlaceCityAndState()
        {
            string ok = "{\"status\":\"OK\",\"results\":[{\"formatted_address\":\"Andheri East, Mumbai 400069\"," + Components + "}," +
                "{\"formatted_address\":\"Second\",\"address_components\":[]}]}";
            string bare = "{\"status\":\"OK\",\"results\":[{\"address_components\":[{\"long_name\":\"X\"}]}]}";

            // Only the first result is used; the second, with its empty components, is ignored.
            Assert.Equal("Andheri East, Mumbai 400069 Mumbai Maharashtra", GoogleIntegration.ParseGoogleMapsResponse(ok));
            // A missing formatted_address and components without types give "N/A" for each of the
            // three parts.
            Assert.Equal("N/A N/A N/A", GoogleIntegration.ParseGoogleMapsResponse(bare));
        }

        [Fact]
        public void GoogleParseGoogleMapsResponse_BlankWhenStatusNotOkOrNoResults()
        {
            // A status other than OK gives blank, whatever the rest of the response holds.
            Assert.Equal("", GoogleIntegration.ParseGoogleMapsResponse("{\"status\":\"ZERO_RESULTS\",\"results\":[]}"));
            Assert.Equal("", GoogleIntegration.ParseGoogleMapsResponse("{\"status\":\"REQUEST_DENIED\",\"error_message\":\"key\"}"));
            // A response with no status at all is also blank, even when it has results.
            Assert.Equal("", GoogleIntegration.ParseGoogleMapsResponse("{\"results\":[{\"formatted_address\":\"A\"}]}"));
            // OK with an empty results array is blank too.
            Assert.Equal("", GoogleIntegration.ParseGoogleMapsResponse("{\"status\":\"OK\",\"results\":[]}"));
        }
    }
}
