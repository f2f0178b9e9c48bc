/*
 * Collects a source folder, a destination folder, a private key PEM path, a key-file name, an RSA
 * padding mode and two options. It passes them to VideoFolderDecryptor.DecryptTree and writes the
 * returned messages, errors and counts into a read-only log. InitializeUi builds the whole form in
 * code on an eight-row, three-column table. It prefills the three paths from the connection
 * settings passed to the constructor. The browse buttons change a text box only when their dialog
 * returns OK. Decryption runs synchronously inside the Decrypt click handler, which disables its
 * button until the call returns.
 */
using GDVideoPlayerCommon;
using GDVideoUtilities;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace VideoPlugin
{
    public class VideoFolderDecryptForm : Form
    {
        private TextBox txtSourceRoot;
        private TextBox txtDestinationRoot;
        private TextBox txtPrivatePem;
        private TextBox txtAesKeyFileName;
        private ComboBox cmbPadding;
        private CheckBox chkRecursive;
        private CheckBox chkSkipExisting;
        private Button btnBrowseSource;
        private Button btnBrowseDest;
        private Button btnBrowsePem;
        private Button btnDecrypt;
        private Button btnClose;
        private TextBox txtLog;
        //constructor
        private ConnectionSetting _currentSettings;
        /// <summary>
        /// The settings must be stored before InitializeUi runs, because the default paths read
        /// from this field.
        /// </summary>
        public VideoFolderDecryptForm(ConnectionSetting currentsettings)
        {
            _currentSettings = currentsettings;
            InitializeUi();
        }

        private void InitializeUi()
        {
            Text = "Video Folder Decryptor";
            StartPosition = FormStartPosition.CenterParent;
            Width = 900;
            Height = 650;
            MinimumSize = new Size(700, 500);

            // Column 0 holds labels, column 1 the input fields and column 2 the browse buttons.
            // Each row corresponds to one setting, with the log in the last row.
            var root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 8,
                Padding = new Padding(8)
            };

            // The middle column takes all spare width, so the text boxes stretch as the form
            // widens while labels and buttons keep their natural size.
            root.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            // Rows 0 to 6 size to their content. Row 7, added next at 100 percent, takes all
            // remaining height for the log.
            for (int i = 0; i < 7; i++)
                root.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

            // Row 0
            root.Controls.Add(new Label { Text = "Source root:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            txtSourceRoot = new TextBox { Dock = DockStyle.Fill};
            // Default paths are built from the user's Personal folder plus "torsaFen" plus folder
            // names taken from the connection settings. The form needs a non-null settings object
            // when it is constructed.
            txtSourceRoot.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", _currentSettings.SDCopyTo);
            btnBrowseSource = new Button { Text = "...", Width = 35 };
            btnBrowseSource.Click += BtnBrowseSource_Click;
            root.Controls.Add(txtSourceRoot, 1, 0);
            root.Controls.Add(btnBrowseSource, 2, 0);

            // Row 1
            root.Controls.Add(new Label { Text = "Destination root:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            txtDestinationRoot = new TextBox { Dock = DockStyle.Fill };
            txtDestinationRoot.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", _currentSettings.SDDecryptTo);
            btnBrowseDest = new Button { Text = "...", Width = 35 };
            btnBrowseDest.Click += BtnBrowseDest_Click;
            root.Controls.Add(txtDestinationRoot, 1, 1);
            root.Controls.Add(btnBrowseDest, 2, 1);

            // Row 2
            root.Controls.Add(new Label { Text = "Private key PEM:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
            txtPrivatePem = new TextBox { Dock = DockStyle.Fill };
            // Unlike the two folder paths, this default points at a file named "private.pem"
            // inside the MyKeys folder.
            txtPrivatePem.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", _currentSettings.MyKeys, "private.pem");
            btnBrowsePem = new Button { Text = "...", Width = 35 };
            btnBrowsePem.Click += BtnBrowsePem_Click;
            root.Controls.Add(txtPrivatePem, 1, 2);
            root.Controls.Add(btnBrowsePem, 2, 2);

            // Row 3
            root.Controls.Add(new Label { Text = "AES key file name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 3);
            // This default matches the fallback BtnDecrypt uses when the box is left blank.
            txtAesKeyFileName = new TextBox { Dock = DockStyle.Fill, Text = "aeskey.enc" };
            root.Controls.Add(txtAesKeyFileName, 1, 3);

            // Row 4
            root.Controls.Add(new Label { Text = "RSA padding:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 4);
            // DropDownList blocks typed text, so SelectedItem can only be one of the three enum
            // values added below. The cast in BtnDecrypt_Click relies on this.
            cmbPadding = new ComboBox { Dock = DockStyle.Left, DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
            cmbPadding.Items.Add(RsaPaddingMode.Pkcs1);
            cmbPadding.Items.Add(RsaPaddingMode.OaepSha256);
            cmbPadding.Items.Add(RsaPaddingMode.OaepSha1);
            cmbPadding.SelectedItem = RsaPaddingMode.Pkcs1;
            root.Controls.Add(cmbPadding, 1, 4);

            // Row 5
            var optionsPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false
            };

            // Both options start checked and are read only when Decrypt is clicked.
            chkRecursive = new CheckBox { Text = "Recursive", Checked = true, AutoSize = true };
            chkSkipExisting = new CheckBox { Text = "Skip existing", Checked = true, AutoSize = true };

            optionsPanel.Controls.Add(chkRecursive);
            optionsPanel.Controls.Add(chkSkipExisting);

            root.Controls.Add(new Label { Text = "Options:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 5);
            root.Controls.Add(optionsPanel, 1, 5);

            // Row 6
            var buttonsPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false
            };

            btnDecrypt = new Button { Text = "Decrypt", AutoSize = true };
            btnClose = new Button { Text = "Close", AutoSize = true };

            btnDecrypt.Click += BtnDecrypt_Click;
            // Close only dismisses the form; it does not interrupt a running decryption, since
            // that call blocks the UI thread anyway.
            btnClose.Click += (s, e) => Close();

            buttonsPanel.Controls.Add(btnDecrypt);
            buttonsPanel.Controls.Add(btnClose);

            // This empty label fills column 0 of the buttons row, so the buttons sit under the
            // text boxes in column 1.
            root.Controls.Add(new Label { Text = "", AutoSize = true }, 0, 6);
            root.Controls.Add(buttonsPanel, 1, 6);

            // Row 7 log
            txtLog = new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ScrollBars = ScrollBars.Both,
                ReadOnly = true,
                WordWrap = false,
                Font = new Font("Consolas", 9F)
            };

            // With the span, the log covers all three columns instead of only the label column.
            root.SetColumnSpan(txtLog, 3);
            root.Controls.Add(txtLog, 0, 7);

            Controls.Add(root);
        }

        /// <summary>
        /// The dialog starts at the current path only when that folder exists. Cancelling leaves
        /// the text box unchanged.
        /// </summary>
        private void BtnBrowseSource_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog())
            {
                if (Directory.Exists(txtSourceRoot.Text))
                    dlg.SelectedPath = txtSourceRoot.Text;

                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txtSourceRoot.Text = dlg.SelectedPath;
            }
        }

        private void BtnBrowseDest_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog())
            {
                if (Directory.Exists(txtDestinationRoot.Text))
                    dlg.SelectedPath = txtDestinationRoot.Text;

                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txtDestinationRoot.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// The current path is preset only when the file exists. Cancelling keeps the old value.
        /// </summary>
        private void BtnBrowsePem_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "PEM files|*.pem|All files|*.*";

                if (File.Exists(txtPrivatePem.Text))
                    dlg.FileName = txtPrivatePem.Text;

                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txtPrivatePem.Text = dlg.FileName;
            }
        }

        private void BtnDecrypt_Click(object sender, EventArgs e)
        {
            // The finally block re-enables the button whether DecryptTree returns or throws, so
            // the button cannot be left disabled.
            btnDecrypt.Enabled = false;
            txtLog.Clear();

            try
            {
                // Paths are trimmed before use. The extension list, saving the decrypted key and
                // that key's file name are fixed here and have no controls on the form.
                var options = new FolderDecryptOptions
                {
                    SourceRoot = txtSourceRoot.Text.Trim(),
                    DestinationRoot = txtDestinationRoot.Text.Trim(),
                    PrivateKeyPemPath = txtPrivatePem.Text.Trim(),
                    EncryptedAesKeyFileName = string.IsNullOrWhiteSpace(txtAesKeyFileName.Text)
                                                ? "aeskey.enc"
                                                : txtAesKeyFileName.Text.Trim(),
                    FileExtensionsToDecrypt = new[] { ".ts", ".jpg", ".jpeg" },
                    Recursive = chkRecursive.Checked,
                    SkipExisting = chkSkipExisting.Checked,
                    PaddingMode = (RsaPaddingMode)cmbPadding.SelectedItem,
                    SaveDecryptedAesKeyBin = true,
                    DecryptedAesKeyFileName = "aeskey.bin"
                };

                // The inputs are echoed before the call, so the log shows them even when
                // DecryptTree throws.
                AppendLog("Starting...");
                AppendLog("Source      : " + options.SourceRoot);
                AppendLog("Destination : " + options.DestinationRoot);
                AppendLog("Private PEM : " + options.PrivateKeyPemPath);
                AppendLog("AES key file: " + options.EncryptedAesKeyFileName);
                AppendLog("Padding     : " + options.PaddingMode.ToString());
                AppendLog("Extensions  : " + string.Join(", ", options.FileExtensionsToDecrypt));
                AppendLog("Save AES key: " + options.SaveDecryptedAesKeyBin.ToString());
                AppendLog("AES key bin : " + options.DecryptedAesKeyFileName);
                AppendLog("");

                // Runs on the UI thread, so the form handles no input until the whole tree has
                // been processed.
                var result = VideoFolderDecryptor.DecryptTree(options);

                foreach (var m in result.Messages)
                    AppendLog(m);

                // Errors are listed after all messages, each preceded by a dashed separator line.
                if (result.Errors.Any())
                {
                    AppendLog("");
                    AppendLog("Errors:");
                    foreach (var err in result.Errors)
                    {
                        AppendLog("------------------------------------------------------------");
                        AppendLog(err);
                    }
                }

                AppendLog("");
                AppendLog("Done.");
                AppendLog("Files decrypted: " + result.FilesDecrypted);
                AppendLog("Files skipped  : " + result.FilesSkipped);
                AppendLog("Files failed   : " + result.FilesFailed);

                // The summary uses the Information icon even when the failed count is above zero;
                // failures show only in the counts.
                MessageBox.Show(this,
                    "Done.\r\n" +
                    "Files decrypted: " + result.FilesDecrypted + "\r\n" +
                    "Files skipped: " + result.FilesSkipped + "\r\n" +
                    "Files failed: " + result.FilesFailed,
                    "Video Folder Decryptor",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // The log receives the full exception text including the stack trace, while the
                // message box shows only ex.Message.
                AppendLog("Fatal error:");
                AppendLog(ex.ToString());

                MessageBox.Show(this,
                    ex.Message,
                    "Video Folder Decryptor",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                btnDecrypt.Enabled = true;
            }
        }

        /// <summary>
        /// Each call adds exactly one line. An empty string produces a blank separator line.
        /// </summary>
        private void AppendLog(string text)
        {
            txtLog.AppendText(text + Environment.NewLine);
        }

        /// <summary>
        /// Returns up to count bytes from the start of a file as space-separated hex pairs. The
        /// file is opened read-only with FileShare.Read, so other readers may keep it open.
        /// </summary>
        private static string ReadFileHeaderHex(string path, int count)
        {
            byte[] data = new byte[count];
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // A single Read may return fewer bytes than requested, for example at end of file.
                // Only the first read bytes are formatted, so a two-byte file yields two pairs
                // even when count is larger.
                int read = fs.Read(data, 0, data.Length);
                // BitConverter gives text like "01-02-0A", which the Replace turns into "01 02
                // 0A". When read is zero the result is an empty string.
                return BitConverter.ToString(data, 0, read).Replace("-", " ");
            }
        }
    }
}
