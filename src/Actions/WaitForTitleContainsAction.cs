/*
 * Waits, up to the configured timeout, for the page title to contain the step data, ignoring case,
 * by reusing the polling routine of the title-equals wait with a containment test.
 */
using System;
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Common.Services;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

namespace SelroRix.Automation.Framework.Actions
{
    [ActionAttribute("waitForTitleContains", HelpText = "Waits for document/page title to change and checks if the title contains the data specified. e.g waitForTitleContains(success)")]
    public sealed class WaitForTitleContainsAction : WaitForTitleEqualsAction
    {
        public WaitForTitleContainsAction(IServiceProvider provider)
            : base(provider)
        {

        }

        protected internal override bool RequiresPageObject => false;

        public override TestStepResult Execute(ObjectRepositoryItem item, string data = null)
        {           
            // The base routine already lowercases the title and rejects blank data before polling,
            // so data is never null here and the match ignores case on both sides.
            return InternalExecute(item, data, title => title.ToLowerInvariant().Contains(data.ToLowerInvariant()));
        }
    }    
}
