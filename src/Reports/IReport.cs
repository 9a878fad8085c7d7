using System;
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;

namespace SelroRix.Automation.Framework.Reports
{
    /// <summary>
    /// A report is itself a test node, so it can create child nodes and log steps as well as plain
    /// messages.
    /// </summary>
    public interface IReport: ITestNode
    {
        /// <summary>
        /// Adds a log message to the current node.
        /// </summary>
        /// <param name="log">The log message.</param>
        /// <param name="addIndent">if set to <c>true</c>, adds needed indentation to the log.</param>
        /// <param name="highlight">if set to <c>true</c>, highlights log in the report.This option will have impact on Inline reports.</param>
        void AddLog(string log, bool? addIndent = null, bool? highlight = null);
    }   

    /// <summary>
    /// Nodes are disposable, so a node and each child returned by CreateNode can be closed with a
    /// using block once its steps are logged.
    /// </summary>
    public interface ITestNode : IDisposable
    {
        /// <summary>
        /// Creates new child node for the test
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        ITestNode CreateNode(string name,string description);

        /// <summary>
        /// Logs the specified status with step information details
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="stepRun">The step run.</param>
        /// <param name="details">The details.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="screenCaptureAsBase64">The screen capture as base64.</param>
        /// <param name="snapshotTitle">The snapshot title.</param>
        /// <param name="customData">The custom data to be logged with this step</param>
        void Log(LogStatus status, TestStepRun stepRun, string details = null,
            Exception ex = null, string screenCaptureAsBase64 = null, string snapshotTitle = null,object customData=null);
    }
}
