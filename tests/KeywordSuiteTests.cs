/*
 * Builds one working folder with a small served site and keyword workbooks, runs the program once
 * with no arguments, and checks the run files, HTML reports and output it leaves. KeywordSuiteRun
 * is an xUnit class fixture: its constructor writes the pages and workbooks, runs the program, and
 * parses the newest Web and Failures run files once for every fact in KeywordSuiteTests. Each fact
 * looks up steps of TC_Page, TC_Windows or the failing cases by TS_ID and compares Success,
 * Result, ActualValue or error messages with what the page content makes expected. The "Browser
 * runs" collection keeps these facts from running at the same time as ResumeTests.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SelroRix.Automation.Common;
using Xunit;

namespace SelroRix.Automation.Framework.Tests
{
    /// <summary>
    /// One run of the program (no command) over a suite of keyword test cases and a suite of failing ones, in Chromium
    /// </summary>
    public sealed class KeywordSuiteRun : IDisposable
    {
        /// <summary>
        /// Owns the temp folder and the local HTTP listener; it is created in the field
        /// initializer, so Url and Data exist before the constructor writes anything.
        /// </summary>
        public readonly SuiteFolder Suite = new SuiteFolder();
        /// <summary>
        /// Exit code and merged stdout and stderr of the single run; AssertSucceeded appends Output
        /// to its failure messages.
        /// </summary>
        public readonly int ExitCode;
        public readonly string Output;
        /// <summary>
        /// Parsed newest run files of the two suites, read through the Case, Step and Succeeded
        /// extensions.
        /// </summary>
        public readonly JObject Web, Failures;

        /// <summary>
        /// Header names of every TestSteps sheet; the step rows below fill five columns and leave
        /// Execution Condition null, because Write pads short rows.
        /// </summary>
        private static readonly string[] Step = Workbooks.Steps;

        /// <summary>
        /// Everything must be written before Suite.Run, because the program reads the workbooks and
        /// the steps fetch the pages only during that run; the facts only read its results
        /// afterwards.
        /// </summary>
        public KeywordSuiteRun()
        {
            var url = Suite.Url;
            // The elements match repository entries: Go writes name + ' likes ' + color into out,
            // so Alice and Green give 'Alice likes Green'; Later sets the title and pushes
            // index.html?done after 300 ms; collapsed has zero size; frame1 loads frame.html.
            File.WriteAllText(Path.Combine(Suite.Site, "index.html"), @"<html><head><title>Home Page</title></head><body>
<span id='greeting'>Hello Sales</span>
<input id='name' /><select id='color'><option>Red</option><option>Green</option></select>
<button id='go' onclick=""document.getElementById('out').textContent = document.getElementById('name').value + ' likes ' + document.getElementById('color').value"">Go</button>
<span id='out'></span><button id='locked' disabled>Locked</button><input type='checkbox' id='agree' checked />
<div id='hidden' style='display:none'>Hidden</div>
<button id='later' onclick=""setTimeout(function () { document.title = 'Done Loading'; history.pushState({}, '', 'index.html?done'); }, 300)"">Later</button>
<a href='popup.html' target='_blank'>Open popup</a>
<button id='alertBtn' onclick=""alert('Saved!')"">Alert</button>
<button name='confirmBtn' onclick=""document.getElementById('confirmResult').textContent = confirm('Sure?') ? 'ok' : 'cancel'"">Confirm</button>
<span id='confirmResult'></span><iframe id='frame1' src='frame.html'></iframe>
<button id='collapsed' style='width:0;height:0;padding:0;border:0'>Collapsed</button></body></html>");
            // Holds the span that the Inner object reaches through frame1.
            File.WriteAllText(Path.Combine(Suite.Site, "frame.html"), "<html><body><span id='inner'>Inside frame</span></body></html>");
            // Its title 'Popup Window' is what WindowKeywords step 4 switches to; the link on
            // index.html opens it with target _blank.
            File.WriteAllText(Path.Combine(Suite.Site, "popup.html"), "<html><head><title>Popup Window</title></head><body><p id='popupText'>Popup body</p></body></html>");

            var data = Suite.Data;
            // Both suites have RunMode true, and each suite Id names its test case workbook
            // (Web.xlsx, Failures.xlsx) and the run and report folders read later.
            Workbooks.Write(data, "TestSuites.xlsx", "TestSuites", Workbooks.Suites, new object[] { "Web", "Web keywords", true }, new object[] { "Failures", "Failure paths", true });
            // TC_Page and TC_Windows point at templates PageKeywords and WindowKeywords, whose
            // step workbooks are written under Templates.
            Workbooks.Write(data, "Web.xlsx", "TestCases", Workbooks.Cases,
                new object[] { "TC_Page", "PageKeywords", "Page keywords", "Web", true },
                new object[] { "TC_Windows", "WindowKeywords", "Windows and alerts", "Web", true });
            // Three cases, each exercising one way a step can fail, all under the Failures module.
            Workbooks.Write(data, "Failures.xlsx", "TestCases", Workbooks.Cases,
                new object[] { "TC_Assert", "AssertFails", "Assert that does not match", "Failures", true },
                new object[] { "TC_Verify", "VerifyFails", "Verify that does not match, click that cannot be done", "Failures", true },
                new object[] { "TC_Missing", "MissingObject", "Page object not in the repository", "Failures", true });
            // Columns named like the page objects Name and Color give TC_Page the values Alice and
            // Green; steps 5 and 6 pass no argument, yet the facts expect 'Alice likes Green'. The
            // TC_Windows row holds only its Id.
            Workbooks.Write(data, "Web_DataMapping.xlsx", "TestDataMapping", new[] { "Test Case Id", "Name", "Color" },
                new object[] { "TC_Page", "Alice", "Green" }, new object[] { "TC_Windows" });
            // The failing cases need no data, only their Id rows.
            Workbooks.Write(data, "Failures_DataMapping.xlsx", "TestDataMapping", new[] { "Test Case Id" }, new object[] { "TC_Assert" }, new object[] { "TC_Verify" }, new object[] { "TC_Missing" });
            // Rows hold Object Name, Locator, By and an optional Frame; Go and Inner leave By null
            // with an XPath locator, Greeting uses a css selector, and Inner names frame1, where
            // step 26 expects 'Inside frame'.
            Workbooks.Write(data, "OR/Pages.xlsx", "TestObjectRepository", Workbooks.Repository,
                new object[] { "Name", "name", "id" }, new object[] { "Color", "color", "id" }, new object[] { "Go", "//button[@id='go']" },
                new object[] { "Out", "out", "id" }, new object[] { "Locked", "locked", "id" }, new object[] { "Agree", "agree", "id" },
                new object[] { "Hidden", "hidden", "id" }, new object[] { "Greeting", "#greeting", "css selector" },
                new object[] { "Inner", "//span[@id='inner']", null, "frame1" }, new object[] { "Later", "later", "id" },
                new object[] { "Collapsed", "collapsed", "id" });
            // PopupLink is found by its link text and ConfirmButton by its name attribute.
            Workbooks.Write(data, "OR/Windows.xlsx", "TestObjectRepository", Workbooks.Repository,
                new object[] { "PopupLink", "Open popup", "link text" }, new object[] { "PopupText", "popupText", "id" },
                new object[] { "AlertButton", "alertBtn", "id" }, new object[] { "ConfirmButton", "confirmBtn", "name" },
                new object[] { "ConfirmResult", "confirmResult", "id" }, new object[] { "AlertText", "//body" });
            // The script receives the element as arguments[0]; step 24 runs it on Greeting and
            // step 25 expects 'Painted'.
            Workbooks.Write(data, "JavaScripts/Scripts.xlsx", "Scripts", Workbooks.Scripts, new object[] { "Paint", "arguments[0].textContent = 'Painted';" });

            // Keyword arguments sit in parentheses. Steps 4 and 29 must pass for 'home' against
            // 'Home Page' and 'done' against 'Done Loading', so those matches ignore case. Step
            // 28's 300 ms timer feeds waits 29 to 31. Steps 21 to 23 read a disabled, a checked
            // and a hidden element.
            Workbooks.Write(data, "Templates/PageKeywords.xlsx", "TestSteps", Step,
                new object[] { "1", "PageKeywords", "Open", null, "openBrowser" },
                new object[] { "2", "PageKeywords", "Go home", null, $"navigate({url}index.html)" },
                new object[] { "3", "PageKeywords", "Title", "Title", "verifyTitleEquals(Home Page)" },
                new object[] { "4", "PageKeywords", "Title part", "Title", "verifyTitleContains(home)" },
                new object[] { "5", "PageKeywords", "Type name", "Name", "input" },
                new object[] { "6", "PageKeywords", "Pick color", "Color", "select" },
                new object[] { "7", "PageKeywords", "Go", "Go", "click" },
                new object[] { "8", "PageKeywords", "Verify", "Out", "verify(Alice likes Green)" },
                new object[] { "9", "PageKeywords", "Verify contains", "Out", "verifyContains(likes)" },
                new object[] { "10", "PageKeywords", "Verify matches", "Out", "verifyMatches(^Alice)" },
                new object[] { "11", "PageKeywords", "Verify state", "Locked", "verifyState(false)" },
                new object[] { "12", "PageKeywords", "Verify selection", "Agree", "verifySelection(true)" },
                new object[] { "13", "PageKeywords", "Verify visibility", "Hidden", "verifyVisibility(false)" },
                new object[] { "14", "PageKeywords", "Assert", "Out", "assert(Alice likes Green)" },
                new object[] { "15", "PageKeywords", "Assert contains", "Out", "assertContains(Green)" },
                new object[] { "16", "PageKeywords", "Assert matches", "Out", "assertMatches(Green$)" },
                new object[] { "17", "PageKeywords", "Assert state", "Go", "assertState(true)" },
                new object[] { "18", "PageKeywords", "Assert selection", "Agree", "assertSelection(true)" },
                new object[] { "19", "PageKeywords", "Assert visibility", "Out", "assertVisibility(true)" },
                new object[] { "20", "PageKeywords", "Capture", "Greeting", "capture" },
                new object[] { "21", "PageKeywords", "Capture state", "Locked", "captureState" },
                new object[] { "22", "PageKeywords", "Capture selection", "Agree", "captureSelection" },
                new object[] { "23", "PageKeywords", "Capture visibility", "Hidden", "captureVisibility" },
                new object[] { "24", "PageKeywords", "Script", "Greeting", "javascript(Paint)" },
                new object[] { "25", "PageKeywords", "Painted", "Greeting", "verify(Painted)" },
                new object[] { "26", "PageKeywords", "In frame", "Inner", "verify(Inside frame)" },
                new object[] { "27", "PageKeywords", "Wait", null, "wait(1)" },
                new object[] { "28", "PageKeywords", "Later", "Later", "click" },
                new object[] { "29", "PageKeywords", "Wait title part", null, "waitForTitleContains(done)" },
                new object[] { "30", "PageKeywords", "Wait title", null, "waitForTitleEquals(Done Loading)" },
                new object[] { "31", "PageKeywords", "Wait url", null, "waitForUrlContains(done)" },
                new object[] { "32", "PageKeywords", "Screenshot", null, "screenshot" },
                new object[] { "33", "PageKeywords", "Element screenshot", "Greeting", "elementScreenshot" },
                new object[] { "34", "PageKeywords", "Close", null, "closeBrowser" });
            // Step 3 opens the popup in a new window, and step 4 switches to it by exact title.
            // Steps 6 and 7 come back by URL part and title part. Steps 8 to 10 raise and accept
            // an alert; 11 and 12 dismiss a confirm, so the page writes 'cancel' for step 13.
            Workbooks.Write(data, "Templates/WindowKeywords.xlsx", "TestSteps", Step,
                new object[] { "1", "WindowKeywords", "Open", null, "openBrowser" },
                new object[] { "2", "WindowKeywords", "Go home", null, $"navigate({url}index.html)" },
                new object[] { "3", "WindowKeywords", "Open popup", "PopupLink", "click" },
                new object[] { "4", "WindowKeywords", "To popup", null, "switchToWindowTitle(Popup Window)" },
                new object[] { "5", "WindowKeywords", "Popup text", "PopupText", "verify(Popup body)" },
                new object[] { "6", "WindowKeywords", "To main by url", null, "switchToWindowUrlContains(index)" },
                new object[] { "7", "WindowKeywords", "To main by title", null, "switchToWindowTitleContains(home)" },
                new object[] { "8", "WindowKeywords", "Raise alert", "AlertButton", "click" },
                new object[] { "9", "WindowKeywords", "Alert text", "AlertText", "getAlertText" },
                new object[] { "10", "WindowKeywords", "Accept", null, "acceptAlert" },
                new object[] { "11", "WindowKeywords", "Raise confirm", "ConfirmButton", "click" },
                new object[] { "12", "WindowKeywords", "Dismiss", null, "dismissAlert" },
                new object[] { "13", "WindowKeywords", "Dismissed", "ConfirmResult", "verify(cancel)" },
                new object[] { "14", "WindowKeywords", "Close", null, "closeBrowser" });
            // Step 3 asserts 'Goodbye' against the 'Hello Sales' greeting; the facts expect the
            // case to stop there, so step 4 gets no run entry.
            Workbooks.Write(data, "Templates/AssertFails.xlsx", "TestSteps", Step,
                new object[] { "1", "AssertFails", "Open", null, "openBrowser" },
                new object[] { "2", "AssertFails", "Go home", null, $"navigate({url}index.html)" },
                new object[] { "3", "AssertFails", "Assert mismatch", "Greeting", "assert(Goodbye)" },
                new object[] { "4", "AssertFails", "Close", null, "closeBrowser" });
            // The verify mismatch at step 3 does not stop the case. Step 4 clicks the zero-size
            // button, which the facts expect the browser to refuse as 'element not interactable'.
            Workbooks.Write(data, "Templates/VerifyFails.xlsx", "TestSteps", Step,
                new object[] { "1", "VerifyFails", "Open", null, "openBrowser" },
                new object[] { "2", "VerifyFails", "Go home", null, $"navigate({url}index.html)" },
                new object[] { "3", "VerifyFails", "Verify mismatch", "Greeting", "verify(Goodbye)" },
                new object[] { "4", "VerifyFails", "Click collapsed", "Collapsed", "click" },
                new object[] { "5", "VerifyFails", "Close", null, "closeBrowser" });
            // Nowhere appears in neither repository workbook, which produces the 'Element path not
            // mapped' error checked by the last fact.
            Workbooks.Write(data, "Templates/MissingObject.xlsx", "TestSteps", Step,
                new object[] { "1", "MissingObject", "Open", null, "openBrowser" },
                new object[] { "2", "MissingObject", "Go home", null, $"navigate({url}index.html)" },
                new object[] { "3", "MissingObject", "Click nowhere", "Nowhere", "click" },
                new object[] { "4", "MissingObject", "Close", null, "closeBrowser" });

            (ExitCode, Output) = Suite.Run();
            // With no arguments the program runs every suite whose RunMode is true; LastRun reads
            // the newest JSON under TestRuns/<suite>/Chrome.
            Web = Suite.LastRun("Web");
            Failures = Suite.LastRun("Failures");
        }

        /// <summary>
        /// Stops the listener and deletes the temp folder after the last fact of the class.
        /// </summary>
        public void Dispose() => Suite.Dispose();
    }
}

namespace SelroRix.Automation.Framework.Tests
{
    /// <summary>
    /// Facts in one xUnit collection never run in parallel, so this class and ResumeTests never
    /// start programs and browsers at the same time.
    /// </summary>
    [Collection("Browser runs")]
    public class KeywordSuiteTests : IClassFixture<KeywordSuiteRun>
    {
        private readonly KeywordSuiteRun m_run;

        /// <summary>
        /// xUnit builds the fixture once and passes that same instance to each fact's instance of
        /// this class.
        /// </summary>
        public KeywordSuiteTests(KeywordSuiteRun run)
        {
            m_run = run;
        }

        /// <summary>
        /// Case uses Single, so it throws if TC_Page is missing from the run file or appears twice.
        /// </summary>
        private JObject Page => m_run.Web.Case("TC_Page");

        private JObject Windows => m_run.Web.Case("TC_Windows");

        /// <summary>
        /// Checks each listed TS_ID on its own, so a failure names the step and case and carries
        /// the full program output; Step throws instead when an id has no run entry.
        /// </summary>
        private void AssertSucceeded(JObject testCase, params int[] steps)
        {
            foreach (var step in steps)
            {
                Assert.True(testCase.Step(step.ToString()).Succeeded(), $"step {step} of {testCase["Id"]}\n{m_run.Output}");
            }
        }

        [Fact]
        public void BrowserOpensNavigatesAndCloses()
        {
            // Open, navigate and close are steps 1, 2 and the last step of each template (34 and
            // 14).
            AssertSucceeded(Page, 1, 2, 34);
            AssertSucceeded(Windows, 1, 2, 14);
        }

        [Fact]
        public void InputSelectAndClickActOnThePage()
        {
            AssertSucceeded(Page, 5, 6, 7);
            // The ActualValue that step 8 read from Out shows what the click wrote from the typed
            // name and the chosen color.
            Assert.Equal("Alice likes Green", (string)Page.Step("8")["Result"]["ActualValue"]);
        }

        [Fact]
        public void VerifyKeywordsCompareTheElementInItsFrame()
        {
            AssertSucceeded(Page, 8, 9, 10, 11, 12, 13, 26);
            foreach (var step in new[] { "8", "9", "10", "11", "12", "13", "26" })
            {
                // Besides step success, the comparison flag stored in Result must be true.
                Assert.True((bool)Page.Step(step)["Result"]["Result"], $"step {step}");
            }
            // Step 26 reads Inner inside frame1, not the top page.
            Assert.Equal("Inside frame", (string)Page.Step("26")["Result"]["ActualValue"]);
        }

        [Fact]
        public void AssertKeywordsPassWhenTheyMatch()
        {
            // Each assert expects the value the page has after step 7, for example 'Green$'
            // against 'Alice likes Green'.
            AssertSucceeded(Page, 14, 15, 16, 17, 18, 19);
        }

        [Fact]
        public void TitleAndUrlFormsCheckThePage()
        {
            // Step 31 waits for the '?done' that Later pushed into the URL; step 3 also has its
            // comparison flag checked.
            AssertSucceeded(Page, 3, 4, 31);
            Assert.True((bool)Page.Step("3")["Result"]["Result"]);
        }

        [Fact]
        public void CaptureKeywordsRecordTheirValues()
        {
            AssertSucceeded(Page, 20, 21, 22, 23);
            // capture stores the value it read in Result itself; it runs before step 24 paints
            // Greeting, so it still sees 'Hello Sales'.
            Assert.Equal("Hello Sales", (string)Page.Step("20")["Result"]["Result"]);
            // Locked is disabled (false), Agree is checked (true), and Hidden has display:none
            // (false).
            Assert.Equal(new[] { false, true, false }, new[] { "21", "22", "23" }.Select(s => (bool)Page.Step(s)["Result"]["Result"]));
        }

        [Fact]
        public void JavaScriptRunsTheScriptOfTheRepository()
        {
            AssertSucceeded(Page, 24, 25);
            // Proves that the repository script actually changed the element read at step 25.
            Assert.Equal("Painted", (string)Page.Step("25")["Result"]["ActualValue"]);
        }

        [Fact]
        public void WaitKeywordsWaitForThePage()
        {
            // Step 28's timer fires after 300 ms, so steps 29 and 30 pass only if those keywords
            // wait instead of checking once.
            AssertSucceeded(Page, 27, 28, 29, 30);
        }

        [Fact]
        public void SwitchToWindowFindsTheWindowByTitleAndUrl()
        {
            // Steps 6 and 7 must find the main window again after the popup took focus.
            AssertSucceeded(Windows, 3, 4, 5, 6, 7);
            Assert.Equal("Popup body", (string)Windows.Step("5")["Result"]["ActualValue"]);
        }

        [Fact]
        public void AlertsAreReadAcceptedAndDismissed()
        {
            AssertSucceeded(Windows, 8, 9, 10, 11, 12, 13);
            // getAlertText records the alert message in Result; 'cancel' shows that step 12
            // dismissed the confirm rather than accepting it.
            Assert.Equal("Saved!", (string)Windows.Step("9")["Result"]["Result"]);
            Assert.Equal("cancel", (string)Windows.Step("13")["Result"]["ActualValue"]);
            // The whole TC_Windows case must succeed, not only the listed steps.
            Assert.True(Windows.Succeeded());
        }

        [Fact]
        public void ScreenshotsGoToTheReport()
        {
            AssertSucceeded(Page, 32, 33);
            var report = m_run.Suite.LastReport("Web");
            // Split returns one more piece than there are matches, so 3 or more pieces means at
            // least two embedded PNG images, one from step 32 and one from step 33.
            Assert.True(report.Split(new[] { "src='data:image/png;base64,iVBOR" }, StringSplitOptions.None).Length >= 3);
        }

        [Fact]
        public void ReportShowsEachTestCaseAndStepWithItsStatus()
        {
            var report = m_run.Suite.LastReport("Web");
            Assert.Contains("TC_Page - Page keywords", report);
            Assert.Contains("TC_Windows - Windows and alerts", report);
            // Matches step 7's row in the HTML report exactly, including the 'id - description'
            // cell.
            Assert.Contains("<td class='status'>pass</td><td>7 - Go</td>", report);
            Assert.Contains("Running module Web - Web keywords started", report);
            // The exit code is 0 even though the Failures suite in this same run fails.
            Assert.Equal(0, m_run.ExitCode);
            Assert.Contains("<span class='status'>fail</span>", m_run.Suite.LastReport("Failures"));
        }

        [Fact]
        public void VerifyThatDoesNotMatchFailsItsStepAndTheCaseGoesOn()
        {
            var testCase = m_run.Failures.Case("TC_Verify");
            var step = testCase.Step("3");
            Assert.False((bool)step["Result"]["Result"]);
            // Status is compared as the integer value of LogStatus.Fail.
            Assert.Equal((int)LogStatus.Fail, (int)step["Result"]["Status"]);
            Assert.False(step.Succeeded());
            // Step 4 has a run entry, which shows that the case carried on after the failed
            // verify.
            Assert.Contains(testCase["TestStepRuns"], s => (string)s["Id"] == "4");
            Assert.False(testCase.Succeeded());
            Assert.Contains("<td class='status'>fail</td><td>3 - Verify mismatch", m_run.Suite.LastReport("Failures"));
        }

        [Fact]
        public void ClickThatTheBrowserRefusesFailsItsStep()
        {
            var step = m_run.Failures.Case("TC_Verify").Step("4");
            Assert.False(step.Succeeded());
            // The browser's refusal reaches the step's Error message.
            Assert.Contains("element not interactable", (string)step["Error"]["Message"]);
        }

        [Fact]
        public void AssertThatDoesNotMatchFailsTheStepAndItsTestCase()
        {
            var testCase = m_run.Failures.Case("TC_Assert");
            Assert.False(testCase.Step("3").Succeeded());
            Assert.Equal("Assert on element 'Greeting' failed. Actual:'Hello Sales',Expected:'Goodbye'", (string)testCase.Step("3")["Error"]["Message"]);
            // Unlike a failed verify, the failed assert leaves no entry for step 4.
            Assert.DoesNotContain(testCase["TestStepRuns"], s => (string)s["Id"] == "4");
            Assert.False(testCase.Succeeded());
            // One failed case is enough to make the Failures run fail.
            Assert.False(m_run.Failures.Succeeded());
        }

        [Fact]
        public void PageObjectMissingFromTheRepositoryFailsItsStep()
        {
            var testCase = m_run.Failures.Case("TC_Missing");
            Assert.False(testCase.Step("3").Succeeded());
            Assert.Equal("Element path not mapped for 'Nowhere'. Is the object repository not updated yet?", (string)testCase.Step("3")["Error"]["Message"]);
            // The report HTML-encodes the single quotes, so the check uses &#39;.
            Assert.Contains("Element path not mapped for &#39;Nowhere&#39;", m_run.Suite.LastReport("Failures"));
        }
    }
}
