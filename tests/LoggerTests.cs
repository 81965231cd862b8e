/*
 * Points the static Logger at a fresh temp file at eInfo, logs one message below, one at and one
 * above that level, and reads the file back to check which lines were kept and how they are laid
 * out. Each run uses a new file name, and the logger is moved to another file before this one is
 * deleted.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace WayfinderConfig.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LogMessage_DropsMessagesBelowTheLevelAndWritesTheRestInTheLineLayout()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
            try
            {
                Logger.Initialise(path, Logger.ELogLevel.eInfo);

                Logger.LogMessage(Logger.ELogLevel.eDebug, Logger.ELogCode.eGeneralDebug, "below the level", "Caller.cs", 10);
                Logger.LogMessage(Logger.ELogLevel.eInfo, Logger.ELogCode.eOperation, "at the level", "Caller.cs", 11);
                Logger.LogMessage(Logger.ELogLevel.eError, Logger.ELogCode.eNetworkError, "above the level", "Caller.cs", 12);

                string[] lines;
                // The logger may still hold the file open, so the reader allows others to read and
                // write it.
                using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    lines = reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                }

                // eDebug is below eInfo and is dropped, which leaves the eInfo and eError lines.
                Assert.Equal(2, lines.Length);
                // Each line starts with eight digits, '@', nine digits and any non-space
                // characters, then gives the level, [file | line], code and message, separated by
                // " : ".
                Assert.Matches(new Regex(@"^\d{8}@\d{9}\S* : Info : \[Caller\.cs \| 11\] : eOperation : at the level$"), lines[0]);
                Assert.Matches(new Regex(@"^\d{8}@\d{9}\S* : Error : \[Caller\.cs \| 12\] : eNetworkError : above the level$"), lines[1]);
            }
            finally
            {
                // Points the logger at a fresh file so that the one above can be removed.
                Logger.Initialise(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log"), Logger.ELogLevel.eFatal);
                File.Delete(path);
            }
        }
    }
}
