/*
 * Gives relay controls on the main form visual feedback: a short flash when activated and a state
 * label showing ON or OFF. FlashRelayControl colors a label and its parent panel, then a one-shot
 * timer restores the hover color or grey background depending on where the cursor is.
 * UpdateRelayState finds a relay's UI entry by key, records the state and recolors and resizes its
 * label.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen
{
    public partial class MainView : Form
    {
        private void FlashRelayControl(Label lbl)
        {
            if (lbl == null)
                return;

            // Only labels placed directly in a Panel flash; otherwise nothing changes.
            var panel = lbl.Parent as Panel;
            if (panel == null)
                return;

            // Strong flash
            panel.BackColor = RelayFlashBackColor;
            lbl.BackColor = RelayFlashBackColor;

            // Return after 120 ms (UI thread safe)
            var t = new Timer();
            t.Interval = 120;
            // Stopping and disposing first makes this Tick handler run only once.
            t.Tick += (a, b) =>
            {
                t.Stop();
                t.Dispose();

                // Cursor.Position is in screen coordinates, so it is converted to panel
                // coordinates before the hit test.
                var p = panel.PointToClient(Cursor.Position);
                if (panel.ClientRectangle.Contains(p))
                {
                    // Mouse still hovering → return to hover color
                    panel.BackColor = RelayHoverBackColor;
                    lbl.BackColor = RelayHoverBackColor;
                }
                else
                {
                    // Restore background when idle
                    RestoreRelayBackground(panel, lbl);
                }
            };
            t.Start();
        }

        private void RestoreRelayBackground(Panel panel, Label lbl)
        {
            var bg = DarkUI.Config.Colors.GreyBackground;
            panel.BackColor = bg;
            lbl.BackColor = bg;
        }

        private void UpdateRelayState(string relayKey, bool isOn)
        {
            // Unknown keys, or entries without a state label, are ignored and CurrentState stays
            // unchanged.
            if (!RelayUi.TryGetValue(relayKey, out var ui) || ui.StateLabel == null)
                return;

            ui.CurrentState = isOn;

            string baseText = relayKey;
            ui.StateLabel.Text = $"{baseText}: {(isOn ? "is ON" : "is OFF")}";

            Color onColor = isDayMode ? Color.Orange : Color.Red;
            ui.StateLabel.ForeColor = isOn
                ? onColor
                : RelayTextOffColor;


            // The width fits the text plus 12 pixels but never drops below the minimum width; for
            // example, a preferred width of 80 and a minimum of 100 gives 100.
            ui.StateLabel.Width = Math.Max(
                ui.StateLabel.MinimumSize.Width,
                ui.StateLabel.PreferredWidth + 12);
        }
    }
}
