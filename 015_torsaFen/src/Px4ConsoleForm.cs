/*
 * Gives a Px4ShellClient a terminal-style window, with an output pane above an input row of a text
 * box and Send, Ctrl+C and Clear buttons. Typed lines, Ctrl+C and Up/Down history moves go to the
 * client. Text the client raises through TextReceived or StatusReceived goes to one handler, which
 * moves onto the UI thread and appends it with ANSI escapes stripped. The constructor subscribes
 * to both events, and FormClosing releases the shell session and unsubscribes.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace torsaFen
{
    public sealed class Px4ConsoleForm : Form
    {
        private readonly Px4ShellClient _shell;

        private RichTextBox _rtbOutput;
        private TextBox _txtInput;
        private Button _btnSend;
        private Button _btnCtrlC;
        private Button _btnClear;

        /// <summary>
        /// Matches CSI sequences: ESC, '[', any digits or semicolons, then one letter. For example
        /// "\x1B[1;31mERR\x1B[0m" becomes "ERR". Other escape forms pass through unchanged.
        /// </summary>
        private static readonly Regex AnsiRegex = new Regex(@"\x1B\[[0-9;]*[A-Za-z]", RegexOptions.Compiled);

        private static string RemoveAnsi(string input)
        {
            return AnsiRegex.Replace(input, "");
        }
        public Px4ConsoleForm(Px4ShellClient shell)
        {
            // Every handler and button below dereferences the client, so a null one is rejected
            // here instead of failing later.
            _shell = shell ?? throw new ArgumentNullException(nameof(shell));

            BuildUi();

            _shell.TextReceived += Shell_TextReceived;
            _shell.StatusReceived += Shell_TextReceived;
        }

        private void BuildUi()
        {
            Text = "PX4 MAVLink Console";
            StartPosition = FormStartPosition.CenterParent;
            Width = 900;
            Height = 600;
            MinimumSize = new Size(650, 400);

            TableLayoutPanel root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2,
                Padding = new Padding(8)
            };
            // The output row takes all remaining height, and the second row sizes to fit the input
            // controls.
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            _rtbOutput = new RichTextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                WordWrap = false,
                Font = new Font("Consolas", 10f),
                BackColor = Color.Black,
                ForeColor = Color.Gainsboro
            };

            TableLayoutPanel inputPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 4,
                RowCount = 1,
                AutoSize = true
            };
            // The text box column absorbs all spare width, and the three button columns shrink to
            // their buttons.
            inputPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            inputPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            inputPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            inputPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            _txtInput = new TextBox
            {
                Dock = DockStyle.Fill,
                Font = new Font("Consolas", 10f)
            };
            _txtInput.KeyDown += TxtInput_KeyDown;

            _btnSend = new Button
            {
                Text = "Send",
                AutoSize = true
            };
            _btnSend.Click += (s, e) => SendCurrentCommand();

            _btnCtrlC = new Button
            {
                Text = "Ctrl+C",
                AutoSize = true
            };
            _btnCtrlC.Click += (s, e) => _shell.SendCtrlC();

            _btnClear = new Button
            {
                Text = "Clear",
                AutoSize = true
            };
            _btnClear.Click += (s, e) => _rtbOutput.Clear();

            inputPanel.Controls.Add(_txtInput, 0, 0);
            inputPanel.Controls.Add(_btnSend, 1, 0);
            inputPanel.Controls.Add(_btnCtrlC, 2, 0);
            inputPanel.Controls.Add(_btnClear, 3, 0);

            root.Controls.Add(_rtbOutput, 0, 0);
            root.Controls.Add(inputPanel, 0, 1);

            Controls.Add(root);

            // Focus is set once the window is shown, so typing can start at once.
            Shown += (s, e) => _txtInput.Focus();
            FormClosing += Px4ConsoleForm_FormClosing;
        }

        private void Px4ConsoleForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window ends the shell session. Unsubscribing stops the client from
            // calling into this form after it is gone.
            _shell.ReleaseShell();
            _shell.TextReceived -= Shell_TextReceived;
            _shell.StatusReceived -= Shell_TextReceived;
        }

        private void TxtInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Suppressing the key keeps Enter out of the text box and keeps Up/Down from
                // moving the caret.
                e.SuppressKeyPress = true;
                SendCurrentCommand();
                return;
            }

            if (e.KeyCode == Keys.Up)
            {
                e.SuppressKeyPress = true;
                // The current text is passed in so that, with no history yet, whatever is typed
                // stays as it is. The caret then goes to the end of the recalled line.
                _txtInput.Text = _shell.HistoryUp(_txtInput.Text);
                _txtInput.SelectionStart = _txtInput.TextLength;
                return;
            }

            if (e.KeyCode == Keys.Down)
            {
                e.SuppressKeyPress = true;
                // Stepping past the newest entry returns an empty string, which clears the box.
                _txtInput.Text = _shell.HistoryDown();
                _txtInput.SelectionStart = _txtInput.TextLength;
                return;
            }
        }

        private void SendCurrentCommand()
        {
            // Only trailing CR/LF are trimmed. An empty line echoes just a newline.
            // Whitespace-only input is echoed with "> ", but SendCommand ignores it, so nothing is
            // sent or added to history.
            string raw = _txtInput.Text.TrimEnd('\r', '\n');

            if (string.IsNullOrEmpty(raw))
            {
                AppendText(Environment.NewLine);
            }
            else
            {
                AppendText("> " + raw + Environment.NewLine);
            }

            // SendCommand adds the newline and starts the shell session first if needed.
            _shell.SendCommand(raw);

            _txtInput.Clear();
            _txtInput.Focus();
        }

        /// <summary>
        /// Event handler for shell text output.
        /// Ensures updates are processed on the UI thread.
        /// </summary>
        private void Shell_TextReceived(string text)
        {
            // Output can still arrive after the form is disposed, and touching it then would
            // throw.
            if (IsDisposed) return;

            if (InvokeRequired)
            {
                // BeginInvoke queues the append without waiting, so the thread raising the event
                // is not held up by the UI.
                BeginInvoke(new Action<string>(AppendText), text);
                return;
            }
            AppendText(text);
        }

        /// <summary>
        /// Appends output text to the RichTextBox and scrolls to end.
        /// </summary>
        private void AppendText(string text)
        {
            // Stripping happens here, so echoed input and shell output are filtered alike.
            text = RemoveAnsi(text);
            _rtbOutput.AppendText(text);
            // Moving the caret to the end before scrolling keeps the newest output in view even
            // after the user clicked elsewhere in the pane.
            _rtbOutput.SelectionStart = _rtbOutput.TextLength;
            _rtbOutput.ScrollToCaret();
        }
    }
}
