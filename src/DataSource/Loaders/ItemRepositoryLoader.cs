/*
 * Base for loaders that build a name-keyed repository of items by reading every workbook in a
 * named subfolder and merging them. ReadFromManyFiles scans the folder, points the connection
 * string at each file in turn and calls the inherited ReadMany. That method opens a connection
 * and, through the virtual connection overload, reaches the derived class's call to
 * InternalReadMany. InternalReadMany feeds each row to the derived ReadItem, which fills one
 * repository's Map. The per-file maps are merged into one case-insensitive map and returned as a
 * single repository.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;
using SelroRix.Automation.Framework.Utils;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace SelroRix.Automation.Framework.DataSource.Loaders
{
    [SuppressMessage("Design", "CA1062:Validate arguments of public methods",
        Justification = "No need for checking here, since caller should check.")]
    internal abstract class ItemRepositoryLoader<TItem> : ExcelDataLoader where TItem : class
    {
        protected abstract string RepositoryFolder { get; }

        public override string GetExcelConnectionString<T>(string dir, string id = null, string dataSource = null)
        {
            // HDR=YES makes the first sheet row the column headers; Data Source is the folder here
            // and is replaced per file below.
            return string.Format(@"Provider=Microsoft.ACE.OLEDB.12.0;Data Source='{0}';Extended Properties=""Excel 12.0;HDR=YES;""", dir);
        }

        protected IEnumerable<T> ReadFromManyFiles<T>(AutomationContainer context, string rootFolder, string qry, string connString = null, string dataSource = null, object param = null)
               where T : ItemRepository<TItem>, new()
        {
            string repositoryFolder = Path.Combine(rootFolder, RepositoryFolder);
            if (!Directory.Exists(repositoryFolder))
            {
                throw new DirectoryNotFoundException(string.Format("Repository folder ({0}) not found. Create a new folder '{1}' under {2} and have repository files under it.", RepositoryFolder, RepositoryFolder, rootFolder));
            }

            // Starting from the caller's string keeps its provider and extended properties while
            // only DataSource changes for each file.
            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder(connString);
            Dictionary<string, TItem> map = new Dictionary<string, TItem>(StringComparer.OrdinalIgnoreCase);
            foreach (string filePath in Directory.GetFiles(repositoryFolder, "*.xlsx", SearchOption.TopDirectoryOnly))
            {
                string fileName = Path.GetFileName(filePath);
                // Names starting with '~$' are the lock files Office creates beside an open
                // workbook, and they are not repositories.
                if (!fileName.StartsWith("~$"))
                {
                    builder.DataSource = filePath;
                    T repository = base.ReadMany<T>(context, rootFolder, qry, builder.ToString(), dataSource, param).FirstOrDefault();
                    if (repository != null)
                    {
                        // On a shared name, a later file overwrites an earlier one, and the order
                        // GetFiles returns decides which wins.
                        MergeDictionaries(repository.Map, map);
                    }
                }
            }
            return new[] { new T { Map = map } };
        }

        protected IEnumerable<T> InternalReadMany<T>(DbConnection conn, string qry, string connString = null, object param = null)
            where T : ItemRepository<TItem>, new()
        {
            var list = new List<T>();
            using (IDataReader reader = conn.ExecuteReader(qry, param))
            {
                // All rows land in one repository, so the list always has exactly one element,
                // even when there are no rows.
                T result = new T();
                while (reader.Read())
                {
                    ReadItem(reader, result);
                }
                list.Add(result);
            }
            return list;
        }

        protected abstract void ReadItem<T>(IDataReader reader, T item)
            where T : ItemRepository<TItem>;

        private void MergeDictionaries<T>(Dictionary<string, T> src, Dictionary<string, T> dest)
        {
            foreach (KeyValuePair<string, T> kv in src)
            {
                dest[kv.Key] = kv.Value;
            }
        }
    }
}
