// Stand-in for the Microsoft.ACE.OLEDB.12.0 provider (a Windows component; Mono has no OleDb):
// opens the workbook named by 'Data Source' with MiniExcel and answers the two queries the
// loaders send, 'select * from [Sheet$]' and 'select * from [Sheet$] where [Column]=@Name'.
// The first row of a sheet names the columns; the where clause compares as text, ignoring case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MiniExcelLibs;

namespace System.Data.OleDb
{
    internal sealed class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OleDbConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource
        {
            get => TryGetValue("Data Source", out object value) ? Convert.ToString(value) : null;
            set => this["Data Source"] = value;
        }
    }

    internal sealed class OleDbConnection : DbConnection
    {
        private ConnectionState m_state = ConnectionState.Closed;

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }

        public override string Database => string.Empty;

        public override string DataSource => new OleDbConnectionStringBuilder(ConnectionString).DataSource;

        public override string ServerVersion => "12.0";

        public override ConnectionState State => m_state;

        public override void Open()
        {
            // A missing workbook throws InvalidOperationException in this stub. The ACE provider
            // raises an OleDbException instead.
            if (!File.Exists(DataSource))
            {
                throw new InvalidOperationException($"The workbook '{DataSource}' could not be found.");
            }
            m_state = ConnectionState.Open;
        }

        public override void Close() => m_state = ConnectionState.Closed;

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();

        protected override DbCommand CreateDbCommand() => new OleDbCommand { Connection = this };
    }

    internal sealed class OleDbCommand : DbCommand
    {
        /// <summary>
        /// Only these two query shapes are accepted, and any other SQL throws. The ACE provider
        /// runs general SQL against a sheet, including joins, column lists and other where clauses.
        /// </summary>
        private static readonly Regex m_query = new Regex(@"^\s*select\s+\*\s+from\s+\[(?<sheet>[^\]]+)\$\](\s+where\s+\[(?<column>[^\]]+)\]\s*=\s*@(?<parameter>\w+))?\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly OleDbParameterCollection m_parameters = new OleDbParameterCollection();

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection { get; set; }

        protected override DbParameterCollection DbParameterCollection => m_parameters;

        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() { }

        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() => new OleDbParameter();

        /// <summary>
        /// Workbooks are read-only here. The ACE provider also accepts insert and update statements
        /// on a sheet.
        /// </summary>
        public override int ExecuteNonQuery() => throw new NotSupportedException("Only select queries are supported on workbooks");

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        /// <summary>
        /// Reads the sheet that the query names into a table, filtered by the where clause
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // The connection state is never checked in this stub. With the real provider, running
            // a reader on a connection that is not open throws InvalidOperationException.
            var match = m_query.Match(CommandText ?? string.Empty);
            if (!match.Success)
            {
                throw new InvalidOperationException($"Unsupported query '{CommandText}'");
            }
            var path = DbConnection.DataSource;
            var sheet = match.Groups["sheet"].Value;
            if (!MiniExcel.GetSheetNames(path).Contains(sheet, StringComparer.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"The sheet '{sheet}$' could not be found in '{path}'.");
            }

            var table = new DataTable(sheet);
            var rows = MiniExcel.Query(path, sheetName: sheet).Cast<IDictionary<string, object>>().ToList();
            var header = rows.FirstOrDefault() ?? new Dictionary<string, object>();
            // Header cells that are blank drop their column entirely here. The ACE provider keeps
            // such columns and names them F1, F2 and so on by position.
            var columns = header.Keys.Where(k => !string.IsNullOrWhiteSpace(Convert.ToString(header[k]))).ToList();
            foreach (var key in columns)
            {
                // Every column is typed object and holds MiniExcel's raw cell value. ACE infers
                // one type per column from the first rows, typically double or string.
                table.Columns.Add(Convert.ToString(header[key], CultureInfo.InvariantCulture).Trim(), typeof(object));
            }

            int filterIndex = -1;
            string filterValue = null;
            if (match.Groups["column"].Success)
            {
                var filterColumn = match.Groups["column"].Value;
                filterIndex = table.Columns.IndexOf(filterColumn);
                if (filterIndex < 0)
                {
                    throw new InvalidOperationException($"No value given for the column '{filterColumn}' of sheet '{sheet}$'.");
                }
                filterValue = Convert.ToString(m_parameters[match.Groups["parameter"].Value].Value, CultureInfo.InvariantCulture);
            }

            foreach (var row in rows.Skip(1))
            {
                var values = columns.Select(key => row.TryGetValue(key, out object value) && value != null ? value : DBNull.Value).ToArray();
                if (filterIndex < 0 || string.Equals(Convert.ToString(values[filterIndex], CultureInfo.InvariantCulture), filterValue, StringComparison.OrdinalIgnoreCase))
                {
                    table.Rows.Add(values);
                }
            }
            return table.CreateDataReader();
        }
    }

    internal sealed class OleDbParameter : DbParameter
    {
        public override DbType DbType { get; set; }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType() => DbType = DbType.String;
    }

    internal sealed class OleDbParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> m_items = new List<DbParameter>();

        public override int Count => m_items.Count;

        public override object SyncRoot => m_items;

        public override int Add(object value)
        {
            m_items.Add((DbParameter)value);
            return m_items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values)
            {
                Add(value);
            }
        }

        public override void Clear() => m_items.Clear();

        public override bool Contains(object value) => m_items.Contains((DbParameter)value);

        public override bool Contains(string value) => IndexOf(value) >= 0;

        public override void CopyTo(Array array, int index) => ((ICollection)m_items).CopyTo(array, index);

        public override IEnumerator GetEnumerator() => m_items.GetEnumerator();

        public override int IndexOf(object value) => m_items.IndexOf((DbParameter)value);

        /// <summary>
        /// Parameters are matched by name, ignoring case and a leading '@'. OleDb binds parameters
        /// by their position in the collection and ignores their names.
        /// </summary>
        public override int IndexOf(string parameterName) => m_items.FindIndex(p => string.Equals(p.ParameterName?.TrimStart('@'), parameterName?.TrimStart('@'), StringComparison.OrdinalIgnoreCase));

        public override void Insert(int index, object value) => m_items.Insert(index, (DbParameter)value);

        public override void Remove(object value) => m_items.Remove((DbParameter)value);

        public override void RemoveAt(int index) => m_items.RemoveAt(index);

        public override void RemoveAt(string parameterName) => m_items.RemoveAt(IndexOf(parameterName));

        protected override DbParameter GetParameter(int index) => m_items[index];

        protected override DbParameter GetParameter(string parameterName)
        {
            var index = IndexOf(parameterName);
            if (index < 0)
            {
                throw new IndexOutOfRangeException($"No value given for the parameter '@{parameterName}'.");
            }
            return m_items[index];
        }

        protected override void SetParameter(int index, DbParameter value) => m_items[index] = value;

        protected override void SetParameter(string parameterName, DbParameter value) => m_items[IndexOf(parameterName)] = value;
    }
}
