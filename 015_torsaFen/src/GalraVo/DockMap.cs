using torsaFen.ElbeLor;
using torsaFen.ElbeLor.GMapMarkers;
using torsaFen.Maps;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection.Emit;
using System.Windows.Forms;
using MAVLink;
using Utilities;

namespace torsaFen.GalraVo
{
    public class DockMap
    {

        /// <summary>
        /// Raised through onFlightRouteGenerated with the generated route.
        /// </summary>
        public event EventHandler<FlightRouteEventArgs> OnFlightRouteGenerated;

        public class FlightRouteEventArgs : EventArgs
        {
            public List<PointLatLngAlt> Route { get; set; }
        }

        protected virtual void onFlightRouteGenerated(FlightRouteEventArgs e)
        {
            // Copies the delegate first so an unsubscribe between the null check and the call
            // cannot cause a null call.
            EventHandler<FlightRouteEventArgs> handler = OnFlightRouteGenerated;
            handler?.Invoke(this, e);
        }
    }
}
