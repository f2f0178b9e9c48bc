/*
 * Hosts a movable, resizable video panel: it sets up the GStreamer runtime, places a VideoControl
 * inside ContentContainer, and wires title-bar buttons for settings, connect, maximize, dock swap,
 * close and an SD card menu. Mouse handlers attached recursively to every child share the
 * _resizing flag, so edge-drag and grip resizing go through a single set of state, while the title
 * bar runs its own drag state. Edge and Ctrl+Arrow resizes both pass through ClampSizeWithAspect,
 * which keeps the start aspect ratio within MIN and MAX bounds. Clicks on the video are mapped to
 * frame pixels and sent as a MAVLink track command. The SD card wipe chains SFTP deletion, key
 * regeneration and upload, and a reboot command.
 */
using DarkUI.Controls;
using torsaFen;
using torsaFen.SeldaTra;
using torsaFen.Forms.Docking;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GDVideoPlayerCommon;
using System.IO;
using Utilities;
using VideoPlugin.VideoStream;
using GDVideoUtilities;
using MavLinkNet;
using torsaFen.IxvaRex;

namespace VideoPlugin
{
    /// <summary>
    /// Also registers as a hotkey handler with MainView, so Ctrl key combinations reach
    /// HandleKeyEvent while this control exists.
    /// </summary>
    public class VideoUIControl : UserControl, IHotkeyHandler
    {
        // Resize constraints (kept as before)
        private const int MIN_WIDTH = 220;
        /// <summary>
        /// Together with MIN_WIDTH this is the MinimumSize set in the constructor, the lower clamp
        /// in ClampSizeWithAspect and the threshold for isMaximized.
        /// </summary>
        private const int MIN_HEIGHT = 150;
        /// <summary>
        /// Bounds captured on an edge-resize MouseDown; ResizeControl computes every step from
        /// these, not from the current bounds, so rounding errors don't accumulate during a drag.
        /// </summary>
        private Rectangle _resizeStartBounds;

        // Aspect ratio for resize handling (snap to this when started resizing if the control has 0 area)
        private const double DEFAULT_ASPECT_RATIO = 1.5;

        /// <summary>
        /// True whenever the control is larger than the minimum in both dimensions, so any
        /// user-enlarged size counts as maximized, not just the full-dock size.
        /// </summary>
        public bool isMaximized
        {
            get
            {
                return (this.Width > MIN_WIDTH && this.Height > MIN_HEIGHT)
                    ? true : false;
            }
        }
        /// <summary>
        /// Created in the constructor and docked to fill ContentContainer; connect, disconnect and
        /// click tracking all go through it.
        /// </summary>
        public VideoStream.VideoControl videoControl;
        public Panel ContentContainer;
        public PictureBox BTN_Close;
        private DarkContextMenu darkContextMenu1;
        public PictureBox BTN_SwapControls;
        /// <summary>
        /// Read by SetDockLocation: "Floating" leaves the position alone, "BottomLeft" and
        /// "TopLeft" snap to the dock map, and any other value changes nothing. A title-bar drag
        /// sets it to "Floating".
        /// </summary>
        public String DockLocation;
        public PictureBox SwapDockLocation;
        /// <summary>
        /// Loaded from or created by LoadLastConnectionSettings in the constructor, edited in place
        /// by the settings dialog, and passed to the stream, the SD dialogs and the SFTP calls.
        /// </summary>
        public ConnectionSetting CurrentSetting;
        public PictureBox BTN_Settings;
        public PictureBox BTN_Connect;
        public PictureBox btn_SDCardMenuTrigger;
        public ContextMenuStrip SDCardMenu;

        #region Move/resize machinery

        // Drag state (Mouse on title bar)
        private bool _dragging = false;
        /// <summary>
        /// Screen coordinates, so the drag delta stays correct while the control moves under the
        /// cursor.
        /// </summary>
        private Point _dragCursorStart;
        private Point _dragControlStart;

        // Proportional resize state (kept as before)
        private bool _resizing = false;
        /// <summary>
        /// Start cursor and size for the grip resize; _resizeStartSize is also overwritten by an
        /// edge-resize MouseDown.
        /// </summary>
        private Point _resizeCursorStart;
        private Size _resizeStartSize;

        // Window edge resize state (new)
        private Point _resizeStartMouse;      // cursor position at resize start
        // manual resize direction detected on move/down
        private ResizeDirection _resizeDir = ResizeDirection.None;
        /// <summary>
        /// Width divided by height at the start of an edge resize. MouseDown keeps it at 0.0001 or
        /// above, so the divisions in ResizeControl never divide by zero.
        /// </summary>
        private double _aspectAtStart = DEFAULT_ASPECT_RATIO; // default until set on resize-start

        /// <summary>
        /// Small bottom-right panel with its own MouseDown, MouseMove and MouseUp handlers; the
        /// shared MouseMove handler ignores events from it.
        /// </summary>
        private Panel _resizeGrip; // keep the proportional grip
        // this is the title bar: move the whole control, and disable proportional resize while dragging
        private Panel videoUIStatusBar;
        /// <summary>
        /// Width in pixels of the border strip that GetResizeDirection treats as a resize zone. At
        /// width 220, the right zone starts at X = 214.
        /// </summary>
        private const int RESIZE_HANDLE_SIZE = 6;   // px
        public ToolStripMenuItem wipeSDCardItem;
        #endregion

        /// <summary>
        /// Read once, when the instance is constructed, from the main view's size at that moment.
        /// This is the upper bound for the grip and aspect-clamped resizes.
        /// </summary>
        private int MAX_WIDTH = MainView.GetInstance().Width;
        private int MAX_HEIGHT = MainView.GetInstance().Height;

        /// <summary>
        /// Pixel offsets for the "top left" placement. Some paths use them as absolute coordinates
        /// and others add them to the dock map's location.
        /// </summary>
        int offsetX = 323;
        int offsetY = 40;

        /// <summary>
        /// Chosen on each non-resizing mouse move from the direction under the cursor and applied
        /// through Cursor.Current.
        /// </summary>
        Cursor _currentResizeCursor = Cursors.Default;

        /// <summary>
        /// The order matters: InitializeComponent creates SDCardMenu and the panels, the
        /// environment must be set before Gst.Application.Init, and videoControl must exist before
        /// HookResizeHandlers, HookMouseActions and the calls that dereference it.
        /// </summary>
        public VideoUIControl()
        {
            InitializeComponent();

            // InitializeComponent sets the size to 407x289; these lines shrink it to 220x150, so
            // the control always starts at minimum size.
            MinimumSize = new System.Drawing.Size(MIN_WIDTH, MIN_HEIGHT);
            BorderStyle = BorderStyle.FixedSingle;
            this.Width = this.MinimumSize.Width;
            this.Height = this.MinimumSize.Height;
            this.Anchor =  AnchorStyles.Top | AnchorStyles.Left;// this is to limit control to resize in windows right-bottom direction 
            this.Name = "VideoUIControl";
            this.Location = new Point(offsetX, offsetY);

            #region Set Environments

            // Get directory of executable
            var gstInstallPath = Path.Combine(
                Settings.GetUserPluginsDirectory(),
                "gstruntime", "bin");


            // Seeds the setting with "False" the first time, so the string comparison below has a
            // value to read.
            if (!Settings.Instance.ContainsKey("VideoDebug"))
                Settings.Instance["VideoDebug"] = false.ToString();

            // The comparison is against the string "True", because Settings stores values as text.
            if (Settings.Instance["VideoDebug"] == true.ToString())
            {
                Environment.SetEnvironmentVariable("GST_DEBUG", "5");
                Environment.SetEnvironmentVariable("GST_DEBUG_FILE", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", "gst_dev.log"));
            }

            // Set GStreamer environment variables dynamically
            var gstRoot = Path.Combine(Settings.GetUserPluginsDirectory(), "gstruntime");
            Environment.SetEnvironmentVariable("GST_ROOT", gstRoot);
            // Puts the plugin's runtime bin folder in front of the existing PATH for this process
            // only, so its libraries are found before any others during Init.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(gstRoot, "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"), EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable("GST_PLUGIN_PATH", Path.Combine(gstRoot, "lib", "gstreamer-1.0"), EnvironmentVariableTarget.Process);

            // Reads the GST_* variables and PATH set above, which is why those assignments must
            // come first.
            Gst.Application.Init();

            #endregion

            #region Initialize VideoControl

            videoControl = new VideoStream.VideoControl()
            {
                Dock = DockStyle.Fill
            };
            ContentContainer.Controls.Add(videoControl);
            // The control starts hidden if the video control reports that it did not initialize.
            this.Visible = videoControl.IsInitialized;

            #endregion

            // Hook up resize handlers recursively after controls are added
            HookResizeHandlers(this);
            // HookEvents subscribes to static MainView events and to MainView._dockMap.Resize.
            // These lambdas capture this instance and are not removed in the code here.
            HookEvents();
            HookMouseActions();
            // CurrentSetting must be set before any menu lambda or button handler reads it.
            LoadLastConnectionSettings();

            // ----- SD CARD MENU ITEMS -----
            SDCardMenu.Items.Add("SD Card Browser", null, (s, e) => {
                using (var f = new SDBrowser(CurrentSetting))
                {
                    f.ShowDialog(this);
                }
            });

            SDCardMenu.Items.Add("Decrypt downloaded", null, (s, e) => {
                using (var f = new VideoFolderDecryptForm(CurrentSetting))
                {
                    f.ShowDialog(this);
                }
            });

            // The steps run in sequence: a failure while wiping rethrows and skips the key upload
            // and reboot. A key-upload failure only shows a message, so the reboot is still sent.
            // The message boxes are non-modal and don't pause the sequence.
            wipeSDCardItem = (ToolStripMenuItem)SDCardMenu.Items.Add("Wipe SD card", null, (s, e) => {
                try {
                WipeSDCard();
                uploadNewRSAKey();
                    showmessageBox("wait until the camera will be restarted");
                RebootTrip();
                }
                catch (Exception) {
                    showmessageBox("Wiping sd card failed!");
                }
            });
            // Sets the initial state; after this, the Connected and Disconnected handlers in
            // HookEvents keep the item in step with the link.
            if (!MainView.GetInstance().IsConnected)
            {
                wipeSDCardItem.Enabled = false;
            }

            MainView.GetInstance().RegisterHotkeyHandler(this);
            // Pairs the registration above with removal on dispose, so MainView keeps no handler
            // for a disposed control.
            this.Disposed += (s, e) => MainView.GetInstance().UnregisterHotkeyHandler(this);

            // Apply colour theme
            new ColorTheme()
            {
                Theme = (MainView.isDayMode) ? ColorTheme.ColorScheme.Light : ColorTheme.ColorScheme.Dark
            }.ApplyTheme(Controls);
            // Picks the icon set for the current day/night mode, since the designer images are the
            // light ones.
            ToggleUIIcons();

            // ContentContainer fills the whole client area, so without this the grip would sit
            // under the video and never receive mouse events.
            _resizeGrip.BringToFront();
        }
        private void MoveMouseToPosition(Point position)
        {
            // Move the cursor to the specified position
            Cursor.Position = position;
        }
        /// <summary>
        /// Returns true only for Ctrl+1 (either digit key) and Ctrl+Arrow. Other keys, and any key
        /// without Ctrl, return false so MainView can pass them on.
        /// </summary>
        public bool HandleKeyEvent(KeyEventArgs e)
        {
            if (!e.Control) return false;

            // step in pixels for Ctrl+Arrow resizing; Ctrl+1 moves the mouse onto the title bar
            int step = 10;

            // Only the four edge directions are reachable from the keyboard, so the corner cases
            // in ResizeByStepControl serve only ResizeDirection values set elsewhere.
            ResizeDirection dir = ResizeDirection.None;
            switch (e.KeyCode)
            {
                case Keys.D1:
                case Keys.NumPad1:
                    // Move the mouse to the center of the title bar
                    var location = this.PointToScreen(Point.Empty);
                    // Screen point at the horizontal centre of the control and the vertical centre
                    // of the title bar, so the next left press there starts a drag.
                    var center = new Point(location.X + this.Width / 2, location.Y + videoUIStatusBar.Height / 2);
                    MoveMouseToPosition(center);

                    return true;   // event handeled

                case Keys.Up: dir = ResizeDirection.Top; break;
                case Keys.Down: dir = ResizeDirection.Bottom; break;
                case Keys.Left: dir = ResizeDirection.Left; break;
                case Keys.Right: dir = ResizeDirection.Right; break;
                default: break;  // event not handeled
            }

            // A key with Ctrl held but not in the switch returns false, so MainView treats it as
            // unhandled.
            if (dir == ResizeDirection.None) return false;

            ResizeByStepControl(dir, step);
            return true;
        }

        /// <summary>
        /// Keyboard counterpart of ResizeControl: it works from the current bounds instead of the
        /// drag start and uses the current ratio. For example, at 220x150 (aspect 1.467), Right
        /// grows to 230x157, while Left asks for 210 wide, clamps back to 220x150 and leaves the
        /// bounds unchanged.
        /// </summary>
        private void ResizeByStepControl(ResizeDirection dir, int step)
        {
            if (dir == ResizeDirection.None) return;

            Rectangle before = this.Bounds;
            // Read before any change, so repeated presses keep the ratio the control has now, not
            // DEFAULT_ASPECT_RATIO.
            double aspect = (double)this.Width / this.Height;

            // start from control size (use Bounds/Width/Height)
            double wIn = before.Width;
            double hIn = before.Height;

            switch (dir)
            {
                case ResizeDirection.Right:
                    wIn += step;
                    hIn = wIn / aspect;
                    break;

                case ResizeDirection.Left:
                    wIn -= step;
                    hIn = wIn / aspect;
                    break;

                case ResizeDirection.Bottom:
                    hIn += step;
                    wIn = hIn * aspect;
                    break;

                case ResizeDirection.Top:
                    hIn -= step;
                    wIn = hIn * aspect;
                    break;

                case ResizeDirection.BottomRight:
                    wIn += step;
                    hIn = wIn / aspect;
                    break;

                case ResizeDirection.TopLeft:
                    wIn -= step;
                    hIn = wIn / aspect;
                    break;

                case ResizeDirection.TopRight:
                    hIn -= step;
                    wIn = hIn * aspect;
                    break;

                case ResizeDirection.BottomLeft:
                    wIn -= step;
                    hIn = wIn / aspect;
                    break;
            }

            // Only the width and the ratio decide the result; the requested height is recomputed
            // from the clamped width.
            var clamped = ClampSizeWithAspect(wIn, hIn, aspect);
            int wOut = clamped.Item1;
            int hOut = clamped.Item2;

            int newX = before.X;
            int newY = before.Y;


            //Keep the opposite edge anchored
            switch (dir)
            {
                // Left-side directions move X so that the right edge stays where it was; top-side
                // directions do the same with Y for the bottom edge.
                case ResizeDirection.Left:
                case ResizeDirection.BottomLeft:
                    newX = before.Right - wOut;  
                    break;
                case ResizeDirection.Top:
                case ResizeDirection.TopRight:
                    newY = before.Bottom - hOut; 
                    break;
                case ResizeDirection.TopLeft:
                    newX = before.Right - wOut; newY = before.Bottom - hOut; 
                    break;
                // BottomRight: keeps both top and left.
                default:
                    break;
            }

            this.SetBounds(newX, newY, wOut, hOut);
        }

        /// <summary>
        /// Attaches the shared mouse handlers to this control and every descendant present at call
        /// time. Controls added later don't get them, so they can't start an edge resize.
        /// </summary>
        private void HookResizeHandlers(Control ctrl)
        {
            ctrl.MouseMove += VideoUIControl_MouseMove;
            ctrl.MouseDown += VideoUIControl_MouseDown;
            ctrl.MouseUp += VideoUIControl_MouseUp;
            foreach (Control child in ctrl.Controls)
            {
                HookResizeHandlers(child);
            }
        }

        /*
         * Use form closing event to stop video stream and free resources that the video control may use.
         */
        protected void OnFormClosing(FormClosingEventArgs e)
        {
            // The null-conditional lets this run even if the video control was never created.
            videoControl?.StopStream();
        }

        /*
         * Loads the last connection settings from the profile.
         */
        private void LoadLastConnectionSettings()
        {
            // The file name is appended directly to GetDocumentsPath with no separator of its own,
            // and SaveLastConnectionSettings uses the same expression, so the two always point at
            // one file.
            string lastProfilePath = ConnectionManager.GetDocumentsPath + "vplayerSettings";

            if (File.Exists(lastProfilePath))
            {
                CurrentSetting = ConnectionManager.ReadProfile(lastProfilePath);
            }
            else
            {
                // With no saved profile, a default with only the scheme in Host is written
                // straight to disk, so later starts take the ReadProfile branch.
                CurrentSetting = new ConnectionSetting();
                CurrentSetting.Host = "rtp://"; 
                SaveLastConnectionSettings();
            }
        }

        /*
        * Saves the last connection settings to the profile.
        */
        public void SaveLastConnectionSettings()
        {
            ConnectionManager.SaveProfile(ConnectionManager.GetDocumentsPath + "vplayerSettings", CurrentSetting);
        }

        #region Event Handling

        /*
         *  Hooks up all the events to menu strip, buttons, etc within the video player.
         */
        private void HookEvents()
        {
            // Each button is a PictureBox, so only Click is used; none of them take keyboard focus
            // (TabStop is false).
            BTN_Settings.Click += HandleButtonSettingsClick;
            BTN_Connect.Click += HandleButtonConnectEvent;
            BTN_SwapControls.Click += BTN_SwapControls_Click;
            BTN_Close.Click += HandleButtonDisconnectClick;

            SwapDockLocation.Click += HandleButtonSwapDockLocation;

            // Hook SD Card Menu Trigger to show the menu
            btn_SDCardMenuTrigger.Click += (s, e) =>
            {
                // Show the SD Card Menu below the trigger button
                SDCardMenu.Show(btn_SDCardMenuTrigger, new Point(0, btn_SDCardMenuTrigger.Height));
            };

            // Hovering opens the menu just as a click does, at the trigger's bottom-left corner.
            btn_SDCardMenuTrigger.MouseEnter += (s, e) =>
            {
                // Show the SD Card Menu below the trigger button
                SDCardMenu.Show(btn_SDCardMenuTrigger, new Point(0, btn_SDCardMenuTrigger.Height));
            };

            this.HandleCreated += (s, e) =>
            {
                ToggleUIIcons();
            };

            // On each dock-map resize, the control snaps to full dock size if it is bigger than
            // the minimum, or back to the minimum and its dock spot otherwise, so user-chosen
            // in-between sizes don't survive a dock resize.
            MainView._dockMap.Resize += (s, e) =>
            {
                if (isMaximized)
                {
                    MaximizeDock();
                    return;
                }
                else
                {
                    MinimizeDock();
                    return;
                }
            };

            MainView.ColorModeSwitched += (s, e) =>
            {
                ToggleUIIcons();
            };

            MainView.Connected += (s, e)=>
            {
                // BeginInvoke runs the enable change on this control's UI thread. It needs the
                // control's handle to exist when the event fires.
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    wipeSDCardItem.Enabled = true;
                }));
            };
            MainView.Disconnected += (s, e) =>
            {
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    wipeSDCardItem.Enabled = false;
                }));
            };

            // Use the title bar to move the window
            videoUIStatusBar.MouseDown += VideoUIStatusBar_MouseDown;
            videoUIStatusBar.MouseMove += VideoUIStatusBar_MouseMove;
            videoUIStatusBar.MouseUp += VideoUIStatusBar_MouseUp;

            // Resize handle
            _resizeGrip.MouseDown += ResizeGrip_MouseDown;
            _resizeGrip.MouseMove += ResizeGrip_MouseMove;
            _resizeGrip.MouseUp += ResizeGrip_MouseUp;
        }

        /// <summary>
        /// Toggles between the minimum size and the smaller of the dock map and the main view. It
        /// places the control at the absolute offsets, unlike MaximizeDock, which adds the dock's
        /// location.
        /// </summary>
        private void BTN_SwapControls_Click(object sender, EventArgs e)
        {
            // If Control is NOT already maximized
            if (this.Width < MainView._dockMap.Width || this.Height < MainView._dockMap.Height)
            {
                // Taking the smaller of the two sizes keeps the control from exceeding the main
                // window when the dock map is larger.
                int w = Math.Min(MainView._dockMap.Width, MainView.GetInstance().Width);
                int h = Math.Min(MainView._dockMap.Height, MainView.GetInstance().Height);
                this.Size = new Size(w, h);
                this.Location = new Point(offsetX, offsetY); // Top left of the Dock window
            }
            else
            {
                this.Size = new Size(MIN_WIDTH, MIN_HEIGHT);
            }
        }

        /*
         * Event handler for clicking the settings button. Shows the connection settings dialog.
         */
        private void HandleButtonSettingsClick(object sender, EventArgs e)
        {
            // A new dialog is created on every click and shown non-modally; the lambdas below
            // write into CurrentSetting.
            ConnectionSettingsDialog settingsForm = new ConnectionSettingsDialog()
            {
                StartPosition = FormStartPosition.CenterScreen,
                TopMost = true
            };

            // Set the current values as default in the connection settings dialog
            settingsForm.TB_Host.Text = CurrentSetting.Host;
            settingsForm.TB_AESKey.Text = CurrentSetting.AESKey;
            settingsForm.CHB_UseEncryption.Checked = CurrentSetting.UseAESKey;
            settingsForm.TB_AESKey.Enabled = CurrentSetting.UseAESKey;

            // Apply strips all spaces from the host and key, saves to disk and closes the dialog;
            // Cancel closes it without saving.
            settingsForm.BTN_Apply.Click += (childSender, childEventArgs) =>
            {
                CurrentSetting.Host = settingsForm.TB_Host.Text.Replace(" ", "");
                CurrentSetting.AESKey = settingsForm.TB_AESKey.Text.Replace(" ", "");
                CurrentSetting.UseAESKey = settingsForm.CHB_UseEncryption.Checked;

                SaveLastConnectionSettings();

                settingsForm.Close();
            };

            // Toggling the checkbox writes UseAESKey into CurrentSetting at once, even if the
            // dialog is then cancelled; it reaches disk only on Apply or a later save.
            settingsForm.CHB_UseEncryption.CheckedChanged += (childSender, childEventArgs) =>
            {
                settingsForm.TB_AESKey.Enabled = settingsForm.CHB_UseEncryption.Checked;
                CurrentSetting.UseAESKey = settingsForm.CHB_UseEncryption.Checked;
            };

            settingsForm.BTN_Cancel.Click += (childSender, childEventArgs) =>
            {
                settingsForm.Close();
            };

            // Show, not ShowDialog, so the main window stays usable while the dialog is open.
            settingsForm.Show();
        }

        /*
         * Event handler for clicking the connect button. Attempts to initialize the video player and start
         * draining pipeline data on a separate thread.
         */
        private void HandleButtonConnectEvent(object sender, EventArgs e)
        {
            // The settings branch returns early, so the dialog opens in place of a start attempt
            // when the host or port is blank or whitespace.
            if(videoControl != null) // disconnect if connected
            {
                doDisconnect();
            }
            else if (string.IsNullOrWhiteSpace(CurrentSetting.Host) || string.IsNullOrWhiteSpace(CurrentSetting.Port))
            {  // stream not initialized yet
                HandleButtonSettingsClick(sender, e); // open connection settings if host is empty (new connection)
                return;
            }

            // Any exception from StartStream is discarded and the icons are refreshed either way.
            try
            {
                videoControl.StartStream(CurrentSetting);
            }
            catch (Exception){ }

            ToggleUIIcons();
        }

        /*
         * Event handler for clicking the disconnect button. This disconnects both mavlink and the video stream
         */
        private void HandleButtonDisconnectClick(object sender, EventArgs e)
        {
            // disconnect if connected
            if (videoControl != null)
            {
                doDisconnect();
            }

            // The control is hidden, not disposed, so its settings and handlers stay in place.
            this.Visible = false;
        }

        /// <summary>
        /// Clears the password loop flag and then stops the stream; the flag is cleared even when
        /// no thread was started.
        /// </summary>
        private void doDisconnect()
        {
            passwordThreadStop();

            if (videoControl != null)
            {
                videoControl.StopStream();
            }
        }

        /*
         * Toggles icons on buttons based on the current colorscheme (day/night) as well
         * as whether or not video is playing/show minimize or maximize buttons.
         */
        private void ToggleUIIcons()
        {
            // Each branch sets all five icons; the maximize button shows the minimize image
            // whenever isMaximized is true.
            if (!MainView.isDayMode)
            {
                BTN_Connect.Image = VideoPlugin.Properties.Resources.play_b;
                BTN_Settings.Image = VideoPlugin.Properties.Resources.setting_b;
                BTN_SwapControls.Image = isMaximized ? VideoPlugin.Properties.Resources.minimize_b : VideoPlugin.Properties.Resources.maximize_b;
                BTN_Close.Image = VideoPlugin.Properties.Resources.close_b;
                SwapDockLocation.Image = VideoPlugin.Properties.Resources.videoplayerSwapDockLocation_dark;
            }
            else
            {
                BTN_Connect.Image = VideoPlugin.Properties.Resources.play;
                BTN_Settings.Image = VideoPlugin.Properties.Resources.setting;
                BTN_SwapControls.Image = isMaximized ? VideoPlugin.Properties.Resources.minimize : VideoPlugin.Properties.Resources.maximize;
                BTN_Close.Image = VideoPlugin.Properties.Resources.close;
                SwapDockLocation.Image = VideoPlugin.Properties.Resources.videoplayerSwapDockLocation_light;
            }
        }

        /// <summary>
        /// Three cases by size: a minimum-size control toggles between the offset corner and a spot
        /// 50 px above the dock map's bottom; a control at least as large as the dock refits to the
        /// dock and moves to its top left; any other size moves to the dock's bottom left. Each
        /// case returns at once.
        /// </summary>
        private void HandleButtonSwapDockLocation(object sender, EventArgs e)
        {
            // Both dimensions must be at or below the minimum. Because MinimumSize stops anything
            // smaller, this means exactly 220x150.
            if (this.Width <= MIN_WIDTH && this.Height <= MIN_HEIGHT)
            {
                if (this.Location != new Point(offsetX, offsetY))
                {
                    this.Location = new Point(offsetX, offsetY);
                    return;
                }

                this.Location = new Point(
                    MainView._dockMap.Location.X + offsetX,
                    MainView._dockMap.Height - this.Height - 50);
                return;
            }
            else if (this.Width >= MainView._dockMap.Width && this.Height >= MainView._dockMap.Height)
            {
                // The same min-of-dock-and-window sizing as MaximizeDock.
                int w = Math.Min(MainView._dockMap.Width, MainView.GetInstance().Width);
                int h = Math.Min(MainView._dockMap.Height, MainView.GetInstance().Height);
                this.Size = new Size(w, h);

                this.Location = new Point(
                    MainView._dockMap.Location.X + offsetX,
                    MainView._dockMap.Location.Y + offsetY); // Top left of the Dock window
                return;
            }
            else
            {
                // The Y is taken from the dock map's height, not from its Location.Y plus its
                // height.
                this.Location = new Point(
                MainView._dockMap.Location.X + offsetX,
                MainView._dockMap.Height - this.Height); // Bottom left of the Dock window
                return;
            }
        }

        /// <summary>
        /// Called from MinimizeDock after the size is reset, so the bottom-left Y uses the new
        /// height.
        /// </summary>
        private void SetDockLocation()
        {
            if (DockLocation == "Floating") return;

            var mapDock = MainView._dockMap;

            if (mapDock == null) return;

            // Both branches use the same formulas as the corresponding cases in
            // HandleButtonSwapDockLocation.
            if (DockLocation == "BottomLeft")
            {
                Location = new Point(
                    MainView._dockMap.Location.X + offsetX,
                    MainView._dockMap.Height - this.Height); // Bottom left of the Dock window
            }
            else if (DockLocation == "TopLeft")
            {
                Location = new Point(mapDock.Location.X + offsetX, mapDock.Location.Y + offsetY); // Top left of the Dock window
            }
        }

        // Controls to be maximized by inclusion in this function
        public void MaximizeDock()
        {
            // Fills the dock map, limited by the main window, and moves to the dock's top left
            // plus the offsets. This is also what the dock Resize handler calls when isMaximized
            // is true.
            if (MainView._dockMap == null) return;

            // apply sizing immediately after dock stabilizes
            int w = Math.Min(MainView._dockMap.Width, MainView.GetInstance().Width);
            int h = Math.Min(MainView._dockMap.Height, MainView.GetInstance().Height);
            this.Size = new Size(w, h);

            this.Location = new Point(
                MainView._dockMap.Location.X + offsetX,
                MainView._dockMap.Location.Y + offsetY); // Top left of the Dock window
        }

        // Controls to be minimized by inclusion in this function
        public void MinimizeDock()
        {
            // The size is set before SetDockLocation, because the bottom-left placement subtracts
            // this.Height.
            this.Size = new Size(MIN_WIDTH, MIN_HEIGHT);
            SetDockLocation();
        }

        private void HookMouseActions()
        {
            // Every mouse button triggers a track attempt; SendTrackAction decides whether the
            // click lands on the picture.
            videoControl.MouseDown += (sender, e) =>
            {
                SendTrackAction((e as MouseEventArgs).X, (e as MouseEventArgs).Y);
            };
        }

        /*
         * This function takes the mouse click coordinates (of the video control)
         * and calculates the laser's/track's expected location in the frame and sends
         * that to the vehicle.
         */
        private void SendTrackAction(int locationX, int locationY)
        {
            // Does nothing without a link, so clicks on the video are ignored until MainView
            // reports a connection.
            if (!MainView.GetInstance().IsConnected)
                return;

            // Map user click on screen into a frame pixel location
            // AKA: given the x that you clicked, what x does it map to in the video source (camera) and return that location
            // Locations are after adjusting for black areas caused by any mismatched source/client resolution
            float frameAspectRatio = (float)videoControl.FrameWidth / videoControl.FrameHeight;
            // The divisors compare the control and frame ratios. On the axis with spare space, the
            // compressed size is the picture's real extent; on the other axis it comes out larger
            // than the control, and the negative margin is set to 0 below.
            float controlAspectRatio = (float)videoControl.Width / videoControl.Height;

            float verticalDivisor = controlAspectRatio / frameAspectRatio;
            float horizontalDivisor = frameAspectRatio / controlAspectRatio;

            float compressionWidth = videoControl.Width / verticalDivisor;
            float compressionHeight = videoControl.Height / horizontalDivisor;

            // round to account for real number offsets
            int minX = (int)Math.Round((videoControl.Width - compressionWidth) / 2f);
            // Example: an 800x400 control with a 1280x720 frame gives compressionWidth 711.1 and
            // minX 44 (maxX 756), while compressionHeight 450 gives minY -25, set to 0 (maxY 400).
            // A click at (400,200) maps to frame pixel (640,360).
            if (minX < 0)
                minX = 0;
            int maxX = videoControl.Width - minX;

            int minY = (int)Math.Round(((videoControl.Height - compressionHeight) / 2f));
            if (minY < 0)
                minY = 0;
            int maxY = videoControl.Height - minY;

            // Clicks in the letterbox or pillarbox bars fail this test and send nothing.
            if (locationX >= minX && locationX <= maxX && locationY >= minY && locationY <= maxY)
            {
                int hitX = map(locationX, minX, maxX, 0, videoControl.FrameWidth);
                int hitY = map(locationY, minY, maxY, 0, videoControl.FrameHeight);

                // Send track command
                // Do not use MainView.MavInterface.doCommand(), as at the point of writing it is blocking and can cause a stall in the video.
                DoSendTrack(MainView.MavConnection, hitX, hitY);
            }
        }

        /// <summary>
        /// Returns quietly when there is no connection object; otherwise it sends without waiting,
        /// using the parameters below.
        /// </summary>
        private void DoSendTrack(MAVConnection mavInterface, int hitX, int hitY)
        {
            if (mavInterface == null)
                return;

            mavInterface.DoCommandFast(
                MavCmd.AIRLINKER_ACTION,
                0, //param1
                7, //param2: tracker action
                hitX, //param3: (X) = X pixel location of target
                hitY, //param4: (Y) = Y pixel location
                0, //param5: (Unused)
                0, //param6: (Unused)
                0);//param7: (Unused)
        }

        // Linearly maps a value from one integer range into another
        private int map(int x, int in_min, int in_max, int out_min, int out_max)
        {
            // Integer arithmetic: the product is formed before dividing, and the quotient is
            // truncated toward zero. For example, map(400,44,756,0,1280) = 356*1280/712 = 640.
            return (x - in_min) * (out_max - out_min) / (in_max - in_min) + out_min;
        }

        #endregion

        #region Dragging of Whole control by clicking and dragging on the top bar.
        /// <summary>
        /// Records screen-space start points for the move and marks the control as floating, so
        /// later dock snaps through SetDockLocation leave it where the user put it.
        /// </summary>
        private void VideoUIStatusBar_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;

            _dragging = true;
            _dragCursorStart = Cursor.Position;
            _dragControlStart = this.Location;
            DockLocation = "Floating";
            this.BringToFront();
        }

        /// <summary>
        /// Works from the total cursor travel since MouseDown in screen coordinates, because the
        /// control moves under the cursor and local coordinates would shift with it.
        /// </summary>
        private void VideoUIStatusBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragging) return;

            var dx = Cursor.Position.X - _dragCursorStart.X;
            var dy = Cursor.Position.Y - _dragCursorStart.Y;

            int newX = _dragControlStart.X + dx;
            int newY = _dragControlStart.Y + dy;

            // simple clamp to parent
            var mw = MainView.GetInstance();
            if (mw != null)
            {
                // Keeps the whole control within the main view's size, clamping the far edge first
                // and then 0, so a control larger than the window ends at 0.
                newX = Math.Max(0, Math.Min(newX, mw.Width - this.Width));
                newY = Math.Max(0, Math.Min(newY, mw.Height - this.Height));
            }

            this.Location = new Point(newX, newY);
        }

        private void VideoUIStatusBar_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            _dragging = false;
        }
    #endregion

        #region Proportional resizing of whole control by draging the bottom area

        /// <summary>
        /// Starts a grip resize by setting the same _resizing flag the edge resize uses.
        /// </summary>
        private void ResizeGrip_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            _resizing = true;
            _resizeCursorStart = Cursor.Position;
            _resizeStartSize = this.Size;
        }

        private void ResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_resizing) return;

            var dx = Cursor.Position.X - _resizeCursorStart.X;
            var dy = Cursor.Position.Y - _resizeCursorStart.Y;

            // Width and height follow dx and dy separately, so the grip does not keep the aspect
            // ratio; the results are bounded by MinimumSize and MAX_WIDTH/MAX_HEIGHT.
            int newW = Math.Max(MinimumSize.Width, _resizeStartSize.Width + dx);
            int newH = Math.Max(MinimumSize.Height, _resizeStartSize.Height + dy);

            // MAX values are the main view's size at construction, so a window resized later does
            // not change this limit.
            newW = Math.Min(newW, MAX_WIDTH);
            newH = Math.Min(newH, MAX_HEIGHT);

            this.Size = new Size(newW, newH);
        }

        private void ResizeGrip_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            _resizing = false;
        }
    #endregion

        #region Resizeing of the whole control by dragging outssde the vidoebox borders.

        // Defines the direction i which we want to apply the resize or if nonde applies then none (yet)
        private enum ResizeDirection
        {
            /// <summary>
            /// None means the cursor is outside every border strip; MouseDown starts no resize in
            /// that case.
            /// </summary>
            None,
            Left,
            Right,
            Top,
            Bottom,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }

        // Determine resize target based on mouse location within this control
        private ResizeDirection GetResizeDirection(Point mouse)
        {
            // Each test uses the RESIZE_HANDLE_SIZE strip. Corners are checked first, so a point
            // within 6 px of two edges gets the diagonal direction.
            bool left = mouse.X <= RESIZE_HANDLE_SIZE;
            bool right = mouse.X >= this.Width - RESIZE_HANDLE_SIZE;
            bool top = mouse.Y <= RESIZE_HANDLE_SIZE;
            bool bottom = mouse.Y >= this.Height - RESIZE_HANDLE_SIZE;

            if (top && left) return ResizeDirection.TopLeft;
            if (top && right) return ResizeDirection.TopRight;
            if (bottom && left) return ResizeDirection.BottomLeft;
            if (bottom && right) return ResizeDirection.BottomRight;

            if (left) return ResizeDirection.Left;
            if (right) return ResizeDirection.Right;
            if (top) return ResizeDirection.Top;
            if (bottom) return ResizeDirection.Bottom;

            return ResizeDirection.None;
        }

        // MouseMove on the control changes cursor or performs resize
        private void VideoUIControl_MouseMove(object sender, MouseEventArgs e)
        {
            // While a resize is in progress, the move is applied without re-detecting the
            // direction. This keeps the direction fixed even if the cursor leaves the border
            // strip. The grip runs its own resize, so its moves are left to the grip handlers.
            if (sender == _resizeGrip) return;
            // Once a resize is running, direction detection and cursor selection are skipped until
            // MouseUp clears _resizing.
            if (_resizing)
            {
                ResizeControl();
                return;
            }

            // Uses the screen cursor converted to this control's coordinates, not e.Location,
            // because the event may come from any child whose coordinates differ.
            Point ptInControl = this.PointToClient(Cursor.Position);
            _resizeDir = GetResizeDirection(ptInControl);

            switch (_resizeDir)
            {
                case ResizeDirection.Left:
                case ResizeDirection.Right:
                    _currentResizeCursor = Cursors.SizeWE;
                    break;
                case ResizeDirection.Top:
                case ResizeDirection.Bottom:
                    _currentResizeCursor = Cursors.SizeNS;
                    break;
                case ResizeDirection.TopLeft:
                case ResizeDirection.BottomRight:
                    _currentResizeCursor = Cursors.SizeNWSE;
                    break;
                case ResizeDirection.TopRight:
                case ResizeDirection.BottomLeft:
                    _currentResizeCursor = Cursors.SizeNESW;
                    break;
                default:
                    _currentResizeCursor = Cursors.Default;
                    break;
            }
            Cursor.Current = _currentResizeCursor;
        }

        // MouseDown on control initiates resize if over the outer / border strip
        private void VideoUIControl_MouseDown(object sender, MouseEventArgs e)
        {
            // Detection uses this control's own coordinates, so a press on a child still starts a
            // resize when the point lies in a border strip.
            Point ptInControl = this.PointToClient(Cursor.Position);
            _resizeDir = GetResizeDirection(ptInControl);

            if (_resizeDir != ResizeDirection.None && e.Button == MouseButtons.Left)
            {
                _resizing = true;
                _resizeStartMouse = Cursor.Position;     // in screen coords
                _resizeStartSize = this.Size;
                _resizeStartBounds = this.Bounds;       // authoritative anchors
                // The Math.Max keeps the ratio positive even if the start height were much larger
                // than the width.
                _aspectAtStart = Math.Max(0.0001, (double)_resizeStartBounds.Width / _resizeStartBounds.Height);
            }
        }

        // MouseUp ends resize
        private void VideoUIControl_MouseUp(object sender, MouseEventArgs e)
        {
            // Clears both flags on any button's release, so a grip resize sharing _resizing also
            // ends here when the event reaches this handler.
            _resizing = false;
            _resizeDir = ResizeDirection.None;
            Cursor.Current = Cursors.Default;
        }

        // Core resize logic; maintains the aspect ratio from resize start and does manual movement as needed.
        private void ResizeControl()
        {
            // The direction was fixed at MouseDown; each move reapplies the total cursor travel to
            // the start bounds.
            if (!_resizing) return;

            // Screen-coordinate deltas from the press point; for Left and Top they are subtracted,
            // so dragging outward makes them negative and grows the control.
            int dx = Cursor.Position.X - _resizeStartMouse.X;
            int dy = Cursor.Position.Y - _resizeStartMouse.Y;

            Rectangle start = _resizeStartBounds;
            // Example: from 300x200 (aspect 1.5), a Left drag of dx = -30 gives 330x220 with X =
            // start.Right - 330, so the right edge stays put.
            double aspect = _aspectAtStart > 0 ? _aspectAtStart : DEFAULT_ASPECT_RATIO;

            // start from start size (use Bounds/Width/Height)
            double wIn = start.Width;
            double hIn = start.Height;

            switch (_resizeDir)
            {
                case ResizeDirection.Right:
                    wIn = start.Width + dx;
                    hIn = wIn / aspect;
                    break;
                case ResizeDirection.Left:
                    wIn = start.Width - dx;
                    hIn = wIn / aspect;
                    break;
                case ResizeDirection.Bottom:
                    hIn = start.Height + dy;
                    wIn = hIn * aspect;
                    break;
                case ResizeDirection.Top:
                    hIn = start.Height - dy;
                    wIn = hIn * aspect;
                    break;
                case ResizeDirection.BottomRight:
                    wIn = start.Width + dx;
                    hIn = wIn / aspect;
                    break;
                case ResizeDirection.TopLeft:
                    wIn = start.Width - dx;
                    hIn = wIn / aspect;
                    break;
                case ResizeDirection.TopRight:
                    hIn = start.Height - dy;
                    wIn = hIn * aspect;
                    break;
                case ResizeDirection.BottomLeft:
                    wIn = start.Width - dx;
                    hIn = wIn / aspect;
                    break;
            }

            // Corner directions follow a single axis: TopRight uses dy, the other corners use dx,
            // and the ratio supplies the other dimension.
            var clamped = ClampSizeWithAspect(wIn, hIn, aspect);
            int wOut = clamped.Item1;
            int hOut = clamped.Item2;

            // Adjust top-left to keep the opposite point anchored
            int newX = start.X;
            int newY = start.Y;

            // Recomputing X or Y from the start's Right or Bottom keeps the opposite edge fixed
            // even when clamping changes the size.
            switch (_resizeDir)
            {
                case ResizeDirection.Left:
                case ResizeDirection.BottomLeft:
                    newX = start.Right - wOut;  // anchor Right
                    break;
                case ResizeDirection.Top:
                case ResizeDirection.TopRight:
                    newY = start.Bottom - hOut; // anchor Bottom
                    break;
                case ResizeDirection.TopLeft:
                    newX = start.Right - wOut;  // anchor Right
                    newY = start.Bottom - hOut; // anchor Bottom
                    break;
                    // BottomRight keeps TL => default
            }

            this.SetBounds(newX, newY, wOut, hOut);
        }

        // Returns clamped {w,h} to [MIN..MAX] while keeping aspect ratio and bounds
        private (int, int) ClampSizeWithAspect(double wIn, double hIn, double aspect)
        {
            // Clamp width first, then height, then re-derive both to maintain exact ratio
            double wClamped = Math.Max(MIN_WIDTH, Math.Min(MAX_WIDTH, wIn));
            // Example with MAX 1920x1080, aspect 1.5 and a requested width of 5000: the width
            // clamps to 1920, the height 1280 is too tall, so it becomes 1080 and the width 1620.
            double hFromW = wClamped / aspect;

            // If height is out of bounds, clamp height and re-derive width
            if (hFromW < MIN_HEIGHT)
            {
                // Example with aspect 2.0 and width 230: the height 115 is below 150, so it
                // becomes 150 and the width 300.
                hFromW = MIN_HEIGHT;
                wClamped = hFromW * aspect;
            }
            else if (hFromW > MAX_HEIGHT)
            {
                hFromW = MAX_HEIGHT;
                wClamped = hFromW * aspect;
            }

            // Final width clamp with re-derivation
            wClamped = Math.Max(MIN_WIDTH, Math.Min(MAX_WIDTH, wClamped));
            // The width bounds are applied last and the height follows from them. With an extreme
            // ratio, such as 10 with MAX_WIDTH 1000, the result is 1000x100, below MIN_HEIGHT.
            hFromW = wClamped / aspect;

            int w = (int)Math.Round(wClamped);
            int h = (int)Math.Round(hFromW);

            // Non-negative guard
            w = Math.Max(1, w);
            // Both values are kept at 1 or more before they go to SetBounds.
            h = Math.Max(1, h);

            return (w, h);
        }
        #endregion

        #region icon initialization
        /// <summary>
        /// In WinForms, docked controls are laid out in reverse order of addition. Adding
        /// ContentContainer (Fill) before the Top status bar lets it take only the space under the
        /// bar. In the bar, Settings, Connect and the SD trigger end up left to right, and Close
        /// sits at the far right. The SizeChanged handler added at the end keeps the grip 2 px
        /// inside the bottom-right corner.
        /// </summary>
        private void InitializeComponent()
        {
            this.videoUIStatusBar = new System.Windows.Forms.Panel();
            this.BTN_Settings = new System.Windows.Forms.PictureBox();
            this.BTN_Connect = new System.Windows.Forms.PictureBox();
            this.btn_SDCardMenuTrigger = new System.Windows.Forms.PictureBox();
            this.SwapDockLocation = new System.Windows.Forms.PictureBox();
            this.BTN_SwapControls = new System.Windows.Forms.PictureBox();
            this.BTN_Close = new System.Windows.Forms.PictureBox();
            this.ContentContainer = new System.Windows.Forms.Panel();
            this.darkContextMenu1 = new DarkUI.Controls.DarkContextMenu();
            this._resizeGrip = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // videoUIStatusBar
            // 
            this.videoUIStatusBar.BackColor = System.Drawing.Color.White;
            this.videoUIStatusBar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.videoUIStatusBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.videoUIStatusBar.Location = new System.Drawing.Point(0, 0);
            this.videoUIStatusBar.Name = "videoUIStatusBar";
            this.videoUIStatusBar.Size = new System.Drawing.Size(407, 25);
            this.videoUIStatusBar.TabIndex = 0;
            // 
            // BTN_Settings
            // 
            this.BTN_Settings.Dock = System.Windows.Forms.DockStyle.Left;
            this.BTN_Settings.Image = global::VideoPlugin.Properties.Resources.setting;
            this.BTN_Settings.Location = new System.Drawing.Point(0, 0);
            this.BTN_Settings.Name = "BTN_Settings";
            this.BTN_Settings.Size = new System.Drawing.Size(23, 23);
            this.BTN_Settings.TabIndex = 2;
            this.BTN_Settings.TabStop = false;
            // 
            // btn_SDCardMenuTrigger
            //
            this.btn_SDCardMenuTrigger.Dock = System.Windows.Forms.DockStyle.Left;
            this.btn_SDCardMenuTrigger.Image = global::VideoPlugin.Properties.Resources.sd_inactive_light;
            this.btn_SDCardMenuTrigger.Location = new System.Drawing.Point(48, 0);
            this.btn_SDCardMenuTrigger.Name = "btn_SDCardMenuTrigger";
            this.btn_SDCardMenuTrigger.Size = new System.Drawing.Size(23, 23);
            // 
            // BTN_Connect
            // 
            this.BTN_Connect.Dock = System.Windows.Forms.DockStyle.Left;
            this.BTN_Connect.Image = global::VideoPlugin.Properties.Resources.play;
            this.BTN_Connect.Location = new System.Drawing.Point(23, 0);
            this.BTN_Connect.Name = "BTN_Connect";
            this.BTN_Connect.Size = new System.Drawing.Size(23, 23);
            this.BTN_Connect.TabIndex = 1;
            this.BTN_Connect.TabStop = false;
            // 
            // BTN_Close
            // 
            this.BTN_Close.Dock = System.Windows.Forms.DockStyle.Right;
            this.BTN_Close.Image = global::VideoPlugin.Properties.Resources.close;
            this.BTN_Close.Location = new System.Drawing.Point(382, 0);
            this.BTN_Close.Name = "BTN_Close";
            this.BTN_Close.Size = new System.Drawing.Size(23, 23);
            this.BTN_Close.TabIndex = 4;
            this.BTN_Close.TabStop = false;
            // 
            // BTN_SwapControls
            // 
            this.BTN_SwapControls.Dock = System.Windows.Forms.DockStyle.Right;
            this.BTN_SwapControls.Image = global::VideoPlugin.Properties.Resources.maximize;
            this.BTN_SwapControls.Location = new System.Drawing.Point(359, 0);
            this.BTN_SwapControls.Name = "BTN_SwapControls";
            this.BTN_SwapControls.Size = new System.Drawing.Size(23, 23);
            this.BTN_SwapControls.TabIndex = 5;
            this.BTN_SwapControls.TabStop = false;
            // 
            // SwapDockLocation
            // 
            this.SwapDockLocation.Dock = System.Windows.Forms.DockStyle.Right;
            this.SwapDockLocation.ErrorImage = null;
            this.SwapDockLocation.Image = global::VideoPlugin.Properties.Resources.videoplayerSwapDockLocation_dark;
            this.SwapDockLocation.ImageLocation = "";
            this.SwapDockLocation.Location = new System.Drawing.Point(340, 0);
            this.SwapDockLocation.Name = "SwapDockLocation";
            this.SwapDockLocation.Size = new System.Drawing.Size(19, 23);
            this.SwapDockLocation.TabIndex = 6;
            this.SwapDockLocation.TabStop = false;
           
            // 
            // videoUIStatusBar
            // 
            this.videoUIStatusBar.Controls.Add(this.SwapDockLocation);
            this.videoUIStatusBar.Controls.Add(this.BTN_SwapControls);
            this.videoUIStatusBar.Controls.Add(this.BTN_Close);
            this.videoUIStatusBar.Controls.Add(this.btn_SDCardMenuTrigger);
            this.videoUIStatusBar.Controls.Add(this.BTN_Connect);
            this.videoUIStatusBar.Controls.Add(this.BTN_Settings);
            // 
            // ContentContainer
            // 
            this.ContentContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ContentContainer.Location = new System.Drawing.Point(0, 25);
            this.ContentContainer.Name = "ContentContainer";
            this.ContentContainer.TabIndex = 1;
            // 
            // darkContextMenu1
            // 
            ((System.Windows.Forms.ToolStrip)(this.darkContextMenu1)).BackColor = System.Drawing.Color.FromArgb(60, 63, 65);
            ((System.Windows.Forms.ToolStrip)(this.darkContextMenu1)).ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.darkContextMenu1.Name = "darkContextMenu1";
            this.darkContextMenu1.Size = new System.Drawing.Size(61, 4);
            // 
            // SDCardMenu
            // 
            this.SDCardMenu = new System.Windows.Forms.ContextMenuStrip();

            
            // 
            // _resizeGrip
            // 
            this._resizeGrip.Size = new System.Drawing.Size(12, 12);
            this._resizeGrip.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
            this._resizeGrip.BackColor = System.Drawing.Color.Transparent;
            this._resizeGrip.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this._resizeGrip.Location = new System.Drawing.Point(
                this.Width - _resizeGrip.Width - 2,
                this.Height - _resizeGrip.Height - 2);
            this._resizeGrip.Name = "_resizeGrip";
            // 
            // VideoUIControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ForeColor = System.Drawing.Color.FromArgb(66, 77, 95);
            this.Name = "VideoUIControl";
            this.Size = new System.Drawing.Size(407, 289);
            this.Controls.Add(this.ContentContainer);
            this.Controls.Add(this.videoUIStatusBar);
            this.Controls.Add(this._resizeGrip);
            // Keep it anchored on resize
            this.SizeChanged += (s, e) =>
            {
                _resizeGrip.Location = new System.Drawing.Point(
                    this.ClientSize.Width - _resizeGrip.Width - 2,
                    this.ClientSize.Height - _resizeGrip.Height - 2);
            };
            this.ResumeLayout(false);
        }
        #endregion

        #region wiping SD card

        /// <summary>
        /// Static fields, so the key paths are built once from GetDocumentsPath and shared by all
        /// instances.
        /// </summary>
        static string localKeysDirPath = Path.Combine(ConnectionManager.GetDocumentsPath, "mykeys");
        static string myPublicKeyPath = Path.Combine(localKeysDirPath, "public.pem");
        static string myPrivateKeyPath = Path.Combine(localKeysDirPath, "private.pem");
        /// <summary>
        /// Connects with CurrentSetting's host and SD credentials on port 22 and clears the
        /// recordings folder.
        /// </summary>
        private void WipeSDCard()
        {
            try
            {
                // use ssh to rm all files and folders to clean SD
                SftpOperations sftpOps = new SftpOperations(CurrentSetting.MavlinkHost, CurrentSetting.SDUser, CurrentSetting.SDPassw, 22);
                sftpOps.DeleteAllFilesAndDirectories("/recordings"); 
            }
            catch (Exception)
            {
                showmessageBox("wiping SD card failed!");
                // Shows a message and rethrows, so the menu handler stops before the key upload
                // and reboot and shows its own message as well.
                throw;
            }
        }

        /// <summary>
        /// Creates the key folder if needed, then uploads the public key only when GenerateKeys
        /// returns true. A failed upload shows a message instead of throwing, so the caller
        /// continues to the reboot.
        /// </summary>
        private void uploadNewRSAKey()
        {
            // Ensure local key directory exists
            if (!Directory.Exists(localKeysDirPath))
            {
                Directory.CreateDirectory(localKeysDirPath);
            }
            if (TripEncryption.GenerateKeys(localKeysDirPath)) // new keys generated, so:
            {
                // stash copy of local public to remote SD
                SftpOperations sftpOps = new SftpOperations(CurrentSetting.MavlinkHost, CurrentSetting.SDUser, CurrentSetting.SDPassw, 22);
                try
                {
                    // The upload target is inside the folder WipeSDCard just cleared, so the key
                    // upload must come after the wipe.
                    sftpOps.UploadOneFile(myPublicKeyPath, "/recordings/public.pem");
                }
                catch (Exception)
                {
                    showmessageBox("failed to write to SD card");
                }
            }
        }

        /// <summary>
        /// Non-modal and topmost; the caller continues straight away, so several messages can be
        /// open at once.
        /// </summary>
        private void showmessageBox(string text)
        {
            ImportantMessage thirdForm = new ImportantMessage()
            {
                StartPosition = FormStartPosition.CenterScreen,
                TopMost = true
            };
            thirdForm.label1.Text = text;
            thirdForm.Show();
        }

        /// <summary>
        /// Returns false without sending when MainView has no connection; the menu handler does not
        /// check the result.
        /// </summary>
        private bool RebootTrip()
        {
            var mav = MainView.MavConnection;
            if (mav != null)
            {
                // Addressed to the system ID stored in CurrentSetting with component 0, and sent
                // as a raw message without waiting for a reply.
                var command = new UasCommandLong
                {
                    TargetSystem = CurrentSetting.MavlinkSystemID,
                    TargetComponent = 0,
                    Command = MavCmd.AIRLINKER_ACTION,
                    Param1 = 20f,
                    Param2 = 0f,
                    Param3 = 0f,
                    Param4 = 0f,
                    Param5 = 0f,
                    Param6 = 0f,
                    Param7 = 0f

                };

                mav.SendMessage(command);
                return true;
            }

            return false;
        }
        

        /// <summary>
        /// Shared between the UI thread and the loop: stopping only clears the flag.
        /// </summary>
        Thread _passwordThread;
        bool _passwordThreadRunning;
        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive on exit.
        /// </summary>
        private void passwordThreadStart() 
        {
            _passwordThread = new Thread(passwordThreadLoop)
            {
                IsBackground = true,
                Priority = ThreadPriority.Normal,
                Name = "Password Thread"
            };
            _passwordThreadRunning = true;
            _passwordThread.Start();
        }

        /// <summary>
        /// Checks the flag once a second, so after passwordThreadStop it can take up to about a
        /// second to end.
        /// </summary>
        private void passwordThreadLoop()
        {
            while(_passwordThreadRunning) 
            {
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Does not join or wait for the thread.
        /// </summary>
        private void passwordThreadStop()
        {
            _passwordThreadRunning = false;
        }

        #endregion

    }
}
