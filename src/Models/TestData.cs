/*
 * Holds one row from the "Data" table, keyed by Id, as a case-blind map of names to string values.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.DataSource.Loaders;
using System;
using System.Collections.Generic;

namespace SelroRix.Automation.Framework.Models
{
    [TableName("Data", "Id", LoaderType = typeof(ExcelTestDataLoader))]
    public class TestData : AbstractTestModel
    {
        public override string Id { get; set; }

        private Dictionary<string, string> m_values;

        public Dictionary<string, string> Values
        {
            get
            {
                // Created on first read and stored, so Values is never null and every reader
                // shares one map.
                m_values = m_values ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                return m_values;
            }
        }
    }
}
