/*
 * DataDrivenRun writes one suite folder in its constructor: a test page, and workbooks of suites,
 * cases, data mappings, data rows, objects and steps. It then runs the program once with no
 * command and keeps the console output, the last run's JSON and the report text. Through
 * IClassFixture, xUnit builds that one run for the class and shares it with every fact of
 * DataDrivenTests, and each fact only reads it. Disposing the fixture disposes the suite folder.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SelroRix.Automation.Framework.Tests
{
    /// <summary>
    /// One run (no command) of a suite that uses test data, data generators, variables, expressions,
    /// execution conditions, templates and dependent test cases
    /// </summary>
    public sealed class DataDrivenRun : IDisposable
    {
        /// <summary>
        /// Twenty generator keywords in $name$ form, joined by '|'. As TC_Input's Generated value,
        /// this text is typed and recorded, then split back by '|'. Index 0 is email, 14 guid, 15
        /// randomid16 and 16 randomid8.
        /// </summary>
        public const string Generators = "$email$|$username$|$firstname$|$lastname$|$fullname$|$password$|$phone$|$company$|$streetaddress$|$city$|"
            + "$secondaryaddress$|$zipcode$|$ukzipcode$|$ukcounty$|$guid$|$randomid16$|$randomid8$|$ticks$|$country$|$state$";

        /// <summary>
        /// One year from today as dd-MMM-yyyy. It is written into the page's date span and must
        /// equal what step 7's expression Today.AddMonths(12).ToString("dd-MMM-yyyy") gives.
        /// </summary>
        public static readonly string Date = DateTime.Today.AddMonths(12).ToString("dd-MMM-yyyy");
        public readonly SuiteFolder Suite = new SuiteFolder();
        /// <summary>
        /// Output is the program's console text, and Report the text of the last report of suite
        /// "Form".
        /// </summary>
        public readonly string Output, Report;
        /// <summary>
        /// JSON of the last run of suite "Form", read by the facts through Case, Step and
        /// Succeeded.
        /// </summary>
        public readonly JObject Run;

        public DataDrivenRun()
        {
            // The input's oninput copies its value into the echo span, so a verify on Echo checks
            // what was typed. The spans give fixed text for the compare and expression steps.
            File.WriteAllText(Path.Combine(Suite.Site, "data.html"), @"<html><body>
<input id='field' oninput=""document.getElementById('echo').textContent = this.value"" /><span id='echo'></span>
<select id='color'><option>Red</option><option>Green</option></select>
<span id='greeting'>Hello Sales</span><span id='answer'>The answer is 42</span>
<span id='date'>" + Date + "</span></body></html>");
            var data = Suite.Data;
            // Step rows in Workbooks.Steps order: id, description third, page object fourth,
            // keyword fifth and, where given, an execution condition sixth. These two open the
            // browser and load the page, and several step workbooks reuse them.
            var open = new object[] { "1", null, "Open", null, "openBrowser" };
            var home = new object[] { "2", null, "Home", null, $"navigate({Suite.Url}data.html)" };
            Workbooks.Write(data, "TestSuites.xlsx", "TestSuites", Workbooks.Suites, new object[] { "Form", "Data-driven suite", true });
            // Case columns are id, template, description, module, run mode and the case it depends
            // on. TC_Early and TC_Child come before the cases they depend on. TC_Gone names no
            // case, and TC_Ping and TC_Pong depend on each other.
            Workbooks.Write(data, "Form.xlsx", "TestCases", Workbooks.Cases,
                new object[] { "TC_Input", "InputSteps", "Input", "Form", true },
                new object[] { "TC_Vars", "VarsSteps", "Suite variables", "Form", true },
                new object[] { "TC_Template", "TemplateCase", "Template", "Form", true },
                new object[] { "TC_OtherRow", "TemplateCase", "Template with the other data row", "Form", true },
                new object[] { "TC_NoMapping", "NoMappingCase", "Template without mapping", "Form", true },
                new object[] { "TC_Early", "WaitSteps", "Depends on a later failed case", "Form", true, "TC_NoData" },
                new object[] { "TC_NoData", "TemplateCase", "Template without data row", "Form", true },
                new object[] { "TC_Orphan", "WaitSteps", "Depends on a failed case", "Form", true, "TC_NoData" },
                new object[] { "TC_Child", "WaitSteps", "Depends on a later case", "Form", true, "TC_Parent" },
                new object[] { "TC_Parent", "WaitSteps", "Parent", "Form", true },
                new object[] { "TC_NoParent", "WaitSteps", "Depends on a missing case", "Form", true, "TC_Gone" },
                new object[] { "TC_Ping", "WaitSteps", "Depends on the case that depends on it", "Form", true, "TC_Pong" },
                new object[] { "TC_Pong", "WaitSteps", "Depends on the case that depends on it", "Form", true, "TC_Ping" });
            // Columns after the case id are named by page objects (Field, Color, Generated) and
            // give the data of their input steps. The FillForm column names the data row used by
            // the FillForm template: D2, D1, or D9, which FillForm_Data lacks. TC_Vars takes
            // TC_Input's recorded Field result through %TC_Input.Field%. TC_NoMapping's row has no
            // VarsSteps column.
            Workbooks.Write(data, "Form_DataMapping.xlsx", "TestDataMapping", new[] { "Test Case Id", "Field", "Color", "Generated", "FillForm" },
                new object[] { "TC_Input", "typed value", "Green", Generators },
                new object[] { "TC_Vars", "%TC_Input.Field%" },
                new object[] { "TC_Template", null, null, null, "D2" }, new object[] { "TC_OtherRow", null, null, null, "D1" }, new object[] { "TC_NoMapping" },
                new object[] { "TC_NoData", null, null, null, "D9" }, new object[] { "TC_Orphan" }, new object[] { "TC_Child" }, new object[] { "TC_Parent" },
                new object[] { "TC_Early" }, new object[] { "TC_NoParent" }, new object[] { "TC_Ping" }, new object[] { "TC_Pong" });
            // Data rows for the FillForm template. FillForm verifies "from D2", so only the D2 row
            // passes.
            Workbooks.Write(data, "FillForm_Data.xlsx", "Data", new[] { "Id", "Field" }, new object[] { "D1", "from D1" }, new object[] { "D2", "from D2" });
            // Repository rows are name, locator and locator type. Generated points at the same
            // input as Field, so the generated text is typed into the same field.
            Workbooks.Write(data, "OR/Objects.xlsx", "TestObjectRepository", Workbooks.Repository,
                new object[] { "Field", "field", "id" }, new object[] { "Generated", "field", "id" }, new object[] { "Echo", "echo", "id" },
                new object[] { "Color", "color", "id" }, new object[] { "Greeting", "greeting", "id" }, new object[] { "Answer", "answer", "id" },
                new object[] { "Date", "date", "id" });
            // Steps 3 and 4 take "typed value" and "Green" from the mapping. Step 5 compares the
            // echo with the %Field% variable. Steps 7 to 10 evaluate expressions before comparing.
            // Step 11's condition 1 > 2 is false, so it is skipped. Step 12 runs because its
            // condition Field = "typed value" holds, and step 13 checks the greeting against what
            // step 12 captured.
            Workbooks.Write(data, "InputSteps.xlsx", "TestSteps", Workbooks.Steps, open, home,
                new object[] { "3", null, "Type", "Field", "input" },
                new object[] { "4", null, "Pick", "Color", "select" },
                new object[] { "5", null, "Entered", "Echo", "verify(%Field%)" },
                new object[] { "6", null, "Generate", "Generated", "input" },
                new object[] { "7", null, "Date", "Date", "verifyEqualsUsingExpression(Today.AddMonths(12).ToString(\"dd-MMM-yyyy\"))" },
                new object[] { "8", null, "Answer", "Answer", "verifyContainsUsingExpression((Convert.ToInt32(\"40\") + 2).ToString())" },
                new object[] { "9", null, "Greeting", "Greeting", "assertEqualsUsingExpression(\"Hello \" + \"Sales\")" },
                new object[] { "10", null, "Greeting part", "Greeting", "assertContainsUsingExpression(Concat(\"Sa\", \"les\"))" },
                new object[] { "11", null, "Never", "Greeting", "assert(Never)", "1 > 2" },
                new object[] { "12", null, "Capture", "Greeting", "capture", "Field = \"typed value\"" },
                new object[] { "13", null, "Captured", "Greeting", "verify(%Greeting%)" },
                new object[] { "14", null, "Close", null, "closeBrowser" });
            // Input under TC_Vars takes %TC_Input.Field%, so it types "typed value". NoMappingCase
            // also uses this workbook as a template.
            Workbooks.Write(data, "VarsSteps.xlsx", "TestSteps", Workbooks.Steps, open, home,
                new object[] { "3", null, "Type", "Field", "input" },
                new object[] { "4", null, "Close", null, "closeBrowser" });
            // The keyword FillForm names the FillForm step workbook, which runs as a template with
            // the mapped data row.
            Workbooks.Write(data, "TemplateCase.xlsx", "TestSteps", Workbooks.Steps, new object[] { "1", null, "Fill", null, "FillForm" });
            Workbooks.Write(data, "NoMappingCase.xlsx", "TestSteps", Workbooks.Steps, new object[] { "1", null, "Unmapped", null, "VarsSteps" });
            // The verify is the literal "from D2", so a run with row D1 fails at step 4.
            Workbooks.Write(data, "FillForm.xlsx", "TestSteps", Workbooks.Steps, open, home,
                new object[] { "3", null, "Type", "Field", "input" },
                new object[] { "4", null, "Entered", "Echo", "verify(from D2)" },
                new object[] { "5", null, "Close", null, "closeBrowser" });
            // One wait step shared by the dependency cases, so their outcome turns only on
            // dependency handling.
            Workbooks.Write(data, "WaitSteps.xlsx", "TestSteps", Workbooks.Steps, new object[] { "1", null, "Wait", null, "wait(1)" });

            (_, Output) = Suite.Run();
            // Read after the run, from the files the run wrote for suite "Form".
            Run = Suite.LastRun("Form");
            Report = Suite.LastReport("Form");
        }

        public void Dispose() => Suite.Dispose();
    }

    /// <summary>
    /// xUnit runs the test classes of one collection one after another, so the browser runs of this
    /// collection never overlap.
    /// </summary>
    [Collection("Browser runs")]
    public class DataDrivenTests : IClassFixture<DataDrivenRun>
    {
        private readonly DataDrivenRun m_run;

        public DataDrivenTests(DataDrivenRun run)
        {
            m_run = run;
        }

        /// <summary>
        /// JSON of TC_Input's case run.
        /// </summary>
        private JObject Input => m_run.Run.Case("TC_Input");

        /// <summary>
        /// AllResults is keyed "case id.page object", e.g. "TC_Input.Field".
        /// </summary>
        private string Result(string name) => (string)m_run.Run["AllResults"][name];

        [Fact]
        public void InputTakesItsDataFromTheMappingRowAndRecordsIt()
        {
            Assert.Equal("typed value", Result("TC_Input.Field"));
            Assert.Equal("Green", Result("TC_Input.Color"));
            // The actual value is the echo span's text, which the oninput handler filled from the
            // typed value.
            Assert.Equal("typed value", (string)Input.Step("5")["Result"]["ActualValue"]);
        }

        [Fact]
        public void EachDataGeneratorGivesAValue()
        {
            var values = Result("TC_Input.Generated").Split('|');
            // Twenty values in the order of Generators, one from each keyword; none may be blank
            // or keep a '$'.
            Assert.Equal(20, values.Length);
            Assert.All(values, v => Assert.False(string.IsNullOrWhiteSpace(v) || v.Contains("$")));
            Assert.Contains("@", values[0]);
            // Index 14 is guid: 32 lower-case hex digits with no hyphens.
            Assert.Matches("^[0-9a-f]{32}$", values[14]);
            Assert.Equal(new[] { 16, 8 }, new[] { values[15].Length, values[16].Length });
            using (var ctx = new AutomationContainer())
            {
                for (int i = 0; i < 50; i++)
                {
                    // Called directly 50 times: 16 plus 8 characters joined must be 24 letters or
                    // digits, so each call gives only those, in its length.
                    Assert.Matches("^[0-9A-Za-z]{24}$", ctx.CreateDataGenerator("randomid16").Execute(null, null) + ctx.CreateDataGenerator("randomid8").Execute(null, null));
                }
            }
        }

        [Fact]
        public void VariablesTakeAResultOfTheTestCaseElseOfTheSuite()
        {
            Assert.True((bool)Input.Step("5")["Result"]["Result"]);
            // ExpectedValue is the %Greeting% variable resolved to what step 12 captured, not the
            // literal text.
            Assert.Equal("Hello Sales", (string)Input.Step("13")["Result"]["ExpectedValue"]);
            Assert.True((bool)Input.Step("13")["Result"]["Result"]);
            // TC_Vars, run after TC_Input, typed TC_Input's Field result.
            Assert.Equal("typed value", Result("TC_Vars.Field"));
            Assert.True(m_run.Run.Case("TC_Vars").Succeeded());
        }

        [Fact]
        public void ExpressionsAreEvaluatedBeforeComparing()
        {
            Assert.Equal(DataDrivenRun.Date, (string)Input.Step("7")["Result"]["ExpectedValue"]);
            // (Convert.ToInt32("40") + 2).ToString() evaluates to "42", which the contains step
            // finds in "The answer is 42".
            Assert.Equal("42", (string)Input.Step("8")["Result"]["ExpectedValue"]);
            Assert.Equal("Hello Sales", (string)Input.Step("9")["Result"]["ExpectedValue"]);
            // Step 10's Concat gives "Sales", contained in "Hello Sales".
            Assert.All(new[] { "7", "8", "9", "10" }, s => Assert.True((bool)Input.Step(s)["Result"]["Result"]));
        }

        [Fact]
        public void StepWhoseConditionIsFalseIsSkipped()
        {
            Assert.False(Input.Step("11").Succeeded());
            // A skipped step has no Result at all, and it shows in the report with status skip.
            Assert.Null(Input.Step("11")["Result"]);
            Assert.Contains("<td class='status'>skip</td><td>11 - Never</td>", m_run.Report);
            Assert.Contains("Execution condition '1 > 2' specified. Result:False", m_run.Output);
            Assert.True(Input.Step("12").Succeeded());
            Assert.Equal("Hello Sales", (string)Input.Step("12")["Result"]["Result"]);
            // The case as a whole is not counted as succeeded.
            Assert.False(Input.Succeeded());
        }

        [Fact]
        public void TemplateRunsWithTheDataRowThatTheMappingNames()
        {
            var step = m_run.Run.Case("TC_Template").Step("1");
            Assert.True(step.Succeeded());
            // The template run holds FillForm's five step runs.
            Assert.Equal(5, step["TemplateRun"]["TestStepRuns"].Count());
            Assert.Equal("from D2", Result("TC_Template.Field"));
            // the other row's value does not verify: the step of the template fails
            var other = m_run.Run.Case("TC_OtherRow").Step("1");
            // Row D1 types "from D1", so the template's verify(from D2) fails, failing both the
            // inner run and the outer step.
            Assert.False(other.Succeeded());
            Assert.False(((JObject)other["TemplateRun"]).Succeeded());
        }

        [Fact]
        public void TemplateWithoutMappingOrDataRowFails()
        {
            Assert.False(m_run.Run.Case("TC_NoMapping").Succeeded());
            // The missing-mapping message goes to the console, and the missing-row message goes to
            // the report.
            Assert.Contains("Test data mapping not found for template 'VarsSteps'", m_run.Output);
            Assert.False(m_run.Run.Case("TC_NoData").Succeeded());
            Assert.Contains("Test data not mapped for template 'FillForm'. Is the mapping not done yet?", m_run.Report);
        }

        [Fact]
        public void DependentTestCaseRunsAfterTheOneItDependsOn()
        {
            var ids = m_run.Run["TestCaseRuns"].Select(c => (string)c["Id"]).ToList();
            // TC_Child is listed before TC_Parent in the workbook, yet runs after it.
            Assert.True(ids.IndexOf("TC_Parent") < ids.IndexOf("TC_Child"));
            Assert.True(m_run.Run.Case("TC_Parent").Succeeded());
            Assert.True(m_run.Run.Case("TC_Child").Succeeded());
        }

        [Fact]
        public void DependentTestCaseOfAFailedOneIsSkipped()
        {
            // listed after the failed case, and before it
            foreach (var id in new[] { "TC_Orphan", "TC_Early" })
            {
                var dependent = m_run.Run.Case(id);
                Assert.False(dependent.Succeeded());
                // A skipped dependent runs none of its steps, even TC_Early, which is listed
                // before the failed case it depends on.
                Assert.Empty(dependent["TestStepRuns"]);
            }
            Assert.Contains("Skipped as parent test case TC_NoData execution was not successful", m_run.Report);
            Assert.Contains("TC_Early - Depends on a later failed case", m_run.Report);
        }

        [Fact]
        public void DependencyOnAMissingCaseOrInACircleFailsTheCase()
        {
            foreach (var id in new[] { "TC_NoParent", "TC_Ping", "TC_Pong" })
            {
                var testCase = m_run.Run.Case(id);
                Assert.False(testCase.Succeeded());
                // Both a missing parent and a circle fail the case before any step runs.
                Assert.Empty(testCase["TestStepRuns"]);
            }
            Assert.Contains("Test case TC_NoParent has dependent on test case TC_Gone. But the dependent test case was not found", m_run.Output);
            Assert.Contains("Test case TC_Pong has dependent on test case TC_Ping. But the dependent test case depends on TC_Pong in turn", m_run.Output);
            // These failures also fail the whole run.
            Assert.False(m_run.Run.Succeeded());
        }
    }
}
