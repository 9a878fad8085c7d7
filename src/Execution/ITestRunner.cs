using SelroRix.Automation.Framework.Models;

namespace SelroRix.Automation.Framework.Execution
{
    /// <summary>
    /// Represent a base interface for all test runners
    /// </summary>
    internal interface ITestRunner
    {
        /// <summary>
        /// Both members are settable, so they can be assigned after the runner is created.
        /// </summary>
        TestSuiteRun SuiteRun { get; set; }

        SelroRix.Automation.Framework.Reports.IReport Report { get; set; }
    }
}
