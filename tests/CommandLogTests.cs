/*
 * Checks the process-wide text log by pointing it at a new temporary file, writing records under a
 * chosen detail level, closing and reopening it, then reading the file back as fixed-length lines.
 * The log's own path and detail level are saved first and put back in the finally block, whatever
 * the asserts do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Agilent.SA.Rlbc.Tests
{
    /// <summary>The log is one per process: the program started for the collection writes it too.</summary>
    [Collection("RLC")]
    public class CommandLogTests
    {
        /// <summary>
        /// Takes the host only so the collection's program is started; the log this test checks is
        /// that program's.
        /// </summary>
        public CommandLogTests(RlbcHost host)
        {
        }

        [Fact]
        public void RecordsAreWrittenAsFixedLinesAppendedAndReadBack()
        {
            // The program's own log is closed, and its path put back afterwards; the program
            // opens it again when its transport connects.
            string programLog = TextFileLog.filePath;
            TextFileLog.CloseLogger();
            string path = Path.Combine(Path.GetTempPath(), "rlbc-log-" + Guid.NewGuid().ToString("N") + ".txt");
            TextFileLog.filePath = path;
            int level = TextFileLog.LogDetail;
            try
            {
                TextFileLog.Open(true);
                // Only commands and command errors are enabled, so LogInput writes nothing and
                // returns false.
                TextFileLog.LogDetail = (int)(LogLevel.Commands | LogLevel.CommandErrors);
                // The fixed time makes the written timestamp predictable: 3:04:05 and 6 ms.
                DateTime t = new DateTime(2020, 1, 2, 3, 4, 5, 6);
                Assert.True(TextFileLog.LogCommand("CF 100MZ", t));
                Assert.True(TextFileLog.LogCommandError("At 0:XQZ", t));
                Assert.False(TextFileLog.LogInput("CF?", t));
                TextFileLog.CloseLogger();
                // Opening with false after closing keeps the first two records, as the three-line
                // file length shows.
                TextFileLog.Open(false);
                Assert.True(TextFileLog.LogCommand("CF?", t));
                TextFileLog.CloseLogger();

                // Every record takes exactly lineLength bytes, so three records give three times
                // that length.
                Assert.Equal(3 * TextFileLog.lineLength, new FileInfo(path).Length);
                List<Tuple<string, string, string>> lines = TextFileLog.RefreshWpf();
                Assert.Equal(3, lines.Count);
                // The timestamp is hours, minutes, seconds and milliseconds, with milliseconds
                // padded to three digits.
                Assert.Equal("03:04:05:006", lines[0].Item1);
                Assert.Equal(TextFileLog.Command, lines[0].Item2);
                // The text field is padded to its fixed width, so it is trimmed before comparing.
                Assert.Equal("CF 100MZ", lines[0].Item3.Trim());
                Assert.Equal(TextFileLog.Error, lines[1].Item2);
            }
            finally
            {
                // Closing comes before the delete, and the path is put back last, so the program
                // can reopen its own log when its transport connects.
                TextFileLog.CloseLogger();
                TextFileLog.LogDetail = level;
                File.Delete(path);
                TextFileLog.filePath = programLog;
            }
        }
    }
}
