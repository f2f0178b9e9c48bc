// Stand-in for the OpenWeatherMap current-weather service (api.openweathermap.org/data/2.5/weather, mode=xml),
// which no test or run may reach. It answers GET /data/2.5/weather on 127.0.0.1 in that service's XML format with
// the weather a tester writes into its data file (key=value lines, read again on every request).
// Usage: WeatherServer [port] [data file]   (defaults: 8089, weather.txt beside the program)
// Point the program at it with the setting WeatherServer = http://127.0.0.1:<port>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace WeatherServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8089;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "weather.txt");

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Weather stand-in on http://127.0.0.1:" + port + "/ reading " + dataFile);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, dataFile);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        static void Answer(HttpListenerContext context, string dataFile)
        {
            HttpListenerResponse response = context.Response;
            // Only the current-weather path is served. The API key, units and language parameters
            // are ignored, so values always come in celsius, where the real service requires a
            // valid key and defaults to kelvin.
            if (context.Request.Url.AbsolutePath.TrimEnd('/') != "/data/2.5/weather")
            {
                response.StatusCode = 404;
                return;
            }

            byte[] body = Encoding.UTF8.GetBytes(Current(ReadWeather(dataFile), context.Request.QueryString).ToString());
            response.ContentType = "application/xml; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>The tester's values by key; lines starting with # are comments.</summary>
        static Dictionary<string, string> ReadWeather(string dataFile)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(dataFile))
            {
                int eq = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || eq < 0) continue;
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return values;
        }

        /// <summary>The service's &lt;current&gt; document for the place asked (q= or lat=/lon=).</summary>
        static XElement Current(Dictionary<string, string> w, System.Collections.Specialized.NameValueCollection query)
        {
            Func<string, string, string> get = (key, fallback) => w.TryGetValue(key, out string v) ? v : fallback;
            string lat = query["lat"] ?? "0", lon = query["lon"] ?? "0";
            string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            string temperature = get("temperature", "0");
            string cloudsName = get("clouds_name", "clear sky");

            // Place name and coordinates are echoed from the query rather than looked up, and
            // sunrise and sunset are both the current time. The weather code and icon stay 800 and
            // 01d whatever the clouds.
            return new XElement("current",
                new XElement("city", new XAttribute("id", "0"), new XAttribute("name", query["q"] ?? ""),
                    new XElement("coord", new XAttribute("lon", lon), new XAttribute("lat", lat)),
                    new XElement("country", ""),
                    new XElement("timezone", "0"),
                    new XElement("sun", new XAttribute("rise", now), new XAttribute("set", now))),
                new XElement("temperature", new XAttribute("value", temperature), new XAttribute("min", temperature),
                    new XAttribute("max", temperature), new XAttribute("unit", "celsius")),
                new XElement("feels_like", new XAttribute("value", temperature), new XAttribute("unit", "celsius")),
                new XElement("humidity", new XAttribute("value", get("humidity", "0")), new XAttribute("unit", "%")),
                new XElement("pressure", new XAttribute("value", get("pressure", "1013")), new XAttribute("unit", "hPa")),
                new XElement("wind",
                    new XElement("speed", new XAttribute("value", get("wind_speed", "0")), new XAttribute("unit", "m/s"), new XAttribute("name", "")),
                    new XElement("gusts"),
                    new XElement("direction", new XAttribute("value", get("wind_direction", "0")), new XAttribute("code", ""), new XAttribute("name", ""))),
                new XElement("clouds", new XAttribute("value", get("clouds", "0")), new XAttribute("name", cloudsName)),
                new XElement("visibility", new XAttribute("value", get("visibility", "10000"))),
                new XElement("precipitation", new XAttribute("mode", "no")),
                new XElement("weather", new XAttribute("number", "800"), new XAttribute("value", cloudsName), new XAttribute("icon", "01d")),
                new XElement("lastupdate", new XAttribute("value", now)));
        }
    }
}
