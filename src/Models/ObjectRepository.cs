/*
 * Declares the object repository model, read from the "TestObjectRepository" table keyed by
 * "Object Name" through an Excel loader type.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Common.Models;
using SelroRix.Automation.Framework.DataSource.Loaders;
using System;

namespace SelroRix.Automation.Framework.Models
{
    [TableName("TestObjectRepository", "Object Name", LoaderType = typeof(ExcelObjectRepositoryLoader))]
    public sealed class ObjectRepository : ItemRepository<ObjectRepositoryItem>
    {
       
    }
}
