/*
 * These tests exercise shared library pieces outside a full controller: the level-filtered tracer,
 * the SECS and SML log files a controller writes, the size-limited rolling log stream, and name
 * lookup in data items. Each test gets its own temp folder, created in the constructor and deleted
 * recursively in Dispose, so files from one test never reach another.
 */
using System;
using System.IO;
using Torrozo.Semi.Common;
using Xunit;

namespace TelmeRio.Tests
{
    [Collection("Serial")] // SECsTracer writes through the process-wide Trace listeners
    public class CommonTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps repeated or concurrent runs from sharing a folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "telmerio-common-" + Guid.NewGuid().ToString("N"));

        public CommonTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TracerWritesLeveledLinesAtOrAboveItsLevel()
        {
            // The last argument sets the threshold, so the Info line below should be dropped and
            // the Warning line written.
            SECsTracer.Initialize(dir, "TelmeRio", "EQ1", 1000000, "Warning");
            SECsTracer.Info("info line");
            SECsTracer.Warning("warning line");
            // Dispose comes before the read so the tracer has flushed and released the file.
            SECsTracer.Dispose();

            // The file name is built from the application name, the equipment name and today's
            // date in ddMMyyyy form, so a run that crosses midnight would look for the wrong file.
            string log = File.ReadAllText(Path.Combine(dir, "TelmeRio-EQ1-" + DateTime.Now.ToString("ddMMyyyy") + ".log"));
            Assert.Contains("[WARN] warning line", log);
            Assert.DoesNotContain("info line", log);
        }

        [Fact]
        public void ModelsLoggerSettingsWriteTheSecsAndSmlLogs()
        {
            string log;
            using (Gem gem = new Gem())
            {
                log = Path.Combine(gem.Dir, "log");
                Assert.NotNull(gem.Host.Send("S1F1 W"));
            }
            // The logs are read after the using block, once the fixture has disposed the
            // controller.
            Assert.Contains("Rx DataMessage", File.ReadAllText(Path.Combine(log, "SECS-EQ01.log")));
            Assert.Contains("[H->E] S1F1 ", File.ReadAllText(Path.Combine(log, "SML-EQ01.log")));
        }

        [Fact]
        public void StreamRollsBeforePassingTheLimitAndKeepsMaxFileCountBackups()
        {
            string file = Path.Combine(dir, "s.log");
            // The file limit is 10 bytes with two backups, and splitting is off, so each 6-byte
            // write must land whole in one file.
            using (SECsStreamWithBackup stream = new SECsStreamWithBackup(file, 10, 2, FileMode.Append))
            {
                stream.CanSplitData = false;
                // Trace: AAAAAA fills 6 of 10 bytes, and BBBBBB would make 12, so the file rolls
                // to .001 first. CCCCCC and DDDDDD do the same, shifting older backups to .002 and
                // dropping the file that would become .003.
                foreach (string s in new[] { "AAAAAA", "BBBBBB", "CCCCCC", "DDDDDD" })
                    stream.Write(System.Text.Encoding.ASCII.GetBytes(s), 0, 6);
            }
            Assert.Equal("DDDDDD", File.ReadAllText(file));
            Assert.Equal("CCCCCC", File.ReadAllText(file + ".001"));
            Assert.Equal("BBBBBB", File.ReadAllText(file + ".002"));
            Assert.False(File.Exists(file + ".003"));
        }

        [Fact]
        public void StreamThatMaySplitFillsTheFileBeforeRolling()
        {
            string file = Path.Combine(dir, "s.log");
            using (SECsStreamWithBackup stream = new SECsStreamWithBackup(file, 10, 2, FileMode.Append))
            {
                // With splitting allowed, the 12-byte write tops the file up to 10 bytes (six A
                // and four B). The file then rolls to .001, and the last two B start the new file.
                stream.Write(System.Text.Encoding.ASCII.GetBytes("AAAAAABBBBBB"), 0, 12);
            }
            Assert.Equal("BB", File.ReadAllText(file));
            Assert.Equal("AAAAAABBBB", File.ReadAllText(file + ".001"));
        }

        [Fact]
        public void DataItemFindsChildrenByNameAndGivesNullForMissingOnes()
        {
            SECsDataItem root = new SECsDataItem();
            root.Add("MID", "M1");
            root.Add("MID", "M2");
            // The test expects an unnamed list added with AddList to be reachable under the name
            // "Ln".
            root.AddList();
            root["Ln"].Add("CEID", 5, SECsFormat.U4);

            // Two children share the name MID, and the indexer returns the first.
            Assert.Equal("M1", root["MID"].ToString());
            Assert.Equal(SECsFormat.List, root["Ln"].Format);
            Assert.Equal(5, root["Ln"]["CEID"].ToInt());
            // A missing name and an index past the three children both give null instead of
            // throwing.
            Assert.Null(root["PPID"]);
            Assert.Null(root[3]);
        }
    }
}
