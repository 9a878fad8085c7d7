/*
 * Reuses the data row's value map for the "TestDataMapping" table, where both the key column and
 * Id are named "Test Case Id".
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.DataSource.Loaders;
using System.Runtime.Serialization;

namespace SelroRix.Automation.Framework.Models
{
    [TableName("TestDataMapping", "Test Case Id", LoaderType = typeof(ExcelTestDataMappingLoader))]
    public sealed class TestDataMapping : TestData
    {
        [DataMember(Name = "Test Case Id")]
        public override string Id { get; set; }
    }
}
