using GDVideoPlayerCommon;
using System.Drawing;
using System.Windows.Forms;

namespace VideoPlugin.VideoStream
{
    /// <summary>
    /// The video area of the player panel. Decoding a stream is a media framework's work, and none
    /// is bound here: the control is ready at once and shows, for the stream it is asked to play,
    /// that no decoder is available. It never has a frame, so FrameWidth and FrameHeight stay 0.
    /// </summary>
    public class VideoControl : Control
    {
        private string status = "No video decoder is available here.";

        public bool IsInitialized { get; } = true;
        public int FrameWidth { get; private set; }
        public int FrameHeight { get; private set; }

        public VideoControl()
        {
            BackColor = Color.Black;
            ForeColor = Color.Gainsboro;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public void StartStream(ConnectionSetting setting)
        {
            status = "Stream " + setting.Host + (string.IsNullOrEmpty(setting.Port) ? "" : ":" + setting.Port)
                + (setting.UseAESKey ? " (AES)" : "") + "\nnot played: no video decoder is available here.";
            Invalidate();
        }

        public void StopStream()
        {
            status = "Stream stopped.";
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, status, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
