using OxyPlot.WindowsForms;

namespace torsaFen.Forms.Docking
{
    partial class DockElevationPlot
    {

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ElevationPlotOxy = new OxyPlot.WindowsForms.PlotView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.BTN_FitPlotReset = new System.Windows.Forms.Button();
            this.panelSplitter2 = new System.Windows.Forms.Panel();
            this.BTN_PlotZoomOut = new System.Windows.Forms.Button();
            this.panelSplitter1 = new System.Windows.Forms.Panel();
            this.BTN_PlotZoomIn = new System.Windows.Forms.Button();
            this.ProgressLoop = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ProgressLoop)).BeginInit();
            this.SuspendLayout();
            // 
            // ElevationPlotOxy
            // 
            this.ElevationPlotOxy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ElevationPlotOxy.Location = new System.Drawing.Point(0, 25);
            this.ElevationPlotOxy.Name = "ElevationPlotOxy";
            this.ElevationPlotOxy.PanCursor = System.Windows.Forms.Cursors.Hand;
            this.ElevationPlotOxy.Size = new System.Drawing.Size(624, 157);
            this.ElevationPlotOxy.TabIndex = 1;
            this.ElevationPlotOxy.Text = "plotView1";
            this.ElevationPlotOxy.ZoomHorizontalCursor = System.Windows.Forms.Cursors.SizeWE;
            this.ElevationPlotOxy.ZoomRectangleCursor = System.Windows.Forms.Cursors.SizeNWSE;
            this.ElevationPlotOxy.ZoomVerticalCursor = System.Windows.Forms.Cursors.SizeNS;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.BTN_FitPlotReset);
            this.panel1.Controls.Add(this.panelSplitter2);
            this.panel1.Controls.Add(this.BTN_PlotZoomOut);
            this.panel1.Controls.Add(this.panelSplitter1);
            this.panel1.Controls.Add(this.BTN_PlotZoomIn);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(624, 25);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(2);
            this.panel1.Size = new System.Drawing.Size(30, 157);
            this.panel1.TabIndex = 5;
            // 
            // BTN_FitPlotReset
            // 
            this.BTN_FitPlotReset.Cursor = System.Windows.Forms.Cursors.Hand;
            this.BTN_FitPlotReset.Dock = System.Windows.Forms.DockStyle.Top;
            this.BTN_FitPlotReset.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_FitPlotReset.FlatAppearance.BorderSize = 0;
            this.BTN_FitPlotReset.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_FitPlotReset.Image = torsaFen.Properties.Resources.zoom_reset;
            this.BTN_FitPlotReset.Location = new System.Drawing.Point(2, 74);
            this.BTN_FitPlotReset.Name = "BTN_FitPlotReset";
            this.BTN_FitPlotReset.Size = new System.Drawing.Size(26, 26);
            this.BTN_FitPlotReset.TabIndex = 2;
            this.BTN_FitPlotReset.UseVisualStyleBackColor = true;
            // 
            // panelSplitter2
            // 
            this.panelSplitter2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSplitter2.Location = new System.Drawing.Point(2, 64);
            this.panelSplitter2.Name = "panelSplitter2";
            this.panelSplitter2.Size = new System.Drawing.Size(26, 10);
            this.panelSplitter2.TabIndex = 4;
            // 
            // BTN_PlotZoomOut
            // 
            this.BTN_PlotZoomOut.Cursor = System.Windows.Forms.Cursors.Hand;
            this.BTN_PlotZoomOut.Dock = System.Windows.Forms.DockStyle.Top;
            this.BTN_PlotZoomOut.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_PlotZoomOut.FlatAppearance.BorderSize = 0;
            this.BTN_PlotZoomOut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_PlotZoomOut.Image = torsaFen.Properties.Resources.zoom_out;
            this.BTN_PlotZoomOut.Location = new System.Drawing.Point(2, 38);
            this.BTN_PlotZoomOut.Name = "BTN_PlotZoomOut";
            this.BTN_PlotZoomOut.Size = new System.Drawing.Size(26, 26);
            this.BTN_PlotZoomOut.TabIndex = 1;
            this.BTN_PlotZoomOut.UseVisualStyleBackColor = true;
            // 
            // panelSplitter1
            // 
            this.panelSplitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSplitter1.Location = new System.Drawing.Point(2, 28);
            this.panelSplitter1.Name = "panelSplitter1";
            this.panelSplitter1.Size = new System.Drawing.Size(26, 10);
            this.panelSplitter1.TabIndex = 3;
            // 
            // BTN_PlotZoomIn
            // 
            this.BTN_PlotZoomIn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.BTN_PlotZoomIn.Dock = System.Windows.Forms.DockStyle.Top;
            this.BTN_PlotZoomIn.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_PlotZoomIn.FlatAppearance.BorderSize = 0;
            this.BTN_PlotZoomIn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_PlotZoomIn.Image = torsaFen.Properties.Resources.zoom_in;
            this.BTN_PlotZoomIn.Location = new System.Drawing.Point(2, 2);
            this.BTN_PlotZoomIn.Name = "BTN_PlotZoomIn";
            this.BTN_PlotZoomIn.Size = new System.Drawing.Size(26, 26);
            this.BTN_PlotZoomIn.TabIndex = 0;
            this.BTN_PlotZoomIn.UseVisualStyleBackColor = true;
            // 
            // ProgressLoop
            // 
            this.ProgressLoop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ProgressLoop.Image = torsaFen.Properties.Resources.idle_circle;
            this.ProgressLoop.Location = new System.Drawing.Point(279, 76);
            this.ProgressLoop.Name = "ProgressLoop";
            this.ProgressLoop.Size = new System.Drawing.Size(45, 45);
            this.ProgressLoop.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.ProgressLoop.TabIndex = 4;
            this.ProgressLoop.TabStop = false;
            this.ProgressLoop.Visible = false;
            // 
            // DockElevationPlot
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ProgressLoop);
            this.Controls.Add(this.ElevationPlotOxy);
            this.Controls.Add(this.panel1);
            this.DefaultDockArea = DarkUI.Docking.DarkDockArea.Bottom;
            this.DockText = "Elevation Profile";
            this.Name = "DockElevationPlot";
            this.SerializationKey = "DockElevationPlot";
            this.Size = new System.Drawing.Size(654, 182);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ProgressLoop)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        
        private PlotView ElevationPlotOxy;
        private System.Windows.Forms.PictureBox ProgressLoop;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button BTN_FitPlotReset;
        private System.Windows.Forms.Panel panelSplitter2;
        private System.Windows.Forms.Button BTN_PlotZoomOut;
        private System.Windows.Forms.Panel panelSplitter1;
        private System.Windows.Forms.Button BTN_PlotZoomIn;
    }
}
