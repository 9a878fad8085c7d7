/*
 * Clicks the element that ElementAction supplies, scrolling it into view first with a script. A
 * native click is tried only while the element is displayed. If the driver reports that another
 * element would receive the click and the element is enabled, the click is sent through JavaScript
 * instead. Any other WebDriverException from the native click is rethrown. The step returns an
 * empty TestStepResult.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using OpenQA.Selenium;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Clicks the element
    /// </summary>
    [Action(name:"click", HelpText = "Performs a click on the element")]
    public sealed class ClickAction : SeleniumAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public ClickAction(IServiceProvider provider): base(provider) { }

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            return ElementAction(item, (element) =>
            {
                var clickIntercepted = false;
                Driver.ExecuteScript("arguments[0].scrollIntoView(true);", element);
                if (element.Displayed)
                {
                    try
                    {
                        element.Click();
                    }
                    catch (WebDriverException err)
                    {
                        // The message is lower-cased before the substring test, so the match
                        // ignores case. Every other driver error leaves this method through the
                        // rethrow.
                        clickIntercepted = err.Message.ToLowerInvariant().Contains("other element would receive the click");
                        if (!clickIntercepted)
                        {
                            throw;
                        }
                    }
                }
                // A hidden element leaves clickIntercepted false, so no click of either kind is
                // sent and the step still returns an empty result.
                if (clickIntercepted && element.Enabled)
                {
                    Driver.ExecuteScript("arguments[0].click();", element);
                }
                return new TestStepResult();
            });
        }
    }
}
