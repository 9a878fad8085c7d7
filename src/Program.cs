/*
 * Command-line entry point for the automation framework. It registers help, actions,
 * datagenerators, resume and resumelastrun commands. With no command, all test suites run through
 * ExecutionEngine.RunTests; the resume commands pass a run file or the resume-last-run flag to the
 * same method. The listing commands build an AutomationContainer only to read its keyword tables
 * and print them in color. The chosen command's return value becomes the process exit code, or -1
 * when argument processing throws.
 */
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Execution;
using SelroRix.Automation.Framework.Models;
using Dapper;
using Microsoft.Extensions.CommandLineUtils;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;

namespace SelroRix.Automation.Framework
{
    internal class Program
    {
        static void Main(string[] args)
        {
            
            // Unknown arguments raise an exception, which the catch below reports.
            var app = new CommandLineApplication(throwOnUnexpectedArg: true);
            app.FullName = "SelroRix Test Automation Framework";
            app.HelpOption("-? | -h | --help");
            app.Description = "Automation Framework helper utility";

            AddHelpCommand(app);
            AddActionsCommand(app);
            AddDataGeneratorsCommand(app);
            AddResumeRunCommand(app);
            AddResumeLastRunCommand(app);

            // Runs when the arguments name no subcommand, and returns exit code 0 after the suites
            // finish.
            app.OnExecute(() =>
            {
                ColorConsoleWriteLine(ConsoleColor.DarkGray, "No command or argument specified. Running test suites.");
                ExecutionEngine.RunTests();
                return 0;
            });

            // Stays -1 if Execute throws, so the process exits with -1 after printing the error.
            int retValue = -1;
            if (app.Commands.Count > 0)
            {
                try
                {
                    retValue = app.Execute(args);
                }
                catch (Exception ex)
                {
                    // The error text is built by the runner base class's static CaptureExceptions
                    // helper.
                    Console.WriteLine($"Error when processing arguments:\n{Execution.AbstractTestRunner<TestStep, TestStepRun>.CaptureExceptions(ex)}");
                }
            }
            else
            {
                app.ShowHelp();
            }
            // Exits with the command's return value: 0 after a test run, and 1 for help, the
            // listing commands or a missing run file.
            Environment.Exit(retValue);
        }

        /// <summary>
        /// Opens a workbook through OLE DB and reads every row of the TestObjectRepository sheet
        /// with Dapper's ExecuteReader. It collects the rows into one ObjectRepository; the
        /// resulting list stays local to the method.
        /// </summary>
        private static void TestExcel()
        {
            var ORFile = @"C:\Users\testuser\Desktop\Test Automation\SelroRix\OR\OR.XLSX";
            // HDR=YES makes the first sheet row the column header, so data starts at the second
            // row.
            var connectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0; Data Source='{0}';Extended Properties=\"Excel 12.0;HDR=YES;\"", ORFile);
            List<ObjectRepository> Repository = new List<ObjectRepository>();
            using (OleDbConnection conn = new OleDbConnection(connectionString))
            {
                conn.Open();
                // load from mapped sheet
                using (var r = conn.ExecuteReader("select * from [TestObjectRepository$]"))
                {
                    var obj = new ObjectRepository();
                    while (r.Read())
                    {
                        // Columns are read by position: key, target, locator kind (xpath when
                        // empty) and a fourth value, each non-null string trimmed.
                        var k = r.IsDBNull(0) ? null : r.GetString(0).Trim();
                        var t = r.IsDBNull(1) ? null : r.GetString(1).Trim();
                        var l = r.IsDBNull(2) ? "xpath" : r.GetString(2).Trim();
                        var s = r.IsDBNull(3) ? null : r.GetString(3).Trim();
                        // Rows missing a key or target are skipped; a repeated key overwrites the
                        // earlier item in the map.
                        if (string.IsNullOrWhiteSpace(t) == false && string.IsNullOrWhiteSpace(k) == false)
                        {
                            obj.Map[k] = new Common.Models.ObjectRepositoryItem(k, t, l, s);
                        }
                    }
                    // A single repository object holds all rows of the sheet.
                    Repository.Add(obj);
                }
            }
        }



        /// <summary>
        /// helper to configure help command
        /// </summary>
        /// <param name="app"></param>
        private static void AddHelpCommand(CommandLineApplication app)
        {
            app.Command("help", (config) =>
            {
                config.Description = "Displays help";
                config.OnExecute(() =>
                {
                    app.ShowHelp();
                    return 1;
                });
            }, throwOnUnexpectedArg: true);
        }

        /// <summary>
        /// helper to configure resume command
        /// </summary>
        /// <param name="app"></param>
        private static void AddResumeRunCommand(CommandLineApplication app)
        {
            app.Command("resume", (config) =>
            {
                config.Description = "Resumes the execution using the json file";

                // SingleValue means the option takes one value, as in resume --file run.json.
                var option = config.Option("-file|--file", "Path to json file that stores the run information", CommandOptionType.SingleValue);

                config.OnExecute(() =>
                {
                    // Without --file nothing runs and the exit code is 1.
                    if (!option.HasValue())
                    {
                        ColorConsoleWriteLine(ConsoleColor.Red, "Missing run file path.");
                        return 1;
                    }
                    Console.WriteLine("Using run file {0}", option.Value());
                    // RunTests deserializes this file once per browser; a suite whose Id matches
                    // the file resumes from it, and a suite already marked successful is skipped.
                    ExecutionEngine.RunTests(option.Value());
                    return 0;
                });
            }, throwOnUnexpectedArg:true);
        }

        /// <summary>
        /// helper to configure resume last run command
        /// </summary>
        /// <param name="app"></param>
        private static void AddResumeLastRunCommand(CommandLineApplication app)
        {
            app.Command("resumelastrun", (config) =>
            {
                config.Description = "Resumes the execution using the last/recent run file(s) available for the suites";

                config.OnExecute(() =>
                {
                    // For each browser and suite, RunTests then looks for the newest json file in
                    // that suite's run folder and resumes from it when one is found.
                    ExecutionEngine.RunTests(resumeLastRun: true);
                    return 0;
                });
            }, throwOnUnexpectedArg: true);
        }

        /// <summary>
        /// Helper to configure data generators command to print keywords supported
        /// </summary>
        /// <param name="app"></param>
        private static void AddDataGeneratorsCommand(CommandLineApplication app)
        {
            app.Command("datagenerators", (config) =>
            {
                config.Description = "Displays data generator keywords supported";
                config.OnExecute(() =>
                {
                    // register container
                    var ctx = new AutomationContainer();
                    // The container is created only to read its keyword table; no tests run.
                    DisplayKeywords(ctx.AvailableDataGenerators);
                    return 1;
                });
            }, throwOnUnexpectedArg: true);
        }

        /// <summary>
        /// Helper to configure action command to print keywords supported
        /// </summary>
        /// <param name="app"></param>
        private static void AddActionsCommand(CommandLineApplication app)
        {
            app.Command("actions", (config) =>
            {
                config.Description = "Displays the actions supported";
                config.OnExecute(() =>
                {
                    var ctx = new AutomationContainer();
                    // Same as the data generator listing, reading the action keyword table
                    // instead.
                    DisplayKeywords(ctx.ActionKeywords);
                    return 1;
                });
            }, throwOnUnexpectedArg: true);
        }

        /// <summary>
        /// Helper to display the keywords
        /// </summary>
        /// <param name="keywords"></param>
        private static void DisplayKeywords(Dictionary<string, (string Alias, string HelpText, bool IsAlias)> keywords)
        {
            // Only primary entries are printed, because each alias already appears beside its
            // primary keyword. Example: Click → ("Press", "Clicks an element", false) prints
            // "Click or Press" in green, then " -- Clicks an element" in the default color.
            foreach (var item in keywords)
            {
                var keyword = item.Key;
                if (item.Value.IsAlias == false)
                {
                    if (!string.IsNullOrEmpty(item.Value.Alias))
                    {
                        keyword += $" or {item.Value.Alias}";
                    }
                    ColorConsoleWrite(ConsoleColor.Green, keyword);
                    Console.WriteLine($" -- {item.Value.HelpText}");
                }
            }
        }

        /// <summary>
        /// Helper to output in color
        /// </summary>
        /// <param name="color"></param>
        /// <param name="format"></param>
        /// <param name="arguments"></param>
        private static void ColorConsoleWriteLine(ConsoleColor color, string format, params object[] arguments)
        {
            // The finally block restores the console colors even when writing throws, such as on a
            // bad format string.
            Console.ForegroundColor = color;
            try
            {
                // With no arguments the text is written as-is, so braces in it are not read as
                // format placeholders.
                if (arguments != null && arguments.Length > 0)
                {
                    Console.WriteLine(format, arguments);
                }
                else
                {
                    Console.WriteLine(format);
                }
            }
            finally
            {
                Console.ResetColor();
            }
        }

        /// <summary>
        /// Helper to output in color
        /// </summary>
        /// <param name="color"></param>
        /// <param name="format"></param>
        /// <param name="arguments"></param>
        private static void ColorConsoleWrite(ConsoleColor color, string format, params object[] arguments)
        {
            // Works like ColorConsoleWriteLine but ends no line, so the caller can finish the line
            // in another color.
            Console.ForegroundColor = color;
            try
            {
                if (arguments != null && arguments.Length > 0)
                {
                    Console.Write(format, arguments);
                }
                else
                {
                    Console.Write(format);
                }
            }
            finally
            {
                Console.ResetColor();
            }
        }
    }
}
