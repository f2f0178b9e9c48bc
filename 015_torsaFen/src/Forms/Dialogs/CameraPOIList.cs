/*
 * Lists a mission's camera points of interest in a resizable window. The constructor scans the
 * mission once through CreatePOIList, which fills two lists in the same order: CameraPOI records
 * for lookup and display strings for the rows. Because the rows are added from the string list in
 * that order, a row index is also an index into poiList. Double-clicking a row centers the map on
 * its waypoint, and right-clicking selects the row and opens a context menu for it.
 */
using DarkUI.Controls;
using DarkUI.Forms;
using torsaFen.MissionStorage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace torsaFen.Forms.Dialogs
{
    /// <summary>
    /// Pairs a mission item with its zero-based position in the mission.
    /// </summary>
    public class CameraPOI
    {
        public GenericMissionItem waypoint { get; set; }
        public int wpNumber { get; set; }
        /// <summary>
        /// Returns only the waypoint name; the rows in this form are built from the separate
        /// numbered strings instead.
        /// </summary>
        public override string ToString()
        {
            return waypoint.Waypoint.name;
        }
    }
    public class CameraPOIList : DarkForm
    {
        private DarkListView listView;
        private List<CameraPOI> poiList;
        private List<string> poiNameList;

        /// <summary>
        /// Keeps only waypoints whose id equals 195, adding each to poiList and poiNameList
        /// together so the two lists stay index-aligned. The label is the one-based position plus
        /// the name, so the item at index 4 named X reads "5 X"; do-jump items get two leading
        /// spaces.
        /// </summary>
        private void CreatePOIList(Mission mission)
        {
            for (int i = 0; i < mission.WaypointCount; i++)
            {
                var wp = mission.GetWaypoint(i);
                if (wp.Waypoint.id != 195)
                    continue;
                CameraPOI cpoi = new CameraPOI() { waypoint = wp, wpNumber = i };
                poiList.Add(cpoi);
                string poiName = $"{i + 1} {wp.Waypoint.name}";
                if (wp.Waypoint.wpType == Utilities.WPType.wp_do_jump)
                    poiName = "  " + poiName;
                poiNameList.Add(poiName);
            }
        }

        public CameraPOIList(string title = "Camera POI List", Mission mission = null)
        {
            Text = title;
            Size = new Size(400, 300);
            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.CenterScreen;

            listView = new DarkListView
            {
                Dock = DockStyle.Fill,
                MultiSelect = false,
                Padding = new Padding(4)
            };
            poiList = new List<CameraPOI>();
            poiNameList = new List<string>();
            // With no mission both lists stay empty and the window opens with no rows.
            if (mission != null)
                CreatePOIList(mission);
            foreach (var poi in poiNameList)
                listView.Items.Add(new DarkListItem(poi));

            listView.MouseDoubleClick += ListView_MouseDoubleClick;
            listView.MouseUp += ListView_MouseUp;
            Controls.Add(listView);

        }

        private void ListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;

            Point screenPos = listView.OffsetMousePosition;
            int i = listView.IndexFromPoint(screenPos);
            if (i >= 0 && i < listView.Items.Count)
            {
                // Row i came from poiNameList[i], whose matching record is poiList[i].
                var wp = poiList[i].waypoint;
                var lat = wp.Waypoint.lat;
                var lng = wp.Waypoint.lng;
                MainView._dockWpManager.CenterToMapPosion(lat, lng);
            }
        }

        private void ListView_MouseUp(object sender, MouseEventArgs e)
        {
            DarkListItem item;
            if (e.Button != MouseButtons.Right) return;

            Point screenPos = listView.OffsetMousePosition;
            int index = listView.IndexFromPoint(screenPos);

            if (index >= 0 && index < listView.Items.Count)
            {
                item = listView.Items[index];
                // The menu's click handler captures index and item as they are at this
                // right-click.
                listView.SelectItem(index);

                ContextMenuStrip menu = new ContextMenuStrip();
                menu.Items.Add("Right-click action", null, (s, ev) =>
                {
                    MessageBox.Show($"Right-clicked on index {index}: {item.Text}", "Context Menu",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                });

                menu.Show(Cursor.Position);
            }
        }
    }
}
