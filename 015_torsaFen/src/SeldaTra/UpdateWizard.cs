/*
 * Checks an update server for a version record, and downloads and launches an installer file. A
 * caller sets updateURL and UpdateFile, then calls doUpdate, which opens a progress dialog. The
 * dialog's background work runs three steps in order: a temp-folder write test, a download of
 * updateURL followed directly by UpdateFile into the temp folder, and a launch of that file that
 * then kills the current process. If the write test or the download fails, updateFailed becomes
 * true.
 */
using DLogger;
using DarkUI.Forms;
using torsaFen.Forms.Dialogs;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Utilities;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;


namespace torsaFen.SeldaTra
{
    public sealed class UpdateWizard : IDisposable
    {
        /// <summary>
        /// Only ever set to true, by the background steps, and never reset by the code here.
        /// </summary>
        private bool _updateFailed = false;
        public bool updateFailed
        {
            get { return _updateFailed; }
        }

        private string _updateURL = "";
        private string _updateFile = "";

        public string UpdateFile
        {
            get { return _updateFile; }
            set { _updateFile = value; }
        }
        public string updateURL
        {
            get { return _updateURL; }
            set
            {
                if (value != _updateURL)
                {
                    _updateURL = value;
                }
            }
        }


        /// <summary>
        /// The endpoint argument is replaced by the UpdateServer setting (or the fallback host)
        /// plus a fixed path. The result is the first element of the JSON array when the status is
        /// 200 and the array is non-empty. Any other status or an empty array gives null.
        /// </summary>
        public async Task<SoftwareVersion> CheckForUpdateService(string endpoint)
        {
            endpoint = (Settings.Instance["UpdateServer"] ?? "https://updates.example") + "/pub/gcs/gcs_version.txt";

            using (var clientHandler = new HttpClientHandler())
            {
                using (var client = new HttpClient(clientHandler))
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // Synchronous call
                    HttpResponseMessage response = client.GetAsync(endpoint).Result;

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        List<SoftwareVersion> results =
                            JsonConvert.DeserializeObject<List<SoftwareVersion>>(await response.Content.ReadAsStringAsync());

                        if (results.Count > 0)
                        {
                            return results.First();
                        }
                    }
                }
            }

            return null;
        }



        /// <summary>
        /// Returns false only when writing the probe file throws. A failed delete just logs a
        /// warning and still returns true if the write worked.
        /// </summary>
        private static bool doWriteTest()
        {
            bool write_test = true;

            try
            {
                File.WriteAllText(Path.GetTempPath() + Path.DirectorySeparatorChar + @"writetest.txt", "this is a test");
            }
            catch
            {
                write_test = false;

                MainView.log.Error("Update wizard: folder is readonly.");
            }
            finally
            {
                // try to clean up
                try
                {
                    File.Delete(Path.GetTempPath() + Path.DirectorySeparatorChar + @"writetest.txt");
                }
                catch
                {
                    MainView.log.Warning("Update wizard: folder is readonly.");
                }
            }

            return write_test;
        }

        /// <summary>
        /// Any exception from building the Uri or downloading is caught and logged, and turned into
        /// false.
        /// </summary>
        private bool downloadUpdate()
        {
            string source = _updateURL + _updateFile;

            try
            {
                WebClient client = new WebClient();
                Uri url = new Uri(source);

                // The target path is built the same way cleanUpdate builds it, so both refer to
                // the same temp file.
                client.DownloadFile(url, Path.GetTempPath() + Path.DirectorySeparatorChar + @_updateFile);

                return true;
            }
            catch
            {
                MainView.log.Warning("Unable to download application update.");
                return false;
            }
        }

        /// <summary>
        /// The installer is started before the current process is killed. If the kill throws, the
        /// exception is swallowed and the method returns normally.
        /// </summary>
        private void runUpdate()
        {
            Process p = new Process();
            p.StartInfo.FileName = Path.Combine(Path.GetTempPath(), _updateFile);
            p.Start();

            try
            {
                Process.GetCurrentProcess().Kill();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes the downloaded file from the temp folder. If the file is absent, nothing
        /// happens.
        /// </summary>
        private void cleanUpdate()
        {
            var tempfile = Path.GetTempPath() + Path.DirectorySeparatorChar + @_updateFile;
            if (File.Exists(tempfile))
            {
                File.Delete(tempfile);
            }
        }

        public void doUpdate()
        {
            // Only the URL is checked here. An empty UpdateFile still reaches the download step.
            if (_updateURL == "")
            {
                throw new ArgumentException("URL is not set.");
            }

            using (var progress = new ProgressReporterDialog(false)
            {
                StartPosition = FormStartPosition.CenterScreen,
                Text = "Updating software. Please wait...",
                TopMost = false
            })
            {
                // The theme is chosen from MainView.isDayMode and applied to the dialog's controls
                // before the work starts.
                ColorTheme theme = new ColorTheme()
                {
                    Theme = (MainView.isDayMode) ? ColorTheme.ColorScheme.Night : ColorTheme.ColorScheme.Day
                };
                theme.ApplyTheme(progress.Controls);
                // The handler is attached before RunBackgroundOperation so that the update steps
                // run under this dialog's progress reporting.
                progress.DoWork += doUpdate_DoWork;
                progress.RunBackgroundOperation();
            }
        }

        /// <summary>
        /// Each failure shows an error box, sets the failed flag and returns, so later steps never
        /// run after an earlier one fails.
        /// </summary>
        private void doUpdate_DoWork(Utilities.IProgressReporterDialog progress_sender)
        {
            progress_sender.UpdateStatus("Checking installation folder...");
            if (doWriteTest())
            {
                progress_sender.UpdateStatus("Downloading update...");
                if (!downloadUpdate())
                {
                    DarkMessageBox.ShowError("An error occurred while downloading update. No update found.", "Update wizard.", DarkDialogButton.OkCancel);
                    _updateFailed = true;
                    return;
                }

                progress_sender.UpdateStatus("Starting update installer...");
                runUpdate();
            }
            else
            {
                DarkMessageBox.ShowError("Installation folder is write protected. Abort.", "Update wizard.", DarkDialogButton.OkCancel);
                _updateFailed = true;
                return;
            }
        }

        /// <summary>
        /// The instance holds no disposable fields, so there is nothing to release here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
