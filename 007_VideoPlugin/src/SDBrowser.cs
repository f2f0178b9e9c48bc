/*
 * Provides a dialog for browsing recording folders on a removable drive or over SFTP, copying
 * checked folders into a local destination, and deleting them from their source. Both trees load
 * lazily: each folder node starts with a placeholder child, and BeforeExpand replaces that
 * placeholder with real subfolders, which are classified by name into node kinds. Copy and delete
 * first gather the topmost checked folders as plain path records. They then pick a LocalFileSource
 * or an SftpFileSource through IFileSource and run FileCopyEngine or FileDeleteEngine on a worker
 * task. Worker callbacks marshal back to the UI thread to update the status label and the progress
 * bar, using counters the form resets before each run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GDVideoPlayerCommon;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace VideoPlugin {
    /// <summary>
    /// Settings from ConnectionSetting are copied into mutable fields. Before each remote connect,
    /// expand, copy or delete, the handlers overwrite host, user and password from the text boxes,
    /// so the values typed last are the ones used.
    /// </summary>
    public class SDBrowser : Form {
        // -------------------------------------------------
        // SETTINGS / CONSTANTS
        // -------------------------------------------------
        private string RecordingsFolderName = "recordings";
        /// <summary>
        /// Folder name joined under the selected drive root to find the local recordings tree. The
        /// remote side joins RecordingsFolderName under the SD root in the same way.
        /// </summary>
        private string LocalRecordingsFolderName = "";
        /// <summary>
        /// DetermineNodeType compares these channel names, and the snapshots name below,
        /// case-insensitively against folder names to assign ChannelFolder and SnapshotFolder
        /// nodes.
        /// </summary>
        private string Channel0Name = "channel_0";
        private string Channel1Name = "channel_1";
        private string SnapshotsFolderName = "snapshots";

        /// <summary>
        /// Fixed file names looked up directly inside the recordings folder. Copy sends the ones
        /// that exist to the destination root, and delete removes them after the checked folders.
        /// </summary>
        private readonly string[] _recordingsExtraFiles = new[] { "aeskey.enc", "public.pem" };
        /// <summary>
        /// Defaults that the constructor replaces from settings. The remote tab text boxes are
        /// filled from these values, and the handlers re-read them from the text boxes before each
        /// remote call.
        /// </summary>
        private string host = "192.168.0.203";
        private string user = "admin";
        private string password = "<password>";
        /// <summary>
        /// Starts as a leaf name appended to the default destination path. Once a copy starts it
        /// holds the full destination path trimmed from the text box, and the worker lambdas
        /// capture it.
        /// </summary>
        private string destinationRoot = "fromSD";
        /// <summary>
        /// Set while SetChildCheckedState changes child check marks, so the AfterCheck events
        /// raised by those changes return at once instead of recursing a second time.
        /// </summary>
        private bool _treeCheckBusy;
        /// <summary>
        /// Total set before a copy from the counting pass; it sizes the progress bar and appears in
        /// the status text as the denominator.
        /// </summary>
        private int _totalFilesToCopy;
        /// <summary>
        /// Incremented only on the UI thread by OnOneFileCopied, and zeroed by ResetCopyProgress
        /// before each copy and after each delete.
        /// </summary>
        private int _filesCopied;


        // -------------------------------------------------
        // MODELS
        // -------------------------------------------------
        private enum BrowserNodeType {
            /// <summary>
            /// Kinds assigned from folder names by DetermineNodeType, except RecordingsRoot, which
            /// only the tree roots receive. The kind decides the display name, whether a node can
            /// expand, and whether a checked node is taken for copy or delete.
            /// </summary>
            RecordingsRoot,       
            ChannelFolder,      
            VideoFolder,        
            SnapshotFolder,       
            OtherFolder
        }

        /// <summary>
        /// Stored in the Tag of every real tree node. Placeholder nodes carry a string tag instead,
        /// which is how IsDummyNode tells the two apart.
        /// </summary>
        private class TreeNodeInfo {
            public string FullPath { get; set; }
            public string RealName { get; set; }
            public string DisplayName { get; set; }
            /// <summary>
            /// Set only after children load without an exception, so a later expand does not list
            /// the folder again.
            /// </summary>
            public bool ChildrenLoaded { get; set; }
            /// <summary>
            /// Local nodes hold the folder creation time. Remote nodes hold the newest segment time
            /// for video folders, otherwise the last write time, and null for the remote root,
            /// which the status line shows as n/a.
            /// </summary>
            public DateTime? CreatedOrRelevantTime { get; set; }
            public BrowserNodeType NodeType { get; set; }
        }

        /// <summary>
        /// Taken from a checked node before the worker starts, so background code works only with
        /// strings. RealPath is the source path and DisplayName the sanitized name of the target
        /// folder.
        /// </summary>
        private class SelectedFolderItem {
            public string RealPath { get; set; }
            public string DisplayName { get; set; }
        }

        /// <summary>
        /// Listing entry returned by both IFileSource implementations. FullPath is a Windows path
        /// or an SFTP path depending on the source that produced it.
        /// </summary>
        private class FileEntry {
            public string Name { get; set; }
            public string FullPath { get; set; }
            public bool IsDirectory { get; set; }
            public DateTime? RelevantTime { get; set; }
        }

        // -------------------------------------------------
        // UI
        // -------------------------------------------------
        private TabControl tabMain;

        private TabPage tabLocal;
        private TabPage tabRemote;

        private ComboBox cmbLocalDrives;
        private Button btnRefreshLocal;
        private TreeView treeLocal;

        private TextBox txtHost;
        private TextBox txtPort;
        private TextBox txtUser;
        private TextBox txtPassword;
        private TextBox txtRemoteRoot;
        private Button btnConnectRemote;
        private TreeView treeRemote;

        /// <summary>
        /// Holds the copy destination. The copy handler reads it again on every click, so an edit
        /// typed here takes effect without pressing Browse.
        /// </summary>
        private TextBox txtDestination;
        private Button btnBrowseDestination;
        private Button btnCopySelected;
        private Button btnDeleteSelected;
        private Label lblStatus;
        /// <summary>
        /// Value counts copied files up to a Maximum equal to the precomputed total. Its Value
        /// never exceeds Maximum because OnOneFileCopied clamps it.
        /// </summary>
        private ProgressBar progressBarCopy;
        private FolderBrowserDialog folderBrowserDialog1;

        // -------------------------------------------------
        // CONTEXT
        // -------------------------------------------------
        private ConnectionSetting _currentSettings;

        /// <summary>
        /// The settings fields must be assigned before InitializeUi, because the remote text boxes
        /// and the destination path are built from them. InitializeUi must run before
        /// LoadLocalDrives, which fills the combo box and may load the local tree.
        /// </summary>
        public SDBrowser(ConnectionSetting currentsettings) {
            _currentSettings = currentsettings;
            RecordingsFolderName = currentsettings.RemoteSDRoot;
            LocalRecordingsFolderName = currentsettings.LocalSDRoot;
            Channel0Name = currentsettings.SD_channel0;
            Channel1Name = currentsettings.SD_channel1;
            SnapshotsFolderName = currentsettings.SDSnapshots;
            host = currentsettings.Trip5Host;
            user = currentsettings.SDUser;
            password = currentsettings.SDPassw;
            destinationRoot = currentsettings.SDCopyTo;
            // Selecting the first removable drive in LoadLocalDrives raises SelectedIndexChanged,
            // which loads that drive's tree as soon as the form is built.
            InitializeUi();
            LoadLocalDrives();
        }

        /// <summary>
        /// Builds the form in code. A four-row table holds the tab control, which fills the free
        /// height, above fixed rows for the destination bar, the status label and the progress bar.
        /// </summary>
        private void InitializeUi() {
            Text = "SD Browser";
            StartPosition = FormStartPosition.CenterParent;
            Width = 1280;
            Height = 760;
            MinimumSize = new Size(1280, 640);

            folderBrowserDialog1 = new FolderBrowserDialog();

            TableLayoutPanel root = new TableLayoutPanel();
            root.Dock = DockStyle.Fill;
            root.RowCount = 4;
            root.ColumnCount = 1;
            // The row order must match the indices BuildBottomPanel uses: row 1 destination bar,
            // row 2 status label, row 3 progress bar.
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 42f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 22f));
            Controls.Add(root);

            tabMain = new TabControl();
            tabMain.Dock = DockStyle.Fill;
            root.Controls.Add(tabMain, 0, 0);

            // The tab pages need tabMain to exist, and the bottom panel creates lblStatus, which
            // only handlers running after construction use.
            BuildLocalTab();
            BuildRemoteTab();

            // EKSPLICITNO kači bottom panel na root
            BuildBottomPanel(root);
        }

        /// <summary>
        /// Local tab: a fixed-height strip with the drive picker and Refresh above a check-box tree
        /// that fills the rest.
        /// </summary>
        private void BuildLocalTab() {
            tabLocal = new TabPage("Local SD");
            tabMain.TabPages.Add(tabLocal);

            TableLayoutPanel layout = new TableLayoutPanel();
            layout.Dock = DockStyle.Fill;
            layout.RowCount = 2;
            layout.ColumnCount = 1;
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42f));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tabLocal.Controls.Add(layout);

            FlowLayoutPanel top = new FlowLayoutPanel();
            top.Dock = DockStyle.Fill;
            top.FlowDirection = FlowDirection.LeftToRight;
            top.WrapContents = false;
            layout.Controls.Add(top, 0, 0);

            Label lbl = new Label();
            lbl.Text = "Removable drive:";
            lbl.AutoSize = true;
            lbl.Margin = new Padding(8, 12, 8, 8);
            top.Controls.Add(lbl);

            cmbLocalDrives = new ComboBox();
            cmbLocalDrives.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbLocalDrives.Width = 180;
            // Changing the selected drive rebuilds the whole local tree from that drive's
            // recordings folder.
            cmbLocalDrives.SelectedIndexChanged += cmbLocalDrives_SelectedIndexChanged;
            top.Controls.Add(cmbLocalDrives);

            btnRefreshLocal = new Button();
            btnRefreshLocal.Text = "Refresh";
            btnRefreshLocal.AutoSize = true;
            btnRefreshLocal.Click += btnRefreshLocal_Click;
            top.Controls.Add(btnRefreshLocal);

            treeLocal = new TreeView();
            treeLocal.Dock = DockStyle.Fill;
            // Check boxes feed GetCheckedFolderItems. BeforeExpand performs the lazy loading, and
            // AfterCheck and AfterSelect are shared with the remote tree.
            treeLocal.CheckBoxes = true;
            treeLocal.BeforeExpand += treeLocal_BeforeExpand;
            treeLocal.AfterCheck += tree_AfterCheck;
            treeLocal.AfterSelect += tree_AfterSelect;
            layout.Controls.Add(treeLocal, 0, 1);
        }

        /// <summary>
        /// Remote tab: a two-row grid with labels over the connection fields and the Connect
        /// button, above the remote check-box tree.
        /// </summary>
        private void BuildRemoteTab() {
            tabRemote = new TabPage("Remote SD (SFTP)");
            tabMain.TabPages.Add(tabRemote);

            TableLayoutPanel layout = new TableLayoutPanel();
            layout.Dock = DockStyle.Fill;
            layout.RowCount = 2;
            layout.ColumnCount = 1;
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 78f));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tabRemote.Controls.Add(layout);

            TableLayoutPanel top = new TableLayoutPanel();
            top.Dock = DockStyle.Fill;
            top.Padding = new Padding(8, 6, 8, 4);
            top.RowCount = 2;
            top.ColumnCount = 6;
            top.RowStyles.Add(new RowStyle(SizeType.Absolute, 22f));
            top.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            // Six fixed column widths, one each for host, port, user, password, SD root and the
            // Connect button.
            top.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 190f));
            top.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70f));
            top.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140f));
            top.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140f));
            top.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 230f));
            top.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100f));
            layout.Controls.Add(top, 0, 0);

            AddTopLabel(top, "Host", 0);
            AddTopLabel(top, "Port", 1);
            AddTopLabel(top, "User", 2);
            AddTopLabel(top, "Password", 3);
            AddTopLabel(top, "SD root", 4);

            txtHost = new TextBox() { Dock = DockStyle.Fill, Text = host };
            // Port defaults to 22 and the SD root to "/". Both are parsed or normalized again on
            // every use rather than when they are typed.
            txtPort = new TextBox() { Dock = DockStyle.Fill, Text = "22" };
            txtUser = new TextBox() { Dock = DockStyle.Fill, Text = user };
            txtPassword = new TextBox() { Dock = DockStyle.Fill, UseSystemPasswordChar = true, Text = password };
            txtRemoteRoot = new TextBox() { Dock = DockStyle.Fill, Text = "/" };
            btnConnectRemote = new Button() { Text = "Connect", Dock = DockStyle.Fill };
            btnConnectRemote.Click += btnConnectRemote_Click;

            top.Controls.Add(txtHost, 0, 1);
            top.Controls.Add(txtPort, 1, 1);
            top.Controls.Add(txtUser, 2, 1);
            top.Controls.Add(txtPassword, 3, 1);
            top.Controls.Add(txtRemoteRoot, 4, 1);
            top.Controls.Add(btnConnectRemote, 5, 1);

            treeRemote = new TreeView();
            treeRemote.Dock = DockStyle.Fill;
            treeRemote.CheckBoxes = true;
            treeRemote.BeforeExpand += treeRemote_BeforeExpand;
            treeRemote.AfterCheck += tree_AfterCheck;
            treeRemote.AfterSelect += tree_AfterSelect;
            layout.Controls.Add(treeRemote, 0, 1);
        }

        /// <summary>
        /// Places a caption in row 0 of the given column, aligned bottom-left so it sits right
        /// above its text box in row 1.
        /// </summary>
        private void AddTopLabel(TableLayoutPanel parent, string text, int column) {
            Label lbl = new Label();
            lbl.Text = text;
            lbl.AutoSize = true;
            lbl.Dock = DockStyle.Fill;
            lbl.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            lbl.Margin = new Padding(2, 0, 2, 2);
            parent.Controls.Add(lbl, column, 0);
        }

        /// <summary>
        /// Builds the destination row of five columns (caption, stretching path box, Browse, Copy,
        /// Delete), then the status label and progress bar in the next rows of the main table.
        /// </summary>
        private void BuildBottomPanel(TableLayoutPanel mainLayout) {
            TableLayoutPanel bottom = new TableLayoutPanel();
            bottom.Dock = DockStyle.Fill;
            bottom.RowCount = 1;
            bottom.ColumnCount = 5;
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90f));
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100f));
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120f));
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120f));
            mainLayout.Controls.Add(bottom, 0, 1);

            Label lblDest = new Label();
            lblDest.Text = "Destination:";
            lblDest.AutoSize = true;
            lblDest.Anchor = AnchorStyles.Left;
            lblDest.Margin = new Padding(8, 10, 4, 4);
            bottom.Controls.Add(lblDest, 0, 0);

            txtDestination = new TextBox();
            // Default destination is the user's Personal folder, then a fixed subfolder, then the
            // configured copy-to name from settings.
            txtDestination.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", destinationRoot);

            txtDestination.Dock = DockStyle.Fill;
            bottom.Controls.Add(txtDestination, 1, 0);

            btnBrowseDestination = new Button();
            btnBrowseDestination.Text = "Browse...";
            btnBrowseDestination.Dock = DockStyle.Fill;
            btnBrowseDestination.Click += btnBrowseDestination_Click;
            bottom.Controls.Add(btnBrowseDestination, 2, 0);

            btnCopySelected = new Button();
            btnCopySelected.Text = "Copy Selected";
            btnCopySelected.Dock = DockStyle.Fill;
            btnCopySelected.Click += btnCopySelected_Click;
            bottom.Controls.Add(btnCopySelected, 3, 0);

            btnDeleteSelected = new Button();
            btnDeleteSelected.Text = "Delete Selected";
            btnDeleteSelected.Dock = DockStyle.Fill;
            btnDeleteSelected.Click += btnDeleteSelected_Click;
            bottom.Controls.Add(btnDeleteSelected, 4, 0);

            lblStatus = new Label();
            lblStatus.Text = "Ready";
            lblStatus.Dock = DockStyle.Fill;
            lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            lblStatus.Padding = new Padding(8, 0, 0, 0);
            // Status label in row 2 of the main table. LogSafe, OnOneFileCopied and the handlers
            // all write it, so its text shifts between log lines and copy counts.
            mainLayout.Controls.Add(lblStatus, 0, 2);

            progressBarCopy = new ProgressBar();
            progressBarCopy.Dock = DockStyle.Fill;
            progressBarCopy.Minimum = 0;
            // Maximum 1 with Value 0 keeps the bar empty and in range before any count exists.
            progressBarCopy.Maximum = 1;
            progressBarCopy.Value = 0;
            mainLayout.Controls.Add(progressBarCopy, 0, 3); 
        }

        // =================================================
        // LOCAL
        // =================================================
        private void LoadLocalDrives() {
            // Lists only ready removable drives as root paths and selects the first one, which
            // starts loading its tree. Clearing the items first prevents duplicates on Refresh,
            // and an error from drive enumeration is reported instead of thrown.
            cmbLocalDrives.Items.Clear();
            try {
                var drives = DriveInfo.GetDrives()
                    .Where(d => d.IsReady && d.DriveType == DriveType.Removable)
                    .Select(d => d.RootDirectory.FullName)
                    .ToArray();

                cmbLocalDrives.Items.AddRange(drives);

                // With no removable drive ready, nothing is selected and the tree keeps whatever
                // it showed before.
                if (cmbLocalDrives.Items.Count > 0)
                    cmbLocalDrives.SelectedIndex = 0;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Drive detection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnRefreshLocal_Click(object sender, EventArgs e) {
            LoadLocalDrives();
        }

        private void cmbLocalDrives_SelectedIndexChanged(object sender, EventArgs e) {
            // SelectedItem is null when nothing is selected, for example while the list is being
            // refilled, and the guard skips loading in that case.
            string selectedRoot = cmbLocalDrives.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(selectedRoot))
                return;

            LoadLocalRecordingsRoot(selectedRoot);
        }

        /// <summary>
        /// Clears the tree, then adds one root node for the recordings folder. Its placeholder
        /// child makes it expandable, and Expand runs treeLocal_BeforeExpand at once to list the
        /// first level.
        /// </summary>
        private void LoadLocalRecordingsRoot(string driveRoot) {
            treeLocal.Nodes.Clear();
            string recordingsRoot = Path.Combine(driveRoot, LocalRecordingsFolderName);

            // A missing folder leaves the tree empty and only updates the status line.
            if (!Directory.Exists(recordingsRoot)) {
                lblStatus.Text = "No 'recordings' folder found on selected drive.";
                return;
            }

            TreeNode root = new TreeNode(LocalRecordingsFolderName);
            root.Tag = new TreeNodeInfo() {
                FullPath = recordingsRoot,
                RealName = LocalRecordingsFolderName,
                DisplayName = LocalRecordingsFolderName,
                ChildrenLoaded = false,
                CreatedOrRelevantTime = SafeGetDirectoryCreationTime(recordingsRoot),
                NodeType = BrowserNodeType.RecordingsRoot
            };
            // The placeholder gives the node an expand glyph before its real children are listed.
            root.Nodes.Add(CreateDummyNode());
            treeLocal.Nodes.Add(root);
            root.Expand();
        }

        /// <summary>
        /// Loads a node's children on its first expansion. Nodes without a TreeNodeInfo tag, or
        /// whose children are already loaded, are left alone.
        /// </summary>
        private void treeLocal_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
            TreeNodeInfo info = e.Node.Tag as TreeNodeInfo;
            if (info == null || info.ChildrenLoaded)
                return;

            // Removes the placeholder so it never appears next to the real children.
            e.Node.Nodes.Clear();

            try {
                PopulateLocalChildren(e.Node, info);
                // Left false when listing throws, so a later expansion tries again.
                info.ChildrenLoaded = true;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Local browse error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Lists subfolders sorted case-insensitively by name, classifies each by name, and adds a
        /// placeholder only where the folder has subfolders of its own, so empty leaves show no
        /// expand glyph.
        /// </summary>
        private void PopulateLocalChildren(TreeNode parentNode, TreeNodeInfo parentInfo) {
            var dirs = Directory.GetDirectories(parentInfo.FullPath)
                .Select(x => new DirectoryInfo(x))
                .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();

            foreach (var di in dirs) {
                BrowserNodeType childType = DetermineNodeType(di.Name, parentInfo.NodeType);
                TreeNode child = CreateLocalDirectoryNode(di, childType);

                // Each child's subfolders are probed once here, one level ahead of what is
                // displayed.
                if (ShouldAllowExpandLocal(di.FullName, childType))
                    child.Nodes.Add(CreateDummyNode());

                parentNode.Nodes.Add(child);
            }
        }

        /// <summary>
        /// Wraps one local folder in a tree node. Video folders get a timestamped display name, and
        /// every other kind keeps its real name.
        /// </summary>
        private TreeNode CreateLocalDirectoryNode(DirectoryInfo di, BrowserNodeType type) {
            DateTime? dt = SafeGetDirectoryCreationTime(di.FullName);
            string displayName = BuildLocalDisplayName(di.Name, dt, type);

            TreeNode node = new TreeNode(displayName);
            node.Tag = new TreeNodeInfo() {
                FullPath = di.FullName,
                RealName = di.Name,
                DisplayName = displayName,
                ChildrenLoaded = false,
                CreatedOrRelevantTime = dt,
                NodeType = type
            };
            return node;
        }

        /// <summary>
        /// All five node kinds end in the same subdirectory check, so expandability depends only on
        /// whether the folder contains subfolders.
        /// </summary>
        private bool ShouldAllowExpandLocal(string fullPath, BrowserNodeType type) {
            if (type == BrowserNodeType.SnapshotFolder)
                return HasAnySubDirectoriesSafe(fullPath);

            if (type == BrowserNodeType.VideoFolder ||
                type == BrowserNodeType.ChannelFolder ||
                type == BrowserNodeType.RecordingsRoot ||
                type == BrowserNodeType.OtherFolder) {
                return HasAnySubDirectoriesSafe(fullPath);
            }

            return false;
        }

        /// <summary>
        /// Any exception while listing, such as denied access, counts as having no subfolders, so
        /// the node just shows no expand glyph.
        /// </summary>
        private static bool HasAnySubDirectoriesSafe(string path) {
            try {
                return Directory.GetDirectories(path).Length > 0;
            } catch {
                return false;
            }
        }

        // =================================================
        // REMOTE
        // =================================================
        private async void btnConnectRemote_Click(object sender, EventArgs e) {
            // Validates the fields, then on a worker task opens a throwaway SFTP connection to
            // check that both the SD root and its recordings folder exist. Only after that check
            // does it build the remote tree on the UI thread. The button is disabled for the
            // duration and re-enabled in finally, including on early returns.
            btnConnectRemote.Enabled = false;

            try {
                host = txtHost.Text.Trim();
                user = txtUser.Text.Trim();
                password = txtPassword.Text;
                // A blank root normalizes to "/", and backslashes or repeated slashes are folded
                // into single forward slashes.
                string sdRoot = NormalizeRemotePath(txtRemoteRoot.Text.Trim());

                int port;
                if (!int.TryParse(txtPort.Text.Trim(), out port)) {
                    MessageBox.Show("Invalid port.", "Input error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(sdRoot)) {
                    MessageBox.Show("Fill Host, User and SD root.", "Input error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                lblStatus.Text = "Connecting to remote SFTP...";

                // The checks run off the UI thread. Any thrown message, including a missing
                // folder, reaches the catch below and is shown with its full exception text.
                await System.Threading.Tasks.Task.Run(() => {
                    using (SftpClient client = new SftpClient(host, port, user, password)) {
                        client.Connect();
                        if (!client.IsConnected)
                            throw new Exception("SFTP connection failed.");

                        if (!client.Exists(sdRoot))
                            throw new Exception("Remote SD root does not exist: " + sdRoot);

                        // Example: SD root "/mnt/sd" with folder name "recordings" gives
                        // "/mnt/sd/recordings".
                        string recordingsRoot = CombineRemotePath(sdRoot, RecordingsFolderName);
                        if (!client.Exists(recordingsRoot))
                            throw new Exception("Remote folder not found: " + recordingsRoot);
                    }
                });

                // Runs back on the UI thread after the await. Expanding the new root opens a
                // second, separate connection in treeRemote_BeforeExpand to list the first level.
                LoadRemoteRecordingsRoot(sdRoot);
                lblStatus.Text = "Connected.";
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), "SFTP connect error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblStatus.Text = "Connection failed.";
            } finally {
                btnConnectRemote.Enabled = true;
            }
        }

        /// <summary>
        /// Builds the remote root node with a null time and a placeholder child, then expands it,
        /// which lists its children over SFTP right away.
        /// </summary>
        private void LoadRemoteRecordingsRoot(string sdRoot) {
            treeRemote.Nodes.Clear();
            string recordingsRoot = CombineRemotePath(sdRoot, RecordingsFolderName);

            TreeNode root = new TreeNode(RecordingsFolderName);
            root.Tag = new TreeNodeInfo() {
                FullPath = recordingsRoot,
                RealName = RecordingsFolderName,
                DisplayName = RecordingsFolderName,
                ChildrenLoaded = false,
                CreatedOrRelevantTime = null,
                NodeType = BrowserNodeType.RecordingsRoot
            };
            root.Nodes.Add(CreateDummyNode());
            treeRemote.Nodes.Add(root);
            root.Expand();
        }

        /// <summary>
        /// Lazily lists remote children. Every first expansion opens its own SFTP connection, using
        /// the credentials currently in the text boxes, and closes it when the listing ends.
        /// </summary>
        private void treeRemote_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
            TreeNodeInfo info = e.Node.Tag as TreeNodeInfo;
            if (info == null || info.ChildrenLoaded)
                return;

            e.Node.Nodes.Clear();

            try {
                // Re-reading the boxes here means edits made after Connect apply to later
                // expansions.
                host = txtHost.Text.Trim();
                user = txtUser.Text.Trim();
                password = txtPassword.Text;

                int port;
                if (!int.TryParse(txtPort.Text.Trim(), out port)) {
                    throw new Exception("Invalid port.");
                }

                // The listing runs on the UI thread, so the tree stays unresponsive until the
                // connection, the listing and the per-child probes finish.
                using (SftpFileSource source = new SftpFileSource(host, port, user, password)) {
                    PopulateRemoteChildren(source, e.Node, info);
                }

                info.ChildrenLoaded = true;
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), "Remote browse error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Mirrors PopulateLocalChildren over one open connection. For each subfolder it also lists
        /// the folder's own contents to decide expandability and, for video folders, to find
        /// segment times.
        /// </summary>
        private void PopulateRemoteChildren(SftpFileSource source, TreeNode parentNode, TreeNodeInfo parentInfo) {
            List<ISftpFile> dirs = source.ListDirectories(parentInfo.FullPath)
                .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();

            foreach (var dir in dirs) {
                BrowserNodeType childType = DetermineNodeType(dir.Name, parentInfo.NodeType);
                TreeNode child = CreateRemoteDirectoryNode(source, dir, childType);

                if (ShouldAllowExpandRemote(source, dir.FullName, childType))
                    child.Nodes.Add(CreateDummyNode());

                parentNode.Nodes.Add(child);
            }
        }

        /// <summary>
        /// Video folders show the newest segment write time. When there are no segments, or the
        /// lookup fails, they fall back to the folder's own last write time. Other kinds use the
        /// last write time directly.
        /// </summary>
        private TreeNode CreateRemoteDirectoryNode(SftpFileSource source, ISftpFile dir, BrowserNodeType type) {
            DateTime? dt = null;

            string displayName;

            if (type == BrowserNodeType.VideoFolder) {
                // Null when the folder is missing or has no segment_*.ts files, and also when
                // listing throws.
                dt = source.GetRemoteVideoEndedTime(dir.FullName);
                // fallback ako nema nijednog segmenta
                if (!dt.HasValue)
                    dt = dir.LastWriteTime;
                displayName = BuildRemoteDisplayName(dir.Name, dt, type);
            } else {
                dt = dir.LastWriteTime;
                displayName = BuildRemoteDisplayName(dir.Name, dt, type);
            }
            TreeNode node = new TreeNode(displayName);
            node.Tag = new TreeNodeInfo() {
                FullPath = dir.FullName,
                RealName = dir.Name,
                DisplayName = displayName,
                ChildrenLoaded = false,
                CreatedOrRelevantTime = dt,
                NodeType = type
            };
            return node;
        }

        /// <summary>
        /// Every node kind ends in the same remote check, which returns false on any error, so an
        /// unreadable folder just shows no expand glyph.
        /// </summary>
        private bool ShouldAllowExpandRemote(SftpFileSource source, string fullPath, BrowserNodeType type) {
            if (type == BrowserNodeType.VideoFolder ||
                type == BrowserNodeType.ChannelFolder ||
                type == BrowserNodeType.RecordingsRoot ||
                type == BrowserNodeType.SnapshotFolder ||
                type == BrowserNodeType.OtherFolder) {
                return source.HasDirectories(fullPath);
            }

            return false;
        }

        // =================================================
        // TREE CHECK / SELECT
        // =================================================
        private void tree_AfterCheck(object sender, TreeViewEventArgs e) {
            // Cascades a check or uncheck to every loaded descendant. Placeholder children are
            // skipped, so folders never expanded get no check marks of their own. The copy and
            // delete collectors still take the whole checked folder.
            if (_treeCheckBusy)
                return;

            if (IsDummyNode(e.Node))
                return;

            try {
                // The flag must be raised before setting children, because each child.Checked
                // assignment raises AfterCheck again. Resetting it in finally keeps later clicks
                // working even if a handler throws.
                _treeCheckBusy = true;
                SetChildCheckedState(e.Node, e.Node.Checked);
            } finally {
                _treeCheckBusy = false;
            }
        }

        /// <summary>
        /// Depth-first walk that sets each real child to the parent's state and then recurses into
        /// that child's children.
        /// </summary>
        private void SetChildCheckedState(TreeNode parent, bool isChecked) {
            foreach (TreeNode child in parent.Nodes) {
                if (IsDummyNode(child))
                    continue;

                child.Checked = isChecked;
                SetChildCheckedState(child, isChecked);
            }
        }

        /// <summary>
        /// Shows the selected node's full path and its time formatted as yyyy-MM-dd HH:mm:ss, or
        /// n/a when the node has no time.
        /// </summary>
        private void tree_AfterSelect(object sender, TreeViewEventArgs e) {
            TreeNodeInfo info = e.Node != null ? e.Node.Tag as TreeNodeInfo : null;
            if (info == null)
                return;

            string stamp = info.CreatedOrRelevantTime.HasValue
                ? info.CreatedOrRelevantTime.Value.ToString("yyyy-MM-dd HH:mm:ss")
                : "n/a";

            lblStatus.Text = "Selected: " + info.FullPath + " | Time: " + stamp;
        }

        /// <summary>
        /// Placeholder child that makes a collapsed folder show an expand glyph. Its string tag
        /// marks it for IsDummyNode.
        /// </summary>
        private TreeNode CreateDummyNode() {
            TreeNode n = new TreeNode("<dummy>");
            n.Tag = "__DUMMY__";
            return n;
        }

        /// <summary>
        /// Real nodes carry TreeNodeInfo tags, so only a string tag with this exact ordinal value
        /// counts as a placeholder.
        /// </summary>
        private bool IsDummyNode(TreeNode node) {
            return node != null && node.Tag is string && string.Equals((string)node.Tag, "__DUMMY__", StringComparison.Ordinal);
        }

        // =================================================
        // COPY / DELETE
        // =================================================
        private void btnBrowseDestination_Click(object sender, EventArgs e) {

            // Only an OK result changes the destination, so cancelling keeps the typed path.
            if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK) {
                txtDestination.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        /// <summary>
        /// Copies the checked folders of the active tab into the destination. It first counts the
        /// files that will be copied so the progress bar has a real maximum, then copies on a
        /// worker task with callbacks that log and advance progress. Both action buttons stay
        /// disabled until finally runs, which also happens on every early return.
        /// </summary>
        private async void btnCopySelected_Click(object sender, EventArgs e) {
            btnCopySelected.Enabled = false;
            btnDeleteSelected.Enabled = false;

            try {
                destinationRoot = txtDestination.Text.Trim();
                if (string.IsNullOrWhiteSpace(destinationRoot)) {
                    MessageBox.Show("Choose destination folder.", "Input error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // CreateDirectory also builds any missing parent folders of the typed path.
                if (!Directory.Exists(destinationRoot))
                    Directory.CreateDirectory(destinationRoot);

                // reset i broja kopiranih fajlova
                ResetCopyProgress();

                // The visible tab decides the source, so checks in the hidden tree have no effect
                // on this run.
                if (tabMain.SelectedTab == tabLocal) {
                    var selectedItems = GetCheckedFolderItems(treeLocal);
                    if (selectedItems.Count == 0) {
                        MessageBox.Show("No folders selected.", "Nothing to copy", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    string driveRoot = cmbLocalDrives.SelectedItem as string;
                    if (string.IsNullOrWhiteSpace(driveRoot)) {
                        MessageBox.Show("No local drive selected.", "Input error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    string recordingsRoot = Path.Combine(driveRoot, LocalRecordingsFolderName);
                    // The extra files are resolved under the currently selected drive, even when
                    // the checked folders were loaded before a drive change.
                    string[] extraFiles = GetLocalRecordingsExtraFiles(recordingsRoot);

                    // The count walks the same files in the same order that CopyDirectoryRecursive
                    // visits, plus the extra files that exist. The total therefore matches the
                    // number of OnOneFileCopied calls when nothing changes on disk in between.
                    using (LocalFileSource source = new LocalFileSource()) {
                        _totalFilesToCopy = CountFilesToCopy(source, selectedItems)
                                            + CountExistingExtraFiles(source, extraFiles);
                    }

                    InitCopyProgressUi();

                    lblStatus.Text = "Copying local data...";

                    // A folder copy that throws stops the remaining folders, and the catch below
                    // reports the failure. Only extra-file errors are logged and skipped inside
                    // the engine.
                    await System.Threading.Tasks.Task.Run(() => {
                        using (LocalFileSource source = new LocalFileSource()) {
                            FileCopyEngine.CopySelectedDirectories(
                                source,
                                selectedItems,
                                 destinationRoot,
                                 extraFiles,
                                LogSafe,
                               OnOneFileCopied
                            );
                        }
                    });
                    // Reports the final counts after the worker has finished.
                    lblStatus.Text = "Copied " + _filesCopied.ToString() + " files of " + _totalFilesToCopy.ToString();
                    MessageBox.Show("Copy completed.", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                } else {

                    // Remote copy uses the connection fields as they are now, not the ones used
                    // when the tree was loaded.
                    var selectedItems = GetCheckedFolderItems(treeRemote);
                    if (selectedItems.Count == 0) {
                        MessageBox.Show("No folders selected.", "Nothing to copy", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    host = txtHost.Text.Trim();
                    user = txtUser.Text.Trim();
                    password = txtPassword.Text;
                    // The extra-file paths come from the current SD root text, while the folder
                    // paths come from the loaded tree nodes.
                    string remoteSdRoot = NormalizeRemotePath(txtRemoteRoot.Text.Trim());

                    int port;
                    if (!int.TryParse(txtPort.Text.Trim(), out port)) {
                        MessageBox.Show("Invalid port.", "Input error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    string remoteRecordingsRoot = CombineRemotePath(remoteSdRoot, RecordingsFolderName);
                    // Example: root "/" gives "/recordings/aeskey.enc" and
                    // "/recordings/public.pem" when the recordings folder name is "recordings".
                    string[] extraFiles = GetRemoteRecordingsExtraFiles(remoteRecordingsRoot);

                    // Counting uses its own short connection on the UI thread, and the worker then
                    // opens another one for the copy itself.
                    using (SftpFileSource source = new SftpFileSource(host, port, user, password)) {
                        _totalFilesToCopy = CountFilesToCopy(source, selectedItems)
                                            + CountExistingExtraFiles(source, extraFiles);
                    }

                    InitCopyProgressUi();

                    lblStatus.Text = "Copying remote data...";

                    await System.Threading.Tasks.Task.Run(() => {
                        using (SftpFileSource source = new SftpFileSource(host, port, user, password)) {
                            FileCopyEngine.CopySelectedDirectories(
                                source,
                                selectedItems,
                                destinationRoot,
                                extraFiles,
                                LogSafe,
                                OnOneFileCopied
                            );
                        }
                    });
                    lblStatus.Text = "Copied " + _filesCopied.ToString() + " files of " + _totalFilesToCopy.ToString();
                    MessageBox.Show("Copy completed.", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), "Copy failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblStatus.Text = "Copy failed.";
            } finally {
                btnCopySelected.Enabled = true;
                btnDeleteSelected.Enabled = true;
            }
        }

        /// <summary>
        /// Deletes the checked folders of the active tab, together with any extra files in its
        /// recordings folder, after a Yes/No confirmation. It then rebuilds that tree from its root
        /// so deleted nodes disappear and the check marks clear.
        /// </summary>
        private async void btnDeleteSelected_Click(object sender, EventArgs e) {
            btnDeleteSelected.Enabled = false;
            btnCopySelected.Enabled = false;

            try {
                string driveRoot;
                if (tabMain.SelectedTab == tabLocal) {
                    var selectedItems = GetCheckedFolderItems(treeLocal);
                    if (selectedItems.Count == 0) {
                        MessageBox.Show("No folders selected.", "Nothing to delete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    // Held outside both branches because the remote branch stores its normalized
                    // SD root here for the tree rebuild after the if.
                    driveRoot = cmbLocalDrives.SelectedItem as string;

                    if (string.IsNullOrWhiteSpace(driveRoot)) {
                        MessageBox.Show("No local drive selected.", "Input error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    string recordingsRoot = Path.Combine(driveRoot, LocalRecordingsFolderName);
                    string[] extraFiles = GetLocalRecordingsExtraFiles(recordingsRoot);

                    // Any answer other than Yes returns before anything is deleted. The finally
                    // block still re-enables both buttons.
                    if (MessageBox.Show("Delete selected local folders and extra files from 'recordings' if they exist?", "Confirm delete", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                        return;

                    lblStatus.Text = "Deleting local data...";

                    await System.Threading.Tasks.Task.Run(() => {
                        using (LocalFileSource source = new LocalFileSource()) {
                            FileDeleteEngine.DeleteSelectedDirectories(source, selectedItems, extraFiles, LogSafe);
                        }
                    });

                    // Rebuilding rather than removing individual nodes also refreshes every
                    // sibling that survived.
                    LoadLocalRecordingsRoot(driveRoot);
                    
                    ResetCopyProgress();

                    lblStatus.Text = "Local delete completed.";
                    MessageBox.Show("Delete completed.", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                } else {
                    
                    var selectedItems = GetCheckedFolderItems(treeRemote);
                    if (selectedItems.Count == 0) {
                        MessageBox.Show("No folders selected.", "Nothing to delete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    host = txtHost.Text.Trim();
                    user = txtUser.Text.Trim();
                    password = txtPassword.Text;
                    // Normalized remote SD root. It rebuilds the remote tree after the worker
                    // finishes.
                    driveRoot = (NormalizeRemotePath(txtRemoteRoot.Text.Trim()));

                    int port;
                    if (!int.TryParse(txtPort.Text.Trim(), out port)) {
                        MessageBox.Show("Invalid port.", "Input error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }


                    // Extra files are taken from the recordings folder under the typed SD root.
                    string remoteRecordingsRoot = CombineRemotePath(driveRoot, RecordingsFolderName);
                    string[] extraFiles = GetRemoteRecordingsExtraFiles(remoteRecordingsRoot);

                    if (MessageBox.Show("Delete selected remote folders and extra files from 'recordings' if they exist?", "Confirm delete", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                        return;

                    lblStatus.Text = "Deleting remote data...";

                    await System.Threading.Tasks.Task.Run(() => {
                        using (SftpFileSource source = new SftpFileSource(host, port, user, password)) {
                            FileDeleteEngine.DeleteSelectedDirectories(source, selectedItems, extraFiles, LogSafe);
                        }

                    });
                }

                // Reached only by the remote branch, because the local branch returns after its
                // own refresh.
                LoadRemoteRecordingsRoot(driveRoot);  
                
                ResetCopyProgress();

                lblStatus.Text = "Remote delete completed.";
                MessageBox.Show("Delete completed.", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), "Delete failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblStatus.Text = "Delete failed.";
            } finally {
                btnDeleteSelected.Enabled = true;
                btnCopySelected.Enabled = true;
            }

        }
        /// <summary>
        /// Zeroes both counters on the calling thread, then resets the bar on the UI thread. When
        /// called from a worker it re-posts itself through BeginInvoke, which zeroes the counters a
        /// second time there.
        /// </summary>
        private void ResetCopyProgress() 
        {
            _filesCopied = 0;
            _totalFilesToCopy = 0;
            // A closed form has disposed controls, so the call stops before touching them.
            if (IsDisposed)
                return;
            // Control members may only be used on the thread that created them, and this check
            // sends other threads through the message loop.
            if( InvokeRequired) {
                BeginInvoke(new Action(ResetCopyProgress));
                return;
            }
            progressBarCopy.Minimum = 0;
            progressBarCopy.Maximum = 1;
            progressBarCopy.Value = 0;
        }
        /// <summary>
        /// Sizes the bar from the precomputed total and shows "Copied 0 files of N". A total of 0
        /// still gets a Maximum of 1, so the bar has a valid range.
        /// </summary>
        private void InitCopyProgressUi() {
            if (IsDisposed)
                return;

            if (InvokeRequired) {
                BeginInvoke(new Action(InitCopyProgressUi));
                return;
            }

            progressBarCopy.Minimum = 0;
            // Example: 0 files found gives Maximum 1, and 37 files gives Maximum 37.
            progressBarCopy.Maximum = _totalFilesToCopy > 0 ? _totalFilesToCopy : 1;
            progressBarCopy.Value = 0;
            lblStatus.Text = "Copied " + _filesCopied.ToString() + " files of " + _totalFilesToCopy.ToString();

        }

        /// <summary>
        /// Called by the engines once per copied file, often from the worker. Each call is posted
        /// to the UI thread, so the increment and the bar update never run at the same time as each
        /// other.
        /// </summary>
        private void OnOneFileCopied() {
            if (IsDisposed)
                return;

            if (InvokeRequired) {
                BeginInvoke(new Action(OnOneFileCopied));
                return;
            }

            // The counter reaches the total only after every posted call has run.
            _filesCopied++;
            // Keeps the count from going below zero if the increment wraps past int.MaxValue.
            if( _filesCopied< 0)
                _filesCopied = 0;
            int max = progressBarCopy.Maximum > 0 ? progressBarCopy.Maximum : 1;
            int val = _filesCopied;
            // ProgressBar throws when Value exceeds Maximum. Capping matters when more files are
            // copied than were counted, for example when a file appears between counting and
            // copying.
            if (val > max)
                val = max;
            progressBarCopy.Value = val;
            lblStatus.Text = "Copied " + _filesCopied.ToString() + " files of " + _totalFilesToCopy.ToString();
        }



        /// <summary>
        /// Sums the recursive file counts of all selected folders, skipping null items and items
        /// with a blank path.
        /// </summary>
        private int CountFilesToCopy(IFileSource source, IEnumerable<SelectedFolderItem> folders) {
            int count = 0;
            foreach (var folder in folders) {
                if (folder == null || string.IsNullOrWhiteSpace(folder.RealPath))
                    continue;

                count += CountFilesRecursive(source, folder.RealPath);
            }
            return count;
        }

        /// <summary>
        /// Counts the files in this folder plus those in every subfolder, depth first. A missing
        /// path yields zero because both sources return empty listings for it.
        /// </summary>
        private int CountFilesRecursive(IFileSource source, string path) {
            int count = source.GetFiles(path).Count();

            foreach (var d in source.GetDirectories(path))
                count += CountFilesRecursive(source, d.FullPath);

            return count;
        }
        /// <summary>
        /// Counts only the extra files that exist, matching the engine, which skips missing ones
        /// without calling the progress callback.
        /// </summary>
        private int CountExistingExtraFiles(IFileSource source, IEnumerable<string> extraFiles) {
            int count = 0;
            foreach (string filePath in extraFiles) {
                if (source.FileExists(filePath))
                    count++;
            }
            return count;
        }



        /// <summary>
        /// Starts from every top-level node with no checked ancestor and returns the highest
        /// checked folders that can be copied or deleted, in tree order.
        /// </summary>
        private List<SelectedFolderItem> GetCheckedFolderItems(TreeView tree) {
            List<SelectedFolderItem> result = new List<SelectedFolderItem>();

            foreach (TreeNode node in tree.Nodes) {
                CollectTopCheckedFolders(node, false, result);
            }

            return result;
        }

        /// <summary>
        /// Once a checked candidate is added, its descendants are visited with parentChecked set,
        /// so checked subfolders are never added a second time inside a folder already taken.
        /// </summary>
        private void CollectTopCheckedFolders(TreeNode node, bool parentChecked, List<SelectedFolderItem> result) {
            if (node == null || IsDummyNode(node))
                return;

            TreeNodeInfo info = node.Tag as TreeNodeInfo;
            bool isChecked = node.Checked;

            // Example: with channel_0 and its NvRec_ child both checked, only channel_0 is added.
            // With the root checked, the root itself is skipped as a non-candidate, and each
            // checked child is added.
            if (info != null && isChecked && !parentChecked && IsOperationCandidate(info.NodeType)) {
                result.Add(new SelectedFolderItem() {
                    RealPath = info.FullPath,
                    DisplayName = MakeSafeFolderName(info.DisplayName, info.RealName)
                });
                // Only an added node passes true downward. A checked root therefore does not stop
                // its children from being collected.
                parentChecked = true;
            }

            foreach (TreeNode child in node.Nodes) {
                CollectTopCheckedFolders(child, parentChecked, result);
            }
        }

        /// <summary>
        /// RecordingsRoot is excluded, so the whole recordings folder is never copied or deleted as
        /// a single item.
        /// </summary>
        private static bool IsOperationCandidate(BrowserNodeType type) {
            return type == BrowserNodeType.VideoFolder ||
                   type == BrowserNodeType.SnapshotFolder ||
                   type == BrowserNodeType.OtherFolder ||
                   type == BrowserNodeType.ChannelFolder;
        }

        /// <summary>
        /// Local video folders are named "Video_" plus the creation time in yyyy-MM-dd_HH-mm-ss
        /// form, or plus the real name when no time is known. This name later becomes the copy's
        /// target folder name.
        /// </summary>
        private string BuildLocalDisplayName(string realName, DateTime? dt, BrowserNodeType type) {
            if (type == BrowserNodeType.VideoFolder) {
                if (dt.HasValue)
                    return "Video_" + dt.Value.ToString("yyyy-MM-dd_HH-mm-ss");

                return "Video_" + realName;
            }

            return realName;
        }
       
        /// <summary>
        /// Remote video folders use the "Video_ended_" prefix, because their time comes from the
        /// newest segment rather than the folder creation.
        /// </summary>
        private string BuildRemoteDisplayName(string realName, DateTime? dt, BrowserNodeType type) {
            if (type == BrowserNodeType.VideoFolder) {
                if (dt.HasValue)
                    return "Video_ended_" + dt.Value.ToString("yyyy-MM-dd_HH-mm-ss");

                return "Video_ended_" + realName;
            }

            return realName;
        }

        /// <summary>
        /// Turns a display name into a file-system-safe folder name. It replaces invalid characters
        /// with underscores, collapses runs of underscores, and trims spaces and dots. If nothing
        /// usable remains it falls back to the real name, then to "Folder".
        /// </summary>
        private static string MakeSafeFolderName(string displayName, string fallbackName) {
            string name = string.IsNullOrWhiteSpace(displayName) ? fallbackName : displayName;

            if (string.IsNullOrWhiteSpace(name))
                name = "Folder";

            // Example: "a:b//c" becomes "a_b__c" here, and the loop below makes it "a_b_c".
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');

            // Existing runs of underscores in the name are collapsed too, so "NvRec__1" becomes
            // "NvRec_1".
            while (name.Contains("__"))
                name = name.Replace("__", "_");

            // Leading and trailing dots are trimmed because Windows does not keep a trailing dot
            // in a folder name.
            name = name.Trim().Trim('.');

            if (string.IsNullOrWhiteSpace(name))
                name = fallbackName;

            if (string.IsNullOrWhiteSpace(name))
                name = "Folder";

            return name;
        }
        /// <summary>
        /// Only the folder name decides the kind, checked in order: channel names, then the
        /// snapshots name, then the NvRec_ prefix for video folders. Everything else is
        /// OtherFolder, and the parent kind does not change the result.
        /// </summary>
        private BrowserNodeType DetermineNodeType(string realName, BrowserNodeType parentType) {
            if (string.Equals(realName, Channel0Name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(realName, Channel1Name, StringComparison.OrdinalIgnoreCase))
                return BrowserNodeType.ChannelFolder;

            if (string.Equals(realName, SnapshotsFolderName, StringComparison.OrdinalIgnoreCase))
                return BrowserNodeType.SnapshotFolder;

            // The prefix test ignores case, so "nvrec_..." also counts as a video folder.
            if (realName.StartsWith("NvRec_", StringComparison.OrdinalIgnoreCase))
                return BrowserNodeType.VideoFolder;

            return BrowserNodeType.OtherFolder;
        }

        /// <summary>
        /// Joins each extra file name under the local recordings folder with Path.Combine.
        /// </summary>
        private string[] GetLocalRecordingsExtraFiles(string recordingsRoot) {
            return _recordingsExtraFiles
                .Select(x => Path.Combine(recordingsRoot, x))
                .ToArray();
        }

        /// <summary>
        /// Joins each extra file name under the remote recordings folder with forward slashes,
        /// since SFTP paths use them.
        /// </summary>
        private string[] GetRemoteRecordingsExtraFiles(string recordingsRoot) {
            return _recordingsExtraFiles
                .Select(x => CombineRemotePath(recordingsRoot, x))
                .ToArray();
        }


        /// <summary>
        /// Log callback for the engines. It shows each message in the status label by posting the
        /// update to the UI thread when called from a worker, and ignores messages once the form is
        /// disposed.
        /// </summary>
        private void LogSafe(string text) {
            if (IsDisposed)
                return;

            if (InvokeRequired) {
                BeginInvoke(new Action<string>(LogSafe), text);
                return;
            }

            lblStatus.Text = text;
        }

        /// <summary>
        /// Any exception reading the folder's creation time becomes null, which the display name
        /// and the status line handle.
        /// </summary>
        private static DateTime? SafeGetDirectoryCreationTime(string path) {
            try {
                return new DirectoryInfo(path).CreationTime;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Produces an absolute SFTP path with single forward slashes and no trailing slash except
        /// for "/" itself. Example: "sd\data\" becomes "sd/data/", then "/sd/data/", then
        /// "/sd/data". A blank value becomes "/".
        /// </summary>
        private static string NormalizeRemotePath(string path) {
            if (string.IsNullOrWhiteSpace(path))
                return "/";

            // The loop repeats because a single Replace pass leaves "//" behind for a run of three
            // or more slashes.
            path = path.Replace('\\', '/');
            while (path.Contains("//"))
                path = path.Replace("//", "/");

            if (!path.StartsWith("/"))
                path = "/" + path;

            // The length check keeps the root "/" from being trimmed to an empty string.
            if (path.Length > 1)
                path = path.TrimEnd('/');

            return path;
        }

        /// <summary>
        /// Joins two remote path parts with exactly one slash between them. Example: "/mnt/sd/" and
        /// "\recordings" give "/mnt/sd/recordings".
        /// </summary>
        private static string CombineRemotePath(string a, string b) {
            a = NormalizeRemotePath(a);
            // Leading slashes are removed from the second part so it is always appended, never
            // treated as a new absolute path.
            b = (b ?? string.Empty).Replace('\\', '/').TrimStart('/');

            if (string.IsNullOrWhiteSpace(b))
                return a;

            // The special case avoids a double slash when the base is the root.
            if (a == "/")
                return "/" + b;

            return a + "/" + b;
        }

        // =================================================
        // FILE HELPERS
        // =================================================
        private interface IFileSource : IDisposable {
            /// <summary>
            /// Common operations both engines need, so copy and delete run the same way over local
            /// disks and SFTP. Copying always writes to the local file system.
            /// </summary>
            IEnumerable<FileEntry> GetDirectories(string path);
            IEnumerable<FileEntry> GetFiles(string path);
            bool FileExists(string path);
            bool DirectoryExists(string path);
            void CopyFileToLocal(string sourceFilePath, string localFilePath);
            void DeleteFile(string path);
            void DeleteDirectoryRecursive(string path);
        }

        /// <summary>
        /// Thin wrapper over System.IO. Listings return empty for a missing folder and are
        /// materialized into lists before returning.
        /// </summary>
        private class LocalFileSource : IFileSource {
            public IEnumerable<FileEntry> GetDirectories(string path) {
                // A missing path returns an empty listing rather than throwing, which
                // CountFilesRecursive and CopyDirectoryRecursive rely on.
                if (!Directory.Exists(path))
                    return Enumerable.Empty<FileEntry>();

                return Directory.GetDirectories(path)
                    .Select(d => new DirectoryInfo(d))
                    .Select(di => new FileEntry() {
                        Name = di.Name,
                        FullPath = di.FullName,
                        IsDirectory = true,
                        RelevantTime = di.CreationTime
                    })
                    .ToList();
            }

            public IEnumerable<FileEntry> GetFiles(string path) {
                if (!Directory.Exists(path))
                    return Enumerable.Empty<FileEntry>();

                return Directory.GetFiles(path)
                    .Select(f => new FileInfo(f))
                    .Select(fi => new FileEntry() {
                        Name = fi.Name,
                        FullPath = fi.FullName,
                        IsDirectory = false,
                        RelevantTime = fi.CreationTime
                    })
                    .ToList();
            }

            public bool FileExists(string path) {
                return File.Exists(path);
            }

            public bool DirectoryExists(string path) {
                return Directory.Exists(path);
            }

            /// <summary>
            /// Creates the target folder chain if needed, then copies the file and overwrites any
            /// file already at the target.
            /// </summary>
            public void CopyFileToLocal(string sourceFilePath, string localFilePath) {
                string dir = Path.GetDirectoryName(localFilePath);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // The overwrite flag lets an extra file replace the copy left by an earlier run in
                // the destination root.
                File.Copy(sourceFilePath, localFilePath, true);
            }

            public void DeleteFile(string path) {
                if (File.Exists(path))
                    File.Delete(path);
            }

            public void DeleteDirectoryRecursive(string path) {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }

            /// <summary>
            /// Holds no resources. The empty method lets it share the using pattern with
            /// SftpFileSource through IFileSource.
            /// </summary>
            public void Dispose() {
            }
        }

        /// <summary>
        /// Owns one SSH.NET SftpClient, connected in the constructor and disconnected in Dispose.
        /// Each instance therefore serves one batch of calls, and callers wrap it in using.
        /// </summary>
        private class SftpFileSource : IFileSource {
            private readonly SftpClient _client;

            /// <summary>
            /// Connect throws when the host cannot be reached or the login fails, so construction
            /// itself fails in those cases.
            /// </summary>
            public SftpFileSource(string host, int port, string username, string password) {
                _client = new SftpClient(host, port, username, password);
                _client.Connect();
            }

            /// <summary>
            /// SFTP listings include the "." and ".." entries, which are filtered out so callers
            /// see only real subfolders.
            /// </summary>
            public IEnumerable<ISftpFile> ListDirectories(string path) {
                if (!_client.Exists(path))
                    return Enumerable.Empty<ISftpFile>();

                // ToList finishes the listing before returning, so later enumeration does not
                // reach the server again.
                return _client.ListDirectory(path)
                    .Where(x => x.IsDirectory && x.Name != "." && x.Name != "..")
                    .ToList();
            }

            public IEnumerable<FileEntry> GetDirectories(string path) {
                return ListDirectories(path)
                    .Select(x => new FileEntry() {
                        Name = x.Name,
                        FullPath = x.FullName,
                        IsDirectory = true,
                        RelevantTime = x.LastWriteTime
                    })
                    .ToList();
            }

            /// <summary>
            /// Files are the non-directory entries of the listing, timed by their last write time.
            /// </summary>
            public IEnumerable<FileEntry> GetFiles(string path) {
                if (!_client.Exists(path))
                    return Enumerable.Empty<FileEntry>();

                return _client.ListDirectory(path)
                    .Where(x => !x.IsDirectory && x.Name != "." && x.Name != "..")
                    .Select(x => new FileEntry() {
                        Name = x.Name,
                        FullPath = x.FullName,
                        IsDirectory = false,
                        RelevantTime = x.LastWriteTime
                    })
                    .ToList();
            }

            /// <summary>
            /// True only for an existing entry that is not a directory. Any SFTP error is reported
            /// as false, so callers skip the file instead of failing.
            /// </summary>
            public bool FileExists(string path) {
                try {
                    if (!_client.Exists(path))
                        return false;

                    // The extra attribute check keeps a directory with the same name from counting
                    // as a file.
                    return !_client.GetAttributes(path).IsDirectory;
                } catch {
                    return false;
                }
            }

            public bool DirectoryExists(string path) {
                try {
                    if (!_client.Exists(path))
                        return false;

                    return _client.GetAttributes(path).IsDirectory;
                } catch {
                    return false;
                }
            }

            /// <summary>
            /// Probes whether a folder has at least one real subfolder, which decides the expand
            /// glyph. Any error counts as none.
            /// </summary>
            public bool HasDirectories(string path) {
                try {
                    if (!_client.Exists(path))
                        return false;

                    return _client.ListDirectory(path)
                        .Any(x => x.IsDirectory && x.Name != "." && x.Name != "..");
                } catch {
                    return false;
                }
            }
            /// <summary>
            /// Finds the newest last write time among files named segment_*.ts in the folder. It
            /// returns null when the folder is missing, has no such files, or cannot be listed.
            /// </summary>
            public DateTime? GetRemoteVideoEndedTime(string videoFolderPath) {
                try {
                    if (!_client.Exists(videoFolderPath))
                        return null;
                    List<ISftpFile> segmentFiles = _client.ListDirectory(videoFolderPath)
                        .Where(x => !x.IsDirectory &&
                                    x.Name.StartsWith("segment_", StringComparison.OrdinalIgnoreCase) &&
                                    x.Name.EndsWith(".ts", StringComparison.OrdinalIgnoreCase))
                        .ToList();

                    if (segmentFiles.Count == 0)
                        return null;

                    // Example: segments last written at 10:00, 10:05 and 10:10 give 10:10 as the
                    // end time.
                    return segmentFiles.Max(x => x.LastWriteTime);
                } catch {
                    return null;
                }
            }

            /// <summary>
            /// Downloads into a newly created local file. File.Create truncates any existing file,
            /// so an earlier copy is replaced.
            /// </summary>
            public void CopyFileToLocal(string sourceFilePath, string localFilePath) {
                string dir = Path.GetDirectoryName(localFilePath);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // The using block closes the local file even when the download throws partway,
                // which can leave a partial file behind.
                using (FileStream fs = File.Create(localFilePath)) {
                    _client.DownloadFile(sourceFilePath, fs);
                }
            }

            public void DeleteFile(string path) {
                if (_client.Exists(path))
                    _client.DeleteFile(path);
            }

            /// <summary>
            /// Deletes depth first: files and subfolders go first, so the folder is empty by the
            /// time DeleteDirectory removes it.
            /// </summary>
            public void DeleteDirectoryRecursive(string path) {
                if (!_client.Exists(path))
                    return;

                // The listing is copied into a list before anything is deleted, so the loop never
                // works on a listing that changes under it.
                var items = _client.ListDirectory(path).ToList();
                foreach (var item in items) {
                    if (item.Name == "." || item.Name == "..")
                        continue;

                    if (item.IsDirectory)
                        DeleteDirectoryRecursive(item.FullName);
                    else
                        _client.DeleteFile(item.FullName);
                }

                // Reached after every child has been removed. An error from a child stops the walk
                // before this line.
                _client.DeleteDirectory(path);
            }

            /// <summary>
            /// Disconnect errors are swallowed so Dispose always goes on to release the client, for
            /// example after the connection has already dropped.
            /// </summary>
            public void Dispose() {
                if (_client != null) {
                    try {
                        if (_client.IsConnected)
                            _client.Disconnect();
                    } catch {
                    }

                    _client.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies onto the local disk from any IFileSource. Extra files go first, straight into the
        /// destination root; then each selected folder is copied recursively under a unique
        /// top-level name.
        /// </summary>
        private static class FileCopyEngine {
            /// <summary>
            /// log and oneFileCopied may be null; every call through them is guarded.
            /// </summary>
            public static void CopySelectedDirectories(
                IFileSource source,
                IEnumerable<SelectedFolderItem> selectedDirectories,
                string destinationRoot,
                IEnumerable<string> extraFiles,
                Action<string> log,
                Action oneFileCopied) {



                // Each extra file is handled alone. A missing one is skipped silently, and a
                // failed copy is logged without stopping the rest.
                foreach (string filePath in extraFiles) {
                    try {
                        if (!source.FileExists(filePath))
                            continue;

                        // The leaf name is taken from either separator style, because these paths
                        // may be local or remote.
                        string targetPath = Path.Combine(destinationRoot, GetLastPathPart(filePath));
                        if (log != null)
                            log("Copy extra file: " + filePath);

                        source.CopyFileToLocal(filePath, targetPath);
                        if (oneFileCopied != null)
                            oneFileCopied();

                    } catch (Exception ex) {
                        if (log != null)
                            log("Extra file failed: " + ex.Message);
                    }
                }

                // Unlike the extra files, a folder copy error is not caught here and ends the
                // whole run.
                foreach (var item in selectedDirectories) {
                    // Only the top-level folder gets the display name and a uniqueness suffix.
                    // Nested folders keep their source names.
                    string uniqueTargetName = MakeUniqueTargetName(destinationRoot, item.DisplayName);
                    string localTarget = Path.Combine(destinationRoot, uniqueTargetName);

                    if (log != null)
                        log("Copy dir: " + item.RealPath);

                    CopyDirectoryRecursive(source, item.RealPath, localTarget, log, oneFileCopied);
                }
            }
            /// <summary>
            /// Creates the target folder, copies this folder's files, then recurses into
            /// subfolders. It visits files in the same order CountFilesRecursive counts them.
            /// </summary>
            private static void CopyDirectoryRecursive(IFileSource source, string sourceDir, string localTargetDir, Action<string> log, Action oneFileCopied) {
                if (!Directory.Exists(localTargetDir))
                    Directory.CreateDirectory(localTargetDir);

                // A missing source folder yields no files and no subfolders, leaving only an empty
                // target folder.
                var files = source.GetFiles(sourceDir);
                foreach (var file in files) {
                    string localFilePath = Path.Combine(localTargetDir, file.Name);
                    if (log != null)
                        log("  File: " + file.FullPath);

                    source.CopyFileToLocal(file.FullPath, localFilePath);
                    if (oneFileCopied != null)
                        oneFileCopied();
                }

                // Subfolders are handled after the files so each level is copied completely before
                // going deeper.
                var dirs = source.GetDirectories(sourceDir);
                foreach (var dir in dirs) {
                    // Nested target folders mirror the source names, so they cannot collide inside
                    // the newly created unique parent.
                    string childTarget = Path.Combine(localTargetDir, dir.Name);
                    CopyDirectoryRecursive(source, dir.FullPath, childTarget, log, oneFileCopied);
                }
            }

            /// <summary>
            /// Adds "_2", "_3" and so on to the base name until no file or folder of that name
            /// exists in the destination. Example: if "Video_x" and "Video_x_2" exist, the result
            /// is "Video_x_3". A blank base name becomes "Folder".
            /// </summary>
            private static string MakeUniqueTargetName(string destinationRoot, string baseName) {
                string candidate = string.IsNullOrWhiteSpace(baseName) ? "Folder" : baseName;
                string finalName = candidate;
                int i = 2;

                // Files count as taken names too, since a folder cannot be created where a file of
                // the same name exists.
                while (Directory.Exists(Path.Combine(destinationRoot, finalName)) ||
                       File.Exists(Path.Combine(destinationRoot, finalName))) {
                    finalName = candidate + "_" + i.ToString();
                    i++;
                }

                return finalName;
            }
            /// <summary>
            /// Returns the text after the last forward or back slash. Example:
            /// "/recordings/public.pem" gives "public.pem". A blank path gives an empty string.
            /// </summary>
            private static string GetLastPathPart(string path) {
                if (string.IsNullOrWhiteSpace(path))
                    return string.Empty;

                // Trailing separators are removed first, so "/a/b/" yields "b" instead of an empty
                // string.
                path = path.TrimEnd('/', '\\');

                int slash = path.LastIndexOf('/');
                int backslash = path.LastIndexOf('\\');
                int sep = Math.Max(slash, backslash);

                if (sep < 0)
                    return path;

                return path.Substring(sep + 1);
            }
        }

        /// <summary>
        /// Deletes the selected folders and then the extra files through any IFileSource. Each item
        /// is tried on its own, so one failure is logged and the rest continue.
        /// </summary>
        private static class FileDeleteEngine {
            public static void DeleteSelectedDirectories(
                IFileSource source,
                IEnumerable<SelectedFolderItem> selectedDirectories,
                IEnumerable<string> extraFiles,
                Action<string> log) {
                // Longer paths come first, so a nested folder is removed before any ancestor in
                // the list. The existence check then skips anything an earlier deletion already
                // removed.
                var orderedDeleteList = selectedDirectories
                    .Where(x => x != null && !string.IsNullOrWhiteSpace(x.RealPath))
                    .OrderByDescending(x => x.RealPath.Length)
                    .ToList();

                foreach (var item in orderedDeleteList) {
                    try {
                        // DirectoryExists swallows SFTP errors as false for the remote source, so
                        // an unreadable folder is skipped rather than logged as a failure.
                        if (!source.DirectoryExists(item.RealPath))
                            continue;

                        if (log != null)
                            log("Delete dir: " + item.RealPath);

                        source.DeleteDirectoryRecursive(item.RealPath);
                    } catch (Exception ex) {
                        if (log != null)
                            log("Delete dir failed: " + ex.Message);
                    }
                }
                // Extra files are deleted after all folders. A missing file is skipped without a
                // log entry.
                foreach (string filePath in extraFiles) {
                    try {
                        if (!source.FileExists(filePath))
                            continue;

                        if (log != null)
                            log("Delete extra file: " + filePath);

                        source.DeleteFile(filePath);
                    } catch (Exception ex) {
                        if (log != null)
                            log("Delete extra file failed: " + ex.Message);
                    }
                }
            }
        }


    }

}
