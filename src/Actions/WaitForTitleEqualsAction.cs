/*
 * Polls the browser title until a predicate on it returns true or the configured wait time runs
 * out. By default the predicate is a case-insensitive exact match. Subclasses reuse
 * InternalExecute by passing their own predicate, which always receives the title in lowercase.
 */
using System;
using System.Diagnostics;
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Common.Services;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

namespace SelroRix.Automation.Framework.Actions
{
    [ActionAttribute("waitForTitleEquals", HelpText = "Waits for document/page title to be equals to the data specified. e.g waitForTitleEquals(success)")]
    public class WaitForTitleEqualsAction : SeleniumAction
    {
        public WaitForTitleEqualsAction(IServiceProvider provider)
            : base(provider)
        {

        }

        protected internal override bool RequiresPageObject => false;

        public override TestStepResult Execute(ObjectRepositoryItem item, string data = null)
        {
            return InternalExecute(item, data, title => title.Equals(data, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// When predicateCallback is null, the routine falls back to a case-insensitive containment
        /// test, not an equality test.
        /// </summary>
        protected TestStepResult InternalExecute(ObjectRepositoryItem item, string data = null, Func<string, bool> predicateCallback=null)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                throw new ApplicationException($"Title is not setup for the page object '{item.Name}'");
            }
            var configService = this.GetService<ConfigurationService>();
            int waitfor = configService.WaitTimeInSeconds;           

            // WebDriverWait evaluates the condition again at each polling interval until it
            // returns true, and throws WebDriverTimeoutException once the timeout elapses. With
            // WaitTimeInSeconds set to 30, a title that never matches fails after about 30
            // seconds.
            var wait = new WebDriverWait(driver: Driver, timeout: TimeSpan.FromSeconds(waitfor));

            var result=wait.Until(d =>
            {
                var title = d.Title.ToLowerInvariant();
                // The trace gets one line per poll attempt, so a slow title change writes several
                // lines.
                Trace.WriteLine($"Current title is '{title}', Data:'{data}'");
                return predicateCallback != null ? predicateCallback(title) : title.ToLowerInvariant().Contains(data.ToLowerInvariant());
            });          

            if (result==false)
            {
                throw new ApplicationException($"Wait for title {data} failed");
            }

            return new TestStepResult(actionStatus: LogStatus.Success);
        }

     
    }
}
