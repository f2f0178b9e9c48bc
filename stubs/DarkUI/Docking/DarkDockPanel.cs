// Stand-in for the DarkUI library, which no package registry here serves: only the members this program calls, built on WinForms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Docking
{
    /// <summary>
    /// Places dock contents: documents as tabs in the middle, tool windows at the left, right and bottom, each added tool
    /// window in a group of its own stacked in its region. Controls holds the regions in this order: [0] the document
    /// region (Fill), [1] Bottom, [2] Left, [3] Right. WinForms docks the last control first, so the side regions take the
    /// full height and the bottom one spans between them.
    /// </summary>
    public class DarkDockPanel : UserControl
    {
        readonly Dictionary<DarkDockArea, DarkDockRegion> regions = new Dictionary<DarkDockArea, DarkDockRegion>();
        readonly List<DarkDockContent> contents = new List<DarkDockContent>();
        DarkDockContent activeContent;

        public DarkDockPanel()
        {
            BackColor = Colors.GreyBackground;
            foreach (var area in new[] { DarkDockArea.Document, DarkDockArea.Bottom, DarkDockArea.Left, DarkDockArea.Right })
            {
                var region = new DarkDockRegion(area);
                regions[area] = region;
                Controls.Add(region);
            }
            DockContentDragFilter = new DockContentDragFilter();
            DockResizeFilter = new DockResizeFilter();
        }

        public event EventHandler<DockContentEventArgs> ContentAdded;

        public event EventHandler<DockContentEventArgs> ContentRemoved;

        public DockContentDragFilter DockContentDragFilter { get; }

        public DockResizeFilter DockResizeFilter { get; }

        /// <summary>The content last selected or focused; setting it brings it to the front of its group.</summary>
        public DarkDockContent ActiveContent
        {
            get { return activeContent; }
            set
            {
                if (value != null && !contents.Contains(value))
                    return;
                var previous = activeContent;
                activeContent = value;
                if (value != null && value.DockGroup.VisibleContent != value)
                    value.DockGroup.SetVisibleContent(value);
                foreach (var content in new[] { previous, value })
                {
                    if (content == null)
                        continue;
                    content.Invalidate();
                    content.DockGroup?.Invalidate();
                }
            }
        }

        public void AddContent(DarkDockContent content)
        {
            AddContent(content, DarkDockArea.None);
        }

        /// <summary>Docks the content in the area (None: its DefaultDockArea). Content already in this panel stays where it is.</summary>
        public void AddContent(DarkDockContent content, DarkDockArea area)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));
            if (contents.Contains(content))
                return;
            content.DockPanel?.RemoveContent(content);
            if (area == DarkDockArea.None)
                area = content.DefaultDockArea;
            if (area == DarkDockArea.None)
                area = DarkDockArea.Document;
            DockInGroup(content, GroupFor(regions[area]));
        }

        public void RemoveContent(DarkDockContent content)
        {
            if (content == null || !contents.Contains(content))
                return;
            var group = content.DockGroup;
            group.RemoveContent(content);
            if (group.Contents.Count == 0)
                group.DockRegion.RemoveGroup(group);
            contents.Remove(content);
            content.DockPanel = null;
            if (activeContent == content)
                activeContent = null;
            ContentRemoved?.Invoke(this, new DockContentEventArgs(content));
        }

        public bool ContainsContent(DarkDockContent content)
        {
            return content != null && contents.Contains(content);
        }

        /// <summary>The documents in tab order, as a new list.</summary>
        public List<DarkDockContent> GetDocuments()
        {
            return regions[DarkDockArea.Document].Groups.SelectMany(g => g.Contents).ToList();
        }

        public DockPanelState GetDockPanelState()
        {
            var state = new DockPanelState();
            foreach (var region in Controls.OfType<DarkDockRegion>())
            {
                var regionState = new DockRegionState { Area = region.DockArea, Width = region.Width, Height = region.Height };
                foreach (var group in region.Groups)
                {
                    var groupState = new DockGroupState
                    {
                        Contents = group.Contents.Select(c => c.SerializationKey).Where(k => !string.IsNullOrEmpty(k)).ToList(),
                        VisibleContent = group.VisibleContent?.SerializationKey,
                        Width = group.Width,
                        Height = group.Height
                    };
                    if (groupState.Contents.Count > 0)
                        regionState.Groups.Add(groupState);
                }
                state.Regions.Add(regionState);
            }
            return state;
        }

        /// <summary>
        /// Docks the contents the state names, found by getContentBySerializationKey (keys it returns null for are skipped),
        /// in the regions and groups the state gives, and sizes the side regions and groups as saved.
        /// </summary>
        public void RestoreDockPanelState(DockPanelState state, Func<string, DarkDockContent> getContentBySerializationKey)
        {
            SuspendLayout();
            try
            {
                foreach (var regionState in state.Regions)
                {
                    if (!regions.TryGetValue(regionState.Area, out var region))
                        continue;
                    if ((region.DockArea == DarkDockArea.Left || region.DockArea == DarkDockArea.Right) && regionState.Width > 0)
                        region.Width = regionState.Width;
                    if (region.DockArea == DarkDockArea.Bottom && regionState.Height > 0)
                        region.Height = regionState.Height;

                    foreach (var groupState in regionState.Groups)
                    {
                        var groupContents = groupState.Contents.Select(getContentBySerializationKey).Where(c => c != null).Distinct().ToList();
                        if (groupContents.Count == 0)
                            continue;
                        foreach (var content in groupContents)
                            content.DockPanel?.RemoveContent(content);

                        var group = GroupFor(region);
                        if (region.DockArea != DarkDockArea.Document)
                        {
                            if (region.DockArea == DarkDockArea.Bottom && groupState.Width > 0)
                                group.Width = groupState.Width;
                            else if (region.DockArea != DarkDockArea.Bottom && groupState.Height > 0)
                                group.Height = groupState.Height;
                        }
                        foreach (var content in groupContents)
                            DockInGroup(content, group);
                        var visible = groupContents.FirstOrDefault(c => c.SerializationKey == groupState.VisibleContent);
                        if (visible != null)
                            group.SetVisibleContent(visible);
                    }
                }
            }
            finally
            {
                ResumeLayout(true);
            }
        }

        /// <summary>The document region keeps one group for all documents; each tool window gets a new group.</summary>
        static DarkDockGroup GroupFor(DarkDockRegion region)
        {
            if (region.DockArea == DarkDockArea.Document && region.Groups.Count > 0)
                return region.Groups[0];
            return region.AddGroup();
        }

        void DockInGroup(DarkDockContent content, DarkDockGroup group)
        {
            contents.Add(content);
            content.DockPanel = this;
            group.AddContent(content);
            ActiveContent = content;
            ContentAdded?.Invoke(this, new DockContentEventArgs(content));
        }
    }
}
