// Stand-in for AventStack ExtentReports (not served): the members that ExtentReportService
// calls, writing a plain HTML report at Flush: system info, each test and node with its
// logged steps (status, details, screenshots) and the runner logs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using AventStack.ExtentReports.Reporter;
using AventStack.ExtentReports.Reporter.Configuration;

namespace AventStack.ExtentReports
{
    internal enum AnalysisStrategy { BDD }

    internal enum Status { Info, Pass, Skip, Fail }

    internal sealed class ExtentReports
    {
        private readonly List<(string Name, string Value)> m_systemInfo = new List<(string, string)>();
        private readonly List<ExtentTest> m_tests = new List<ExtentTest>();
        private readonly List<string> m_runnerLogs = new List<string>();
        private readonly List<ExtentHtmlReporter> m_reporters = new List<ExtentHtmlReporter>();

        /// <summary>
        /// Flush never reads this value in this stub. In ExtentReports, the BDD strategy changes
        /// how tests and their nodes are grouped in the report.
        /// </summary>
        public AnalysisStrategy AnalysisStrategy { get; set; }

        public void AddSystemInfo(string name, string value) => m_systemInfo.Add((name, value));

        public void AttachReporter(ExtentHtmlReporter reporter) => m_reporters.Add(reporter);

        public void AddTestRunnerLogs(string log)
        {
            lock (m_runnerLogs)
            {
                m_runnerLogs.Add(log);
            }
        }

        public ExtentTest CreateTest(string name, string description)
        {
            var test = new ExtentTest(name, description);
            lock (m_tests)
            {
                m_tests.Add(test);
            }
            return test;
        }

        /// <summary>
        /// Writes the report of each attached reporter
        /// </summary>
        public void Flush()
        {
            foreach (var reporter in m_reporters)
            {
                // Only the document title and report name shape the output here. The chart
                // settings of the configuration have no effect, unlike ExtentReports, which uses
                // them to lay out its dashboard.
                var config = reporter.Configuration();
                var html = new StringBuilder();
                html.Append($"<!DOCTYPE html><html><head><meta charset='utf-8'><title>{Encode(config.DocumentTitle)}</title></head><body>");
                html.Append($"<h1>{Encode(config.ReportName)}</h1><h2>System info</h2><table>");
                foreach (var (name, value) in m_systemInfo)
                {
                    html.Append($"<tr><th>{Encode(name)}</th><td>{Encode(value)}</td></tr>");
                }
                html.Append("</table><h2>Tests</h2>");
                foreach (var test in m_tests)
                {
                    test.Write(html);
                }
                html.Append("<h2>Runner logs</h2><div class='runner-logs'>");
                m_runnerLogs.ForEach(log => html.Append(log));
                html.Append("</div></body></html>");
                File.WriteAllText(reporter.FilePath, html.ToString());
            }
        }

        internal static string Encode(string text) => WebUtility.HtmlEncode(text ?? string.Empty);
    }

    internal sealed class ExtentTest
    {
        private readonly List<ExtentTest> m_nodes = new List<ExtentTest>();
        private readonly List<(Status Status, string Details)> m_logs = new List<(Status, string)>();
        private readonly List<(string Base64, string Title)> m_screenCaptures = new List<(string, string)>();

        internal ExtentTest(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }

        public string Description { get; }

        /// <summary>
        /// Worst status of the test and its nodes (pass when nothing worse was logged; the statuses are ordered by severity)
        /// </summary>
        public Status Status
        {
            get
            {
                var worst = Status.Pass;
                foreach (var status in AllStatuses())
                {
                    if (status > worst)
                    {
                        worst = status;
                    }
                }
                return worst;
            }
        }

        public ExtentTest CreateNode(string name, string description)
        {
            var node = new ExtentTest(name, description);
            m_nodes.Add(node);
            return node;
        }

        public ExtentTest Log(Status status, string details)
        {
            m_logs.Add((status, details));
            return this;
        }

        public ExtentTest AddScreenCaptureFromBase64String(string base64, string title = null)
        {
            m_screenCaptures.Add((base64, title));
            return this;
        }

        private IEnumerable<Status> AllStatuses()
        {
            foreach (var log in m_logs)
            {
                yield return log.Status;
            }
            foreach (var node in m_nodes)
            {
                yield return node.Status;
            }
        }

        internal void Write(StringBuilder html)
        {
            var status = Status.ToString().ToLowerInvariant();
            html.Append($"<div class='test {status}'><h3>{ExtentReports.Encode(Name)} <span class='status'>{status}</span></h3>");
            html.Append($"<p>{ExtentReports.Encode(Description)}</p><table>");
            foreach (var (logStatus, details) in m_logs)
            {
                // Details are HTML-encoded here, so any markup shows as plain text. ExtentReports
                // renders log details as HTML, which is how its markup helpers display.
                html.Append($"<tr class='log'><td class='status'>{logStatus.ToString().ToLowerInvariant()}</td><td>{ExtentReports.Encode(details)}</td></tr>");
            }
            html.Append("</table>");
            foreach (var (base64, title) in m_screenCaptures)
            {
                html.Append($"<img class='screen-capture' title='{ExtentReports.Encode(title)}' src='data:image/png;base64,{base64}' />");
            }
            m_nodes.ForEach(node => node.Write(html));
            html.Append("</div>");
        }
    }
}

namespace AventStack.ExtentReports.Reporter
{
    internal sealed class ExtentHtmlReporter
    {
        private readonly ExtentHtmlReporterConfiguration m_configuration = new ExtentHtmlReporterConfiguration();

        public ExtentHtmlReporter(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public ExtentHtmlReporterConfiguration Configuration() => m_configuration;

        /// <summary>
        /// Loads the document title and report name from the configuration file (extent-config.xml)
        /// </summary>
        public void LoadConfig(string filePath)
        {
            // Only documentTitle and reportName are read here. Every other setting in the file is
            // ignored, whereas ExtentReports also applies settings such as the theme and encoding.
            var configuration = XDocument.Load(filePath).Root.Element("configuration");
            m_configuration.DocumentTitle = configuration?.Element("documentTitle")?.Value ?? m_configuration.DocumentTitle;
            m_configuration.ReportName = configuration?.Element("reportName")?.Value ?? m_configuration.ReportName;
        }
    }
}

namespace AventStack.ExtentReports.Reporter.Configuration
{
    internal enum ChartLocation { Top }

    internal sealed class ExtentHtmlReporterConfiguration
    {
        public string DocumentTitle { get; set; } = "Test report";

        public string ReportName { get; set; } = "Test report";

        public bool ChartVisibilityOnOpen { get; set; }

        public ChartLocation ChartLocation { get; set; }
    }
}
