/*
 * Tests run Program.Main in-process and capture its console output, then check the printed text
 * and the target file's contents. Each test makes a fresh pair of temp files: the first holds
 * "new" and the second holds "old", and they are passed as arguments in that order. A successful
 * run leaves the second file holding "new". The cases cover ending a running host stub, a wrong
 * argument count, an empty source path, a source that appears late, and one that never appears.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace UpdateLiveSetter.Tests
{
    public class ProgramTests
    {
        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            // Two empty lines are supplied as console input so that any reads in Main take them
            // instead of the real console.
            Console.SetIn(new StringReader("\n\n"));
            Console.SetOut(output);
            Program.Main(args);
            return output.ToString();
        }

        private static string[] Files()
        {
            var files = new[] { Path.GetTempFileName(), Path.GetTempFileName() };
            File.WriteAllText(files[0], "new");
            File.WriteAllText(files[1], "old");
            return files;
        }

        [Fact]
        public void UpdateKillsHostAndReplacesFile()
        {
            // The stub path is resolved relative to the test output directory. Main must end this
            // process, which is checked by WaitForExit and by its PID appearing in the output.
            var host = Process.Start(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Bililive_dm"));
            var files = Files();
            var output = Run(files);
            Assert.True(host.WaitForExit(5000));
            Assert.Contains("(PID:" + host.Id + ")", output);
            Assert.Contains("更新成功", output);
            Assert.Equal("new", File.ReadAllText(files[1]));
        }

        [Fact]
        public void OtherArgumentCountIsRefused()
        {
            var files = Files();
            // A single argument yields exactly this text and leaves the target untouched.
            Assert.Equal("瞎玩啥呢(", Run(files[1]));
            Assert.Equal("old", File.ReadAllText(files[1]));
        }

        [Fact]
        public void EmptyNewFilePathIsReportedAtOnce()
        {
            var files = Files();
            var watch = Stopwatch.StartNew();
            Assert.Contains("ArgumentException", Run("", files[1]));
            // The time bound checks that the empty path fails quickly rather than waiting.
            Assert.True(watch.ElapsedMilliseconds < 5000);
            Assert.Equal("old", File.ReadAllText(files[1]));
        }

        [Fact]
        public void RetryCopiesNewFileThatAppearsLater()
        {
            var files = Files();
            var later = files[0] + ".later";
            File.Move(files[0], later);
            // The source file returns to its path about one second after Main starts, so the copy
            // only succeeds if Main keeps trying past that point. The task is not awaited.
            Task.Delay(1000).ContinueWith(t => File.Move(later, files[0]));
            var output = Run(files);
            Assert.Contains("更新成功", output);
            Assert.Equal("new", File.ReadAllText(files[1]));
        }

        [Fact]
        public void MissingNewFileIsReportedAfterRetries()
        {
            var files = Files();
            File.Delete(files[0]);
            Assert.Contains("FileNotFoundException", Run(files));
            Assert.Equal("old", File.ReadAllText(files[1]));
        }
    }
}
