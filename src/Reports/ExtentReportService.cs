/*
 * Builds HTML test reports with the ExtentReports library. The service creates one ExtentReport
 * per output path. That report is the root node: its CreateNode starts a top-level test, and each
 * ExtentTestNode's CreateNode nests a child under its own test. Runner log lines go both to
 * System.Diagnostics.Trace and to the report with HTML indentation, and disposing the root flushes
 * everything to the file, so disposal must come last.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Services;
using System;
using SelroRix.Automation.Framework.Models;
using AventStack.ExtentReports;
using System.Text;
using AventStack.ExtentReports.Reporter;
using System.Diagnostics;
using AventStack.ExtentReports.Reporter.Configuration;
using SelroRix.Automation.Framework.Services;

namespace SelroRix.Automation.Framework.Reports 
{
    sealed class ExtentReportService : ReportService
    {
        public ExtentReportService(IServiceProvider provider) : base(provider)
        {
           
        }

        public override IReport CreateReport(string outputPath)
        {
            return new Extent.ExtentReport(outputPath, m_provider);
        }
    }

    namespace Extent
    {
        sealed class ExtentReport : ExtentTestNode, IReport
        {
            private ExtentReports m_reports;

            /// <summary>
            /// Passing null gives the root no ExtentTest of its own, so it starts top-level tests
            /// through m_reports instead.
            /// </summary>
            public ExtentReport(string outputPath, IServiceProvider provider) : base(null)
            {
                m_reports = new ExtentReports { AnalysisStrategy = AnalysisStrategy.BDD };
                var configSvc = provider.GetService<ConfigurationService>();
                m_reports.AddSystemInfo("Sprint", configSvc.SprintName);
                m_reports.AddSystemInfo("Test Environment", configSvc.TestEnvironment);
                m_reports.AddSystemInfo("Host Name", Environment.MachineName);
                m_reports.AddSystemInfo("OS Environment", Environment.OSVersion.ToString());
                m_reports.AddSystemInfo("User Name", Environment.UserName);
                var htmlReporter = new ExtentHtmlReporter(outputPath);
                var config = htmlReporter.Configuration();
                // The XML settings are loaded first, and the two chart settings are then assigned
                // on the same configuration object.
                htmlReporter.LoadConfig("extent-config.xml");
                config.ChartVisibilityOnOpen = false;
                config.ChartLocation = ChartLocation.Top;
                m_reports.AttachReporter(htmlReporter);
            }


            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                // Flush writes every test and log collected so far to the HTML file; once
                // m_reports is cleared, the report can no longer create nodes or add logs.
                m_reports.Flush();
                m_reports = null;
            }

            public override ITestNode CreateNode(string name, string description)
            {
                return new ExtentTestNode(this.m_reports.CreateTest(name, description));
            }

            /// <summary>
            /// If addIndent is true, the level is raised before writing; if false, it is lowered
            /// after; if null, it is left alone, so a true call and a later false call bracket a
            /// block. From level 0, AddLog("a", true) and AddLog("b", false) both write at level 1
            /// with five &amp;nbsp; of padding, and the level then returns to 0. Trace's level is
            /// process-wide.
            /// </summary>
            public void AddLog(string log, bool? addIndent = default, bool? highlight = default)
            {
                if (addIndent.HasValue && addIndent.Value)
                {
                    Trace.Indent();
                }

                Trace.WriteLine(log);

                string logMessage = $"{this.SpacesForLevel(Trace.IndentLevel)}{log}<br />";
                if (highlight ?? false)
                {
                    logMessage = $"<span style='color:blue'>{logMessage}</span>";
                }

                this.m_reports.AddTestRunnerLogs(logMessage);

                if (addIndent.HasValue && !addIndent.Value)
                {
                    Trace.Unindent();
                }
            }

            /// <summary>
            /// Uses five non-breaking spaces per level, since plain spaces would collapse in HTML:
            /// level 2 gives ten.
            /// </summary>
            private string SpacesForLevel(int level)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < level; i++)
                {
                    sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;");
                }

                return sb.ToString();
            }
        }

        partial class ExtentTestNode : TestNode
        {
            private ExtentTest m_test;

            internal ExtentTestNode(ExtentTest test)
            {
                m_test = test;
            }

            public override ITestNode CreateNode(string name, string description)
            {
                return new ExtentTestNode(m_test.CreateNode(name, description));
            }
        }
    }
}
