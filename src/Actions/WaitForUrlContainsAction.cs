/*
 * Polls the browser URL until it contains the step data, ignoring case, or until the configured
 * wait time runs out. It mirrors the title wait, but it reads Driver.Url and takes no pluggable
 * predicate.
 */
using System;
using System.Diagnostics;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Common.Services;

namespace SelroRix.Automation.Framework.Actions
{
    [ActionAttribute("waitForUrlContains", HelpText = "Waits for the document url to change and checks if the url contains the data specified. e.g waitForUrlContains(success)")]
    public sealed class WaitForUrlContainsAction : SeleniumAction
    {
        public WaitForUrlContainsAction(IServiceProvider provider)
            : base(provider)
        {

        }

        protected internal override bool RequiresPageObject => false;

        public override TestStepResult Execute(ObjectRepositoryItem item, string data = null)
        {
            // The lambda below calls data.ToLowerInvariant() on every poll and depends on this
            // check to keep data from being null.
            if (string.IsNullOrWhiteSpace(data))
            {
                throw new ApplicationException($"Title is not setup for the page object '{item.Name}'");
            }
            var configService = this.GetService<ConfigurationService>();
            int waitfor = configService.WaitTimeInSeconds;           

            var wait = new WebDriverWait(driver: Driver, timeout: TimeSpan.FromSeconds(waitfor));

            // A URL ending in '/Checkout/Success' is lowercased to '/checkout/success' and matches
            // data 'SUCCESS' once that is lowercased to 'success'.
            var result = wait.Until(d =>
            {
                var url = d.Url.ToLowerInvariant();
                Trace.WriteLine($"Current url is '{url}', Data:'{data}'");
                return url.Contains(data.ToLowerInvariant());
            });

            if (result==false)
            {
                throw new ApplicationException($"Wait for url {data} failed");
            }

            // This line is reached only after the condition returns true. On timeout,
            // WebDriverWait throws before it gets here.
            return new TestStepResult(actionStatus: LogStatus.Success, result: result);

        }
    }    
}
