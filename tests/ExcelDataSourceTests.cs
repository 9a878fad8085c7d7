/*
 * Each test writes workbooks into a TestData folder under a new temporary folder and makes that
 * folder the current directory. It then reads them back through AutomationContainer's data source
 * and repository services. The expected error message names the relative path 'TestData'. Dispose
 * restores the previous current directory and deletes the folder with all its workbooks.
 */
using System;
using System.IO;
using System.Linq;
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;
using SelroRix.Automation.Framework.Services;
using Xunit;

namespace SelroRix.Automation.Framework.Tests
{
    /// <summary>
    /// Reads workbooks through the program's own container and its ExcelDataSource, as ExecutionEngine does
    /// </summary>
    public class ExcelDataSourceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each fact, so each fact gets its own folder; the "N"
        /// format is 32 hex digits with no hyphens.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "selrorix-excel-" + Guid.NewGuid().ToString("N"));
        private readonly string m_data;
        /// <summary>
        /// Captured at construction, so Dispose can restore it.
        /// </summary>
        private readonly string m_previousDirectory = Environment.CurrentDirectory;

        public ExcelDataSourceTests()
        {
            m_data = Path.Combine(m_folder, "TestData");
            Directory.CreateDirectory(m_data);
            Environment.CurrentDirectory = m_folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_previousDirectory;
            // Recursive, so the subfolders the tests write (Templates, OR, JavaScripts) go too.
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void SuitesCasesAndStepsComeBackWithTheirValues()
        {
            // Admin's run mode is false, yet it is still read, in sheet order.
            Workbooks.Write(m_data, "TestSuites.xlsx", "TestSuites", Workbooks.Suites, new object[] { "Sales", "Sales suite", true }, new object[] { "Admin", "Admin suite", false });
            // TC3 belongs to module Admin and must not come back for Sales; TC2's module "sales"
            // must.
            Workbooks.Write(m_data, "Sales.xlsx", "TestCases", Workbooks.Cases,
                new object[] { "TC1", "Login", "Logs in", "Sales", true, null },
                new object[] { "TC2", "Order", "Orders", "sales", false, "TC1" },
                new object[] { "TC3", "Order", "Other module", "Admin", true, null });
            // The step workbook sits in a Templates subfolder and is still found by the name
            // Login.
            Workbooks.Write(m_data, "Templates/Login.xlsx", "TestSteps", Workbooks.Steps,
                new object[] { "1", "Login", "Open", null, "openBrowser", null },
                new object[] { "2", "Login", "Type user", "User", "input", "1 = 1" });

            using (var ctx = new AutomationContainer())
            {
                var source = ctx.GetService<Services.DataSource>();
                var suites = source.GetItems<TestSuite>(null, null).ToArray();
                Assert.Equal(new[] { "Sales", "Admin" }, suites.Select(s => s.Id));
                Assert.Equal(new[] { true, false }, suites.Select(s => s.RunMode));
                Assert.Equal("Sales suite", suites[0].Description);

                // the module id compares as text, ignoring case
                var cases = source.FindItemsById<TestCase>("Sales").ToArray();
                Assert.Equal(new[] { "TC1", "TC2" }, cases.Select(c => c.Id));
                Assert.Equal("Login", cases[0].TemplateId);
                Assert.False(cases[1].RunMode);
                Assert.Equal("TC1", cases[1].DependentOn);
                // An empty dependency cell reads as null.
                Assert.Null(cases[0].DependentOn);

                var steps = source.GetItems<TestStep>("Login").ToArray();
                Assert.Equal(new[] { "openBrowser", "input" }, steps.Select(s => s.ActionKeyword));
                Assert.Equal("User", steps[1].PageObject);
                // The sixth column is the execution condition, kept as text.
                Assert.Equal("1 = 1", steps[1].ExecutionCondition);
            }
        }

        [Fact]
        public void MappingAndDataRowsComeBackByIdAndAMissingMappingIsNull()
        {
            // The mapping workbook is named after the suite and "_DataMapping". Its columns after
            // the case id become Values keys.
            Workbooks.Write(m_data, "Sales_DataMapping.xlsx", "TestDataMapping", new[] { "Test Case Id", "User", "Login" },
                new object[] { "TC1", "alice", "D2" });
            Workbooks.Write(m_data, "Login_Data.xlsx", "Data", new[] { "Id", "User", "Age" },
                new object[] { "D1", "bob", 41d }, new object[] { "D2", "carol", 42d });

            using (var ctx = new AutomationContainer())
            {
                var source = ctx.GetService<Services.DataSource>();
                // "tc1" finds TC1, so the id compare ignores case.
                var mapping = source.FindById<TestDataMapping>("tc1", "Sales");
                Assert.Equal("TC1", mapping.Id);
                Assert.Equal("alice", mapping.Values["User"]);
                Assert.Equal("D2", mapping.Values["Login"]);

                var data = source.FindItemsById<TestData>("D2", "Login").Single();
                Assert.Equal("D2", data.Id);
                // The key "user" finds the "User" column, so Values lookups ignore case.
                Assert.Equal("carol", data.Values["user"]);
                // Numbers are stored as doubles (42d) and come back as text without decimals.
                Assert.Equal("42", data.Values["Age"]);

                // A missing case id gives null rather than an exception.
                Assert.Null(source.FindById<TestDataMapping>("TC9", "Sales"));
            }
        }

        [Fact]
        public void RepositoriesMergeEveryWorkbookOfTheirFolderAndSkipUnnamedRows()
        {
            // User has no locator type and is read back as "xpath"; Save keeps its frame.
            Workbooks.Write(m_data, "OR/Login.xlsx", "TestObjectRepository", Workbooks.Repository,
                new object[] { "User", "//input[@id='user']", null, null },
                new object[] { "Save", "save", "id", "frame1" });
            // The unnamed row must not be loaded. "css selector" is kept as written, and
            // SeleniumAction.GetLocator later strips the space and lowercases it to "cssselector".
            Workbooks.Write(m_data, "OR/Orders.xlsx", "TestObjectRepository", Workbooks.Repository,
                new object[] { "Total", "#total", "css selector", null }, new object[] { null, "//div[@id='unnamed']", null, null });
            Workbooks.Write(m_data, "JavaScripts/Scripts.xlsx", "Scripts", Workbooks.Scripts,
                new object[] { "Highlight", "arguments[0].style.color='red';" }, new object[] { null, "return 1;" });

            using (var ctx = new AutomationContainer())
            {
                var objects = ctx.GetService<ObjectRepositoryService>();
                // "user" finds "User" across both OR workbooks, so names compare ignoring case.
                var user = objects.GetItem("user");
                Assert.Equal(("User", "//input[@id='user']", "xpath", null), (user.Name, user.ElementLocator, user.LocatorType, user.FrameId));
                var save = objects.GetItem("Save");
                Assert.Equal(("save", "id", "frame1"), (save.ElementLocator, save.LocatorType, save.FrameId));
                Assert.Equal("css selector", objects.GetItem("Total").LocatorType);
                Assert.Null(objects.GetItem("Missing"));

                // Script names also compare ignoring case, and the unnamed script row is skipped.
                var script = ctx.GetService<JavaScriptRepositoryService>().GetItem("highlight");
                Assert.Equal("arguments[0].style.color='red';", script.Script);
            }
        }

        [Fact]
        public void MissingWorkbookAndRepositoryFolderAreErrors()
        {
            using (var ctx = new AutomationContainer())
            {
                var source = ctx.GetService<Services.DataSource>();
                var missingWorkbook = Assert.Throws<ArgumentException>(() => source.GetItems<TestSuite>(null, null));
                // With no TestSuites workbook, GetItems throws an ArgumentException whose message
                // names the workbook and the relative folder.
                Assert.Equal($"Excel file 'TestSuites' not found in the path 'TestData'", missingWorkbook.Message);

                // With no OR folder, the first GetItem throws DirectoryNotFoundException rather
                // than returning null.
                Assert.Throws<DirectoryNotFoundException>(() => ctx.GetService<ObjectRepositoryService>().GetItem("User"));
            }
        }
    }
}
