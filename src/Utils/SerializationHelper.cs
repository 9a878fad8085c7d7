/*
 * Saves a suite run as indented JSON and reads it back with Json.NET, leaving out nulls and
 * default values such as false and 0.
 */
using SelroRix.Automation.Framework.Models;
using System.IO;
using Newtonsoft.Json;

namespace SelroRix.Automation.Framework.Utils
{
    static class SerializationHelper
    {
        internal static void SerializeToFile(string outputFile, TestSuiteRun run)
        {
            var settings = new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore };
            // Overwrites any existing file at outputFile.
            File.WriteAllText(outputFile, JsonConvert.SerializeObject(run, Formatting.Indented, settings));
        }

        internal static TestSuiteRun DeserializeFromFile(string file)
        {
            var settings = new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore };
            // Fields left out when writing come back as their type defaults, so a run with Success
            // false still reads back as false.
            return JsonConvert.DeserializeObject<TestSuiteRun>(File.ReadAllText(file), settings);
        }
    }
}
