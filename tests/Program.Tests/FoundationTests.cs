/*
 * Checks the program's groundwork inside temporary folders: settings survive a save and a load,
 * and the debug log takes messages. Old logs are sorted into their folders and expired ones
 * deleted, and messages take their colour from the shipped message files. Each test runs inside a
 * TestFolders scope disposed by its using block. The last test drives the main window inside a
 * separate application domain through OwnDomain.Run and reads back the message it announces
 * through MessageColorManager.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Translate;
using Utilities;
using Xunit;

namespace Program.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void SettingsSavedAndLoadedKeepTheirValuesAndAMissingKeyReadsNull()
        {
            using (var folders = new TestFolders())
            {
                // Values with <, & and quotes check that they survive the XML config file. They
                // are overwritten before Load, so the asserts pass only if Load reads them back
                // from the file.
                Settings.Instance["maplast_lat"] = "50.45";
                Settings.Instance["PortName"] = "UDP <vehicle> & \"sim\"";
                Settings.Instance.Save();
                Settings.Instance["maplast_lat"] = "0";
                Settings.Instance["PortName"] = null;

                Settings.Instance.Load();

                Assert.Equal(50.45, Settings.Instance.GetDouble("maplast_lat"));
                Assert.Equal("UDP <vehicle> & \"sim\"", Settings.Instance["PortName"]);
                Assert.Null(Settings.Instance["no such key"]);
                Assert.False(Settings.Instance.ContainsKey("no such key"));
                Assert.True(File.Exists(Path.Combine(folders.UserData, "torsafen_config.xml")));
            }
        }

        [Fact]
        public void AMessageLoggedAfterStartIsInTheLogFile()
        {
            using (var folders = new TestFolders())
            {
                var log = DLogger.LogManager.GetLogger();
                log.Start(LogFolders.Debug);
                log.Error("engine overheated", new InvalidOperationException("sensor 3"));

                string file = Directory.GetFiles(LogFolders.Debug, "*.dbg").Single();
                string text;
                // The file is opened with FileShare.ReadWrite because the logger may still hold it
                // open for writing until LogFileWriter.CloseAll below.
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    text = reader.ReadToEnd();
                Assert.Contains("[ERROR]**engine overheated", text);
                Assert.Contains("sensor 3", text);
                LogFileWriter.CloseAll();
            }
        }

        [Fact]
        public void OldLogsAreMovedIntoTheirFoldersAndLogsPastTheKeepDaysAreDeleted()
        {
            using (var folders = new TestFolders())
            {
                Directory.CreateDirectory(Path.Combine(folders.UserData, "debug_logs"));
                File.WriteAllText(Path.Combine(folders.UserData, "debug_logs", "debug_log_old.dbg"), "x");
                File.WriteAllText(Path.Combine(folders.UserData, "flight.tlog"), "x");
                string recent = Path.Combine(LogFolders.Tlogs, "recent.tlog");
                string expired = Path.Combine(LogFolders.Tlogs, "expired.tlog");
                File.WriteAllText(recent, "x");
                File.WriteAllText(expired, "x");
                // With 30 keep days, the file dated 29 days back stays and the one dated 31 days
                // back goes, one day either side of the limit.
                Settings.Instance["LogKeepDays"] = "30";
                File.SetLastWriteTime(recent, DateTime.Now.AddDays(-29));
                File.SetLastWriteTime(expired, DateTime.Now.AddDays(-31));

                // Two stray logs make "Moved 2": a .dbg in the old debug_logs folder and a .tlog
                // at the top of the user folder. The second MoveOldLogs call finds nothing left
                // and gives null.
                Assert.Contains("Moved 2", LogFolders.MoveOldLogs(folders.UserData));
                Assert.True(File.Exists(Path.Combine(LogFolders.Debug, "debug_log_old.dbg")));
                Assert.True(File.Exists(Path.Combine(LogFolders.Tlogs, "flight.tlog")));
                Assert.Null(LogFolders.MoveOldLogs(folders.UserData));

                string removed = LogFolders.DeleteOldLogs();
                Assert.Contains("expired.tlog", removed);
                Assert.False(File.Exists(expired));
                Assert.True(File.Exists(recent));
            }
        }

        [Fact]
        public void AMessageTakesItsColourFromTheShippedMessageFiles()
        {
            using (new TestFolders())
            {
                Settings.Instance.Load();
                Translate.Translate.ReadTranslation();

                // No severity is given: the colour is the one of the severity its entry names.
                MessageColored message = Translate.Translate.TrnStr("Please connect first", "DockMessages");
                Assert.Equal(ColorTranslator.FromHtml("#FFC107"), message.TextColor.TextColor);
                Assert.Equal(ColorTranslator.FromHtml("#FFC107"), MessageColorManager.GetMessageColor("Warning").TextColor);
            }
        }

        /// <summary>The program in a domain of its own, started with the language the user chose: the language is read once, at the start.</summary>
        public class StartedInUkrainian : MarshalByRefObject
        {
            public string BatteryCapacityOnConnect(int capacity)
            {
                using (new TestFolders())
                {
                    // as Settings > Language > Uk-UA leaves it for the next start
                    Settings.Instance["Language"] = "Uk";
                    Settings.Instance.Save();
                    // The language is saved before the window is made, so the window's start reads
                    // Uk.
                    torsaFen.MainView view = TheMainWindow.Get();
                    string written = null;
                    // The handler keeps only the last message text announced, which
                    // CheckSomeParams is expected to produce for BAT_CAPACITY.
                    MessageColorManager.OnMessageAdd += (s, e) => written = e.Message.Text;
                    view.CheckSomeParams(new torsaFen.IxvaRex.MAVLinkParam("BAT_CAPACITY", capacity, MavLinkNet.MavParamType.MAV_PARAM_TYPE_INT32));
                    return written;
                }
            }
        }

        [Fact]
        public void WithLanguageUkTheBatteryCapacityWrittenOnConnectComesInUkrainian()
        {
            // The expected text is the Ukrainian battery-capacity line with 10000 filled in after
            // the [GCS]: prefix. The delegate runs in the other domain, which is why
            // StartedInUkrainian derives from MarshalByRefObject.
            Assert.Equal("[GCS]:     Ємність батареї: 10000 мА·год", OwnDomain.Run((StartedInUkrainian program) => program.BatteryCapacityOnConnect(10000)));
        }
    }
}
