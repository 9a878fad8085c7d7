/*
 * Executes one test step. It checks the action keyword and evaluates the optional execution
 * condition, then either expands a template keyword into a nested test case or runs one automation
 * action against a page object. Values from input and result actions are stored in the suite run
 * under "caseId.pageObject" and in the parent case run under the page object name, where later
 * tokens and conditions read them. Failures are logged and rethrown, so the case runner stops at
 * the failing step.
 */
using System;
using System.Linq;
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Framework.Models;
using SelroRix.Automation.Framework.Reports;
using SelroRix.Automation.Framework.Services;

namespace SelroRix.Automation.Framework.Execution
{
    internal sealed class TestStepRunner : AbstractTestRunner<TestStep, TestStepRun>
    {
        private const string TEMPLATE = "template";

        public TestStepRunner(IServiceProvider provider) : base(provider)
        {
        }

        internal TestCase ParentTestCase { get; set; }
        internal TestCaseRun ParentTestCaseRun { get; set; }

        /// <summary>
        /// Execute the process the test step
        /// </summary>
        /// <param name="model"></param>
        /// <param name="run"></param>
        /// <param name="node"></param>
        /// <param name="dataMapping"></param>
        /// <param name="data"></param>
        public override void Execute(
            TestStep model, 
            TestStepRun run, 
            ITestNode node,
            TestDataMapping dataMapping = null,
            TestData data = null)
        {
            var actionKeyword = model.ActionKeyword;
            // A step with no action keyword fails before anything is logged or run.
            if (string.IsNullOrEmpty(actionKeyword))
            {
                throw new ApplicationException($"Test step '{model.Id}' does not have a valid action specified");
            }

            var automationService = this.GetService<AutomationService>();
            AddLog(string.Format("Running test step {0} - {1} started", model.Id, model.Description), addIndent: true);

            string snapshot = null;
            // Status is reset to Skipped inside the try, so a step whose condition is false is
            // reported as Skipped. logStatus decides whether the finally block writes the status
            // entry.
            var status = LogStatus.Success;
            bool logStatus = true;

            try
            {
                var executeStep = true;
                var condition = model.ExecutionCondition;
                status = LogStatus.Skipped;

                if (!string.IsNullOrWhiteSpace(condition))
                {
                    // The condition is compiled as a boolean Flee expression. Its variables are
                    // read as strings from the parent case's results first, then from the suite's,
                    // and an unknown name resolves to null.
                    var evaluator = new ExpressionEvaluator(m_provider, this.SuiteRun, this.ParentTestCaseRun);
                    executeStep = evaluator.EvaluateExpression(condition);
                    AddLog($"Execution condition '{condition}' specified. Result:{executeStep}");
                }

                if(executeStep)
                {
                    // A keyword that the automation service accepts as a template runs as a nested
                    // test case, and the step's status then follows that run's success.
                    if (automationService.IsPossibleTemplate(model.ActionKeyword))
                    {
                        model.IsTemplate = true;
                        // a template action within step is specified. This is converted into its own test case internally and then executed as though its inline steps
                        ExecuteTemplate(run, node, dataMapping, data, actionKeyword);
                        status = run.Success ? LogStatus.Success : LogStatus.Failed;
                    }
                    else
                    {
                        (status, snapshot) = ExecuteStep(model, run, node, dataMapping, data, actionKeyword, automationService);
                    }
                }
            }
            catch (Exception)
            {
                status = LogStatus.Failed;
                // For an inline step, ExecuteStep has already logged the failure with its
                // snapshot, so the status entry is written again only when a template run exists.
                // Rethrowing stops the enclosing test case.
                logStatus = run.TemplateRun != null;
                throw;
            }
            finally
            {
                // Runs on every path, closing the indentation opened by the start log even when
                // the step throws.
                AddLog(string.Format("Running test step {0} - {1} ended", model.Id, model.Description), addIndent: false);

                if (logStatus)
                {
                    node.Log(status, run, run.Description, null, snapshot, null);
                }
            }
        }

        /// <summary>
        /// Executes the test step inline (without template)
        /// </summary>
        /// <param name="model"></param>
        /// <param name="run"></param>
        /// <param name="node"></param>
        /// <param name="dataMapping"></param>
        /// <param name="data"></param>
        /// <param name="actionKeyword"></param>
        /// <param name="automationService"></param>
        /// <returns>Status and Snapshot path (if applicable)</returns>
        private (LogStatus status, string snapshot) ExecuteStep(
            TestStep model, 
            TestStepRun run,
            ITestNode node, 
            TestDataMapping dataMapping,
            TestData data,
            string actionKeyword,
            AutomationService automationService)
        {
            string snapshot = null;

            try
            {
                // Gives the action object and the raw value, which the branches below may replace
                // before it reaches the action.
                var (action, actionValue) = automationService.CreateAction(actionKeyword);

                var objectId = model.PageObject?.Trim();
                var repositoryService = this.GetService<ObjectRepositoryService>();
                ObjectRepositoryItem item = null;

                // The repository item is looked up only when the action needs a page object and
                // the step names one; otherwise item stays null and is passed to the action as is.
                // A named object with no item or an empty locator throws.
                if (action.RequiresPageObject)
                {
                    // Resolve the respository item
                    if(!string.IsNullOrEmpty(objectId))
                    {
                        item = repositoryService.GetItem(objectId);
                        if (item == null || string.IsNullOrEmpty(item.ElementLocator))
                        {
                            throw new ApplicationException($"Element path not mapped for '{model.PageObject}'. Is the object repository not updated yet?");
                        }

                        AddLog($"Using page object '{objectId}', xpath '{item.ElementLocator}', Frame '{item.FrameId}'");
                    }
                }

                var expressionParsed = actionValue;
                // The value is chosen in this order. A non-blank value is compiled as a Flee
                // string expression for an IExpressionAction, or has its $...$ and %...% tokens
                // substituted. Otherwise an initialize action gets the suite's browser and an
                // input action gets test data. Example: the value "$country$" becomes the country
                // generator's output.
                if (!string.IsNullOrWhiteSpace(actionValue) && (action is IExpressionAction || ExpressionEvaluator.IsMatch(actionValue)))
                {
                    // Expression needs evaluation, also the default expression value got executed
                    var evaluator = new ExpressionEvaluator(m_provider, this.SuiteRun, this.ParentTestCaseRun);
                    expressionParsed = action is IExpressionAction ?
                        evaluator.EvaluateExpression<string>(expressionParsed) : evaluator.Evaluate(actionValue);
                }
                else if(action is IInitializeAction)
                {
                    expressionParsed = this.SuiteRun.Browser;
                }
                else if (action is IInputAction)
                {
                    expressionParsed = GetResolvedInputData(model, run, dataMapping, data, objectId);
                    // Input data is recorded twice: under "caseId.pageObject" in the suite, for
                    // example "TC1.Email", and under the bare page object name, for example
                    // "Email", in the parent case, which is searched first.
                    this.SuiteRun.AddResult(FormatResultName(model), expressionParsed);
                    this.ParentTestCaseRun.AllResults[model.PageObject] = expressionParsed;
                }

                var result = action.Execute(item, expressionParsed);
                var status = result.Status;
                var value = result.Result;
                // A non-null result is used by action kind. A validation result is stored like
                // input data, an initialize result becomes the shared driver for later actions,
                // and a snapshot result is kept for the step's log entry.
                if (value != null)
                {
                    if (action is IResultAction)
                    {
                        this.SuiteRun.AddResult(FormatResultName(model), value.ToString());
                        this.ParentTestCaseRun.AllResults[model.PageObject] = value.ToString();
                        run.Result = result;
                        AddLog($"{action.GetType().Name} - Validation Result:'{value}', Expected:'{result.ExpectedValue}', Actual:'{result.ActualValue}'");
                    }
                    else if (action is IInitializeAction)
                    {
                        this.GetService<AutomationService>().Driver = value;
                    }
                    else if (action is ISnapshotAction)
                    {
                        snapshot = Convert.ToString(value);
                    }
                }

                // Only LogStatus.Fail from the action marks the run unsuccessful. The action's own
                // status is returned for the node log.
                run.Success = status != LogStatus.Fail;
                return (status, snapshot);
            }
            catch (Exception ex)
            {
                // The error is stored on the run and a screenshot is attempted. The failure is
                // then logged to the node with a "caseId.stepId.pageObject" identifier before
                // rethrowing, which is why Execute does not log it a second time.
                run.Error = ex;
                var error = CaptureExceptions(ex);
                // Catch snapshot of the screen on exception
                snapshot = run.ScreenSnapshot = TakeScreenSnapshot(model.Id);
                AddLog($"Exception occurred: {error}");
                node.Log(LogStatus.Failed, run, error, null, snapshot, FormatResultIdentifier(model));
                throw;
            }
        }

        /// <summary>
        /// Gets resolved input data after evaluating the expression (if any)
        /// </summary>
        /// <param name="model"></param>
        /// <param name="dataMapping"></param>
        /// <param name="testData"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        private string GetResolvedInputData(TestStep model, TestStepRun stepRun, TestDataMapping dataMapping, TestData testData, string objectId)
        {
            string rawData = null;

            // Data comes from the test data first and from the mapping only when the test data is
            // absent or lacks the key. found is null when testData is null, so the != true check
            // covers both cases. The method returns null when no page object or no data is found.
            if (!string.IsNullOrEmpty(objectId))
            {
                var found = testData?.Values.TryGetValue(objectId, out rawData);
                if (found != true)
                {
                    dataMapping?.Values.TryGetValue(objectId, out rawData);
                }

                // Only values containing $...$ or %...% tokens are evaluated and recorded here.
                // Plain values are returned as they are.
                if (!string.IsNullOrEmpty(rawData))
                {
                    if (ExpressionEvaluator.IsMatch(rawData))
                    {
                        var evaluator = new ExpressionEvaluator(m_provider, this.SuiteRun, this.ParentTestCaseRun);
                        var data = evaluator.Evaluate(rawData);
                        AddLog($"Using data '{rawData}', value resolved to '{data}'", highlight: true);

                        // Write results to JSON
                        this.SuiteRun.AddResult(FormatResultName(model), data);
                        this.ParentTestCaseRun.AllResults[model.PageObject] = data;
                        rawData = data;
                    }
                    else
                    {
                        AddLog($"Using data '{rawData}'", highlight: true);
                    }
                }
            }

            return rawData;
        }

        private string FormatResultIdentifier(TestStep model)
        {
            // Example: case TC1, step S3 and page object Email give "TC1.S3.Email". string.Join
            // renders a null page object as an empty part.
            return string.Join(".", this.ParentTestCase.Id, model.Id, model.PageObject);
        }

        private string FormatResultName(TestStep model)
        {
            // Example: case TC1 and page object Email give "TC1.Email", the key under which the
            // suite run stores the step's value.
            return string.Join(".", this.ParentTestCase.Id, model.PageObject);
        }

        /// <summary>
        /// Takes snapshot on failure
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string TakeScreenSnapshot(string id)
        {
            try
            {
                // Runs the "screenshot" action with no item and no value and returns its result as
                // text.
                var (action, _) = this.GetService<AutomationService>().CreateAction("screenshot");
                return action.Execute(null, null).Result?.ToString();
            }
            catch (Exception)
            {
                // no snapshot (e.g. no browser open): the step's own error is the one reported
                return null;
            }
        }

        private void ExecuteTemplate(TestStepRun run, ITestNode node, TestDataMapping dataMapping, TestData data, string actionKeyword)
        {
            // Template is executed only until it succeeds
            if (run.TemplateRun == null || !run.TemplateRun.Success)
            {
                // The keyword becomes both the id and the TemplateId of a made-up test case, so
                // the case runner loads the template's steps and finds its mapping entry under
                // that keyword.
                var templateCase = new TestCase { TemplateId = actionKeyword, Id = actionKeyword, Description = $"Running template {actionKeyword}", IsTemplate = true };
                AddLog(string.Format("Running test step template {0} started", templateCase.Id), addIndent: true);

                var templateNode = node.CreateNode(templateCase.Description, templateCase.Description);
                try
                {
                    var runner = this.CreateRunner<TestCaseRunner>();
                    // Template data must be resolved through the mapping. The outer case and its
                    // run are passed on so that the template's results are stored under the outer
                    // case.
                    runner.ValidateTestCaseData = true;
                    runner.ParentTestCase = this.ParentTestCase;
                    runner.ParentTestCaseRun = this.ParentTestCaseRun;

                    TestCaseRun tcRun = templateCase;
                    run.TemplateRun = tcRun; // This will be used when resuming
                    runner.Execute(templateCase, tcRun, templateNode, dataMapping, data);
                    run.Success = tcRun.Success;
                }
                catch(Exception ex)
                {
                    // A failing template marks the step failed, logs the message and rethrows to
                    // the step's Execute.
                    run.Success = false;
                    AddLog(string.Format("Running test step template {0} failed with error {1}", templateCase.Id, ex.Message));
                    throw;
                }
                finally
                {
                    AddLog(string.Format("Running test step template {0} ended", templateCase.Id), addIndent: false);
                }
            }
        }
    }
}
