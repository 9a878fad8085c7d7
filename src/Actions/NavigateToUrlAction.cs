using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Common.Services;
using System;
using System.Diagnostics;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Navigates to the web application url
    /// </summary>
    [Action(name: "navigate", alternateName: "url", HelpText = "Navigates to the url configured. e.g navigate(http://test.com) or navigate(sales). If absolute url is not specified, it uses the url from the configuration and appends the url specified")]
    public sealed class NavigateToUrlAction : SeleniumAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public NavigateToUrlAction(IServiceProvider provider): base(provider) { }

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

            string actionUrl = data;
            var configuration = this.GetService<ConfigurationService>();

            // Null or blank data navigates to the configured base ApplicationUrl unchanged.
            if (string.IsNullOrWhiteSpace(data))
            {
                actionUrl = configuration.ApplicationUrl;
            }
            else if (!Uri.IsWellFormedUriString(actionUrl, UriKind.Absolute))
            {
                actionUrl = configuration.ApplicationUrl.Trim(new char[] { '/', '\\' }) + "/" + data.Trim(new char[] { '/', '\\' });
            }

            Trace.WriteLine(actionUrl);
            Driver.Url = actionUrl;
            // The window is maximized after every navigation, not just the first.
            Driver.Manage().Window.Maximize();
            return new TestStepResult();
        }
    }
}
