/*
 * Supplies the script item map, taken from the first JavaScriptRepository that the DataSource
 * service returns.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.DataSource.Loaders;
using SelroRix.Automation.Framework.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroRix.Automation.Framework.Services
{
    sealed class JavaScriptRepositoryService : ItemRepositoryService<JavaScriptRepository, JavaScriptItem>
    {
        public JavaScriptRepositoryService(IServiceProvider provider) : base(provider)
        {         
        }

        protected override Dictionary<string, JavaScriptItem> LoadFromRepository()
        {
            // Only the first repository is used and any further ones are ignored, while an empty
            // result raises ApplicationException.
            var item = this.GetService<DataSource>().GetItems<JavaScriptRepository>().FirstOrDefault();
            if(item == null)
            {
                throw new ApplicationException("Failed to load items from java script repository");
            }
            // Returns the repository's own map, so its case-blind keys carry over to GetItem
            // lookups.
            return item.Map;
        }
    }
}
