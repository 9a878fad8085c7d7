/*
 * Reads test data mappings with the same row logic as ExcelTestDataLoader, changing only the
 * workbook name to the data source plus '_DataMapping', so 'Login' selects 'Login_DataMapping'.
 */
using SelroRix.Automation.Framework.Utils;
using System.Diagnostics.CodeAnalysis;

namespace SelroRix.Automation.Framework.DataSource.Loaders
{
    [SuppressMessage("Design", "CA1062:Validate arguments of public methods",
        Justification = "No need for checking here, since caller should check.")]
    internal sealed class ExcelTestDataMappingLoader : ExcelTestDataLoader
    {
        public override string GetExcelConnectionString<T>(string dir, string id = null, string dataSource = null)
        {
            return ExcelUtils.GetExcelConnectionString<T>(dir, dataSource + "_DataMapping");
        }
    }
}
