/*
 * Loads test data rows from an Excel sheet into TestData objects whose Values dictionary holds
 * every column as a trimmed string. The workbook is chosen from the data source name plus a
 * '_Data' suffix. Each row's Id is taken from the key column that GetTableName<T> reports.
 * ReadSingle reuses the same row loop and takes the first result.
 */
using SelroRix.Automation.Framework.Models;
using SelroRix.Automation.Framework.Utils;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SelroRix.Automation.Framework.DataSource.Loaders
{
    [SuppressMessage("Design", "CA1062:Validate arguments of public methods",
        Justification = "No need for checking here, since caller should check.")]
    internal class ExcelTestDataLoader : ExcelDataLoader
    {
        public override string GetExcelConnectionString<T>(string dir, string id = null, string dataSource = null)
        {
            // The id argument is ignored: for dataSource 'Login' the name passed to ExcelUtils is
            // 'Login_Data'.
            return ExcelUtils.GetExcelConnectionString<T>(dir, dataSource + "_Data");
        }

        public override IEnumerable<T> ReadMany<T>(DbConnection conn, string qry, string connString = null, object param = null)
        {
            var list = new List<T>();
            using (IDataReader reader = conn.ExecuteReader(qry, param))
            {
                while (reader.Read())
                {
                    T result = new T();
                    // T has to be TestData or a subclass of it, otherwise this cast throws.
                    TestData testData = (TestData)(object)result;
                    for (int i = 0, len = reader.FieldCount; i < len; i++)
                    {
                        // Header names and cell values are trimmed, null cells stay null, and
                        // other values are converted with Convert.ToString.
                        testData.Values[reader.GetName(i).Trim()] = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i)).Trim();
                    }
                    SetId<T>(testData);
                    list.Add(result);
                }
            }
            return list;
        }

        protected virtual void SetId<T>(TestData tdata)
        {
            string pkName = ExcelUtils.GetTableName<T>().Item2;
            tdata.Id = tdata.Values[pkName];
        }

        public override T ReadSingle<T>(DbConnection conn, string qry, string connString = null, object param = null)
        {
            // Unlike the base loader's QueryFirst, an empty result gives default(T) instead of
            // throwing.
            return ReadMany<T>(conn, qry, connString, param).FirstOrDefault();
        }
    }
}
