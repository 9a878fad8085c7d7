/*
 * Supplies the object item map, taken from the first ObjectRepository that the DataSource service
 * returns.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Framework.DataSource.Loaders;
using SelroRix.Automation.Framework.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroRix.Automation.Framework.Services
{
    sealed class ObjectRepositoryService : ItemRepositoryService<ObjectRepository, ObjectRepositoryItem>
    {
        public ObjectRepositoryService(IServiceProvider provider) : base(provider)
        {         
        }

        protected override Dictionary<string, ObjectRepositoryItem> LoadFromRepository()
        {
            // Extra repositories beyond the first are ignored, and none at all makes this throw
            // ApplicationException, which Lazy then rethrows on every lookup.
            var item = this.GetService<DataSource>().GetItems<ObjectRepository>().FirstOrDefault();
            if (item == null)
            {
                throw new ApplicationException("Failed to load items from object repository");
            }
            // Returns the repository's own case-blind map unchanged.
            return item.Map;
        }
    }
}
