// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Config;
using DarkUI.Controls;

namespace DarkUI.Forms
{
    public enum DarkDialogButton
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel,
        Close
    }

    /// <summary>Modal message boxes in the palette's colours; each returns the DialogResult of the button the user chose.</summary>
    public static class DarkMessageBox
    {
        public static DialogResult ShowError(string message, string caption, DarkDialogButton buttons = DarkDialogButton.Ok)
        {
            return Show(message, caption, SystemIcons.Error, buttons);
        }

        public static DialogResult ShowWarning(string message, string caption, DarkDialogButton buttons = DarkDialogButton.Ok)
        {
            return Show(message, caption, SystemIcons.Warning, buttons);
        }

        public static DialogResult ShowInformation(string message, string caption, DarkDialogButton buttons = DarkDialogButton.Ok)
        {
            return Show(message, caption, SystemIcons.Information, buttons);
        }

        static DialogResult Show(string message, string caption, Icon icon, DarkDialogButton buttons)
        {
            using (var box = new MessageForm(message ?? "", caption ?? "", icon, buttons))
                return box.ShowDialog();
        }

        class MessageForm : DarkForm
        {
            const int Edge = 15;
            readonly Icon icon;

            public MessageForm(string message, string caption, Icon icon, DarkDialogButton buttons)
            {
                this.icon = icon;
                Text = caption;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = false;
                MinimizeBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterScreen;

                Size textSize = TextRenderer.MeasureText(message, Font, new Size(420, 0), TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
                var label = new DarkLabel
                {
                    Text = message,
                    UseMnemonic = false,
                    AutoSize = false,
                    Location = new Point(Edge * 2 + 32, Edge),
                    Size = new Size(textSize.Width + 4, Math.Max(textSize.Height, 32))
                };
                Controls.Add(label);

                var results = new List<KeyValuePair<string, DialogResult>>();
                switch (buttons)
                {
                    case DarkDialogButton.OkCancel:
                        results.Add(new KeyValuePair<string, DialogResult>("Ok", DialogResult.OK));
                        results.Add(new KeyValuePair<string, DialogResult>("Cancel", DialogResult.Cancel));
                        break;
                    case DarkDialogButton.YesNo:
                        results.Add(new KeyValuePair<string, DialogResult>("Yes", DialogResult.Yes));
                        results.Add(new KeyValuePair<string, DialogResult>("No", DialogResult.No));
                        break;
                    case DarkDialogButton.YesNoCancel:
                        results.Add(new KeyValuePair<string, DialogResult>("Yes", DialogResult.Yes));
                        results.Add(new KeyValuePair<string, DialogResult>("No", DialogResult.No));
                        results.Add(new KeyValuePair<string, DialogResult>("Cancel", DialogResult.Cancel));
                        break;
                    case DarkDialogButton.Close:
                        results.Add(new KeyValuePair<string, DialogResult>("Close", DialogResult.Cancel));
                        break;
                    default:
                        results.Add(new KeyValuePair<string, DialogResult>("Ok", DialogResult.OK));
                        break;
                }

                const int buttonWidth = 85, buttonHeight = 26, gap = 8;
                int rowWidth = results.Count * buttonWidth + (results.Count - 1) * gap;
                int width = Math.Max(label.Right + Edge, rowWidth + Edge * 2);
                int buttonTop = label.Bottom + Edge;
                ClientSize = new Size(width, buttonTop + buttonHeight + Edge);

                int x = width - Edge - rowWidth;
                foreach (var result in results)
                {
                    var button = new DarkButton
                    {
                        Text = result.Key,
                        DialogResult = result.Value,
                        Bounds = new Rectangle(x, buttonTop, buttonWidth, buttonHeight)
                    };
                    Controls.Add(button);
                    if (AcceptButton == null)
                        AcceptButton = button;
                    CancelButton = button;
                    x += buttonWidth + gap;
                }
            }

            protected override void OnShown(EventArgs e)
            {
                base.OnShown(e);
                ((Control)AcceptButton).Focus();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                e.Graphics.DrawIcon(icon, new Rectangle(Edge, Edge, 32, 32));
            }
        }
    }
}
