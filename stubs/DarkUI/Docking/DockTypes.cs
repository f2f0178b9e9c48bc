// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DarkUI.Docking
{
    /// <summary>Where content docks; None, given to AddContent, means the content's DefaultDockArea.</summary>
    public enum DarkDockArea
    {
        None,
        Document,
        Left,
        Right,
        Bottom
    }

    public class DockContentEventArgs : EventArgs
    {
        public DockContentEventArgs(DarkDockContent content)
        {
            Content = content;
        }

        public DarkDockContent Content { get; }
    }

    /// <summary>A dock panel's layout as plain data (regions, their groups, the groups' content keys), written as JSON.</summary>
    public class DockPanelState
    {
        public List<DockRegionState> Regions { get; set; } = new List<DockRegionState>();
    }

    public class DockRegionState
    {
        public DarkDockArea Area { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public List<DockGroupState> Groups { get; set; } = new List<DockGroupState>();
    }

    public class DockGroupState
    {
        /// <summary>SerializationKey of each content, in tab order.</summary>
        public List<string> Contents { get; set; } = new List<string>();
        public string VisibleContent { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>Registered by the program; dragging content between regions is not offered, so messages pass on.</summary>
    public class DockContentDragFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            return false;
        }
    }

    /// <summary>Registered by the program; regions and groups resize through their own mouse handling, so messages pass on.</summary>
    public class DockResizeFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            return false;
        }
    }
}
