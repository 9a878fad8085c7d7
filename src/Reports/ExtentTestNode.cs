/*
 * Turns one log call into one ExtentReports entry. The message is built from the step id, the
 * details, the step result's compared values and any exception message. The framework's LogStatus
 * is mapped onto the library's Status, and a base64 screenshot is attached when one is given.
 */
using System;
using AventStack.ExtentReports;
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;

namespace SelroRix.Automation.Framework.Reports.Extent
{
    partial class ExtentTestNode
    {
        /// <summary>
        /// Logs the step's status, details (with what it compared) and screenshot to the test
        /// </summary>
        public override void Log(LogStatus status, TestStepRun stepRun, string details = null, Exception ex = null, string screenCaptureAsBase64 = null, string snapshotTitle = null, object customData = null)
        {
            // With no step run, the message is the details alone; step "5" with details "Entered"
            // gives "5 - Entered".
            var message = stepRun == null ? details : $"{stepRun.Id} - {details}";
            if (stepRun?.Result != null)
            {
                // Null result values print as nothing between the quotes, e.g. Expected:''.
                message += $" (Result:'{stepRun.Result.Result}', Expected:'{stepRun.Result.ExpectedValue}', Actual:'{stepRun.Result.ActualValue}')";
            }
            if (ex != null)
            {
                message += $" {ex.Message}";
            }
            m_test.Log(ToStatus(status), message);
            if (!string.IsNullOrEmpty(screenCaptureAsBase64))
            {
                // Added after the log entry; a null or empty string attaches nothing.
                m_test.AddScreenCaptureFromBase64String(screenCaptureAsBase64, snapshotTitle);
            }
        }

        private static Status ToStatus(LogStatus status)
        {
            switch (status)
            {
                case LogStatus.Success: return Status.Pass;
                // Fail and Failed both report as Status.Fail; Info and any unlisted value fall to
                // Status.Info.
                case LogStatus.Fail:
                case LogStatus.Failed: return Status.Fail;
                case LogStatus.Skipped: return Status.Skip;
                default: return Status.Info;
            }
        }
    }
}
