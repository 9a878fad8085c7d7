/*
 * Holds repository items in a string-keyed map whose lookups ignore letter case.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using System;
using System.Collections.Generic;

namespace SelroRix.Automation.Framework.Models
{
    public abstract class ItemRepository<T> : AbstractTestModel where T : class
    {
        public override string Id { get; set; }

        public Dictionary<string, T> Map { get; set; }

        protected ItemRepository()
        {
            // Keys compare ordinally without case, so "Login" and "LOGIN" name the same entry.
            Map = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
