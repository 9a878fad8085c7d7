/*
 * Base for report nodes: Dispose() forwards to an overridable Dispose(bool), which does nothing
 * here, while subclasses supply child-node creation and step logging.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;
using System;

namespace SelroRix.Automation.Framework.Reports
{
    public abstract class TestNode : ITestNode
    {
        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public abstract ITestNode CreateNode(string name, string description);

        /// <summary>
        /// Only status and stepRun must be given; every other argument defaults to null.
        /// </summary>
        public abstract void Log(LogStatus status, TestStepRun stepRun, string details = null, Exception ex = null, string screenCaptureAsBase64 = null, string snapshotTitle = null, object customData = null);
    }

}
