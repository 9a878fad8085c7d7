using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Captures the selection state of the element
    /// </summary>
    [Action(name: "captureSelection", HelpText = "Captures the selected state of an element")]
    public sealed class CaptureSelectionAction : SeleniumAction, IResultAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public CaptureSelectionAction(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            // Selected is recorded as the actual value with Info status, so this step never fails
            // on the state itself. Use verifySelection to assert it.
            return ElementAction(item, element => new TestStepResult(status: LogStatus.Info, actual: element.Selected));
        }
    }
}
