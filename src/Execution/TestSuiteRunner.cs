/*
 * Runs every run-enabled test case of a suite in source order and writes the whole suite run to
 * TestRunFile even when an exception escapes. A case that names another case in DependentOn runs
 * that parent first, recursively. When a case fails, the cases depending on it that have no run
 * yet are marked to be skipped. Three case-insensitive collections keyed by case id carry state
 * across the loop: executed cases, cases to skip with their failed parent, and cases whose parent
 * is running, which detects cycles.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;
using SelroRix.Automation.Framework.Reports;
using SelroRix.Automation.Framework.Services;
using SelroRix.Automation.Framework.Utils;

namespace SelroRix.Automation.Framework.Execution
{
    internal sealed class TestSuiteRunner : AbstractTestRunner<TestSuite, TestSuiteRun>
    {
        /// <summary>
        /// Prevents a second execution in this runner, for example of a parent that was first run
        /// on behalf of a dependent and is later reached at its own turn.
        /// </summary>
        private Dictionary<string,bool> m_executedTestCases = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> m_testCasesToSkip = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds dependents whose parent is being run. Example: if A depends on B and B depends on
        /// A, running A adds A, then running B finds A here and throws.
        /// </summary>
        private HashSet<string> m_testCasesInProgress = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public TestSuiteRunner(IServiceProvider provider): base(provider)
        {
        }

        internal string TestRunFile { get; set; }

        public override void Execute(
            TestSuite model, 
            TestSuiteRun run, 
            ITestNode node,
            TestDataMapping dataMapping = null,
            TestData data = null)
        {
            var source = this.GetService<Services.DataSource>();

            try
            {
                // filter test cases for execution
                var tcs = source.FindItemsById<TestCase>(model.Id).Where(tc => tc.RunMode).ToArray();
                
                foreach (var tc in tcs)
                {
                    try
                    {
                        AddLog(string.Format("Running test case {0} - {1} started", tc.Id, tc.Description),
                            addIndent: true);

                        RunTestCase(tcs, tc, run, node, source);
                    }
                    catch (Exception ex)
                    {
                        // Each case's failure is caught, so the remaining cases still run.
                        Trace.WriteLine($"Exception:{CaptureExceptions(ex)}, Stack:{ex.StackTrace}");
                        // A test case that failed before its run was recorded is recorded as failed
                        if (!run.TestCaseRuns.Any(t => t.Id.Equals(tc.Id)))
                        {
                            run.TestCaseRuns.Add(tc);
                        }
                        // Mark test cases that are dependent on this test case to be skipped
                        MarkDependentTestCasesAsSkipped(tcs, tc, run);
                    }
                    finally
                    {
                        AddLog(string.Format("Running test case {0} - {1} ended", tc.Id, tc.Description),
                            addIndent: false);
                    }
                }

                run.Success = run.TestCaseRuns.All(t => t.Success);
            }
            finally
            {
                // Serializing in finally keeps the recorded progress on disk even when the loop
                // fails.
                SerializationHelper.SerializeToFile(TestRunFile, run);
            }
        }

        private bool MarkDependentTestCasesAsSkipped(TestCase[] cases, TestCase current, TestSuiteRun run)
        {
            // Finds the cases whose DependentOn is the current id and marks each one that has no
            // recorded run yet. It returns true only when nothing depends on the current case.
            var skipped = false;
            var dependent = cases.Where(tc => current.Id.Equals(tc.DependentOn, StringComparison.OrdinalIgnoreCase));
            if (dependent != null && dependent.Count() > 0)
            {
                foreach (var tc in dependent)
                {
                    // Dependents that already have a run are left alone. Example: when B depends
                    // on A and A fails at its own turn, B has no run yet and is mapped to A.
                    var testCaseRun = run.TestCaseRuns.FirstOrDefault(tr => tr.Model.Id.Equals(tc.Id, StringComparison.OrdinalIgnoreCase));
                    if(testCaseRun == null)
                    {
                        m_testCasesToSkip[tc.Id] = current.Id;
                    }
                }
            }
            else
            {
                skipped = true;
            }

            return skipped;
        }

        /// <summary>
        /// Runs test case and also execute dependent test cases (if applicable)
        /// </summary>
        /// <param name="testCases"></param>
        /// <param name="tc"></param>
        /// <param name="run"></param>
        private void RunTestCase(TestCase[] testCases, TestCase tc, TestSuiteRun run, ITestNode node, Services.DataSource dataSource)
        {
            // A parent that is not found among the run-enabled cases, or one that is already in
            // progress, throws before anything runs.
            if(!string.IsNullOrEmpty(tc.DependentOn))
            {
                var parentTc = testCases.FirstOrDefault(t => t.Id.Equals(tc.DependentOn, StringComparison.OrdinalIgnoreCase));
                if(parentTc == null)
                {
                    throw new ApplicationException($"Test case {tc.Id} has dependent on test case {tc.DependentOn}. But the dependent test case was not found");
                }
                if (m_testCasesInProgress.Contains(parentTc.Id))
                {
                    throw new ApplicationException($"Test case {tc.Id} has dependent on test case {tc.DependentOn}. But the dependent test case depends on {tc.Id} in turn");
                }

                m_testCasesInProgress.Add(tc.Id);
                try
                {
                    // A failing parent is caught here, so the dependent goes on to the skip check
                    // below and is logged as skipped.
                    RunTestCase(testCases, parentTc, run, node, dataSource);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Exception:{CaptureExceptions(ex)}, Stack:{ex.StackTrace}");
                    // Mark test cases that are dependent on the failed test case to be skipped
                    MarkDependentTestCasesAsSkipped(testCases, parentTc, run);
                }
                finally
                {
                    m_testCasesInProgress.Remove(tc.Id);
                }
            }

            // Look for the test case execution result
            var tcRun = run.TestCaseRuns.FirstOrDefault(t=> t.Id.Equals(tc.Id));
            if(tcRun == null)
            {
                // A new run is made from the case by implicit conversion and recorded before it
                // executes.
                tcRun = tc;
                run.TestCaseRuns.Add(tcRun);
            }

            // Check if there is no error for the particular test case 
            if (m_testCasesToSkip.TryGetValue(tc.Id, out string parent))
            {
                node.CreateNode(tc.Id + " - " + tc.Description, tc.Description).
                    Log(LogStatus.Skipped, null, $"Skipped as parent test case {parent} execution was not successful");
            }
            else if(!tcRun.Success)
            {
                // Example: with B depending on A and A listed first, B's turn calls this for A
                // again. A succeeded A is logged as skipped, and a failed A as already executed.
                if(!m_executedTestCases.ContainsKey(tc.Id))
                {
                    // Mark the test case as executed such that its not again run by accident
                    m_executedTestCases.Add(tc.Id, true);

                    var testCaseNode = node.CreateNode(tc.Id + " - " + tc.Description, tc.Description);
                    // The data mapping is looked up by case id and module id. Test data stays
                    // null, so steps read their values from the mapping.
                    var dataMapping = dataSource.FindById<TestDataMapping>(tc.Id, tc.TestModuleId);

                    var testCaseRunner = CreateRunner<TestCaseRunner>();
                    // The case is its own parent, so its steps record results under its id.
                    testCaseRunner.ParentTestCase = tc;
                    testCaseRunner.ParentTestCaseRun = tcRun;
                    testCaseRunner.Execute(tc, tcRun, testCaseNode, dataMapping);
                }
                else
                {
                    AddLog(string.Format("Test case {0} - {1} was already executed", tc.Id, tc.Description), addIndent: false);
                }
            }
            else
            {
                AddLog(string.Format("Running test case {0} - {1} skipped", tc.Id, tc.Description), addIndent: false);
            }
        }
    }
}
