/*
 * Starts a local browser driver of the type named by data, or Chrome when data is blank, and
 * returns it as the step's actual value. The name is parsed against BrowserType ignoring case, and
 * an unparsable name throws. Each branch builds its driver from the default driver service and
 * default options, and only Chrome gets an extra argument. Afterwards the page-load and
 * asynchronous-script timeouts are both set from the configured ExecutionTimeout.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Common.Services;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Edge;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.IE;
using OpenQA.Selenium.Opera;
using OpenQA.Selenium.Safari;
using System;
using System.Web;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Opens up a browser to perform the actions as part of the test case
    /// </summary>
    [Action(name: "openBrowser", alternateName: "browser", HelpText = "Opens the browser")]
    public sealed class OpenBrowserAction : SeleniumAction, IInitializeAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public OpenBrowserAction(IServiceProvider provider): base(provider) { }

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
            var configuration = this.GetService<ConfigurationService>();
            string browserType = !string.IsNullOrWhiteSpace(data) ? data : "Chrome";

            if (string.IsNullOrEmpty(browserType))
            {
                throw new ArgumentNullException("Default browser not setup");
            }
            // With ignoreCase true, "firefox" and "FIREFOX" both parse to BrowserType.Firefox.
            if (!Enum.TryParse<BrowserType>(browserType, true, out BrowserType type))
            {
                throw new ApplicationException(string.Format("Unknown browser type '{0}' encountered", browserType));
            }

            OpenQA.Selenium.Remote.RemoteWebDriver driver = null;
            // ExecutionTimeout is read as seconds, so a value of 60 becomes a 60-second span that
            // serves both timeouts set below.
            TimeSpan pageTimeout = TimeSpan.FromSeconds(configuration.ExecutionTimeout);
            switch (type)
            {
                case BrowserType.Chrome:
                    var driverService = ChromeDriverService.CreateDefaultService();
                    var options = new ChromeOptions();
                    // This switch keeps Chrome from showing notification permission prompts.
                    options.AddArgument("--disable-notifications");

                    driver = new ChromeDriver(driverService, options);
                    break;

                case BrowserType.Firefox:
                    driver = new FirefoxDriver(FirefoxDriverService.CreateDefaultService(), new FirefoxOptions());
                    break;

                case BrowserType.IE:
                    driver = new InternetExplorerDriver(InternetExplorerDriverService.CreateDefaultService(), new InternetExplorerOptions());
                    break;

                case BrowserType.Edge:
                    driver = new EdgeDriver(EdgeDriverService.CreateDefaultService(), new EdgeOptions());
                    break;

                case BrowserType.Safari:
                    driver = new SafariDriver(SafariDriverService.CreateDefaultService(), new SafariOptions());
                    break;

                case BrowserType.Opera:
                    driver = new OperaDriver(OperaDriverService.CreateDefaultService(), new OperaOptions());
                    break;
            }

            driver.Manage().Timeouts().PageLoad = pageTimeout;
            driver.Manage().Timeouts().AsynchronousJavaScript = pageTimeout;
            // The new driver is handed back only through the result's actual value, since this
            // method keeps no reference to it.
            return new TestStepResult(actual: driver);
        }
    }
}
