using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Performs an input on an element
    /// </summary>
    [Action(name: "input", alternateName: "sendKeys", HelpText = "Inputs the data to an element")]
    public sealed class InputAction : SeleniumAction, IInputAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public InputAction(IServiceProvider provider) : base(provider) { }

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
                // Focusing through script first lets the field run its focus handlers before it is
                // cleared and typed into.
                Driver.ExecuteScript("arguments[0].focus();", element);
                element.Clear();
                // Null data becomes an empty string, so input() with no value only clears the
                // field.
                element.SendKeys(data ?? string.Empty);
                return new TestStepResult();
            });
        }
    }
}
