using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using OpenQA.Selenium.Support.UI;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Select action to perform select from dropdown/popup
    /// </summary>
    [Action(name: "select", HelpText = "Performs an action on the select element")]
    public sealed class SelectAction : SeleniumAction, IInputAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public SelectAction(IServiceProvider provider) : base(provider) { }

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
                var menuController = new SelectElement(element);
                // This matches visible option text exactly, not the value attribute. A non-select
                // element throws UnexpectedTagNameException, and a missing option throws
                // NoSuchElementException.
                menuController.SelectByText(data);
                return new TestStepResult();
            });
        }
    }
}
