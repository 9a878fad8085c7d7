/*
 * Saves one named sheet with MiniExcel, turning each row array into a dictionary keyed by the
 * column names, so the sheet's header row carries those names. The arrays at the end list the
 * headers of each kind of sheet the program reads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniExcelLibs;

namespace SelroRix.Automation.Framework.Tests
{
    /// <summary>
    /// Writes the workbooks that the program reads (first row names the columns)
    /// </summary>
    internal static class Workbooks
    {
        public static void Write(string folder, string file, string sheet, string[] columns, params object[][] rows)
        {
            var path = Path.Combine(folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var data = rows.Select(row =>
            {
                var values = new Dictionary<string, object>();
                for (int i = 0; i < columns.Length; i++)
                {
                    // Short rows are padded with null, so { "TC_Windows" } leaves Name and Color
                    // empty; values beyond the columns are dropped.
                    values[columns[i]] = i < row.Length ? row[i] : null;
                }
                return values;
            }).ToList();
            // Removes any earlier workbook at this path before saving the new one.
            File.Delete(path);
            MiniExcel.SaveAs(path, new Dictionary<string, object> { [sheet] = data });
        }

        public static readonly string[] Suites = { "Id", "Description", "RunMode" };
        public static readonly string[] Cases = { "Test Case Id", "Template Id", "Description", "Module Id", "RunMode", "Dependent On" };
        public static readonly string[] Steps = { "TS_ID", "Test Case Id", "Description", "Page Object", "Action Keyword", "Execution Condition" };
        public static readonly string[] Repository = { "Object Name", "Locator", "By", "Frame" };
        public static readonly string[] Scripts = { "Object Name", "Script" };
    }
}
