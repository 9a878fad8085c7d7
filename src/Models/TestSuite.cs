/*
 * Describes a suite row in the "TestSuites" table, keyed by "Id", with a description and a RunMode
 * flag.
 */
using SelroRix.Automation.Common;
using System.Runtime.Serialization;

namespace SelroRix.Automation.Framework.Models
{
    [TableName("TestSuites", "Id")]
    public sealed class TestSuite : AbstractTestModel
    {
        [DataMember(Name = "Id")]
        public override string Id { get; set; }

        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "RunMode")]
        public bool RunMode { get; set; }
    }
}
