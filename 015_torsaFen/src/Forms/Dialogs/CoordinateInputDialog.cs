/*
 * Collects a point name plus latitude and longitude in a modal dialog. The constructor lays out
 * fixed-position controls and fills the boxes with the initial values. Clicking OK runs
 * TryParseInputs and copies the parsed results into PointName, Latitude and Longitude only when
 * every check passes. Otherwise PointName stays null and both coordinates stay 0, so callers
 * should read them only after ShowDialog returns OK.
 */
using DarkUI.Forms;
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace torsaFen.Forms.Dialogs
{
    public class CoordinateInputDialog : DarkForm
    {
        private TextBox nameBox;
        private TextBox latitudeBox;
        private TextBox longitudeBox;
        private Button okButton;
        private Button cancelButton;

        public string PointName { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        /// <summary>
        /// The initial coordinates are written with the invariant culture so TryParseInputs, which
        /// also parses with the invariant culture, reads them back unchanged. With the default
        /// empty name, OK is rejected until a name is typed.
        /// </summary>
        public CoordinateInputDialog(string title, string initialName = "", double initialLat = 0, double initialLon = 0)
        {
            Text = title;
            BackColor = Color.White;
            ForeColor = Color.Black;
            Width = 360;
            Height = 220;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;

            Label nameLabel = new Label() { Text = "Point Name:", Left = 10, Top = 20, Width = 140, BackColor = Color.White };
            nameBox = new TextBox() { Left = 160, Top = 18, Width = 170, Text = initialName };

            Label latLabel = new Label() { Text = "Latitude (-90..90):", Left = 10, Top = 60, Width = 140, BackColor = Color.White };
            latitudeBox = new TextBox() { Left = 160, Top = 58, Width = 170, Text = initialLat.ToString(CultureInfo.InvariantCulture) };

            Label lonLabel = new Label() { Text = "Longitude (-180..180):", Left = 10, Top = 100, Width = 140, BackColor = Color.White };
            longitudeBox = new TextBox() { Left = 160, Top = 98, Width = 170, Text = initialLon.ToString(CultureInfo.InvariantCulture) };

            okButton = new Button() { Text = "OK", Left = 80, Width = 80, Height = 30, Top = 140, DialogResult = DialogResult.OK, BackColor = Color.Green };
            cancelButton = new Button() { Text = "Cancel", Left = 180, Width = 80, Height = 30, Top = 140, DialogResult = DialogResult.Cancel, BackColor = Color.Red };

            // Because okButton has DialogResult set to OK, WinForms sets the form's DialogResult
            // to OK before this handler runs. The failure branch resets it to None so the dialog
            // stays open for correction.
            okButton.Click += (sender, e) =>
            {
                string name;
                double lat, lon;
                if(TryParseInputs(out name, out lat, out lon))
                {
                    PointName = name;
                    Latitude = lat;
                    Longitude = lon;
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    DialogResult = DialogResult.None;
                    MessageBox.Show("Please enter a valid name and coordinate values:\n" +
                                   "• Name: non-empty\n" +
                                   "• Latitude: -90 to 90\n" +
                                   "• Longitude: -180 to 180",
                                 "Invalid Input",
                                 MessageBoxButtons.OK,
                                 MessageBoxIcon.Warning);
                }
            };

            Controls.AddRange(new Control[] {
                nameLabel, nameBox,
                latLabel, latitudeBox,
                lonLabel, longitudeBox,
                okButton, cancelButton
            });
        }

        /// <summary>
        /// The out values are filled even on failure, and the click handler ignores them in that
        /// case.
        /// </summary>
        private bool TryParseInputs(out string name, out double lat, out double lon)
        {
            name = nameBox.Text.Trim();

            // NumberStyles.Float allows a decimal point, exponent and sign but no thousands
            // separator. For example, "45.5" parses, while "45,5" fails and the dialog rejects the
            // input.
            bool latValid = double.TryParse(latitudeBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lat);
            bool lonValid = double.TryParse(longitudeBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lon);

            // Both bounds are inclusive, so 90 and -180 pass while 90.1 fails. A parsed "NaN"
            // fails every comparison and is rejected.
            return !string.IsNullOrWhiteSpace(name) &&
                   latValid && lat >= -90 && lat <= 90 &&
                   lonValid && lon >= -180 && lon <= 180;
        }
    }
}
