using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Remote;
using OpenQA.Selenium.Support.UI;
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Common.Services;

namespace SelroRix.Automation.Framework
{
    /// <summary>
    /// Base class of the actions that drive the browser through Selenium
    /// </summary>
    public abstract class SeleniumAction : Common.Action
    {
        protected SeleniumAction(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Driver of the browser opened by the test case (set by the automation service)
        /// </summary>
        public RemoteWebDriver Driver { get; set; }

        /// <summary>
        /// Stops the step when no browser is open
        /// </summary>
        protected void EnsureDriver()
        {
            if (Driver == null)
            {
                throw new ApplicationException("No browser is open. Open a browser (openBrowser) before this step.");
            }
        }

        /// <summary>
        /// Finds the element of the repository item (waiting for it) and performs the action on it
        /// </summary>
        protected TestStepResult ElementAction(ObjectRepositoryItem item, Func<IWebElement, TestStepResult> action)
        {
            // The condition always holds, so this acts on the first element found.
            return ElementWaitAction(item, (element) => true, action);
        }

        /// <summary>
        /// Waits until the condition holds on the element of the repository item and returns the value taken from it
        /// </summary>
        protected T ElementWaitAction<T>(ObjectRepositoryItem item, Func<IWebElement, bool> condition, Func<IWebElement, T> value)
        {
            EnsureDriver();
            var by = GetLocator(item);
            // The wait polls until the lambda returns non-null or WaitTimeInSeconds elapses, then
            // throws WebDriverTimeoutException.
            var wait = new WebDriverWait(Driver, TimeSpan.FromSeconds(this.GetService<ConfigurationService>().WaitTimeInSeconds));
            // These exceptions mean the element or frame is not there yet or has gone stale, so
            // ignoring them keeps polling instead of failing.
            wait.IgnoreExceptionTypes(typeof(NoSuchElementException), typeof(NoSuchFrameException), typeof(StaleElementReferenceException));
            var element = wait.Until((driver) =>
            {
                // Each attempt restarts from the top document so the frame switch does not nest,
                // and the driver stays in the frame after return.
                driver.SwitchTo().DefaultContent();
                if (!string.IsNullOrWhiteSpace(item.FrameId))
                {
                    driver.SwitchTo().Frame(item.FrameId);
                }
                var found = driver.FindElement(by);
                return condition(found) ? found : null;
            });
            // This runs outside the wait, so exceptions from value are not retried.
            return value(element);
        }

        private static By GetLocator(ObjectRepositoryItem item)
        {
            // Spaces are removed and the text lower-cased, so "Css Selector" matches
            // "cssselector". Unknown types fall back to XPath, and LocatorType must not be null.
            switch (item.LocatorType.Replace(" ", string.Empty).ToLowerInvariant())
            {
                case "id": return By.Id(item.ElementLocator);
                case "name": return By.Name(item.ElementLocator);
                case "css":
                case "cssselector": return By.CssSelector(item.ElementLocator);
                case "class":
                case "classname": return By.ClassName(item.ElementLocator);
                case "linktext": return By.LinkText(item.ElementLocator);
                case "partiallinktext": return By.PartialLinkText(item.ElementLocator);
                case "tag":
                case "tagname": return By.TagName(item.ElementLocator);
                default: return By.XPath(item.ElementLocator);
            }
        }
    }
}
