/*
 * Builds geocoding request URLs for the Google Maps service, sends them as GET requests and turns
 * the JSON replies into IntegrationRetObject results. GetCoodinates and GetLocation each check
 * their input, call postData with a url_type and inspect the reply. postData takes its template
 * from GetURL and fills in the placeholders. Coordinate lookups read the first result's lat and
 * lng through a dynamic object, while location lookups go through ParseGoogleMapsResponse and
 * GetComponent with Json.NET. Transport failures come back as an empty string rather than an
 * exception, so callers find them by looking at the reply content.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Integration
{
    public static class GoogleIntegration
    {
        /// <summary>
        /// init give the URL with the respective url type.
        /// </summary>
        /// <param name="urltype"></param>
        /// <returns></returns>
        private static string GetURL(url_type urltype)
        {

            // Each template holds angle-bracket placeholders that postData replaces; any other
            // enum value yields an empty string.
            switch (urltype)
            {
                case url_type.GetLocation:
                    return "https://maps.google.com/maps/api/geocode/json?latlng=<Latitude>,<Longitude>&sensor=false&key=<APIKey>";
                case url_type.GetCoordinates:
                    return "https://maps.googleapis.com/maps/api/geocode/json?address=<PINCODE>&key=<APIKey>";
                default:
                    return "";
            }
        }

        /// <summary>
        /// sending the request . 
        /// </summary>
        /// <param name="urltype"></param>
        /// <param name="api_key"></param>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <param name="pin_code"></param>
        /// <returns></returns>
        private static string postData(url_type urltype, string api_key, string longitude = "", string latitude = "", string pin_code = "")
        {
            string url = GoogleIntegration.GetURL(urltype);

            // Only the placeholders of the chosen template are replaced, and values are inserted
            // verbatim, so callers pass them already in query-ready form.
            if (urltype == url_type.GetLocation)
            {
                url = url.Replace("<APIKey>", api_key);
                // Latitude comes before longitude in the latlng pair, so latitude "12.9" and
                // longitude "77.6" produce latlng=12.9,77.6.
                url = url.Replace("<Latitude>", latitude);
                url = url.Replace("<Longitude>", longitude);
            }
            else if (urltype == url_type.GetCoordinates)
            {
                url = url.Replace("<APIKey>", api_key);
                url = url.Replace("<PINCODE>", pin_code);
            }

            string result = string.Empty;

            WebRequest WebRequestObject = null;

            try
            {
                // This sets the process-wide protocol to TLS 1.2 before each request, which
                // affects every later connection made through ServicePointManager.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                WebRequestObject = WebRequest.Create(url); //url to  post
                // Timeout is in milliseconds, so 12000000 allows 200 minutes for a response.
                WebRequestObject.Timeout = 12000000;
                WebRequestObject.ContentType = "application/json";
                WebRequestObject.Method = "GET";

                result = string.Empty;
                // GetResponse throws on HTTP error statuses and network faults; the catch below
                // then leaves result empty, so callers receive "" instead of an exception.
                using (StreamReader sr = new StreamReader(WebRequestObject.GetResponse().GetResponseStream()))
                {
                    result = sr.ReadToEnd();
                }

                return result;
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Get the X,Y coordinats from the PIN code
        /// </summary>
        /// <param name="pin_code"></param>
        /// <param name="google_api_key"></param>
        /// <returns></returns>
        public static IntegrationRetObject GetCoodinates(string pin_code, string google_api_key = "")
        {
            // Only the pin code is required; an empty API key still goes into the URL, and the
            // service decides whether to answer.
            if (string.IsNullOrWhiteSpace(pin_code))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "pin_code missing");

            string result = postData(url_type.GetCoordinates, google_api_key, "", "", pin_code);

            dynamic geocode;
            geocode = IntegrationConvert.JsonToDynamicObject(result);


            // Both failure branches log the raw reply so that the service's own error text is
            // kept.
            if (geocode == null)
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Google API Get Coordinates Failure : " + result, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + result);
            }

            // status is compared as a dynamic value, so any status other than OK, such as
            // ZERO_RESULTS, takes this branch.
            if (geocode.status != "OK")
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Google API Get Coordinates Failure : " + result, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Google API Get Coordinates : Status is not OK " + result);
            }

            IntegrationRetObject resIntegrationRetObject = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // Latitude goes in JsonDataTable and longitude in JsonDataTableExtn; only the first
            // match is used, and results[0] expects an OK reply to hold at least one result.
            resIntegrationRetObject.JsonDataTable = geocode.results[0].geometry.location.lat;
            resIntegrationRetObject.JsonDataTableExtn = geocode.results[0].geometry.location.lng;

            return resIntegrationRetObject;
        }

        /// <summary>
        /// Get the location details from the cordinates from Google Maps API
        /// </summary>
        /// <param name="google_api_key"></param>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <returns></returns>
        public static IntegrationRetObject GetLocation(string google_api_key, string longitude, string latitude)
        {

            if (string.IsNullOrWhiteSpace(google_api_key))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "google_api_key missing");


            // Arguments follow postData's order of longitude then latitude, which is the reverse
            // of their order in the URL.
            string result = postData(url_type.GetLocation, google_api_key, longitude, latitude);

            if (string.IsNullOrWhiteSpace(result))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Google API");

            string output = "";
            // JObject.Parse throws on text that is not JSON; the empty catch turns that into an
            // empty output, which is reported below along with the raw reply.
            try
            {
                output = ParseGoogleMapsResponse(result);
            }
            catch (Exception)
            { }

            // Parsing yields an empty string when status is not OK or results is empty, for
            // example for a key the service refuses.
            if (string.IsNullOrWhiteSpace(output))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Google API Get Location : " + result);
            // Only JsonDataTable is set here, and it holds the combined address text.
            IntegrationRetObject resIntegrationRetObject = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            resIntegrationRetObject.JsonDataTable = output;
            return resIntegrationRetObject;
        }

        /// <summary>
        /// Parsed the Location Details from Google Maps API respone
        /// </summary>
        /// <param name="jsonResponse"></param>
        /// <returns></returns>
        public static string ParseGoogleMapsResponse(string jsonResponse)
        {
            JObject json = JObject.Parse(jsonResponse);

            // A missing status gives null, which also fails the comparison, so any reply that is
            // not explicitly OK returns "".
            if (json["status"]?.ToString() != "OK")
            {
                Console.WriteLine("Invalid Response or No Results Found");
                return "";
            }

            var firstResult = json["results"]?.FirstOrDefault();
            if (firstResult == null)
            {
                Console.WriteLine("No location results found.");
                return "";
            }

            // Get formatted address
            string place = firstResult["formatted_address"]?.ToString() ?? "N/A";

            // Get "locality" (City) and "administrative_area_level_1" (State) from address components
            string city = GetComponent(firstResult, "locality");
            string state = GetComponent(firstResult, "administrative_area_level_1");
            string country = GetComponent(firstResult, "country");

            // Parts are joined with single spaces and missing ones show as N/A. For example,
            // formatted_address "Main St, Springfield" with locality "Springfield" and no state
            // gives "Main St, Springfield Springfield N/A".
            return place +  " " + city + " " + state;
        }

        private static string GetComponent(JToken result, string type)
        {
            // Takes the first address component whose types array contains the requested type; ==
            // true treats a missing types array as no match, and a miss at any level ends in
            // "N/A".
            return result["address_components"]?
                .FirstOrDefault(ac => ac["types"]?.Any(t => t.ToString() == type) == true)?["long_name"]?.ToString() ?? "N/A";
        }
        /// <summary>
        /// Chooses which URL template GetURL returns and which placeholders postData fills.
        /// </summary>
        private enum url_type
        {
            GetLocation = 0,
            GetCoordinates = 1,
        }
    }
}
