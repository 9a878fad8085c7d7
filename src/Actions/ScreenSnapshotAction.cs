using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using OpenQA.Selenium;
using OpenQA.Selenium.Remote;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Takes a screen snapshot of the page
    /// </summary>
    [Action(name: "screenshot", alternateName: "screensnapshot", HelpText = "Takes a screen snapshot")]
    public sealed class ScreenSnapshotAction : SeleniumAction, ISnapshotAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public ScreenSnapshotAction(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            EnsureDriver();
            // The screenshot is stored as a base64 PNG string in actual, not written to a file.
            return new TestStepResult(actual: Driver.GetScreenshot().AsBase64EncodedString);
        }
    }

    /// <summary>
    /// Takes a screenshot of an element
    /// </summary>
    [Action(name: "elementScreenshot", HelpText = "Takes a snapshot of an element")]
    public class ElementScreenSnapshotAction : SeleniumAction, ISnapshotAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public ElementScreenSnapshotAction(IServiceProvider provider): base(provider) { }

        /// <summary>
        /// Performs an action
        /// </summary>
        /// <param name="item"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data = null)
        {
            EnsureDriver();
            return ElementAction(item, element =>
            {
                // The element must be a RemoteWebElement, or this cast throws
                // InvalidCastException. Only the element's own area is captured.
                var remote = (RemoteWebElement)element;
                return new TestStepResult(actual: remote.GetScreenshot().AsBase64EncodedString);
            });
        }
    }
}
