using SelroRix.Automation.Framework.Services;
using SelroRix.Automation.Common.Services;
using SelroRix.Automation.Framework.Execution;
using SelroRix.Automation.Framework.Utils;
using System.Diagnostics;
using System.Linq;
using SelroRix.Automation.Framework.Models;
using System.IO;
using System;
using System.Threading.Tasks;
using SelroRix.Automation.Common;

namespace SelroRix.Automation.Framework
{
    /// <summary>
    /// Defines the main execution engine with parallel execution
    /// </summary>
    internal class ExecutionEngine
    {
        /// <summary>
        /// Runs the tests
        /// </summary>
        public static void RunTests(string runFile = null, bool? resumeLastRun = null)
        {
            
            // The console listener echoes the Trace lines that report logging writes, and
            // AutoFlush shows them as they happen.
            Trace.AutoFlush = true;
            Trace.Listeners.Add(new ConsoleTraceListener());
            using (var ctx = new AutomationContainer())
            {
                // acquire dependencies
                var dataSource = ctx.GetService<Services.DataSource>();
                var reportService = ctx.GetService<ReportService>();
                var browsers = ctx.GetService<ConfigurationService>().Browsers;
                // Separators are ';' or ',', and empty entries are dropped. For example, "Chrome;
                // Firefox," gives Chrome and Firefox. A null or empty setting runs Chrome only.
                var browserList = string.IsNullOrEmpty(browsers) ? new string[] {"Chrome"} : browsers.Split(new char [] { ';',','},StringSplitOptions.RemoveEmptyEntries).Select(b => b.Trim()).ToArray();

                // Each browser gets its own parallel branch, and dataSource and reportService are
                // shared by all branches.
                Parallel.ForEach(browserList, (browser) =>
                {
                    // each browser runs on its own copy of the run
                    TestSuiteRun existingRun = string.IsNullOrEmpty(runFile) ? null : SerializationHelper.DeserializeFromFile(runFile);
                    using (var scopedCtx = ctx.CreateScope(browser))
                    {
                        // get all modules to execute (items are not static)
                        foreach (var module in dataSource.GetItems<TestSuite>(null, null).Where(m => m.RunMode == true))
                        {
                            // load the test run file
                            if (resumeLastRun == true)
                            {
                                // load the last run file if present
                                var testRunFile = GetExistingTestRunFile(module.Id, browser, scopedCtx);
                                // When no file is found, existingRun keeps its previous value,
                                // which may be another module's run; RunModule ignores it unless
                                // the Id matches.
                                if (!string.IsNullOrEmpty(testRunFile))
                                {
                                    existingRun = SerializationHelper.DeserializeFromFile(testRunFile);
                                }
                            }
                            RunModule(module, existingRun, scopedCtx, reportService, browser);
                        }
                    }
                }
                );
            }
        }

        /// <summary>
        /// Runs the given module with the injected container
        /// </summary>
        /// <param name="module"></param>
        /// <param name="ctx"></param>
        private static void RunModule(TestSuite module, TestSuiteRun existingRun, IDynamicContainer ctx, ReportService reportService, string browser)
        {
            var runner = ctx.CreateRunner<TestSuiteRunner>();
            // A stored run is reused only when its Id equals the module's, and one that already
            // succeeded is skipped without a report. Otherwise the implicit conversion makes a
            // fresh run with Success false.
            var suiteRun = module.Id.Equals(existingRun?.Id) ?  existingRun : (TestSuiteRun)module;

            suiteRun.Browser = browser;
            runner.SuiteRun = suiteRun;

            // only run if needed
            if (!suiteRun.Success)
            {
                var moduleId = module.Id;
                var reportFilePath = NewReportFile(moduleId, browser, ctx);
                // create html report for the module
                using (var report = reportService.CreateReport(reportFilePath))
                {
                    // Passing addIndent true indents the trace before this line, and the matching
                    // "ended" line passes false to unindent, so the two must stay paired.
                    report.AddLog(string.Format("Running module {0} - {1} started", module.Id, module.Description), addIndent: true);
                    try
                    {
                        runner.Report = report;
                        runner.TestRunFile = NewTestRunFile(moduleId, browser, ctx);
                        runner.Execute(module, suiteRun, report, null, null);
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and swallowed so the remaining modules and
                        // browsers still run.
                        report.AddLog(ex.Message);
                    }
                    finally
                    {
                        report.AddLog(string.Format("Running module {0} - {1} ended", module.Id, module.Description), false);
                    }
                }
            }
        }

        /// <summary>
        /// Creates &lt;base&gt;/&lt;moduleId&gt;/&lt;browser&gt;, including missing parents, and
        /// all run and report files of one module and browser go there.
        /// </summary>
        private static string NewModuleReportFolder(string baseFolder, string moduleId, string browser)
        {
            var folderPath = Path.Combine(baseFolder, moduleId, browser);
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return folderPath;
        }

        /// <summary>
        /// Returns a filename for creating a new json file.
        /// The path name will be relative to the base directory
        /// from container environment
        /// </summary>
        /// <param name="moduleId">Module name</param>
        /// <param name="provider">Content provider (to extract existing environment)</param>
        /// <returns></returns>
        private static string NewTestRunFile(string moduleId, string browser, IServiceProvider provider)
        {
            // The name is "<TestEnvironment>-<SprintName>-yyyy-MM-dd HH-mm-ss.json", with hyphens
            // in the time because ':' is invalid in Windows file names. Trim only strips invalid
            // characters at the ends of the whole path.
            var config = provider.GetService<ConfigurationService>();
            // https://en.wikipedia.org/wiki/Filename
            var filePath = Path.Combine(NewModuleReportFolder(config.TestRunsFolder, moduleId, browser),
                $"{config.TestEnvironment}-{config.SprintName}-{DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")}.json").Trim(Path.GetInvalidFileNameChars());
            return filePath;
        }

        /// <summary>
        /// Returns the newest .json by creation time, the first match on ties, or null when there
        /// is none. The folder is created if missing, so the Exists check always passes.
        /// </summary>
        private static string GetExistingTestRunFile(string moduleId, string browser, IServiceProvider provider)
        {
            var config = provider.GetService<ConfigurationService>();
            var folder = NewModuleReportFolder(config.TestRunsFolder, moduleId, browser);
            string filePath = null;
            if (Directory.Exists(folder))
            {
                var files = new DirectoryInfo(folder).GetFiles("*.json", SearchOption.TopDirectoryOnly);

                if (files.Length > 0)
                {
                    var maxDate = files.Max(f => f.CreationTimeUtc);
                    var file = files.FirstOrDefault(f => f.CreationTimeUtc == maxDate);
                    filePath = file?.FullName;
                }
            }
            return filePath;
        }

        /// <summary>
        /// Returns a filename for creating a new html file.
        /// The path name will be relative to the base directory
        /// from container environment
        /// </summary>
        /// <param name="moduleId">Module name</param>
        /// <param name="provider">Content provider (to extract existing environment)</param>
        /// <returns></returns>
        private static string NewReportFile(string moduleId, string browser, IServiceProvider provider)
        {
            // This uses the same naming as NewTestRunFile, with .html under ReportsFolder.
            var config = provider.GetService<ConfigurationService>();
            // https://en.wikipedia.org/wiki/Filename
            var filePath = Path.Combine(NewModuleReportFolder(config.ReportsFolder, moduleId, browser),
                $"{config.TestEnvironment}-{config.SprintName}-{DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")}.html").Trim(Path.GetInvalidFileNameChars());
            return filePath;
        }
    }
}
