/*
 * Selenium form of the automation service: each new action is a SeleniumAction bound to the
 * service's shared driver, and disposal quits that driver.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Services;
using OpenQA.Selenium.Remote;
using System;
using Action = SelroRix.Automation.Common.Action;

namespace SelroRix.Automation.Framework.Selenium
{
    sealed class SeleniumAutomationService : AutomationService
    {
        public SeleniumAutomationService(IServiceProvider provider) : base(provider)
        {         
        }

        /// <summary>
        /// Both casts throw InvalidCastException for a non-Selenium action or driver, while a null
        /// Driver is passed on as null.
        /// </summary>
        protected override void InitializeAction(Action action)
        {
            ((SeleniumAction)action).Driver = (RemoteWebDriver)this.Driver;
        }

        protected override Type ActionType => typeof(SeleniumAction);

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                var driver = (RemoteWebDriver)Driver;
                if(driver != null)
                {
                    // Quit ends the browser session before Dispose releases the driver object.
                    driver.Quit();
                    driver.Dispose();
                }
            }
        }
    }
}
