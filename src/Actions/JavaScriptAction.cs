using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Framework.Services;
using System;

namespace SelroRix.Automation.Framework.Actions
{
    /// <summary>
    /// Executes java script on the element
    /// </summary>
    [Action(name: "javascript", alternateName: "js", HelpText = "Executes the javascript on the element")]
    public sealed class JavaScriptAction : SeleniumAction
    {
        /// <summary>
        /// Constructs the action
        /// </summary>
        /// <param name="provider"></param>
        public JavaScriptAction(IServiceProvider provider): base(provider) { }

        /// <summary>
        /// Performs an action on a web element
        /// </summary>
        /// <param name="item">Element to perform action on the element</param>
        /// <param name="data">Javascript identifier to execute</param>
        public override TestStepResult Execute(ObjectRepositoryItem item, string data = null)
        {
            // The data names a script in the repository; it is not the script text itself.
            if (string.IsNullOrWhiteSpace(data))
            {
                throw new ArgumentNullException("Java script identifier is not specified as part of the action");
            }

            // The lookup runs before the element is resolved, so an unknown identifier fails
            // without touching the page.
            var repository = this.GetService<JavaScriptRepositoryService>();
            var jsItem = repository.GetItem(data);

            if (jsItem == null)
            {
                throw new ApplicationException(string.Format("Java script not found for identifier '{0}'", data));
            }

            return ElementAction(item, (element) =>
            {
                // The element is passed as arguments[0], and whatever the script returns becomes
                // the step's actual value.
                return new TestStepResult(actual: Driver.ExecuteScript(jsItem.Script, element));
            });
        }
    }
}
