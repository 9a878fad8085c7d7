/*
 * Provides two capture actions that read a property of a located element and return it as an Info
 * step result instead of checking it. Both delegate element lookup to SeleniumAction.ElementAction
 * and ignore the step's data argument. The text capture returns element.Text and the state capture
 * returns the Enabled flag.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using System;
using OpenQA.Selenium;
using System.Linq;

namespace SelroRix.Automation.Framework.Actions
{
    [Action("capture", "captureText", HelpText = "Captures the text from the element")]
    public sealed class CaptureTextAction : SeleniumAction, IResultAction
    {
        public CaptureTextAction(IServiceProvider provider) : base(provider)
        {
        }

        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            return ElementAction(item, (element) =>
            {
                return new TestStepResult(LogStatus.Info, element.Text);
            });
        }
    }

    [Action("captureState", HelpText = "Captures the enabled/disabled state of an element")]
    public sealed class CaptureStateAction : SeleniumAction, IResultAction
    {
        public CaptureStateAction(IServiceProvider provider) : base(provider)
        {
        }

        public override TestStepResult Execute(ObjectRepositoryItem item, string data)
        {
            return ElementAction(item, (element) =>
            {
                // The value is passed as a bool, not a string, so TestStepResult receives Enabled
                // as it is.
                return new TestStepResult(LogStatus.Info, element.Enabled);
            });
        }
    }
}
