using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Accepts the alert message box
    /// </summary>
    [Action(name: "acceptAlert", HelpText = "Switches to the alert window and accepts it")]
    public sealed class AcceptAlertAction : SeleniumAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public AcceptAlertAction(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data = null)
        {
            // There is no wait here, so the alert must already be open when the step runs;
            // otherwise Selenium throws NoAlertPresentException at once.
            Driver.SwitchTo().Alert().Accept();
            // An empty result only records that the step ran.
            return new TestStepResult();
        }
    }
}
