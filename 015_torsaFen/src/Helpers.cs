/*
 * Small helpers for connections and commands: resolving an address string, listing serial ports
 * that belong to present devices, reading command descriptions from an XML file, and testing bits
 * in 16-bit flag words.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Utilities;

namespace torsaFen
{
    static class Helpers
    {
        public static IPAddress getIP(String ipAddress)
        {
            string[] ips = ipAddress.Split('.');

            if (ips.Length == 4)
            {
                try
                {
                    return new IPAddress(new byte[] { byte.Parse(ips[0]), byte.Parse(ips[1]), byte.Parse(ips[2]), byte.Parse(ips[3]) });
                }
                catch
                {
                    try
                    {
                        return Dns.GetHostAddresses(ipAddress)[0];
                    }
                    catch { }

                    throw new ArgumentException();
                }
            }
            else
            {
                try
                {
                    return Dns.GetHostAddresses(ipAddress)[0];
                }
                catch
                {
                }
            
                throw new ArgumentException("host name " + ipAddress + " not found");
            }
        }

        static object locker = new object();
        public static string[] GetPortNames()
        {
            // The lock stops concurrent callers from listing ports and devices at the same time.
            lock (locker)
            {
                var ports = new List<string>();
                string[] coms = null;
                try
                {
                    coms = SerialPort.GetPortNames().
                        Select(p => p.TrimEnd()).
                        Select(FixBlueToothPortNameBug).
                        ToArray();
                    // Keeps a port only when a present device reports providing it, adding it once
                    // for each such device. Any exception returns the ports gathered so far.
                    foreach (var device in SerialPortDevices.GetPresent())
                    {
                        foreach (var port in coms)
                            if (device.ProvidesPort(port))
                                ports.Add(port);
                    }
                }
                catch {}
                return ports.ToArray();
            }
        }
        private static string FixBlueToothPortNameBug(string portName)
        {
            // Keeps "COM" and only the digits after it, so "COM12x" becomes "COM12". Names that do
            // not start with COM are returned unchanged.
            if (portName.StartsWith("COM"))
            {
                var result = "COM";
                foreach (var symbol in portName.Substring(3).ToCharArray())
                {
                    if (char.IsDigit(symbol))
                        result += symbol;
                }
                return result;
            }
            else
                return portName;
        }

        /// <summary>
        /// Maps each child element name under the first APM element of xml_definitions/mavcmd.xml,
        /// next to the executing assembly, to the text of that element's last child element. A
        /// missing file shows a message and returns an empty dictionary. A repeated element name
        /// keeps the last value.
        /// </summary>
        public static Dictionary<string, string> readCMDXML()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "xml_definitions","mavcmd.xml");
            if (!File.Exists(file))
            {
                MessageBox.Show("Missing mavcmd.xml file");
                return fields;
            }
                
            using (XmlReader reader = XmlReader.Create(file))
            {
                reader.Read();
                // header
                reader.ReadStartElement("CMD");

                reader.ReadToFollowing("APM");

                var subReader = reader.ReadSubtree();
                // ignore command and frame tags
                subReader.Read();
                subReader.MoveToElement();
                subReader.Read();

                while (subReader.Read())
                {
                    subReader.MoveToElement();
                    if (subReader.IsStartElement())
                    {
                        string field = subReader.Name;

                        string desc = "";
                        int index = 0;
                        // read the params
                        var paramreader = subReader.ReadSubtree();
                        paramreader.Read();
                        while (paramreader.Read())
                        {
                            paramreader.MoveToElement();
                            if (paramreader.IsStartElement())
                            {
                                desc = paramreader.ReadString();
                                index++;
                            }
                        }

                        fields[field] = desc;
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Setting the bit changes nothing only when the bit is already set. With flags 0b0101, bit
        /// 2 gives 0b0101 again, so true; bit 1 gives 0b0111, so false. Bits 16 to 31 are always
        /// false, because the shifted value is above any 16-bit flags.
        /// </summary>
        public static bool GetBit(UInt16 flags, byte bit)
        {
            if ((flags | (1 << bit)) == flags)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same test as GetBit, returned as "1" or "0" for display.
        /// </summary>
        public static string GetBitDigit(UInt16 flags, byte bit)
        {
            if ((flags | (1 << bit)) == flags)
            {
                return "1";
            }
            else
            {
                return "0";
            }
        }
    }
}
