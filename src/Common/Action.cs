using System;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Framework.Services;

namespace SelroRix.Automation.Common
{
    /// <summary>
    /// Base class of all the actions that a test step keyword names
    /// </summary>
    public abstract class Action : ServiceBase
    {
        protected Action(IServiceProvider provider) : base(provider) { }

        /// <summary>
        /// Requires PageObject for the action to be launched
        /// </summary>
        protected internal virtual bool RequiresPageObject => true;

        /// <summary>
        /// Performs an action on an element
        /// </summary>
        /// <param name="item">Element to perform action on</param>
        /// <param name="data">Data required to perform the action</param>
        /// <returns></returns>
        public abstract TestStepResult Execute(ObjectRepositoryItem item, string data);
    }
}
