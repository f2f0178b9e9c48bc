/*
 * Fetches current weather as XML, either by place name or by coordinates, from a server address
 * taken from settings. GetFormattedXml parses selected elements into float fields, which read-only
 * properties expose. Two throttles skip requests: the coordinate overload returns early when
 * within 0.1 degrees of the last coordinates and less than 1200 seconds after the last attempt,
 * and GetFormattedXml skips an identical URL within 60 seconds. The public methods catch network
 * and parse failures, log a warning and return false, and values from earlier fetches stay in
 * place.
 */
using System;
using System.Globalization;
using System.Xml;

namespace torsaFen
{
    class WeatherForecast
    {
        private const string API_KEY = "YOUR_OPENWEATHERMAP_API_KEY";
        /// <summary>
        /// Address of the weather service: the setting "WeatherServer", by default OpenWeatherMap.
        /// </summary>
        private static string Server => Utilities.Settings.Instance["WeatherServer"] ?? "https://api.openweathermap.org";
        private const string CurrentUrl = "/data/2.5/weather?q=@LOC@&mode=xml&units=metric&APPID=" + API_KEY;
        /// <summary>
        /// These start at 0 and record the last requested coordinates, whether or not that request
        /// succeeded.
        /// </summary>
        private double _lastLat;
        private double _lastLon;
        private const string CurrentUrlLatLng = "/data/2.5/weather?lat=@LAT@&lon=@LNG@&mode=xml&units=metric&APPID=" + API_KEY;

        private float _temperature;
        private float _humidity;
        private float _pressure;
        private float _windspeed;
        private float _winddirection;
        private float _clouds;
        private string _cloudsType;
        private float _visibility;
        /// <summary>
        /// MinValue makes the first call's elapsed time huge, so neither the 60 s nor the 1200 s
        /// check can skip it.
        /// </summary>
        private DateTime _lastUpdateTime = DateTime.MinValue;
        /// <summary>
        /// Starts as null, so the first URL never counts as a repeat.
        /// </summary>
        private string _lastUrl;

        public float Temperature { get { return _temperature; } }
        public float Humidity { get { return _humidity; } }
        public float Pressure { get { return _pressure; } }
        public float WindSpeed { get { return _windspeed; } }
        public float WindDirection { get { return _winddirection; } }
        public float Clouds { get { return _clouds; } }
        public string CloudsType { get { return _cloudsType; } }
        public float Visibility { get { return _visibility; } }

        public bool GetForecast(string location)
        {
            try
            {
                // Server is read on every call, so a change to the setting takes effect on the
                // next request.
                string currentUrl = Server + CurrentUrl.Replace("@LOC@", location);
                GetFormattedXml(currentUrl);
                return true;
            }
            catch
            {
                MainView.log.Warning("WeatherForecast: no internet connection.");
                return false;
            }
        }
        public bool GetForecast(double lat, double lng)
        {
            // For example, with a last request at 52.00, 4.00 and a new one at 52.05, 4.08, both
            // differences are under 0.1, so the call returns true without a request if that last
            // attempt was under 20 minutes ago.
            if (Math.Abs(_lastLat - lat) < 0.1 && Math.Abs(_lastLon - lng) < 0.1)
            {
                // _lastUpdateTime is set when a request is attempted, so a failed attempt also
                // starts this 20-minute window.
                if ((DateTime.Now - _lastUpdateTime).TotalSeconds < 1200)
                {
                    return true;
                }
            }
            // Stored before the request, so a failed fetch still counts as the last position.
            _lastLat = lat;
            _lastLon = lng;

            try
            {
                // Invariant culture keeps '.' as the decimal separator, giving "52.5" and not
                // "52,5" under cultures that use a comma.
                string currentUrl = Server + CurrentUrlLatLng.Replace("@LAT@", lat.ToString(CultureInfo.InvariantCulture));
                currentUrl = currentUrl.Replace("@LNG@", lng.ToString(CultureInfo.InvariantCulture));

                GetFormattedXml(currentUrl);
                return true;
            }
            catch
            {
                MainView.log.Warning("WeatherForecast: no internet connection.");
                return false;
            }
        }

        private void GetFormattedXml(string url)
        {
            // A call for the same URL within 60 seconds of the last attempt does nothing, and the
            // caller still reports success.
            if (url == _lastUrl && (DateTime.Now - _lastUpdateTime).TotalSeconds < 60)
            {
                return;
            }

            // Stamped before the request, so a request that throws still starts the 60-second
            // window.
            _lastUpdateTime = DateTime.Now;
            _lastUrl = url;
            var http = System.Net.WebRequest.Create(url);
            // The timeout is 1000 ms; a slow server makes GetResponse throw, and the caller
            // catches that.
            http.Timeout = 1000;
            using (var response = http.GetResponse())
            using (XmlReader reader = XmlReader.Create(response.GetResponseStream()))
            {
                while (reader.Read())
                {
                    // End elements share their start element's name, so skipping them keeps
                    // attributes from being read twice.
                    if (reader.NodeType == XmlNodeType.EndElement)
                        continue;

                    switch (reader.Name)
                    {
                        // Listed so that lastupdate elements are named here but read nothing.
                        case "lastupdate":
                            break;
                        case "temperature":
                            // On a missing or unparsable attribute, TryParse writes 0 into the
                            // field. This also applies to every case below.
                            float.TryParse(reader["value"], NumberStyles.Any, CultureInfo.InvariantCulture, out _temperature);
                            break;
                        case "humidity":
                            float.TryParse(reader["value"], NumberStyles.Any, CultureInfo.InvariantCulture, out _humidity);
                            break;
                        case "pressure":
                            float.TryParse(reader["value"], NumberStyles.Any, CultureInfo.InvariantCulture, out _pressure);
                            break;
                        // Every element named speed or direction matches, wherever it sits in the
                        // document.
                        case "speed":
                            float.TryParse(reader["value"], NumberStyles.Any, CultureInfo.InvariantCulture, out _windspeed);
                            break;
                        case "direction":
                            float.TryParse(reader["value"], NumberStyles.Any, CultureInfo.InvariantCulture, out _winddirection);
                            break;
                        case "clouds":
                            float.TryParse(reader["value"], NumberStyles.Any, CultureInfo.InvariantCulture, out _clouds);
                            // The indexer returns null when the element has no name attribute.
                            _cloudsType = reader["name"];
                            break;
                        case "visibility":
                            float.TryParse(reader["value"], NumberStyles.Any, CultureInfo.InvariantCulture, out _visibility);
                            break;
                    }
                }
            }
        }
    }
}
