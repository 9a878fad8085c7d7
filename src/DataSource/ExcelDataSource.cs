/*
 * Answers queries for Excel-backed models by building a select against the model's sheet, running
 * it through the model's loader and caching the result per query shape. Each of the three lookups
 * builds a key from an operation prefix, the model type's full name, the id and the data source.
 * It checks a case-insensitive dictionary under a read lock, and on a miss it queries under a
 * write lock and stores the result. Sheet and key-column names come from GetTableName<T>, and the
 * loader builds the workbook connection string from the configured connection parameter.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SelroRix.Automation.Framework.DataSource
{
    /// <summary>
    /// Implements querying interfaces for Excel data sources.
    /// </summary>
    internal sealed class ExcelDataSource : DbDataSource
    {
        private readonly Dictionary<string, object> m_cache = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim();

        public ExcelDataSource(IServiceProvider provider) : base(provider)
        {
        }

        public override T FindById<T>(string id, string dataSource = null)
        {
            // Example: FindById<X>("TC1") with no data source gives "Id_" + X's full name +
            // "_TC1_". The null data source concatenates as empty, and keys are compared ignoring
            // case.
            string cacheKey = "Id_" + typeof(T).FullName + "_" + id + "_" + dataSource;
            T result = default(T);
            using (m_lock.ReadLock())
            {
                if (!m_cache.TryGetValue(cacheKey, out object obj))
                {
                    (string, string) table = GetTableName<T>();
                    string tableName = table.Item1;
                    string pkName = table.Item2;

                    // OLE DB addresses Excel sheets as [Name$], and the id goes in as a parameter,
                    // not as spliced text. With sheet 'Users' and key 'Id' this reads: select *
                    // from [Users$] where [Id]=@Id.
                    string qry = string.Format("select * from [{0}$] where [{1}]=@Id", tableName, pkName);
                    using (m_lock.WriteLock())
                    {
                        result = ReadSingle<T>(qry, GetExcelConnectionString<T>(id, dataSource), dataSource, new { Id = id });
                        m_cache.Add(cacheKey, result);
                    }
                }
                else
                {
                    result = (T)obj;
                }
            }
            return result;
        }

        public override IEnumerable<T> FindItemsById<T>(string id, string dataSource = null)
        {
            // The 'ItemsById_' prefix keeps this list cache apart from FindById's single-row
            // entries for the same id.
            string cacheKey = "ItemsById_" + typeof(T).FullName + "_" + id + "_" + dataSource;
            IEnumerable<T> value = null;
            using (m_lock.ReadLock())
            {
                if (!m_cache.TryGetValue(cacheKey, out object obj))
                {
                    (string, string) table = GetTableName<T>();
                    string tableName = table.Item1;
                    string pkName = table.Item2;

                    string qry = string.Format("select * from [{0}$] where [{1}]=@Id", tableName, pkName);
                    using (m_lock.WriteLock())
                    {
                        value = ReadMany<T>(qry, GetExcelConnectionString<T>(id, dataSource), dataSource, new { Id = id });
                        m_cache.Add(cacheKey, value);
                    }
                }
                else
                {
                    value = (IEnumerable<T>)obj;
                }
            }
            return value;
        }

        public override IEnumerable<T> GetItems<T>(string id = null, string dataSource = null)
        {
            string cacheKey = "Items_" + typeof(T).FullName + "_" + id + "_" + dataSource;
            IEnumerable<T> value = null;
            using (m_lock.ReadLock())
            {
                if (!m_cache.TryGetValue(cacheKey, out object obj))
                {
                    (string, string) table = GetTableName<T>();
                    string tableName = table.Item1;

                    // There is no filter, so every row of the sheet is returned; id only feeds the
                    // cache key and the connection string.
                    string qry = string.Format("select * from [{0}$]", tableName);
                    using (m_lock.WriteLock())
                    {
                        AutomationContainer context = (AutomationContainer)GetService<IServiceProvider>();
                        // Unlike the other lookups, this calls the loader overload that takes the
                        // container and the configured root, which lets repository loaders read a
                        // whole folder of workbooks instead of using one connection.
                        value = context.GetLoader<T>().ReadMany<T>(context, m_connParam, qry, GetExcelConnectionString<T>(id, dataSource), dataSource);
                        m_cache.Add(cacheKey, value);
                    }
                }
                else
                {
                    value = (IEnumerable<T>)obj;
                }
            }
            return value;
        }

        private string GetExcelConnectionString<T>(string id = null, string dataSource = null)
        {
            AutomationContainer context = (AutomationContainer)GetService<IServiceProvider>();
            return context.GetLoader<T>().GetExcelConnectionString<T>(m_connParam, id, dataSource);
        }
    }
}
