/*
 * Runs the built program with the "help", "actions" and "datagenerators" commands and checks what
 * it prints. ProgramRunner.Run returns a pair whose second item is the console output.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SelroRix.Automation.Framework.Tests
{
    public class CommandTests
    {
        [Fact]
        public void HelpListsTheCommands()
        {
            var (_, output) = ProgramRunner.Run(ProgramRunner.BuildFolder, "help");
            foreach (var command in new[] { "actions", "datagenerators", "help", "resume", "resumelastrun" })
            {
                // Multiline mode: some line must hold leading whitespace, the command, more
                // whitespace, then non-space text such as its description.
                Assert.Matches($@"(?m)^\s+{command}\s+\S", output);
            }
        }

        [Fact]
        public void ActionsListsEveryActionWithAliasAndHelp()
        {
            var (_, output) = ProgramRunner.Run(ProgramRunner.BuildFolder, "actions");
            // " -- " separates "keyword or alias" from the help text, so counting such lines
            // counts the listed actions.
            var lines = output.Split('\n').Where(l => l.Contains(" -- ")).ToArray();
            Assert.Equal(41, lines.Length);
            Assert.Contains("navigate or url -- Navigates to the url configured", output);
            Assert.Contains("verify or verifyEquals -- Verifies if the element text is equal", output);
            Assert.Contains("waitfor or wait -- Waits for the specified period", output);
        }

        [Fact]
        public void DataGeneratorsListsEveryGeneratorWithAlias()
        {
            var (_, output) = ProgramRunner.Run(ProgramRunner.BuildFolder, "datagenerators");
            var lines = output.Split('\n').Where(l => l.Contains(" -- ")).ToArray();
            // Keywords with no alias, such as country and state, are listed as "country -- " with
            // no " or ".
            Assert.Equal(20, lines.Length);
            foreach (var keyword in new[] { "phone or mobile", "guid or randomid32", "ticks or unixepoch", "zipcode or postcode", "country", "state" })
            {
                Assert.Contains(lines, l => l.StartsWith(keyword + " -- "));
            }
        }
    }
}
