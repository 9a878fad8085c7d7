/*
 * Loads the object repository of element locators from the workbooks in the 'OR' folder. Both
 * ReadMany overloads fix the repository type to ObjectRepository and cast the result back to T,
 * while folder scanning and merging happen in ItemRepositoryLoader. ReadItem turns one sheet row
 * into an ObjectRepositoryItem keyed by name.
 */
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using SelroRix.Automation.Framework.Models;
namespace SelroRix.Automation.Framework.DataSource.Loaders
{
    [SuppressMessage("Design", "CA1062:Validate arguments of public methods",
        Justification = "No need for checking here, since caller should check.")]
    internal sealed class ExcelObjectRepositoryLoader : ItemRepositoryLoader<ObjectRepositoryItem>
    {
        protected override string RepositoryFolder => "OR";

        public override IEnumerable<T> ReadMany<T>(AutomationContainer context, string rootFolder, string qry, string connString = null, string dataSource = null, object param = null)
        {
            // The cast through object lets the ObjectRepository sequence be returned as
            // IEnumerable<T>; it succeeds only when ObjectRepository converts to T.
            return (IEnumerable<T>)(object)ReadFromManyFiles<ObjectRepository>(context, rootFolder, qry, connString, dataSource, param);
        }

        public override IEnumerable<T> ReadMany<T>(DbConnection conn, string qry, string connString = null, object param = null)
        {
            return (IEnumerable<T>)(object)InternalReadMany<ObjectRepository>(conn, qry, connString, param);
        }

        protected override void ReadItem<T>(IDataReader reader, T item)
        {
            string name = reader.IsDBNull(0) ? null : reader.GetString(0).Trim();
            string locator = reader.IsDBNull(1) ? null : reader.GetString(1).Trim();
            // Columns are read by position: name, locator, locator kind, frame id. A null kind
            // cell defaults to 'xpath'.
            string by = reader.IsDBNull(2) ? "xpath" : reader.GetString(2).Trim();
            string frameId = reader.IsDBNull(3) ? null : reader.GetString(3).Trim();
            // Rows lacking a name or a locator are skipped, and a repeated name replaces the
            // earlier row in the map.
            if (!string.IsNullOrWhiteSpace(locator) && !string.IsNullOrWhiteSpace(name))
            {
                item.Map[name] = new ObjectRepositoryItem(name, locator, by, frameId);
            }
        }
    }
}
