/*
 * Abstract data access for test models: subclasses find items by id, optionally in a named data
 * source, and look up each model's table and key column from its TableName attribute.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelroRix.Automation.Framework.Services
{
    public abstract class DataSource : ServiceBase
    {
        protected DataSource(IServiceProvider provider) : base(provider)
        {         
        }

        public abstract T FindById<T>(string id, string dataSource = null) where T : AbstractTestModel, new();

        public abstract IEnumerable<T> FindItemsById<T>(string id, string dataSource = null) where T : AbstractTestModel, new();

        public abstract IEnumerable<T> GetItems<T>(string id = null, string dataSource = null) where T : AbstractTestModel, new();

        protected (string TableName, string KeyColumn) GetTableName<T>()
        {
            TableNameAttribute tableInfo = typeof(T).GetCustomAttribute<TableNameAttribute>();
            // A type without TableName yields (null, null) rather than throwing, so callers must
            // handle a missing table name.
            return new(tableInfo?.Name, tableInfo?.KeyColumn);
        }
    }
}
