/*
 * Shows a grid of live telemetry values, one row per data source and one column per field, fed by
 * CompassEvent from MainView.MavConnection. Setup subscribes to the event before the table is
 * built, and the closing handler unsubscribes, so the form gets updates only while it is open.
 * Each event becomes seven UpdateValue calls. Each call switches to the UI thread when needed and
 * finds its label by the generated name value_<row>_<column>, not through the label array.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using torsaFen.IxvaRex;
using System.Linq;
using Utilities;

namespace torsaFen
{
    public class Compass : Form
    {
        private Label[,] valueLabels;
        private TableLayoutPanel telemetryTable;

        // Dynamische Definitionen
        private readonly string[] RowLabels = { "UasRawImu", "UasScaledImu", "UasScaledImu2", "UasScaledImu3", "UasHighresImu", "UasAttitude", "UasHighLatency", "UasHighLatency2" };
        /// <summary>
        /// These names are also lookup keys. An event's Source must equal a row name exactly, and
        /// each field name passed by HandleCompassEvent must equal a column name, or the value is
        /// not shown.
        /// </summary>
        private readonly string[] ColumnLabels = { "X", "Y", "Z", "Yaw", "Heading", "Temp", "TempAir" };

        // Tabelle arbeitet mit Wertspalten + einer Titelspalte + Kopfzeile
        private readonly int NumRows;
        private readonly int NumCols;

        /// <summary>
        /// NumRows and NumCols must be set first because InitializeTelemetryTable sizes the grid
        /// from them. With eight sources and seven fields, the table has 9 rows and 8 columns.
        /// </summary>
        public Compass()
        {
            NumRows = RowLabels.Length;
            NumCols = ColumnLabels.Length;
            InitializeComponent();
            this.DoubleBuffered = true; // Reduziert Flackern beim Anzeigen
            InitializeTelemetryTable();
        }

        private void InitializeComponent()
        {
            this.Font = new Font("Segoe UI", 12); // Setze globale Schriftgröße auf 12
            this.AutoSize = false;
            this.Name = "FormTelemetryDisplay";
            this.Text = "Telemetry Display";
            this.ResumeLayout(false);

            // Registriere sich für das CompassEvent
            MainView.MavConnection.CompassEvent += HandleCompassEvent;
            this.FormClosed += Compass_FormClosed;
        }

        /// <summary>
        /// Builds the grid at fixed sizes. A 200-pixel title column plus seven 80-pixel columns
        /// gives 760 pixels of width, and nine 30-pixel rows give 270 pixels of height. Index 0
        /// holds the titles, so value cell (row, col) sits at table position (col + 1, row + 1).
        /// </summary>
        private void InitializeTelemetryTable()
        {
            telemetryTable = new TableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                ColumnCount = NumCols + 1, // Titel-Spalte + Datenspalten
                RowCount = NumRows + 1, // Kopfzeile + Datenzeilen
                AutoSize = false,
                CellBorderStyle = TableLayoutPanelCellBorderStyle.Single,
                BackColor = Color.White
            };

            int minWidth = 80;
            int minHeight = 30;
            int titleColumnWidth = 200; // Breite für die Titelspalte

            // Spaltenstil-Setup
            telemetryTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, titleColumnWidth));
            for (int i = 0; i < NumCols; i++)
            {
                telemetryTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, minWidth));
            }

            // Zeilenstil-Setup
            telemetryTable.RowStyles.Add(new RowStyle(SizeType.Absolute, minHeight));
            for (int i = 0; i < NumRows; i++)
            {
                telemetryTable.RowStyles.Add(new RowStyle(SizeType.Absolute, minHeight));
            }

            // Kopfzeile: Leere Zelle oben links + Spaltenüberschriften (X, Y, Z, ...)
            telemetryTable.Controls.Add(new Label()
            {
                Text = "",
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill
            }, 0, 0);

            for (int col = 0; col < NumCols; col++)
            {
                telemetryTable.Controls.Add(new Label()
                {
                    Text = ColumnLabels[col],
                    TextAlign = ContentAlignment.MiddleCenter,
                    Font = new Font("Segoe UI", 11, FontStyle.Bold),
                    Dock = DockStyle.Fill
                }, col + 1, 0);
            }

            // Dynamische Erstellung der Dateneingabezellen in einer Tabelle
            valueLabels = new Label[NumRows, NumCols];

            for (int row = 0; row < NumRows; row++)
            {
                // Titel für die Datenzeile
                telemetryTable.Controls.Add(new Label()
                {
                    Text = RowLabels[row], // Zeilenüberschriften
                    Anchor = AnchorStyles.Left,
                    AutoSize = false,
                    TextAlign = ContentAlignment.MiddleLeft,
                    Dock = DockStyle.Fill
                }, 0, row + 1);

                // Zellen für Werte
                for (int col = 0; col < NumCols; col++)
                {
                    // UpdateValue searches for this Name, so it must keep the same format as the
                    // key built there.
                    Label valueLabel = new Label()
                    {
                        Text = "",
                        Name = $"value_{RowLabels[row]}_{ColumnLabels[col]}",
                        TextAlign = ContentAlignment.MiddleCenter,
                        Dock = DockStyle.Fill,
                        BorderStyle = BorderStyle.None,
                        AutoSize = false
                    };
                    telemetryTable.Controls.Add(valueLabel, col + 1, row + 1);
                    valueLabels[row, col] = valueLabel;
                }
            }

            // Füge Table Layout Panel zu Form hinzu
            this.Controls.Add(telemetryTable);
        }

        /// <summary>
        /// Aktualisiert einen Wert einer spezifischen Zeile und Spalte
        /// </summary>
        /// <param name="source">Zeilen-Bezeichner (z.B. "UasRawImu")</param>
        /// <param name="field">Spalten-Bezeichner (z.B. "X", "Heading")</param>
        /// <param name="value">Neuer Telemetriewert</param>
        private void UpdateValue(string source, string field, double value)
        {
            // A NaN value is skipped, so the cell keeps its last value instead of showing NaN.
            if (double.IsNaN(value)) return;
            string key = $"value_{source}_{field}";

            try
            {
                // Events can arrive before InitializeTelemetryTable has run, because the
                // subscription is made first. They can also arrive after the table is disposed.
                // Both cases are ignored here.
                if (telemetryTable == null || telemetryTable.IsDisposed)
                    return; // Sichert sicher, dass das Control existiert.

                if (telemetryTable.InvokeRequired)
                {
                    // Rufe UpdateValue erneut auf, diesmal im UI-Thread
                    telemetryTable.Invoke(new Action(() => UpdateValue(source, field, value)));
                    return;
                }

                // Searches all nested controls by name on every update. An unknown source or field
                // finds nothing, and the update is dropped.
                var labelControl = telemetryTable.Controls.Find(key, true).FirstOrDefault() as Label;
                if (labelControl != null)
                {
                    // Shows at most four decimals with no trailing zeros: 12.345678 becomes
                    // "12.3457" and 3.0 becomes "3". Assigning the text only when it changes
                    // avoids needless repaints.
                    string newText = value.ToString("0.####");
                    if (labelControl.Text != newText)
                        labelControl.Text = newText;
                }
            }
            catch (ObjectDisposedException)
            {
                // Sollte nicht vorkommen, da wir bereits vorher prüfen, aber sicherheitshalber hier abfangen.
            }
            catch (InvalidOperationException)
            {
                // Kann passieren, wenn Control bereits entfernt wurde.
            }
        }

        private void HandleCompassEvent(object sender, MAVConnection.CompassData compassData)
        {
            // An empty event changes nothing. Otherwise all seven fields go to the row named by
            // Source.
            if (compassData.IsEmpty) return;
            UpdateValue(compassData.Source, "X", compassData.X);
            UpdateValue(compassData.Source, "Y", compassData.Y);
            UpdateValue(compassData.Source, "Z", compassData.Z);
            UpdateValue(compassData.Source, "Yaw", compassData.Yaw);
            UpdateValue(compassData.Source, "Heading", compassData.Heading);
            UpdateValue(compassData.Source, "Temp", compassData.Temp);
            UpdateValue(compassData.Source, "TempAir", compassData.TempAir);
        }

        private void Compass_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Without this, the connection would keep a reference to the closed form and keep
            // calling its handler.
            MainView.MavConnection.CompassEvent -= HandleCompassEvent;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000; // WS_EX_COMPOSITED for double-buffering
                return cp;
            }
        }
    }
}
