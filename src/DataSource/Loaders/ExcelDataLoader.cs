/*
 * Default Excel loader that data sources obtain per model type. It picks the workbook connection
 * string, opens an OLE DB connection and maps query rows to T with Dapper. Every member is
 * virtual, so specialised loaders can change the file naming or the row mapping while keeping this
 * sequence.
 */
using Dapper;
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Utils;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;

namespace SelroRix.Automation.Framework.DataSource.Loaders
{
    [SuppressMessage("Design", "CA1062:Validate arguments of public methods",
        Justification = "No need for checking here, since caller should check.")]
    internal class ExcelDataLoader
    {
        public virtual string GetExcelConnectionString<T>(string dir, string id = null, string dataSource = null)
        {
            // Here id names the workbook and dataSource is ignored; derived loaders choose
            // differently.
            return ExcelUtils.GetExcelConnectionString<T>(dir, id);
        }

        public virtual DbConnection CreateConnection<T>(string connString = null, string dataSource = null)
        {
            var conn = new OleDbConnection(connString);
            // The connection is returned already open, and the caller owns and disposes it.
            conn.Open();
            return conn;
        }

        public virtual IEnumerable<T> ReadMany<T>(DbConnection conn, string qry, string connString = null, object param = null)
            where T : AbstractTestModel, new()
        {
            return conn.Query<T>(qry, param);
        }

        public virtual IEnumerable<T> ReadMany<T>(AutomationContainer context, string rootFolder, string qry, string connString = null, string dataSource = null, object param = null)
           where T : AbstractTestModel, new()
        {
            // The connection overload is virtual, so this call reaches a derived loader's row
            // mapping.
            using (DbConnection conn = CreateConnection<T>(connString, dataSource))
            {
                return ReadMany<T>(conn, qry, connString, param);
            }
        }

        public virtual T ReadSingle<T>(DbConnection conn, string qry, string connString = null, object param = null)
            where T : AbstractTestModel, new()
        {
            // Dapper's QueryFirst throws when the query returns no rows.
            return conn.QueryFirst<T>(qry, param);
        }
    }
}
