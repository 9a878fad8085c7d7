/*
 * Runs a two-case suite whose TC_Late fails at first, rewrites late.html so that the case can
 * pass, and then resumes with 'resume --file' or 'resumelastrun'. The checks are that only the
 * case that failed runs again and the whole run then succeeds. RunUntilLateFails builds and runs
 * the suite and returns the folder, which each fact disposes. AssertResumed checks the resume's
 * output, its run files and its report. TC_Late reaches its steps through a LateCase step named
 * LateTemplate, with D1 in the mapping and in a LateTemplate_Data workbook. The last fact checks
 * that 'resume' without a file runs nothing.
 */
using System.IO;
using Xunit;

namespace SelroRix.Automation.Framework.Tests
{
    /// <summary>
    /// resume --file and resumelastrun on a suite whose last test case fails at first
    /// </summary>
    [Collection("Browser runs")]
    public class ResumeTests
    {
        /// <summary>
        /// Runs a suite whose TC_Late fails (its page lacks the text), then puts the text in place
        /// </summary>
        private static SuiteFolder RunUntilLateFails(string browsers = null)
        {
            var suite = new SuiteFolder();
            if (browsers != null)
            {
                // Must come before suite.Run, because it changes which program copy Run starts.
                suite.UseBrowsers(browsers);
            }
            File.WriteAllText(Path.Combine(suite.Site, "index.html"), "<html><body><p id='message'>Ready</p></body></html>");
            // late.html first says 'Waiting', so LateTemplate step 3, assert(Arrived), fails.
            File.WriteAllText(Path.Combine(suite.Site, "late.html"), "<html><body><p id='message'>Waiting</p></body></html>");
            var data = suite.Data;
            Workbooks.Write(data, "TestSuites.xlsx", "TestSuites", Workbooks.Suites, new object[] { "Resume", "Resumed suite", true });
            Workbooks.Write(data, "Resume.xlsx", "TestCases", Workbooks.Cases,
                new object[] { "TC_Pass", "PassSteps", "Passing case", "Resume", true },
                new object[] { "TC_Late", "LateCase", "Late case", "Resume", true });
            Workbooks.Write(data, "Resume_DataMapping.xlsx", "TestDataMapping", new[] { "Test Case Id", "LateTemplate" }, new object[] { "TC_Pass" }, new object[] { "TC_Late", "D1" });
            Workbooks.Write(data, "LateTemplate_Data.xlsx", "Data", new[] { "Id" }, new object[] { "D1" });
            Workbooks.Write(data, "OR/Pages.xlsx", "TestObjectRepository", Workbooks.Repository, new object[] { "Message", "message", "id" });
            Workbooks.Write(data, "PassSteps.xlsx", "TestSteps", Workbooks.Steps,
                new object[] { "1", "PassSteps", "Pass open", null, "openBrowser" },
                new object[] { "2", "PassSteps", "Pass home", null, $"navigate({suite.Url}index.html)" },
                new object[] { "3", "PassSteps", "Pass verify", "Message", "assert(Ready)" },
                new object[] { "4", "PassSteps", "Pass close", null, "closeBrowser" });
            Workbooks.Write(data, "LateCase.xlsx", "TestSteps", Workbooks.Steps, new object[] { "1", "LateCase", "Late template", null, "LateTemplate" });
            Workbooks.Write(data, "LateTemplate.xlsx", "TestSteps", Workbooks.Steps,
                new object[] { "1", "LateTemplate", "Late open", null, "openBrowser" },
                new object[] { "2", "LateTemplate", "Late page", null, $"navigate({suite.Url}late.html)" },
                new object[] { "3", "LateTemplate", "Late assert", "Message", "assert(Arrived)" },
                new object[] { "4", "LateTemplate", "Late close", null, "closeBrowser" });

            // First run: TC_Pass passes and TC_Late fails, leaving one run file in each browser
            // folder.
            suite.Run();
            var first = suite.LastRun("Resume");
            Assert.False(first.Succeeded());
            Assert.True(first.Case("TC_Pass").Succeeded());
            Assert.False(first.Case("TC_Late").Succeeded());

            // Changing the page after the first run means only a rerun of TC_Late can now succeed.
            File.WriteAllText(Path.Combine(suite.Site, "late.html"), "<html><body><p id='message'>Arrived</p></body></html>");
            return suite;
        }

        private static void AssertResumed(SuiteFolder suite, (int ExitCode, string Output) resumed)
        {
            var output = resumed.Output;
            Assert.Equal(0, resumed.ExitCode);
            // One file from the first run plus one from the resume: resuming adds a new run file
            // and leaves the old one.
            Assert.Equal(2, suite.RunFiles("Resume").Length);
            Assert.Contains("Running test case TC_Pass - Passing case skipped", output);
            // The skipped case's steps must not start again.
            Assert.DoesNotContain("Pass verify started", output);
            Assert.Contains("Late assert started", output);
            var run = suite.LastRun("Resume");
            Assert.True(run.Succeeded(), output);
            Assert.True(run.Case("TC_Pass").Succeeded());
            Assert.True(run.Case("TC_Late").Succeeded());
            // results of the earlier run read back and are written anew
            Assert.Equal("Ready", (string)run.Case("TC_Pass").Step("3")["Result"]["ActualValue"]);
            Assert.Contains("Running test case TC_Pass - Passing case skipped", suite.LastReport("Resume"));
        }

        [Fact]
        public void ResumeWithTheRunFileRunsOnlyWhatHadNotSucceeded()
        {
            using (var suite = RunUntilLateFails())
            {
                // RunFiles sorts oldest first, so [0] is the first run's file.
                AssertResumed(suite, suite.Run("resume", "--file", suite.RunFiles("Resume")[0]));
            }
        }

        [Fact]
        public void ResumeLastRunTakesTheNewestRunFile()
        {
            using (var suite = RunUntilLateFails())
            {
                AssertResumed(suite, suite.Run("resumelastrun"));
            }
        }

        [Fact]
        public void EachBrowserResumesItsOwnRun()
        {
            // a second browser, listed after a space ("chrome" opens Chromium too)
            using (var suite = RunUntilLateFails("Chrome, chrome"))
            {
                // With two browsers, resumelastrun still reruns only TC_Late.
                var (_, output) = suite.Run("resumelastrun");
                Assert.Contains("Late assert started", output);
                Assert.DoesNotContain("Pass verify started", output);

                // Resumes from the first file of the Chrome folder.
                suite.Run("resume", "--file", suite.RunFiles("Resume")[0]);
                foreach (var browser in new[] { "Chrome", "chrome" })
                {
                    // The first run, resumelastrun and resume --file each add one file to each
                    // browser folder, and each browser's newest file records its own browser name.
                    Assert.Equal(3, suite.RunFiles("Resume", browser).Length);
                    Assert.Equal(browser, (string)suite.LastRun("Resume", browser)["Browser"]);
                }
            }
        }

        [Fact]
        public void ResumeWithoutTheFileRunsNothing()
        {
            using (var suite = new SuiteFolder())
            {
                var (_, output) = suite.Run("resume");
                Assert.Contains("Missing run file path.", output);
                Assert.DoesNotContain("Running module", output);
                // No TestRuns folder means the missing path stopped the program before any run
                // started.
                Assert.False(Directory.Exists(Path.Combine(suite.Folder, "TestRuns")));
            }
        }
    }
}
