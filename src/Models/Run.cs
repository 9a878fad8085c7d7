/*
 * Records how a suite, a case or a step ran, each run keeping the model it ran along with that
 * model's Id and Description. A suite run collects case runs and a case run collects step runs,
 * while suite and case runs each keep a case-blind map of named results. Implicit conversions let
 * a TestSuite, TestCase or TestStep be passed where its run type is expected.
 */
using SelroRix.Automation.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SelroRix.Automation.Framework.Models
{ 
    public class TestRun<TModel> where TModel : AbstractTestModel
    {
        public string Id { get; set; }       

        public string Description { get; set; }

        public bool Success { get; set; }

        public TModel Model { get; set; }
    }

    public sealed class TestSuiteRun : TestRun<TestSuite>
    {
        private Dictionary<string, string> m_allResults;

        private List<TestCaseRun> m_tcRuns;

        public List<TestCaseRun> TestCaseRuns
        {
            get
            {
                // Created on first read and stored, so the list is never null and every caller
                // adds to the same instance.
                this.m_tcRuns = m_tcRuns ?? new List<TestCaseRun>();
                return this.m_tcRuns;
            }
        }

        public string ReportFile { get; internal set; }

        public string Browser { get; set; }

        public void AddResult(string name, string value)
        {
            // Assigning through the indexer replaces an existing value, and names that differ only
            // in case, such as "Total" and "total", share one entry.
            this.AllResults[name] = value;
        }

        public Dictionary<string, string> AllResults
        {
            get
            {
                this.m_allResults = m_allResults ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                return this.m_allResults;
            }
        }

        public static implicit operator TestSuiteRun(TestSuite module)
        {
            // Each conversion builds a new run, so converting one suite twice gives two runs with
            // separate case lists and results.
            return new TestSuiteRun { Id = module.Id, Description = module.Description, Model = module };
        }
    }

    public sealed class TestCaseRun : TestRun<TestCase>
    {
        private Dictionary<string, string> m_allResults;

        private List<TestStepRun> m_tsRuns;

        public List<TestStepRun> TestStepRuns
        {
            get
            {
                this.m_tsRuns = m_tsRuns ?? new List<TestStepRun>();
                return this.m_tsRuns;
            }
        }     

        public Dictionary<string, string> AllResults
        {
            get
            {
                this.m_allResults = m_allResults ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                return this.m_allResults;
            }
        }

        public static implicit operator TestCaseRun(TestCase tc)
        {
            return new TestCaseRun { Id = tc.Id, Description = tc.Description, Model = tc };
        }
    }

    public sealed class TestStepRun : TestRun<TestStep>
    {
        /// <summary>
        /// JsonProperty lets Json.NET set Result on deserialization despite the internal setter.
        /// </summary>
        [JsonProperty]
        public TestStepResult Result { get; internal set; }

        public TestCaseRun TemplateRun { get; set; }

        public Exception Error { get; set; }

        public string ScreenSnapshot { get; set; }

        public static implicit operator TestStepRun(TestStep step)
        {
            return new TestStepRun {Id= step.Id, Description = step.Description, Model = step };
        }
    }
}
