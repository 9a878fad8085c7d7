/*
 * Declares the script repository model, read from the "Scripts" table keyed by "Object Name"
 * through its own loader type.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.DataSource.Loaders;
using System;

namespace SelroRix.Automation.Framework.Models
{
    [TableName("Scripts", "Object Name", LoaderType=typeof(JavaScriptRepositoryLoader))]
    public sealed class JavaScriptRepository : ItemRepository<JavaScriptItem>
    {
    }
}
