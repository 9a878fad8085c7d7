/*
 * Loads a repository's item map once, on the first lookup, and answers every later lookup by id
 * from that map.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;
using System;
using System.Collections.Generic;

namespace SelroRix.Automation.Framework.Services
{
    abstract class ItemRepositoryService<T, TItem> : ServiceBase where T : ItemRepository<TItem> where TItem : class
    {
        Lazy<Dictionary<string, TItem>> m_map;

        public ItemRepositoryService(IServiceProvider provider) : base(provider)
        {
            // Lazy's default mode runs LoadFromRepository once, even under concurrent first
            // lookups, and caches any exception it throws.
            m_map = new Lazy<Dictionary<string, TItem>>(this.LoadFromRepository);
        }

        protected abstract Dictionary<string, TItem> LoadFromRepository();

        public TItem GetItem(string id)
        {
            // A missing id gives null rather than throwing.
            m_map.Value.TryGetValue(id, out TItem result);
            return result;
        }
    }
}
