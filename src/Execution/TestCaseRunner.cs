/*
 * Runs one test case by loading the steps stored under its TemplateId and passing each step that
 * has not yet succeeded to a TestStepRunner. When ValidateTestCaseData is set, as it is for
 * templates run from within a step, the test data is looked up through the mapping and replaces
 * the data passed in. Step runs already on the run are matched by id and reused, so calling
 * Execute again on the same run resumes after the successful steps.
 */
using System;
using System.Linq;
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;
using SelroRix.Automation.Framework.Reports;
using SelroRix.Automation.Framework.Services;

namespace SelroRix.Automation.Framework.Execution
{
    internal sealed class TestCaseRunner : AbstractTestRunner<TestCase, TestCaseRun>
    {
        public TestCaseRunner(IServiceProvider provider): base(provider)
        {
        }

        internal bool ValidateTestCaseData { get; set; }

        internal TestCase ParentTestCase { get; set; }
        internal TestCaseRun ParentTestCaseRun { get; set; }

        /// <summary>
        /// Execute the test case
        /// </summary>
        /// <param name="model"></param>
        /// <param name="run"></param>
        /// <param name="node"></param>
        /// <param name="dataMapping"></param>
        /// <param name="data"></param>
        public override void Execute(
            TestCase model, 
            TestCaseRun run,
            ITestNode node, 
            TestDataMapping dataMapping = null,
            TestData data = null)
        {
            var source = this.GetService<Services.DataSource>();
            var steps = source.GetItems<TestStep>(model.TemplateId);
            if (steps?.Count() == 0)
            {
                throw new ArgumentException($"No test steps found for template '{model.TemplateId}'");
            }

            // The mapping is keyed by template id, so dataMapping must be present here. The first
            // TestData found for that id and template replaces the incoming data argument.
            if(this.ValidateTestCaseData)
            {
                if(!dataMapping.Values.TryGetValue(model.TemplateId, out string testDataId))
                {
                    throw new ApplicationException($"Test data mapping not found for template '{model.TemplateId}'");
                }

                data = source.FindItemsById<TestData>(testDataId, model.TemplateId).FirstOrDefault();
                if(data == null)
                {
                    throw new ApplicationException($"Test data not mapped for template '{model.TemplateId}'. Is the mapping not done yet?");
                }
            }

            foreach (var step in steps)
            {
                // A step run is matched by id so that earlier results are kept. Otherwise a new
                // run is made from the step through the implicit TestStep to TestStepRun
                // conversion and recorded before the step executes.
                var stepRun = run.TestStepRuns.FirstOrDefault(t => t.Id.Equals(step.Id));
                if (stepRun == null)
                {
                    stepRun = step;
                    run.TestStepRuns.Add(stepRun);
                }

                if (!stepRun.Success)
                {
                    var stepRunner = CreateRunner<TestStepRunner>();
                    // Nested template cases pass the outer case through, so step results and
                    // expression lookups stay keyed under the outermost test case.
                    stepRunner.ParentTestCase = this.ParentTestCase ?? model;
                    stepRunner.ParentTestCaseRun = this.ParentTestCaseRun ?? run;
                    stepRunner.Execute(step, stepRun, node, dataMapping, data);
                }
            }

            // Reached only if no step threw. A single failed step makes the whole case
            // unsuccessful.
            run.Success = run.TestStepRuns.All(s => s.Success);
        }
    }
}
