/*
 * Shared base for the suite, case and step runners, which form a tree in which each level creates
 * the next through CreateRunner. Every runner resolves services through the provider given to its
 * constructor and also exposes that provider as its own IServiceProvider. Report and SuiteRun are
 * set on the top runner, and CreateRunner copies them into each child, so every level logs into
 * one report and reads and writes one suite run. CaptureExceptions turns an exception chain into
 * the text used in logs.
 */
using System;
using System.Reflection;
using System.Text;
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;
using SelroRix.Automation.Framework.Reports;
using SelroRix.Automation.Framework.Services;
using SelroRix.Automation.Framework.Utils;

namespace SelroRix.Automation.Framework.Execution
{
    internal abstract class AbstractTestRunner<TModel, TRun> :  IServiceProvider, ITestRunner where TModel : AbstractTestModel where TRun : TestRun<TModel>, new()
    {
        protected IServiceProvider m_provider;

        public AbstractTestRunner(IServiceProvider provider)
        {
            m_provider = provider;
        }

        public abstract void Execute(
            TModel model, 
            TRun run, 
            ITestNode node,  
            TestDataMapping dataMapping = null, 
            TestData data = null);

        public object GetService(Type serviceType)
        {
            return m_provider.GetService(serviceType);
        }

        public TestSuiteRun SuiteRun { get; set; }
        public IReport Report { get; set; }

        /// <summary>
        /// Requires Report to be assigned first, which CreateRunner does for child runners.
        /// </summary>
        protected void AddLog(string log, bool? addIndent = default(bool?), bool? highlight = default(bool?))
            => this.Report.AddLog(log, addIndent, highlight);

        /// <summary>
        /// Creates runner instance
        /// </summary>
        /// <typeparam name="TRunner"></typeparam>
        /// <returns></returns>
        protected TRunner CreateRunner<TRunner>() where TRunner: ITestRunner
        {
            // The container builds the child, then the parent's report and suite run are copied
            // into it so the child's logs and results land in the same place.
            TRunner runner = m_provider.GetService<AutomationContainer>().CreateRunner<TRunner>();
            runner.Report = this.Report;
            runner.SuiteRun = this.SuiteRun;
            return runner;
        }

        internal static string CaptureExceptions(Exception ex)
        {
            StringBuilder builder = new StringBuilder();
            CaptureExceptions(ex, builder);
            return builder.ToString();
        }

        /// <summary>
        /// Follows InnerException down to the innermost exception and appends only that message, so
        /// wrapper messages are dropped. An innermost ReflectionTypeLoadException instead adds one
        /// line per non-null loader exception, and each one is traced the same way. Example: a
        /// wrapper around an exception with message X yields "X" and a newline.
        /// </summary>
        private static void CaptureExceptions(Exception ex, StringBuilder builder)
        {
            var inner = ex.InnerException;
            if (inner == null)
            {
                if (ex is ReflectionTypeLoadException loadEx)
                {
                    foreach (Exception item in loadEx.LoaderExceptions)
                    {
                        if (item != null)
                        {
                            CaptureExceptions(item, builder);
                        }
                    }
                }
                else
                {
                    builder.AppendLine(ex.Message);
                }
            }
            else
            {
                CaptureExceptions(inner, builder);
            }
        }
    }
}
