using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml;
using Newtonsoft.Json;

namespace Integration
{
    /// <summary>
    /// The ERP product the library is called from
    /// </summary>
    public enum ProjectMode { ElriviaPlus, Calveria, AlignErp }

    /// <summary>
    /// Folders beside the running assembly
    /// </summary>
    public enum AbFilePath { Temp, AmazonReport, Configuration, Log }

    /// <summary>
    /// Lenient conversions shared by the integrations
    /// </summary>
    public static class IntegrationConvert
    {
        /// <summary>
        /// The date that stands for no date
        /// </summary>
        public static readonly DateTime DBMinimumDate = new DateTime(1900, 1, 1);

        private static readonly CultureInfo m_dayFirst = new CultureInfo("en-GB");

        /// <summary>
        /// The text of a value; "" for null or DBNull
        /// </summary>
        public static string ToString(object value)
        {
            if (value == null || value == DBNull.Value)
                return "";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The whole-number part of a value; 0 when it is not a number
        /// </summary>
        public static int ToInt32(object value)
        {
            decimal number = ToDecimal(value);
            return number > int.MaxValue || number < int.MinValue ? 0 : (int)number;
        }

        /// <summary>
        /// The whole-number part of a value; 0 when it is not a number
        /// </summary>
        public static long ToInt64(object value)
        {
            decimal number = ToDecimal(value);
            return number > long.MaxValue || number < long.MinValue ? 0 : (long)number;
        }

        /// <summary>
        /// The number in a value; 0 when it is not a number
        /// </summary>
        public static double ToDouble(object value)
        {
            double number;
            return double.TryParse(ToString(value).Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        private static decimal ToDecimal(object value)
        {
            decimal number;
            return decimal.TryParse(ToString(value).Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        /// <summary>
        /// The first length characters, or the whole string when it is shorter
        /// </summary>
        public static string LeftString(string value, int length)
        {
            if (value == null)
                return "";
            return value.Length <= length ? value : value.Substring(0, length);
        }

        /// <summary>
        /// The last length characters, or the whole string when it is shorter
        /// </summary>
        public static string RightString(string value, int length)
        {
            if (value == null)
                return "";
            return value.Length <= length ? value : value.Substring(value.Length - length);
        }

        /// <summary>
        /// The date as "yyyy-MM-dd HH:mm:ss"
        /// </summary>
        public static string ToDateTimeString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a date, day first ("05/03/2024" is 5 March 2024), or year first ("2024-03-05"),
        /// with or without a time; blank gives DBMinimumDate, other unreadable text throws
        /// </summary>
        public static DateTime ToDateTimeFromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return DBMinimumDate;
            return DateTime.Parse(value.Trim(), m_dayFirst, DateTimeStyles.AllowWhiteSpaces);
        }

        /// <summary>
        /// The start of the day of the date text, as "yyyy-MM-dd 00:00:00"
        /// </summary>
        public static string ToDateTime_DayStart(string value)
        {
            return ToDateTimeFromString(value).ToString("yyyy-MM-dd 00:00:00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The end of the day of the date text, as "yyyy-MM-dd 23:59:59"
        /// </summary>
        public static string ToDateTime_DayEnd(string value)
        {
            return ToDateTimeFromString(value).ToString("yyyy-MM-dd 23:59:59", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses JSON text into a dynamic object; null for blank or unparsable text
        /// </summary>
        public static dynamic JsonToDynamicObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<dynamic>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses JSON text into an object of the type; null for blank or unparsable text
        /// </summary>
        public static object JsonToClass(Type type, string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            try
            {
                return JsonConvert.DeserializeObject(json, type, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The object as JSON, under its data contract where it has one
        /// </summary>
        public static string ClassToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// The table as a JSON array of rows
        /// </summary>
        public static string DataTableToJSon(DataTable table)
        {
            return JsonConvert.SerializeObject(table);
        }

        /// <summary>
        /// The inner text of the element reached from the nodes by the dotted local names; "" when
        /// it is missing
        /// </summary>
        public static string GetXMLNodeValue(XmlNodeList nodes, string path)
        {
            XmlNode found = null;
            foreach (string name in path.Split('.'))
            {
                found = null;
                foreach (XmlNode node in nodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.LocalName == name)
                    {
                        found = node;
                        break;
                    }
                }
                if (found == null)
                    return "";
                nodes = found.ChildNodes;
            }
            return found == null ? "" : found.InnerText;
        }

        /// <summary>
        /// The bytes as Base64 text
        /// </summary>
        public static string ToBase64String(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// The folder of that name beside the running assembly, created when create is set
        /// </summary>
        public static string GetServiceExecutionDirectory(AbFilePath folder, bool create = true)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(IntegrationConvert).Assembly.Location), folder.ToString());
            if (create)
                Directory.CreateDirectory(path);
            return path;
        }
    }
}
