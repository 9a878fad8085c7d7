using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Closes the browser
    /// </summary>
    [Action(name: "closeBrowser", alternateName: "cb", HelpText = "Closes the browser")]
    public sealed class CloseBrowserAction : SeleniumAction
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="provider"></param>
        public CloseBrowserAction(IServiceProvider provider): base(provider) { }

        /// <summary>
        /// Requires PageObject for the action to be launched
        /// </summary>
        protected internal override bool RequiresPageObject => false;

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            EnsureDriver();

            // Quit, not Close, ends the whole WebDriver session and every window or tab it opened,
            // not only the current one.
            Driver.Quit();

            // RequiresPageObject is false, so item may be absent and is never read.
            return new TestStepResult();
        }
    }
}
