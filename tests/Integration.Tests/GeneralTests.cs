/*
 * Checks two helpers. IntegrationRetObject.WriteDatasetSchema stores a DataSet's XSD in
 * JsonDataTableSchema, and GSPIntegrationService.GetDefaultItemUnits gives the unit map. The
 * assembly attribute makes every test class in this assembly run one at a time.
 */
using System.Data;
using System.IO;
using Integration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Integration.Tests
{
    public class GeneralTests
    {
        [Fact]
        public void WriteDatasetSchema_WritesXsdOfTheTables()
        {
            DataSet ds = new DataSet("Bills");
            DataTable table = ds.Tables.Add("Bill");
            table.Columns.Add("bill_no", typeof(string));
            table.Columns.Add("amount", typeof(double));
            IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");

            ret.WriteDatasetSchema(ds);

            DataSet read = new DataSet();
            // Reading the XSD back proves that column types survive, for example amount stays
            // double.
            read.ReadXmlSchema(new StringReader(ret.JsonDataTableSchema));
            Assert.Equal(typeof(double), read.Tables["Bill"].Columns["amount"].DataType);

            ret.JsonDataTableSchema = "kept";
            // A DataSet with no tables leaves an existing schema untouched rather than blanking
            // it.
            ret.WriteDatasetSchema(new DataSet());
            Assert.Equal("kept", ret.JsonDataTableSchema);
        }

        [Fact]
        public void GetDefaultItemUnits_AddsDefaultFirstOnlyWhenAsked()
        {
            var withDefault = GSPIntegrationService.GetDefaultItemUnits(true);
            var without = GSPIntegrationService.GetDefaultItemUnits(false);

            // With true, "Default" is the first key and the only extra one, as the count check
            // below confirms.
            Assert.Equal("Default", System.Linq.Enumerable.First(withDefault.Keys));
            Assert.False(without.ContainsKey("Default"));
            Assert.Equal(without.Count + 1, withDefault.Count);
            Assert.Equal("KILOGRAMS", without["KGS"]);
        }
    }
}
