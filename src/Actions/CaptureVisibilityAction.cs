using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Captures the displayed state of the element
    /// </summary>
    [Action(name: "captureVisibility", HelpText = "Captures the displayed state of an element")]
    public sealed class CaptureVisibilityAction : SeleniumAction, IResultAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public CaptureVisibilityAction(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            // Displayed is recorded with Info status, so a hidden element is logged as false
            // instead of failing the step. Use verifyVisibility to assert it.
            return ElementAction(item, element => new TestStepResult(status: LogStatus.Info, actual: element.Displayed));
        }
    }
}
