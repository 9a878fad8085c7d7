using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Common.Services;
using OpenQA.Selenium.Support.UI;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Gets the text from the alert box
    /// </summary>
    [Action(name:"getAlertText", alternateName: "readAlertText", HelpText = "Switches to the alert window and gets the text")]
    public sealed class GetAlertTextAction : SeleniumAction, IResultAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public GetAlertTextAction(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data = null)
        {
            var configuration = this.GetService<ConfigurationService>();
            // Polls for up to the configured WaitTimeInSeconds. With 30, an alert raised later by
            // page script has 30 seconds to appear.
            var wait = new WebDriverWait(Driver, TimeSpan.FromSeconds(configuration.WaitTimeInSeconds));
            // WebDriverWait ignores NotFoundException, the base of NoAlertPresentException, so a
            // missing alert is retried rather than thrown. Empty text is not null and ends the
            // wait.
            var text = wait.Until((driver) => Driver.SwitchTo().Alert().Text);
            return new TestStepResult(actual: text);
        }
    }
}
