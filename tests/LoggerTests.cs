/*
 * Tests for the static Logger in ExtensionInstallerLib. Each instance points logging at a fresh
 * folder through SetLogConfig, and Dispose deletes Logger.LogFolder. Logger is shared static
 * state, so the assembly attribute turns off parallel test runs; otherwise tests could switch each
 * other's log folder. Each log file opens with a header of two timestamps joined by '@', followed
 * by one line per entry.
 */
using System;
using System.IO;
using ExtensionInstallerLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LoggerTests : IDisposable
    {
        public LoggerTests()
        {
            Logger.SetLogConfig("tests_" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            Directory.Delete(Logger.LogFolder, true);
        }

        [Fact]
        public void EachLevelWritesItsLineUnderTheTimeHeader()
        {
            Logger.Error("broken", 1);
            Logger.Warning("careful");
            Logger.Info(new { step = "done" });

            // Each file pairs with the level tag its entries must begin with, followed directly by
            // '['.
            foreach (var (file, line) in new[] { ("error.log", "[eror]"), ("warning.log", "[warning]"), ("info.log", "[info]") })
            {
                var lines = File.ReadAllLines(Path.Combine(Logger.LogFolder, file));
                Assert.Equal(2, lines.Length);
                Assert.Equal(2, lines[0].Split('@').Length);
                Assert.StartsWith(line + "[", lines[1]);
            }
            // Arguments are written as JSON and joined by commas after "]:", so ("broken", 1) ends
            // as "broken",1.
            Assert.EndsWith("]:\"broken\",1", File.ReadAllLines(Path.Combine(Logger.LogFolder, "error.log"))[1]);
            Assert.EndsWith("]:{\"step\":\"done\"}", File.ReadAllLines(Path.Combine(Logger.LogFolder, "info.log"))[1]);
        }

        [Fact]
        public void LogOlderThanArchiveHoursIsMovedAside()
        {
            Directory.CreateDirectory(Logger.LogFolder);
            // The header's last-write time is exactly ArchiveHours old, so the next write has to
            // archive the file.
            var start = DateTime.Now.AddHours(-Logger.ArchiveHours - 1);
            var last = DateTime.Now.AddHours(-Logger.ArchiveHours);
            File.WriteAllText(Path.Combine(Logger.LogFolder, "info.log"), start.ToString("O") + "@" + last.ToString("O") + "\nold line\n");

            Logger.Info("new line");

            // The archive name is the start and last times as yyyyMMddHHmmss, joined by '~', plus
            // "_info.log".
            var archived = Path.Combine(Logger.LogFolder, start.ToString("yyyyMMddHHmmss") + "~" + last.ToString("yyyyMMddHHmmss") + "_info.log");
            Assert.Equal("old line", File.ReadAllLines(archived)[1]);
            var lines = File.ReadAllLines(Path.Combine(Logger.LogFolder, "info.log"));
            Assert.Equal(2, lines.Length);
            // The new file gets a fresh header whose start time is now.
            Assert.True(DateTime.Now - DateTime.Parse(lines[0].Split('@')[0]) < TimeSpan.FromMinutes(1));
            Assert.EndsWith("]:\"new line\"", lines[1]);
        }
    }
}
