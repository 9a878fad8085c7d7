/*
 * Describes one step row in the "TestSteps" table, keyed by "Test Case Id": a page object, an
 * action keyword and an execution condition.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using SelroRix.Automation.Common;
using Newtonsoft.Json;

namespace SelroRix.Automation.Framework.Models
{
    [TableName("TestSteps", "Test Case Id")]
    [DebuggerDisplay("PageObject={this.PageObject},Action={this.ActionKeyword}")]
    public sealed class TestStep : AbstractTestModel
    {
        [DataMember(Name = "TS_ID")]
        public override string Id { get; set; }

        [DataMember(Name = "Test Case Id")]
        public string TestCaseId { get; set; }

        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "Page Object")]
        public string PageObject { get; set; }

        [DataMember(Name = "Action Keyword")]
        public string ActionKeyword { get; set; }

        [DataMember(Name = "Execution Condition")]
        public string ExecutionCondition { get; set; }

        /// <summary>
        /// Excluded from both data-member and JSON serialization and given an internal setter, so
        /// this flag is set at run time rather than read from the table.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public bool IsTemplate { get; internal set; }
    }
}
