/*
 * Finds the one Excel workbook for a model type under a directory and builds an ACE OLE DB
 * connection string for it, with the first row read as headers.
 */
using System;
using System.IO;
using System.Reflection;

namespace SelroRix.Automation.Framework.Utils
{
    class ExcelUtils
    {
        public static string GetExcelConnectionString<T>(string dir, string id = null)
        {
            string tableName = ExcelUtils.GetTableName<T>().Item1;
            string log = tableName;
            string[] files = Directory.GetFiles(dir, $"{tableName}.xlsx", SearchOption.AllDirectories);
            // Searches all subfolders for "<TableName>.xlsx" first and falls back to "<id>.xlsx"
            // only when nothing matched and an id is given; TestData, for example, looks for
            // Data.xlsx.
            if (files.Length == 0 && !string.IsNullOrEmpty(id))
            {
                files = Directory.GetFiles(dir, $"{id}.xlsx", SearchOption.AllDirectories);
                log = id;
            }
            // Exactly one match is required: none or several throw ArgumentException naming the
            // last name searched.
            if (files.Length == 0)
            {
                throw new ArgumentException($"Excel file '{log}' not found in the path '{dir}'");
            }
            else if (files.Length > 1)
            {
                throw new ArgumentException($"Excel file '{log}' found in multiple locations under '{dir}'");
            }
            else
            {
                string file = files[0];
                return $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source='{file}';Extended Properties=\"Excel 12.0;HDR=YES;\"";
            }
        }

        public static (string TableName, string KeyColumn) GetTableName<T>()
        {
            TableNameAttribute tableInfo = typeof(T).GetCustomAttribute<TableNameAttribute>();
            return new(tableInfo?.Name, tableInfo?.KeyColumn);
        }
    }
}
