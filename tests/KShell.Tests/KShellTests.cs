/*
 * Tests drive the kshell program end to end by calling its non-public static Main through
 * reflection while the console is swapped, so stdin comes from a string and stdout and stderr land
 * in one captured string. Batch joins command lines and runs them with -x, letting a test check
 * several commands in one run and see that a failing line does not stop the next. Autocomplete is
 * tested directly through Complete and its replacement fields. The last test walks up from the
 * build output to find commands.keapi and requires a success status for every line in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// The tests swap the process's console, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peltebex.KShell.Tests
{
    public class KShellTests
    {
        // Runs kshell's Main with the arguments and stdin; returns what it printed to stdout and stderr.
        static string Run(string stdin, params string[] args)
        {
            // Both stdout and stderr go to this one writer, so tests see error messages and
            // results in the order they were printed.
            var output = new StringWriter();
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            TextReader oldIn = Console.In;
            Console.SetOut(output);
            Console.SetError(output);
            Console.SetIn(new StringReader(stdin));
            // Restoring the console in finally keeps the redirection from leaking into later tests
            // even when Main throws; Invoke wraps such exceptions in TargetInvocationException.
            try
            {
                // Wrapping args in an object array passes the string array as Main's single
                // parameter instead of spreading its elements.
                typeof(KShell).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                Console.SetIn(oldIn);
            }
            return output.ToString();
        }

        static string Batch(params string[] lines)
        {
            // The trailing newline ends the last command line like the others.
            return Run(String.Join("\n", lines) + "\n", "-x");
        }

        [Fact]
        public void HelpPrintsOptionsAndIllegalOptionsPointToHelp()
        {
            Assert.Contains("Execute commands from [stdin] in batch mode", Run("", "-h"));
            // Each of these argument sets is rejected before any command runs, which the absence
            // of any KEAPI_RET status confirms.
            foreach (var args in new[] { new[] { "-v" }, new[] { "GetBoardInfo" }, new[] { "-e", "GetBoardInfo", "-v" } })
            {
                string output = Run("", args);
                Assert.Contains("Error: illegal options(s): ", output);
                Assert.Contains("Try `kshell --help' for more information.", output);
                Assert.DoesNotContain("KEAPI_RET", output);
            }
        }

        [Fact]
        public void ExecuteRunsOneCommandAndPrintsStructAndArrayOutputs()
        {
            string output = Run("", "-e", "GetBoardInfo");
            Assert.Contains("KEAPI_RET_SUCCESS", output);
            Assert.Contains("\tboardInfo = {", output);
            Assert.Contains("\t\tBoardName = ", output);

            output = Run("", "-e", "GetVoltageSensorValueList", "3");
            Assert.Contains("\tsensorValues[2] = {", output);
        }

        [Fact]
        public void BatchReadsBackWhatItWrote()
        {
            // Port 1: low nibble inputs (pulled up), high nibble outputs.
            string output = Batch("SetGpioPortDirections 1 0x0F", "SetGpioPortLevels 1 0xA5", "GetGpioPortLevels 1");
            // With directions 0x0F the low nibble reads as pulled-up ones, so writing 0xA5 keeps
            // the high nibble 0xA0 and reads back 0xA0 | 0x0F = 0xAF.
            Assert.Contains("levels = 0xAF", output);

            output = Batch(@"StorageWrite 1 8 ab\x01 3", "StorageRead 1 8 3");
            // The data ab\x01 becomes three bytes, 'a' 0x61, 'b' 0x62 and the escape 0x01, shown
            // as 0x1; stripping carriage returns lets the expected lines match on any platform.
            Assert.Contains("data[0] = 0x61\n\tdata[1] = 0x62\n\tdata[2] = 0x1", output.Replace("\r", ""));
        }

        [Fact]
        public void CommandErrorsPrintTheirMessageAndTheNextLineRuns()
        {
            string output = Batch(
                "NoSuchCommand",
                "GetStorageSize",
                "GetStorageSize zz",
                "GetStorageSize 0x",
                "SetBacklightValue 0 99999999999",
                @"StorageWrite 0 0 \xZZ 1",
                "StorageWrite 0 0 'a' 1",
                "GetStorageSize 9",
                "GetPciDeviceList 1",
                "GetStorageCount");
            Assert.Contains("No such command: 'NoSuchCommand'", output);
            Assert.Contains("Usage: 'GetStorageSize <storageNr>'", output);
            Assert.Contains("cannot convert 'zz' to storageNr", output);
            // "0x" has no digits after the prefix, so the value reported as unconvertible is
            // empty.
            Assert.Contains("cannot convert '' to storageNr", output);
            Assert.Contains("'99999999999' cannot fit in an Int32 param value", output);
            Assert.Contains(@"incorrect byte-value format (\xHH) in data: '\xZZ'", output);
            Assert.Contains("byte-array must not contain quotes: ''a''", output);
            // An error status prints no outputs; a partial success prints them.
            Assert.Contains("Returned error: KEAPI_RET_PARAMETER_ERROR", output);
            Assert.DoesNotContain("storageSize", output);
            Assert.Contains("KEAPI_RET_PARTIAL_SUCCESS", output);
            Assert.Contains("pciDevices[0] = {", output);
            Assert.Contains("storageCount = 2", output);

            // -e without a command name is reported instead of being run.
            Assert.Contains("No command to execute.", Run("", "-e"));
        }

        [Fact]
        public void ByRefInputsAreConvertedAndReportedBack()
        {
            string output = Batch(@"I2cXfer 0 0x50 \x40hi 3 0", @"I2cXfer 0 0x50 \x40 1 2");
            Assert.Contains("readData[1] = 0x69", output);
            // The by-ref read length passed in the second call is printed back after the call.
            Assert.Contains("readLength = 2", output);

            output = Batch("SmbusWriteBlock 0 0x20 0x30 wxyz 4", "SmbusReadBlock 0 0x20 0x30 4", "GetSmbusCount");
            Assert.Contains("data[3] = 0x7A", output);
            Assert.Contains("dataLength = 0x4", output);
            Assert.Contains("smbusCount = 1", output);
        }

        [Fact]
        public void TabCompletesNamesAbbreviationsAndParameters()
        {
            Assert.Equal(new[] { "GetGpioPortCount" }, new Autocomplete("getgpioportc").Complete());
            Assert.Equal(new[] { "WatchdogGetCaps" }, new Autocomplete("wgc").Complete());

            var several = new Autocomplete("sr");
            Assert.Contains("StorageRead", several.Complete());
            Assert.Contains("SmbusReceiveByte", several.Complete());
            // "sr" matches several names, so only the common prefix "S" replaces the two typed
            // characters.
            Assert.Equal("S", several.ToReplace);
            Assert.Equal(2, several.ToRemove);

            // A name followed by spaces completes to the name plus its parameter placeholders.
            Assert.Equal(new[] { "StorageRead", "<storageNr>", "<offset>", "<dataLength>" }, new Autocomplete("StorageRead  ").Complete());
            Assert.Empty(new Autocomplete("NoSuchCommand ").Complete());
        }

        [Fact]
        public void EveryCommandOfTheReadmeExampleAnswersSuccess()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "commands.keapi")))
            {
                // Climbs one directory per pass from the test's base directory until the example
                // file is found.
                dir = Path.GetDirectoryName(dir);
            }
            string[] lines = File.ReadAllLines(Path.Combine(dir, "commands.keapi"));
            string output = Run(String.Join("\n", lines), "-x");
            // TrimEnd drops trailing carriage returns and spaces, so each line counts only if it
            // is exactly a success or partial-success status; one such line per input line means
            // every command answered.
            int answered = output.Split('\n').Count(l => l.TrimEnd() == "KEAPI_RET_SUCCESS" || l.TrimEnd() == "KEAPI_RET_PARTIAL_SUCCESS");
            Assert.Equal(lines.Length, answered);
        }
    }
}
