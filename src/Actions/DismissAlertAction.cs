using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Dismisses the alert message box
    /// </summary>
    [Action(name:"dismissAlert", alternateName: "closeAlert", HelpText ="Switches to the alert window and dismisses it")]
    public sealed class DismissAlertAction : SeleniumAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public DismissAlertAction(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data = null)
        {
            // Dismiss presses cancel on a confirm or prompt and just closes a plain alert. The
            // alert must already be open, because nothing waits for it.
            Driver.SwitchTo().Alert().Dismiss();
            return new TestStepResult();
        }
    }
}
