/*
 * Marks a test model class with its table name and key column, both required and non-empty.
 * LoaderType defaults to ExcelDataLoader and names the loader the container registers for the
 * class; setting it to null leaves the class without a loader.
 */
using SelroRix.Automation.Framework.DataSource.Loaders;
using System;

namespace SelroRix.Automation.Framework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal sealed class TableNameAttribute : Attribute
    {
        public TableNameAttribute(string name, string keyColumn)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (string.IsNullOrEmpty(keyColumn))
            {
                throw new ArgumentNullException(nameof(keyColumn));
            }

            Name = name;
            KeyColumn = keyColumn;
            LoaderType = typeof(ExcelDataLoader);
        }

        public string Name { get; private set; }
        public string KeyColumn { get; private set; }

        public Type LoaderType { get; set; }
    }
}
