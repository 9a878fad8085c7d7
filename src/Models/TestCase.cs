/*
 * Describes a test case row in the "TestCases" table, keyed by "Module Id", with DataMember names
 * matching the table's column headers.
 */
using SelroRix.Automation.Common;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroRix.Automation.Framework.Models
{
    [TableName("TestCases", "Module Id")]
    [DebuggerDisplay("Id={this.Id},TemplateId={this.TemplateId}")]
    public sealed class TestCase : AbstractTestModel
    {
        [DataMember(Name = "Test Case Id")]
        public override string Id { get; set; }

        [DataMember(Name = "Template Id")]
        public string TemplateId { get; set; }

        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "Module Id")]
        public string TestModuleId { get; set; }

        [DataMember(Name = "RunMode")]
        public bool RunMode { get; set; }

        [DataMember(Name = "Dependent On")]
        public string DependentOn { get; set; }

        /// <summary>
        /// Unlike the other properties, IsTemplate carries no DataMember name, so it does not map
        /// to a named column.
        /// </summary>
        public bool IsTemplate { get; set; }
    }
}
