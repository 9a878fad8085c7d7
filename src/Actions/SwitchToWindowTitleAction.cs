using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Common.Services;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Switches to popup window using title matching
    /// </summary>
    [Action(name: "switchToWindowTitle", alternateName: "switchToTabTitle", HelpText = "Switches to browser tab/window based on the title specified")]
    public class SwitchToWindowTitleAction : SeleniumAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public SwitchToWindowTitleAction(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Performs an action
        /// </summary>
        /// <param name="item"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data = null)
        {
            // Null or empty data is rejected before any waiting starts.
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentNullException("Switch to window action requires title to be specified");
            }
            var configuration = this.GetService<ConfigurationService>();
            var wait = new WebDriverWait(Driver, TimeSpan.FromSeconds(configuration.WaitTimeInSeconds));
            // A false result counts as not done, so Until retries until a matching window appears
            // or the wait times out. Any returned result is therefore always true.
            var result = wait.Until((_) => SwitchToWindow(data.Trim(), (title) => CompareTitle(title)));
            return new TestStepResult(actual: result);
        }

        /// <summary>
        /// Performs comparison of the title
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        protected virtual bool CompareTitle(string title)
        {
            // The whole title must match, ignoring case. "Sales" matches "SALES" but not "Sales -
            // Home".
            return Driver.Title.Equals(title, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Switches to the window
        /// </summary>
        /// <param name="title"></param>
        /// <param name="predicateAction"></param>
        /// <returns></returns>
        protected bool SwitchToWindow(string title, Func<string, bool> predicateAction)
        {
            // Each handle is switched to in turn. If nothing matches, the driver is left on the
            // last handle visited, not the window it started on.
            foreach (string handle in Driver.WindowHandles)
            {
                Driver.SwitchTo().Window(handle);
                if (predicateAction(title))
                {
                    // The first match wins, so when several windows match, the earliest in
                    // WindowHandles is chosen.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Requires PageObject for the action to be launched
        /// </summary>
        protected internal override bool RequiresPageObject => false;
    }

    /// <summary>
    /// Switch to window action using title contains matching
    /// </summary>
    [Action(name: "switchToWindowTitleContains", alternateName: "switchToTabTitleContains", HelpText = "Switches to browser tab/window based that contains the title specified")]
    public sealed class SwitchToWindowTitleContainsAction : SwitchToWindowTitleAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public SwitchToWindowTitleContainsAction(IServiceProvider provider): base(provider) { }

        /// <summary>
        /// Requires PageObject for the action to be launched
        /// </summary>
        protected internal override bool RequiresPageObject => false;

        /// <summary>
        /// Compares title
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        protected override bool CompareTitle(string title)
        {
            // This is a case-insensitive substring match, so "order" matches "Order #12 - Sales".
            return Driver.Title.ToLowerInvariant().Contains(title.ToLowerInvariant());
        }
    }

    /// <summary>
    /// Switches to window using url contains title
    /// </summary>
    [Action(name: "switchToWindowUrlContains", alternateName: "switchToTabUrlContains", HelpText = "Switches to browser tab/window based that contains the url specified")]
    public sealed class SwitchToWindowUrlAction : SwitchToWindowTitleAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public SwitchToWindowUrlAction(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Requires PageObject for the action to be launched
        /// </summary>
        protected internal override bool RequiresPageObject => false;

        /// <summary>
        /// Performs comparison of the url
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        protected override bool CompareTitle(string url)
        {
            return Driver.Url.ToLowerInvariant().Contains(url.ToLowerInvariant());
        }
    }
}
