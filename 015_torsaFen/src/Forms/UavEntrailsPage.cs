/*
 * Shows and edits which device profile runs on each UART socket of the connected UAV, and which
 * variant each parameter set uses. Rows come from the vehicle's sockets configuration when it is
 * loaded, else from the parameter descriptions for the CFG_UARTx parameters the UAV reports.
 * TakeFromUav or LoadSet fills the drop-downs, FindProblems checks the selection rules, and
 * WriteToUav sends every page value with SetParam. A 500 ms timer runs RefreshPage, which colours
 * rows, watches a pending write until it is confirmed or times out, asks again for missing
 * parameters and closes the page once the UAV is armed. Rows must exist before any filling, so the
 * constructor builds the layout first; the shared filling flag keeps change handlers quiet during
 * programmatic fills.
 */
using DarkUI.Controls;
using DarkUI.Docking;
using DarkUI.Forms;
using torsaFen.SeldaTra;
using torsaFen.IxvaRex;
using MavLinkNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static torsaFen.IxvaRex.ParameterDescriptions;
using static torsaFen.IxvaRex.SocketsConfig;
using ColorSet = torsaFen.SeldaTra.ColorTheme.ColorSet;
using ColorScheme = torsaFen.SeldaTra.ColorTheme.ColorScheme;
using StatusColors = torsaFen.SeldaTra.ColorTheme.StatusColors;

namespace torsaFen.Forms {
	/// <summary>
	/// All page state lives in the sockets and sets row lists built once in the constructor; every
	/// later step reads the values back from those controls.
	/// </summary>
	public class UavEntrailsPage : DarkDocument {

		public const string PageTitle = "UAV config";

		/// <summary>
		/// Read from MainView on every access, so the page always uses the current connection;
		/// UavValue, SaveSet and Dispose allow for null, while the other members use it directly.
		/// </summary>
		private static MAVConnection Connection { get { return MainView.MavConnection; } }

		// dropdown entries: the value written, the text, and the bracket-kind flags
		private class Choice {
			public double Value;
			public string Text;
			/// <summary>
			/// FindProblems counts the sockets that have this value selected and reports each of
			/// them when the count is greater than this limit.
			/// </summary>
			public int MaxSockets; // 0 = unlimited
			/// <summary>
			/// UpdateSockets shows the baud drop-down only when the selected profile has this set;
			/// FindProblems also uses it in the Auto baud check.
			/// </summary>
			public bool UsesBaud;
			public bool BaudAuto;  // Auto is the value for this one (GNSS receivers)
			/// <summary>
			/// Decides whether UpdateSockets shows the MAVLink rate box for the socket.
			/// </summary>
			public bool UsesRate;
			/// <summary>
			/// Without a sockets configuration, the "gnss1" and "gnss2" kinds are used to build the
			/// receiver requirements in BuildSocketTable.
			/// </summary>
			public string Kind = ""; // "" = no bracket, else "driver", "mavlink", "gnss1" or "gnss2"
			public override string ToString() { return Text; }
		}

		/// <summary>
		/// One row per socket. All three parameter names are kept even when the UAV lacks the baud
		/// or rate parameter; in that case Baud is a disabled empty box or Rate a disabled panel,
		/// and the Enabled flags decide whether PageValues includes them.
		/// </summary>
		private class SocketRow {
			public string ProfileParam;
			public string BaudParam;
			public string RateParam;
			public Label Name;
			public ComboBox Profile;
			public ComboBox Baud;
			public Panel Rate;
			public DarkTextBox RateBox;
			public Label Problem;
		}

		/// <summary>
		/// One row per parameter set: its selector parameter and the drop-down of its variants.
		/// </summary>
		private class SetRow {
			public string Param;
			public Label Name;
			public ComboBox Variant;
		}

		private readonly List<SocketRow> sockets = new List<SocketRow>();
		private readonly List<SetRow> sets = new List<SetRow>();
		/// <summary>
		/// BuildSocketTable fills this while it runs, and BuildLayout reads it afterwards to list
		/// what was left out.
		/// </summary>
		private readonly List<string> notShown = new List<string>();
		private readonly SocketsConfig config = VehicleSocketsConfig.Config;
		/// <summary>
		/// Replaced by the configuration's rules; it stays empty when no sockets configuration is
		/// used.
		/// </summary>
		private List<ExcludedPair> excludedPairs = new List<ExcludedPair>();
		/// <summary>
		/// Each pair means: a socket with the key profile needs some socket with the value profile.
		/// </summary>
		private List<KeyValuePair<double, double>> requirements = new List<KeyValuePair<double, double>>(); // profile needs profile at least once
		private readonly ToolTip toolTip = new ToolTip { AutoPopDelay = 20000 };
		/// <summary>
		/// Each tick runs RefreshPage, which also checks a pending write and the arming state.
		/// </summary>
		private readonly System.Windows.Forms.Timer refreshTimer = new System.Windows.Forms.Timer { Interval = 500 };
		/// <summary>
		/// Starts at construction, so the first re-request of missing parameters comes more than 5
		/// s after the page opens.
		/// </summary>
		private DateTime unlistedAskedAt = DateTime.Now;
		private string lastMessage = "";

		/// <summary>
		/// Group 1 is the socket number, which SocketParamsOnUav sorts by.
		/// </summary>
		private static readonly Regex SocketParam = new Regex(@"^CFG_UART(\d+)_PROF$");
		private static readonly Regex AnySocketParam = new Regex(@"^CFG_UART\d+_(PROF|BAUD|MRATE)$");
		/// <summary>
		/// Splits a profile text such as "(2 MV) Telemetry" into a limit (2), a bracket word (MV)
		/// and the shown text (Telemetry); MakeChoice turns these into a Choice.
		/// </summary>
		private static readonly Regex ProfileRule = new Regex(@"^\((\d+)\s+(\w+)\)\s*(.*)$");
		private static readonly Dictionary<string, string> KindOfBracket = new Dictionary<string, string>
			{ { "MV", "mavlink" }, { "DRV", "driver" }, { "GNSS1", "gnss1" }, { "GNSS2", "gnss2" } };

		private const string SetsGroup = "GD parameter sets";
		private const int SocketNameWidth = 210;
		private const int ProfileWidth = 220;
		private const int BaudWidth = 110;
		private const int RateBoxWidth = 60;
		private const int TextWidth = 640; // the note texts' wrap width

		private DarkLabel statusLabel;
		private DarkButton writeButton;
		private FlowLayoutPanel content;

		/// <summary>
		/// TakeFromUav and LoadSet set this; the SelectedIndexChanged handlers then skip
		/// UpdateSockets, and the caller runs it once when done.
		/// </summary>
		private bool filling;             // the lists are drawn from the UAV's values: no reaction
		/// <summary>
		/// When set, Close skips the question about unwritten values; AskForReboot and
		/// CloseBecauseArmed set it.
		/// </summary>
		private bool closingWithoutQuestion;
		/// <summary>
		/// Set by Close before the base close, so RefreshPage does nothing more and CheckWrite does
		/// not restart the timer.
		/// </summary>
		private bool closed;
		/// <summary>
		/// Non-null while a write is pending: the Write button is disabled, and CheckWrite compares
		/// these values with the UAV's on each tick.
		/// </summary>
		private List<KeyValuePair<string, double>> writing; // page values waiting for the UAV's confirmation
		private DateTime writeStarted;
		/// <summary>
		/// Seconds CheckWrite waits for the UAV to report all written values before it reports the
		/// unconfirmed ones.
		/// </summary>
		private const double WriteTimeoutS = 10;

		/// <summary>
		/// Returns the first reason that applies, in the order connection, arming, parameters
		/// received, or null when none applies.
		/// </summary>
		public static string WhyNotNow() {
			if (!torsaFen.TorteVio.SafetyCheck.UavConnected) { return "No UAV connected."; }
			if (Connection.CurrentState.IsVehicleArmed) { return "The UAV is armed: its devices are set only while it is disarmed."; }
			if (!torsaFen.TorteVio.SafetyCheck.AllParametersReceived) { return "The UAV's parameters are not all received yet."; }
			return null;
		}

		/// <summary>
		/// Null as soon as the UAV reports at least one socket profile parameter: with a
		/// configuration, one of its sockets; without one, any name matching CFG_UARTx_PROF.
		/// </summary>
		public static string WhyNothingToShow() {
			if (!SocketParamsOnUav(VehicleSocketsConfig.Config).Any()) {
				return "The UAV's firmware has no UART profiles (no parameter CFG_UARTx_PROF).";
			}
			return null;
		}

		// the page's parameters the UAV has not reported
		public static List<string> UnlistedParameters() {
			SocketsConfig socketsConfig = VehicleSocketsConfig.Config;
			IEnumerable<string> names = socketsConfig != null
				? socketsConfig.Sockets.SelectMany(s => new string[] { s.ProfileParameter, s.BaudParameter, s.RateParameter })
					.Concat(socketsConfig.ParameterSets.Select(set => set.Selector))
				: ParameterDescriptions.All().Values.Where(d => AnySocketParam.IsMatch(d.Name) || d.Group == SetsGroup).Select(d => d.Name);
			return names.Where(name => Connection.ParamList[name] == null).ToList();
		}

		/// <summary>
		/// BuildLayout must come before TakeFromUav because filling works on the rows it creates;
		/// Dispose removes the arming handler added here.
		/// </summary>
		public UavEntrailsPage() {
			DockText = PageTitle;
			Padding = new Padding(5);
			Size = new Size(830, 720);
			BuildLayout();
			TakeFromUav();
			Connection.OnArmingStateChanged += OnArmingStateChanged;
			refreshTimer.Tick += delegate { RefreshPage(); };
			refreshTimer.Start();
		}

		private void BuildLayout() {
			// buttons, then the status line, then the scrolling list
			FlowLayoutPanel buttons = new FlowLayoutPanel {
				Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
				Padding = new Padding(0, 4, 0, 4), WrapContents = true
			};
			// Kept in a field because RefreshPage enables it only while connected and no write is
			// pending.
			writeButton = MakeButton("Write to UAV", delegate { WriteToUav(); });
			buttons.Controls.Add(writeButton);
			// Replaces all page edits with the UAV's current values.
			buttons.Controls.Add(MakeButton("Take from UAV", delegate { TakeFromUav(); ShowStatus("Page filled with the UAV's values."); }));
			buttons.Controls.Add(MakeButton("Save set...", delegate { SaveSet(); }));
			buttons.Controls.Add(MakeButton("Load set...", delegate { LoadSet(); }));
			// Calls the overridden Close, which may ask about unwritten values.
			buttons.Controls.Add(MakeButton("Close", delegate { Close(); }));

			statusLabel = new DarkLabel {
				Dock = DockStyle.Top, AutoSize = false, Height = 44, Padding = new Padding(4, 3, 0, 0)
			};

			content = new FlowLayoutPanel {
				Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown,
				WrapContents = false, Padding = new Padding(4, 0, 0, 0)
			};

			DarkLabel socketsHeading = Heading("Sockets");
			// The heading's tooltip names where the socket profiles and the descriptions came
			// from.
			toolTip.SetToolTip(socketsHeading,
				(config != null ? "Sockets configuration: " + VehicleMetadata.SocketsConfigFile.Source : NoConfigurationNote()) +
				"\nParameter descriptions: " + ParameterDescriptions.SourceText);
			content.Controls.Add(socketsHeading);
			content.Controls.Add(WrappingLabel(
				"Which device runs on which socket of the UAV. \"None\" leaves the socket to PX4's own port parameters. The UAV takes the values at its next boot; a device it refuses is reported on its boot console.", TextWidth));
			if (config == null) {
				content.Controls.Add(WrappingLabel(NoConfigurationNote(), TextWidth));
			}
			content.Controls.Add(BuildSocketTable());

			content.Controls.Add(Heading("Parameter sets"));
			content.Controls.Add(WrappingLabel(
				"Which variant of each parameter set the UAV applies at every boot.", TextWidth));
			content.Controls.Add(BuildSetTable());

			// notShown is filled by BuildSocketTable above, so this check has to come after it.
			if (notShown.Count > 0) {
				content.Controls.Add(WrappingLabel(
					"Not shown, torsaFen's parameter descriptions do not know them: " + string.Join(", ", notShown), TextWidth));
			}

			// add the fill first, then the docked controls
			Controls.Add(content);
			// With the status line and the buttons both docked Top, the control added last is
			// docked first and takes the topmost place, which puts the buttons above the status
			// line.
			Controls.Add(statusLabel);
			Controls.Add(buttons);
		}

		// why no sockets configuration is used
		private static string NoConfigurationNote() {
			VehicleMetadataFile file = VehicleMetadata.SocketsConfigFile;
			string why = file.Status == VehicleMetadataFile.State.NotInFirmware ? "This firmware has no sockets configuration"
				: (VehicleSocketsConfig.Problem != null ? "The UAV's sockets configuration cannot be used (" + VehicleSocketsConfig.Problem + ")"
				: "The UAV's sockets configuration could not be read (" + file.Source + ")");
			return why + ": profiles from the parameter descriptions; torsaFen checks only the limits in the profile names and that GNSS receiver 2 has a GNSS receiver 1.";
		}

		/// <summary>
		/// Two paths: with a configuration, rows and rules come from it; without one, rows come
		/// from the descriptions and the only rule added is that each GNSS receiver 2 option needs
		/// a receiver 1 option.
		/// </summary>
		private TableLayoutPanel BuildSocketTable() {
			TableLayoutPanel table = NewTable("Socket", "Device", "Baud rate", "MAVLink data\nrate, B/s");
			List<Choice> options;

			if (config != null) {
				// Only sockets whose profile parameter the UAV reports get a row.
				foreach (SocketsConfig.Socket socket in config.Sockets.Where(s => Connection.ParamList[s.ProfileParameter] != null)) {
					ComboBox profiles = new ComboBox {
						DropDownStyle = ComboBoxStyle.DropDownList, Width = ProfileWidth, Margin = new Padding(3, 3, 8, 3)
					};
					// Value 0 is always the first entry, so an unset socket has something to show.
					profiles.Items.Add(new Choice { Value = 0, Text = NoProfileText(socket.ProfileParameter) });
					foreach (SocketsConfig.Profile profile in config.Profiles) {
						profiles.Items.Add(new Choice {
							Value = profile.Number, Text = profile.Name, MaxSockets = profile.MaxUarts,
							Kind = profile.Kind, UsesBaud = profile.UsesBaud, BaudAuto = profile.BaudAuto, UsesRate = profile.UsesRate
						});
					}
					FitDropDownWidth(profiles, ProfileWidth);
					AddSocketRow(table, socket.Name, socket.Name + ": " + socket.Device + ", " + socket.ProfileParameter,
						socket.ProfileParameter, socket.BaudParameter, socket.RateParameter, profiles);
				}
				// the configuration's own selection rules
				excludedPairs = config.Rules.ExcludedPairs;
				requirements = config.Rules.Requires
					.Select(r => new KeyValuePair<double, double>(r.Profile, r.Required)).ToList();
				// Returning here means the GNSS requirement below is never added when a
				// configuration is used.
				return table;
			}

			// no usable sockets configuration: every socket parameter of the UAV, options from the descriptions document
			foreach (string socketParam in SocketParamsOnUav(null)) {
				Description profileText = ParameterDescriptions.Find(socketParam);
				// A socket parameter with no description, or one without options, is listed under
				// notShown instead of getting a row.
				if (profileText == null || profileText.Values.Count == 0) {
					notShown.Add(socketParam);
					continue;
				}
				// Derives the sibling names, e.g. "CFG_UART3_PROF" gives the basis "CFG_UART3",
				// then "CFG_UART3_BAUD" and "CFG_UART3_MRATE".
				string basis = socketParam.Substring(0, socketParam.Length - "_PROF".Length);
				AddSocketRow(table, profileText.ShortText, socketParam + "\n" + profileText.LongText,
					socketParam, basis + "_BAUD", basis + "_MRATE", MakeDropdown(profileText, ProfileWidth));
			}
			// a GNSS receiver 2 needs a GNSS receiver 1
			options = sockets.Count > 0
				? sockets[0].Profile.Items.Cast<Choice>().ToList() : new List<Choice>();
			// Adds one requirement for each pair of a gnss2 option and a gnss1 option.
			foreach (Choice ofOne in options.Where(c => c.Kind == "gnss2")) {
				foreach (Choice forOne in options.Where(c => c.Kind == "gnss1")) {
					requirements.Add(new KeyValuePair<double, double>(ofOne.Value, forOne.Value));
				}
			}
			return table;
		}

		// the "none" entry of a profile drop-down (its caption the description's option 0)
		private static string NoProfileText(string profileParam) {
			Description profile = ParameterDescriptions.Find(profileParam);
			string text = profile == null ? null : profile.Values.FirstOrDefault(v => v.Key == 0).Value;
			return !string.IsNullOrEmpty(text) ? text : "None";
		}

		/// <summary>
		/// Builds one socket's controls, wires their change handlers and places them in two table
		/// rows.
		/// </summary>
		private void AddSocketRow(TableLayoutPanel table, string name, string nameTooltip,
				string profileParam, string baudParam, string rateParam, ComboBox profiles) {
			SocketRow socket = new SocketRow { ProfileParam = profileParam, BaudParam = baudParam, RateParam = rateParam, Profile = profiles };
			socket.Name = WrappingLabel(name, SocketNameWidth);
			toolTip.SetToolTip(socket.Name, nameTooltip);
			// The tooltip follows every change; the rule check runs only for user changes, not
			// while filling.
			socket.Profile.SelectedIndexChanged += delegate {
				toolTip.SetToolTip(socket.Profile, Selected(socket.Profile)?.Text ?? "");
				if (!filling) { UpdateSockets(); }
			};

			Description baudText = ParameterDescriptions.Find(baudParam);
			// A baud drop-down is made only when the description has options and the UAV reports
			// the parameter; otherwise a disabled empty box stands in, which SetPageValue and
			// PageValues skip.
			bool hasBaud = baudText != null && baudText.Values.Count > 0 && Connection.ParamList[baudParam] != null;
			socket.Baud = hasBaud ? MakeDropdown(baudText, BaudWidth)
				: new ComboBox { Enabled = false, Width = BaudWidth };
			if (hasBaud) {
				socket.Baud.SelectedIndexChanged += delegate {
					ShowSelectedInTooltip(socket.Baud, baudText);
					if (!filling) { UpdateSockets(); }
				};
			}

			socket.Rate = MakeRateBox(socket);

			socket.Problem = WrappingLabel("", 620);
			socket.Problem.Visible = false;

			// Row 0 holds the headers, so socket k uses row 1 + 2k and its problem line row 2 +
			// 2k: the third socket (k = 2) uses rows 5 and 6.
			int row = 1 + 2 * sockets.Count; // each socket: its controls, then its problem line
			table.Controls.Add(socket.Name, 0, row);
			table.Controls.Add(socket.Profile, 1, row);
			table.Controls.Add(socket.Baud, 2, row);
			table.Controls.Add(socket.Rate, 3, row);
			table.Controls.Add(socket.Problem, 0, row + 1);
			// The problem text spans all four columns under its socket.
			table.SetColumnSpan(socket.Problem, 4);
			sockets.Add(socket);
		}

		// the MAVLink data rate: a whole number within the description's limits, checked on leaving the box or on Enter
		private Panel MakeRateBox(SocketRow socket) {
			FlowLayoutPanel rateRow = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(3, 3, 8, 3) };
			socket.RateBox = new DarkTextBox { Width = RateBoxWidth };
			rateRow.Controls.Add(socket.RateBox);
			Description rateText = ParameterDescriptions.Find(socket.RateParam);
			// A disabled panel makes PageValues leave the rate out.
			if (rateText == null || Connection.ParamList[socket.RateParam] == null) {
				rateRow.Enabled = false;
				return rateRow;
			}
			toolTip.SetToolTip(socket.RateBox, rateText.ShortText + ", 0 = automatic\n" + rateText.LongText);

			// NumberStyles.Integer rejects "12.5", and each limit is checked only when the
			// description has it. With Min 0 and Max 1000, " 250 " is accepted and stored as
			// "250", while "1500" shows the allowed range and puts the box back to its last
			// accepted text.
			void checkRate() {
				double rate;
				bool valid = double.TryParse(socket.RateBox.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out rate)
					&& (!rateText.Min.HasValue || rate >= rateText.Min.Value)
					&& (!rateText.Max.HasValue || rate <= rateText.Max.Value);
				if (!valid) {
					// back to the last accepted value
					toolTip.Show(string.Format("Allowed: a whole number from {0} to {1} {2}", rateText.Min.GetValueOrDefault(), rateText.Max, rateText.Units),
						socket.RateBox, 0, socket.RateBox.Height, 4000);
					// Tag holds the last accepted text, or "0" when nothing has been accepted yet.
					socket.RateBox.Text = socket.RateBox.Tag as string ?? "0";
					return;
				}
				socket.RateBox.Text = rate.ToString(CultureInfo.InvariantCulture);
				// The accepted text is also what PageValues falls back to while the box holds
				// something unparsable.
				socket.RateBox.Tag = socket.RateBox.Text;
			}

			socket.RateBox.Leave += delegate { checkRate(); };
			socket.RateBox.KeyDown += delegate (object sender, KeyEventArgs e) {
				if (e.KeyCode == Keys.Return) {
					checkRate();
					// Keeps the Enter key from being processed further by the box once the value
					// is checked.
					e.SuppressKeyPress = true;
				}
			};
			return rateRow;
		}

		private TableLayoutPanel BuildSetTable() {
			// Row numbering starts at 1 because NewTable puts the headers in row 0.
			TableLayoutPanel table = NewTable("Parameter set", "Variant");
			int row = 1;
			if (config != null) {
				foreach (SocketsConfig.ParameterSet set in config.ParameterSets.Where(
						s => Connection.ParamList[s.Selector] != null)) {
					ComboBox variants = new ComboBox {
						DropDownStyle = ComboBoxStyle.DropDownList, Width = ProfileWidth, Margin = new Padding(3, 3, 8, 3)
					};
					foreach (SocketsConfig.Variant variant in set.Variants) {
						variants.Items.Add(new Choice { Value = variant.Number, Text = variant.Name });
					}
					FitDropDownWidth(variants, ProfileWidth);
					SetRow row0 = new SetRow {
						Param = set.Selector,
						Name = WrappingLabel(set.Name, SocketNameWidth),
						Variant = variants
					};
					toolTip.SetToolTip(row0.Name, set.Name + ": " + set.Selector);
					// Configuration variants have no description, so the tooltip holds only the
					// variant's text.
					row0.Variant.SelectedIndexChanged += delegate {
						toolTip.SetToolTip(row0.Variant, Selected(row0.Variant)?.Text ?? "");
					};
					table.Controls.Add(row0.Name, 0, row);
					table.Controls.Add(row0.Variant, 1, row);
					row++;
					sets.Add(row0);
				}
			} else {
				// the UAV's own set parameters, descriptions from the descriptions document
				foreach (Description eachSet in ParameterDescriptions.InGroup(SetsGroup)) {
					// Sets the UAV does not report, or that have no options, get no row.
					if (Connection.ParamList[eachSet.Name] == null || eachSet.Values.Count == 0) { continue; }
					SetRow row0 = new SetRow {
						Param = eachSet.Name,
						Name = WrappingLabel(eachSet.ShortText, SocketNameWidth),
						Variant = MakeDropdown(eachSet, ProfileWidth)
					};
					toolTip.SetToolTip(row0.Name, eachSet.Name + "\n" + eachSet.LongText);
					row0.Variant.SelectedIndexChanged += delegate { ShowSelectedInTooltip(row0.Variant, eachSet); };
					table.Controls.Add(row0.Name, 0, row);
					table.Controls.Add(row0.Variant, 1, row);
					row++;
					sets.Add(row0);
				}
			}
			// Only when no set row was added does the table get the "None" line across both
			// columns.
			if (sets.Count == 0) {
				Label none = WrappingLabel("None on this UAV.", TextWidth);
				table.Controls.Add(none, 0, row);
				table.SetColumnSpan(none, 2);
			}
			return table;
		}

		// the UAV's socket parameters: from the sockets configuration, else from the parameters' own list (any CFG_UARTx_PROF,
		// sorted by its number)
		private static List<string> SocketParamsOnUav(SocketsConfig config) {
			if (config != null) {
				return config.Sockets.Select(s => s.ProfileParameter).Where(name => Connection.ParamList[name] != null).ToList();
			}
			return Connection.ParamList.ToArray().Select(p => p.Name)
				.Where(name => name != null && SocketParam.IsMatch(name)).OrderBy(name => int.Parse(SocketParam.Match(name).Groups[1].Value)).ToList();
		}

		// a button wide enough for its text
		private DarkButton MakeButton(string text, EventHandler onClick) {
			// The measured text width plus 24 px leaves room for the button's padding and border.
			int width = TextRenderer.MeasureText(text, Font).Width + 24;
			DarkButton button = new DarkButton {
				Text = text, AutoSize = false, Width = width, Height = 26,
				Padding = new Padding(2), Margin = new Padding(6, 3, 0, 0)
			};
			button.Click += onClick;
			return button;
		}

		private DarkLabel Heading(string text) {
			return new DarkLabel {
				Text = text, AutoSize = true, Font = new Font(Font, FontStyle.Bold),
				Margin = new Padding(3, 12, 3, 4)
			};
		}

		/// <summary>
		/// One auto-sized column per header, with the bold header labels in row 0.
		/// </summary>
		private TableLayoutPanel NewTable(params string[] headers) {
			TableLayoutPanel table = new TableLayoutPanel {
				AutoSize = true, ColumnCount = headers.Length, Padding = new Padding(0, 4, 0, 6)
			};
			for (int column = 0; column < headers.Length; column++) {
				table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
				table.Controls.Add(new DarkLabel {
					Text = headers[column], AutoSize = true, Font = new Font(Font, FontStyle.Bold),
					Margin = new Padding(3, 3, 8, 6)
				}, column, 0);
			}
			return table;
		}

		/// <summary>
		/// A maximum height of 0 leaves the height unlimited, so long text wraps to more lines.
		/// </summary>
		private static Label WrappingLabel(string text, int width) {
			// the label wraps to the width
			return new Label { Text = text, AutoSize = true, MaximumSize = new Size(width, 0), Margin = new Padding(3, 5, 8, 5) };
		}

		/// <summary>
		/// Without a bracket, the entry has no limit, no kind and no rate, and uses a baud for any
		/// nonzero value. With one, e.g. "(1 GNSS1) Receiver", it gives MaxSockets 1, Kind "gnss1",
		/// BaudAuto true and Text "Receiver"; an unknown bracket word leaves Kind empty but keeps
		/// the limit. Only the profile drop-down's flags are read later.
		/// </summary>
		private static Choice MakeChoice(double value, string text) {
			System.Text.RegularExpressions.Match bracket = ProfileRule.Match(text);
			if (!bracket.Success) { return new Choice { Value = value, Text = text, UsesBaud = value != 0 }; }
			// the bracket's name selects the kind
			string kind; KindOfBracket.TryGetValue(bracket.Groups[2].Value, out kind);
			return new Choice {
				Value = value, MaxSockets = int.Parse(bracket.Groups[1].Value), Kind = kind ?? "", Text = bracket.Groups[3].Value,
				UsesBaud = true, BaudAuto = kind == "gnss1" || kind == "gnss2", UsesRate = kind == "mavlink"
			};
		}

		// drop-down entries from the description itself
		private ComboBox MakeDropdown(Description description, int width) {
			ComboBox dropdown = new ComboBox {
				DropDownStyle = ComboBoxStyle.DropDownList, Width = width, Margin = new Padding(3, 3, 8, 3)
			};
			foreach (KeyValuePair<double, string> entry in description.Values) {
				dropdown.Items.Add(MakeChoice(entry.Key, entry.Value));
			}
			FitDropDownWidth(dropdown, width);
			return dropdown;
		}

		// the open drop-down list is at least as wide as its widest entry
		private static void FitDropDownWidth(ComboBox dropdown, int width) {
			int widest = dropdown.Items.Cast<Choice>()
				.Select(c => TextRenderer.MeasureText(c.Text, dropdown.Font).Width)
				.DefaultIfEmpty(0).Max() + 24; // 24 px for the scrollbar and the borders
			dropdown.DropDownWidth = Math.Max(width, widest);
		}

		/// <summary>
		/// A value not in the list is added as an "unknown (x)" entry, so the UAV's value is still
		/// shown; the entry stays in the list afterwards.
		/// </summary>
		private static void SelectValue(ComboBox dropdown, double value) {
			Choice found = dropdown.Items.Cast<Choice>().FirstOrDefault(c => SameValue(c.Value, value));
			if (found == null) {
				found = new Choice {
					Value = value, Text = "unknown (" + value.ToString(CultureInfo.InvariantCulture) + ")", UsesBaud = value != 0
				};
				dropdown.Items.Add(found);
			}
			dropdown.SelectedItem = found;
		}

		private static Choice Selected(ComboBox dropdown) { return dropdown.SelectedItem as Choice; }

		private void ShowSelectedInTooltip(ComboBox dropdown, Description description) {
			string text = Selected(dropdown)?.Text ?? "";
			toolTip.SetToolTip(dropdown,
				text + "\n\n" + description.ShortText + "\n" + description.LongText);
		}

		/// <summary>
		/// Parameter values travel as floats, so an exact comparison could fail: 3.0000001 and 3
		/// count as the same value.
		/// </summary>
		private static bool SameValue(double a, double b) { return Math.Abs(a - b) < 1e-6; }

		// the UAV's value of a parameter, when it is known
		private static double? UavValue(string param) {
			return Connection?.ParamList[param]?.GetValue();
		}

		/// <summary>
		/// The handlers stay quiet while filling; the single UpdateSockets at the end applies
		/// visibility and the rule check.
		/// </summary>
		private void TakeFromUav() {
			filling = true;
			foreach (SocketRow socket in sockets) {
				SetPageValue(socket.ProfileParam, UavValue(socket.ProfileParam));
				SetPageValue(socket.BaudParam, UavValue(socket.BaudParam));
				SetPageValue(socket.RateParam, UavValue(socket.RateParam));
			}
			foreach (SetRow row in sets) { SetPageValue(row.Param, UavValue(row.Param)); }
			filling = false;
			UpdateSockets();
		}

		/// <summary>
		/// Returns true only when a control took the value; LoadSet counts on this. A null value,
		/// or a baud whose box is disabled, returns false. Rates are rounded to whole numbers and
		/// also become the last accepted text.
		/// </summary>
		private bool SetPageValue(string param, double? value) {
			if (value == null) { return false; }
			foreach (SocketRow socket in sockets) {
				if (param == socket.ProfileParam) { SelectValue(socket.Profile, value.Value); return true; }
				if (param == socket.BaudParam) {
					if (socket.Baud.Enabled) { SelectValue(socket.Baud, value.Value); }
					return socket.Baud.Enabled;
				}
				if (param == socket.RateParam) {
					socket.RateBox.Text = Math.Round(value.Value).ToString(CultureInfo.InvariantCulture);
					socket.RateBox.Tag = socket.RateBox.Text;
					return true;
				}
			}
			foreach (SetRow row in sets) {
				if (param == row.Param) { SelectValue(row.Variant, value.Value); return true; }
			}
			return false;
		}

		// the values the page shows, what (and what only) "Write" writes
		private List<KeyValuePair<string, double>> PageValues() {
			List<KeyValuePair<string, double>> values = new List<KeyValuePair<string, double>>();
			foreach (SocketRow socket in sockets) {
				values.Add(new KeyValuePair<string, double>(socket.ProfileParam, Selected(socket.Profile).Value));
				if (socket.Baud.Enabled) { values.Add(new KeyValuePair<string, double>(socket.BaudParam, Selected(socket.Baud).Value)); }
				if (socket.Rate.Enabled) {
					double rate;
					// If the Tag cannot be parsed either, TryParse leaves rate at 0.
					if (!double.TryParse(socket.RateBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out rate)) {
						// still being typed: the last accepted value
						double.TryParse(socket.RateBox.Tag as string, NumberStyles.Float, CultureInfo.InvariantCulture, out rate);
					}
					values.Add(new KeyValuePair<string, double>(socket.RateParam, rate));
				}
			}
			foreach (SetRow row in sets) { values.Add(new KeyValuePair<string, double>(row.Param, Selected(row.Variant).Value)); }
			return values;
		}

		// the page's parameters whose shown value is not the UAV's
		private List<string> DifferentFromUav() {
			return PageValues().Where(v => UavValue(v.Key) == null || !SameValue(UavValue(v.Key).Value, v.Value)).Select(v => v.Key).ToList();
		}

		/// <summary>
		/// Only sockets with a nonzero profile take part. Each check appends its text to the
		/// socket's entry, so one socket can show several lines.
		/// </summary>
		private Dictionary<SocketRow, string> FindProblems() {
			Dictionary<SocketRow, string> problems = new Dictionary<SocketRow, string>();
			List<SocketRow> chosen = sockets.Where(s => Selected(s.Profile) != null && Selected(s.Profile).Value != 0).ToList();
			void add(SocketRow socket, string problem) {
				problems[socket] = problems.ContainsKey(socket) ? problems[socket] + "\n" + problem : problem;
			}
			List<SocketRow> socketsWith(double profile) { return chosen.Where(s => SameValue(Selected(s.Profile).Value, profile)).ToList(); }
			// the limits in the profile names
			foreach (IGrouping<double, SocketRow> group in chosen.GroupBy(s => Selected(s.Profile).Value)) {
				Choice profile = Selected(group.First().Profile);
				int count = group.Count();
				if (profile.MaxSockets != 0 && count > profile.MaxSockets) {
					foreach (SocketRow socket in group) {
						add(socket, string.Format("\"{0}\" is allowed on {1} socket(s) at most, it is chosen on {2}.", profile.Text, profile.MaxSockets, count));
					}
				}
			}
			// a profile without the needed profile on another socket
			foreach (KeyValuePair<double, double> requirement in requirements) {
				// Any socket with the required profile satisfies the requirement for all sockets
				// that need it.
				if (socketsWith(requirement.Value).Count > 0) { continue; }
				foreach (SocketRow socket in socketsWith(requirement.Key)) {
					add(socket, "\"" + Selected(socket.Profile).Text + "\" needs \"" + ProfileName(requirement.Value) + "\" on another socket.");
				}
			}
			// excluded pairs of profile option numbers
			foreach (ExcludedPair pair in excludedPairs.Where(p => p.Profiles.Count == 2)) {
				List<SocketRow> first = socketsWith(pair.Profiles[0]), second = socketsWith(pair.Profiles[1]);
				if (first.Count == 0 || second.Count == 0) { continue; }
				string problem = "\"" + ProfileName(pair.Profiles[0]) + "\" and \"" + ProfileName(pair.Profiles[1])
					+ "\" set " + string.Join(", ", pair.Parameters) + " to different values: not on two sockets at once.";
				foreach (SocketRow socket in first.Concat(second)) { add(socket, problem); }
			}
			// Auto baud rate only for the GNSS receivers
			foreach (SocketRow socket in chosen) {
				Choice profile = Selected(socket.Profile);
				Choice baud = socket.Baud.Enabled ? Selected(socket.Baud) : null;
				// A baud value of 0 counts as Auto, which only profiles with BaudAuto may use.
				if (profile.UsesBaud && !profile.BaudAuto && baud != null && baud.Value == 0) {
					add(socket, "\"" + profile.Text + "\" needs a baud rate: Auto is for the GNSS receivers only.");
				}
			}
			return problems;
		}

		// a profile option's own name for its number, from the first drop-down of the table
		private string ProfileName(double number) {
			// Looks the number up in the first row's drop-down; a number not found gives e.g.
			// "profile 7".
			Choice found = sockets.Count > 0 ? sockets[0].Profile.Items.Cast<Choice>().FirstOrDefault(c => SameValue(c.Value, number)) : null;
			return (found == null ? null : found.Text) ?? string.Format("profile {0}", number);
		}

		/// <summary>
		/// Runs after user changes and after fills: it sets the baud and rate visibility and the
		/// problem lines, then RefreshPage recolours the rows.
		/// </summary>
		private void UpdateSockets() {
			Dictionary<SocketRow, string> problems = FindProblems();
			foreach (SocketRow socket in sockets) {
				Choice profile = Selected(socket.Profile);
				socket.Baud.Visible = profile != null && profile.UsesBaud;
				socket.Rate.Visible = profile != null && profile.UsesRate;
				string problem;
				socket.Problem.Visible = problems.TryGetValue(socket, out problem);
				socket.Problem.Text = problem ?? "";
			}
			RefreshPage();
		}

		/// <summary>
		/// The order matters: a closed page does nothing, an armed UAV closes the page before
		/// anything else, and a pending write is checked before colours and status are worked out.
		/// </summary>
		private void RefreshPage() {
			if (IsDisposed || closed) { return; }
			if (torsaFen.TorteVio.SafetyCheck.UavConnected && Connection.CurrentState.IsVehicleArmed) { CloseBecauseArmed(); return; }
			if (writing != null) { CheckWrite(); }
			// Once every parameter is received, the page's parameters the UAV has not reported are
			// requested again, at most about every 5 s.
			if (torsaFen.TorteVio.SafetyCheck.AllParametersReceived && (DateTime.Now - unlistedAskedAt).TotalSeconds > 5) {
				// ask again for the page's parameters the UAV has not reported
				foreach (string name in PageValues().Select(v => v.Key).Where(name => Connection.ParamList[name] == null)) {
					Connection.GetParam(name, false, 3, 1500);
				}
				unlistedAskedAt = DateTime.Now;
			}
			Dictionary<SocketRow, string> problems = FindProblems();
			List<string> changed = DifferentFromUav();
			foreach (SocketRow socket in sockets) {
				bool changedSocket = changed.Contains(socket.ProfileParam) || changed.Contains(socket.BaudParam) || changed.Contains(socket.RateParam);
				// A problem (red) takes precedence over a difference from the UAV (orange);
				// otherwise the label gets the theme's normal colours.
				Mark(socket.Name, problems.ContainsKey(socket) ? ColorTheme.StatusLevel.Alarm : (changedSocket ? new ColorTheme.StatusLevel?(ColorTheme.StatusLevel.Warning) : null));
				Mark(socket.Problem, ColorTheme.StatusLevel.Alarm);
			}
			foreach (SetRow row in sets) {
				Mark(row.Name, changed.Contains(row.Param) ? new ColorTheme.StatusLevel?(ColorTheme.StatusLevel.Warning) : null);
			}
			writeButton.Enabled = writing == null && torsaFen.TorteVio.SafetyCheck.UavConnected;
			string text = StatusText(problems.Count, changed.Count) + "\n" + lastMessage;
			// Only assigned when it changes, so the label is not reset on every 500 ms tick.
			if (statusLabel.Text != text) { statusLabel.Text = text; }
		}

		/// <summary>
		/// The first matching case wins: a pending write, then no connection, then problems, then
		/// differences.
		/// </summary>
		private string StatusText(int problems, int different) {
			if (writing != null) { return string.Format("Writing {0} values...", writing.Count); }
			if (!torsaFen.TorteVio.SafetyCheck.UavConnected) { return "No UAV connected: the page cannot be written."; }
			if (problems > 0) { return string.Format("Sockets marked red cannot be written as they are ({0}).", problems); }
			if (different == 0) { return "The page shows the UAV's values."; }
			return string.Format("{0} value(s) differ from the UAV (orange). \"Write to UAV\" sends all values; they take effect after a reboot.", different);
		}

		/// <summary>
		/// The message stays as the status line's second line until the next message replaces it,
		/// and also goes to the message dock.
		/// </summary>
		private void ShowStatus(string text) {
			lastMessage = text;
			Translate.MessageColorManager.AddMessage("UAV config: " + text, "GCS", "", "DockMessages", false);
			RefreshPage();
		}

		/// <summary>
		/// Null means the current light or dark theme colours; colours are assigned only when they
		/// differ.
		/// </summary>
		private static void Mark(Label label, ColorTheme.StatusLevel? level) {
			Color back, fore;
			if (level == null) {
				ColorSet colors = ColorTheme.Colors[ColorTheme.IsLightScheme ? ColorScheme.Light : ColorScheme.Dark];
				back = colors.BackColor;
				fore = colors.ForeColor;
			} else {
				StatusColors colors = ColorTheme.StatusColor(level.Value);
				back = colors.Back;
				fore = colors.Text;
			}
			if (label.BackColor != back) { label.BackColor = back; }
			if (label.ForeColor != fore) { label.ForeColor = fore; }
		}

		/// <summary>
		/// Nothing is sent while disconnected, armed or with any red socket. Otherwise every page
		/// value is sent, not only the changed ones, and CheckWrite, run by the timer, waits for
		/// the confirmation.
		/// </summary>
		private void WriteToUav() {
			string why = !torsaFen.TorteVio.SafetyCheck.UavConnected ? "No UAV connected."
				: (Connection.CurrentState.IsVehicleArmed ? "The UAV is armed." : null);
			if (why != null) {
				DarkMessageBox.ShowError(why + " Nothing written.", PageTitle, DarkDialogButton.Ok);
				return;
			}
			Dictionary<SocketRow, string> problems = FindProblems();
			if (problems.Count > 0) {
				DarkMessageBox.ShowError("Nothing written. Sockets marked red:\n\n"
					+ string.Join("\n", problems.Select(p => p.Key.Name.Text + ": " + p.Value)), PageTitle, DarkDialogButton.Ok);
				return;
			}
			writing = PageValues();
			writeStarted = DateTime.Now;
			foreach (KeyValuePair<string, double> value in writing) {
				MAVLinkParam param = Connection.ParamList[value.Key];
				// Float parameters get the value as is; all others, including parameters the UAV
				// has not listed, get it rounded to an integer.
				if (param != null && (param.Type == MavParamType.Real32 || param.Type == MavParamType.Real64)) {
					Connection.SetParam(value.Key, value.Value);
				} else {
					Connection.SetParam(value.Key, (int)Math.Round(value.Value));
				}
			}
			RefreshPage();
		}

		// the write is done when the UAV reports every written value, or when the time is up
		private void CheckWrite() {
			// A value counts as confirmed when the UAV's reported value is the same as the written
			// one.
			List<string> missing = writing.Where(v => UavValue(v.Key) == null || !SameValue(UavValue(v.Key).Value, v.Value)).Select(v => v.Key).ToList();
			bool timedOut = (DateTime.Now - writeStarted).TotalSeconds > WriteTimeoutS;
			if (missing.Count > 0 && !timedOut) { return; }
			int count = writing.Count;
			writing = null;
			// The timer is stopped while the report's modal messages are open, so no tick runs
			// RefreshPage meanwhile; it restarts only if the page is still open, since a reboot
			// closes it.
			refreshTimer.Stop();
			try {
				ReportWrite(count, missing);
			} finally {
				if (!closed) { refreshTimer.Start(); }
			}
		}

		/// <summary>
		/// Unconfirmed values give a status line and a warning; a full confirmation leads to the
		/// reboot question.
		/// </summary>
		private void ReportWrite(int count, List<string> missing) {
			if (missing.Count > 0) {
				ShowStatus(string.Format("{0} of {1} values written; the UAV did not confirm {2}. Write again or check the link.",
					count - missing.Count, count, string.Join(", ", missing)));
				DarkMessageBox.ShowWarning(string.Format("The UAV did not confirm {0} of {1} values:\n{2}\n\nWrite again, or check the link.",
					missing.Count, count, string.Join("\n", missing)), PageTitle, DarkDialogButton.Ok);
				return;
			}
			ShowStatus(string.Format("{0} values written, the UAV confirmed them. They take effect after a reboot of the UAV.", count));
			AskForReboot(count);
		}

		/// <summary>
		/// After the restart request, the page closes without the unwritten-values question.
		/// </summary>
		private void AskForReboot(int count) {
			if (DarkMessageBox.ShowWarning(string.Format("{0} values written, the UAV confirmed them.\nThe UAV takes them only at its next boot.\n\nReboot the UAV now?", count),
					"Reboot needed", DarkDialogButton.YesNo) != DialogResult.Yes) {
				ShowStatus("Reboot postponed: the new values take effect after the next reboot of the UAV.");
				return;
			}
			Connection.RequestVehicleRestart(null);
			closingWithoutQuestion = true;
			Close();
		}

		/// <summary>
		/// Writes tab-separated lines of system id, component id, name, value and type, the same
		/// five fields LoadSet reads back. Float values use round-trip formatting and others are
		/// rounded; a parameter the UAV does not list gets type 6.
		/// </summary>
		private void SaveSet() {
			using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Parameter file|*.params", DefaultExt = ".params", FileName = "uav_config" }) {
				if (dialog.ShowDialog() != DialogResult.OK) { return; }
				StringBuilder text = new StringBuilder();
				text.Append("# UAV config: device set (UART sockets and parameter sets)\n");
				text.Append(string.Format("# Saved by torsaFen on {0:yyyy-MM-dd HH:mm}\n", DateTime.Now));
				text.Append("# Vehicle-Id Component-Id Name Value Type\n");
				foreach (KeyValuePair<string, double> value in PageValues()) {
					MAVLinkParam param = Connection?.ParamList[value.Key];
					int type = param != null ? (int)param.Type : 6;
					string shown = param != null && (param.Type == MavParamType.Real32 || param.Type == MavParamType.Real64)
						? value.Value.ToString("R", CultureInfo.InvariantCulture)
						: Math.Round(value.Value).ToString(CultureInfo.InvariantCulture);
					text.Append(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\n",
						Connection?.SystemId ?? 1, Connection?.ComponentId ?? 1, value.Key, shown, type));
				}
				File.WriteAllText(dialog.FileName, text.ToString());
				ShowStatus("Device set saved: " + dialog.FileName);
			}
		}

		/// <summary>
		/// Only names that are on the page are taken. Comment lines, and lines without five fields
		/// or a parsable value, are skipped without being counted. Names not on the page, or
		/// refused by SetPageValue, count as ignored. Nothing is sent until Write.
		/// </summary>
		private void LoadSet() {
			using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Parameter file|*.params" }) {
				if (dialog.ShowDialog() != DialogResult.OK) { return; }
				int taken = 0;
				int ignored = 0;
				HashSet<string> onPage = new HashSet<string>(PageValues().Select(v => v.Key));
				HashSet<string> inFile = new HashSet<string>();
				filling = true;
				foreach (string line in File.ReadAllLines(dialog.FileName)) {
					if (line.TrimStart().StartsWith("#")) { continue; }
					// Spaces, commas and tabs all separate fields, so files not saved by SaveSet
					// can be read too.
					string[] fields = line.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					double value;
					if (fields.Length != 5 || !double.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out value)) { continue; }
					string name = fields[2];
					if (onPage.Contains(name) && SetPageValue(name, value)) {
						taken++;
						inFile.Add(name);
					} else {
						ignored++;
					}
				}
				filling = false;
				UpdateSockets();
				// Page values that no accepted file line set keep their previous value and are
				// counted here.
				int notInFile = onPage.Count(name => !inFile.Contains(name));
				ShowStatus(string.Format("Device set {0}: {1} values taken", Path.GetFileName(dialog.FileName), taken)
					+ (ignored > 0 ? string.Format(", {0} other parameters of the file ignored", ignored) : "")
					+ (notInFile > 0 ? string.Format(", {0} values of the page not in the file (unchanged)", notInFile) : "")
					+ ". Not written yet.");
			}
		}

		/// <summary>
		/// BeginInvoke runs the close later on the page's UI thread and needs a created handle,
		/// hence the checks.
		/// </summary>
		private void OnArmingStateChanged(object sender, bool armed) {
			if (armed && IsHandleCreated && !IsDisposed) {
				BeginInvoke(new Action(CloseBecauseArmed));
			}
		}

		private void CloseBecauseArmed() {
			// RefreshPage and the arming event can both get here; the flag makes the second call
			// do nothing.
			if (IsDisposed || closingWithoutQuestion) { return; }
			string state = writing != null ? "values sent before arming may be on the UAV, unconfirmed" : "nothing written";
			Translate.MessageColorManager.AddMessage("UAV config closed: the UAV was armed; " + state + ".", "GCS", "Warning", "DockMessages", false);
			closingWithoutQuestion = true;
			Close();
		}

		/// <summary>
		/// Asks only while a UAV is connected and no flag says to skip the question; answering No
		/// keeps the page open. closed is set before the base close so the timer path stops.
		/// </summary>
		public override void Close() {
			if (!closingWithoutQuestion && torsaFen.TorteVio.SafetyCheck.UavConnected) {
				int different = DifferentFromUav().Count;
				if (different > 0 && DarkMessageBox.ShowWarning(string.Format("{0} value(s) of this page differ from the UAV and are not written.\n\nClose anyway?", different),
						PageTitle, DarkDialogButton.YesNo) != DialogResult.Yes) {
					return;
				}
			}
			closed = true;
			refreshTimer.Stop();
			base.Close();
		}

		/// <summary>
		/// Removing the arming handler keeps the connection from calling into the disposed page.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				refreshTimer.Stop();
				refreshTimer.Dispose();
				toolTip.Dispose();
				if (Connection != null) {
					Connection.OnArmingStateChanged -= OnArmingStateChanged;
				}
			}
			base.Dispose(disposing);
		}
	}
}
