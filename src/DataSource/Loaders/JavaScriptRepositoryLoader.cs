/*
 * Loads named JavaScript snippets from workbooks in the 'JavaScripts' folder into a
 * JavaScriptRepository, using the shared folder scan and merge of ItemRepositoryLoader. ReadItem
 * takes the name from the first column and the script body from the second.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;
using SelroRix.Automation.Framework.Utils;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
namespace SelroRix.Automation.Framework.DataSource.Loaders
{
    internal sealed class JavaScriptRepositoryLoader : ItemRepositoryLoader<JavaScriptItem>
    {
        protected override string RepositoryFolder => "JavaScripts";

        public override IEnumerable<T> ReadMany<T>(AutomationContainer context, string rootFolder, string qry, string connString = null, string dataSource = null, object param = null)
        {
            return (IEnumerable<T>)(object)ReadFromManyFiles<JavaScriptRepository>(context, rootFolder, qry, connString, dataSource, param);
        }

        public override IEnumerable<T> ReadMany<T>(DbConnection conn, string qry, string connString = null, object param = null)
        {
            return (IEnumerable<T>)(object)InternalReadMany<JavaScriptRepository>(conn, qry, connString, param);
        }

        protected override void ReadItem<T>(IDataReader reader, T item)
        {
            string name = reader.IsDBNull(0) ? null : reader.GetString(0).Trim();
            string body = reader.IsDBNull(1) ? null : reader.GetString(1).Trim();
            // A row is kept only if it has a name and a non-blank body. Whitespace around the body
            // is trimmed, and a later row with the same name replaces the earlier one.
            if (!string.IsNullOrWhiteSpace(body) && !string.IsNullOrWhiteSpace(name))
            {
                item.Map[name] = new JavaScriptItem(name, body);
            }
        }
    }
}
