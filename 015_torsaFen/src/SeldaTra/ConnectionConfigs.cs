/*
 * Loads and saves connection definitions kept as XML .uav files, holding them in one shared list
 * reached through GetInstance. ReadAllFromDirectory fills that list by running ReadFromFile on
 * each file. ReadFromFile streams the XML once, gathering flat value elements into pending fields
 * and turning each closed endpoint or channel into an entry of the current uav-system. GetByName,
 * Count and Configs read the shared list. WritetoFile saves only a config's top-level fields, so a
 * saved file read back has no uav systems.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;

namespace torsaFen.SeldaTra;

/// <summary>
///     A connection configurations including endpoints and uav-system configurations
/// </summary>
public class ConnectionConfigs
{
    /// <summary>
    /// Created by GetInstance on its first call and reused afterwards; being protected, a derived
    /// class can also set it.
    /// </summary>
    protected static ConnectionConfigs _instance;
    /// <summary>
    /// Configs hands out this same list, so changes made through it show in Count and GetByName.
    /// </summary>
    private readonly List<ConnectionConfig> connectionConfigs = new List<ConnectionConfig>();

    public static ConnectionConfigs GetInstance()
    {
        if (_instance == null)
        {
            _instance = new ConnectionConfigs();
        }
        return _instance;
    }

    public int Count => connectionConfigs.Count();


    public List<ConnectionConfig> Configs => connectionConfigs;

    /// <summary>
    /// Matches element names case-insensitively wherever they appear, ignoring nesting except for
    /// the open and close of uav-system, endpoint and channel. Value elements fill pending fields;
    /// a closing endpoint or channel consumes and clears them, and a closing uav-system adds the
    /// system. XmlReader.Create sits outside the try, so a missing or unreadable file throws to the
    /// caller.
    /// </summary>
    public ConnectionConfig ReadFromFile(string filename)
    {
        // Every string field starts empty rather than null, so the Length checks below work for
        // elements absent from the file.
        var config = new ConnectionConfig();

        config.Name = "";
        config.Address = "";
        config.Port = "";
        config.ListeningPort = "";
        config.Key = "";
        config.SystemID = "";
        config.Uavs = new List<UavSystem>();

        // Pending values shared across elements; uav_system_name keeps its value after its system
        // closes.
        var uav_system_name = string.Empty;

        var serial_port = string.Empty;
        var serial_baud = string.Empty;
        var direction = string.Empty;
        
        UavSystem uav = default;

        using var reader = XmlReader.Create(filename);
        try
        {
            while (reader.Read())
            {
                var eName = reader.Name;

                if (eName != null)
                {
                    if (eName.ToLower().Equals("name"))
                    {
                        // IsStartElement skips to content and is true only on an opening tag, so
                        // the matching end tag is ignored; Read then steps onto the text node
                        // whose Value is taken.
                        if (reader.IsStartElement())
                        {
                            reader.Read();
                            config.Name = reader.Value;
                        }
                    }
                    else if (eName.ToLower().Equals("address"))
                    {
                        if (reader.IsStartElement())
                        {
                            reader.Read();
                            config.Address = reader.Value;
                        }
                    }
                    else if (eName.ToLower().Equals("port"))
                    {
                        if (reader.IsStartElement())
                        {
                            reader.Read();
                            config.Port = reader.Value;
                        }
                    }
                    else if (eName.ToLower().Equals("listeningport"))
                    {
                        if (reader.IsStartElement())
                        {
                            reader.Read();
                            config.ListeningPort = reader.Value;
                        }
                    }
                    else if (eName.ToLower().Equals("key"))
                    {
                        if (reader.IsStartElement())
                        {
                            reader.Read();
                            config.Key = reader.Value;
                        }
                    }
                    else if (eName.ToLower().Equals("systemid"))
                    {
                        if (reader.IsStartElement())
                        {
                            reader.Read();
                            config.SystemID = reader.Value;
                        }
                    }
                    else if (eName.ToLower().Equals("serial_port"))
                    {
                        if (reader.IsStartElement())
                        {
                            reader.Read();
                            serial_port = reader.Value;
                        }
                    }
                    else if (eName.ToLower().Equals("serial_baud"))
                    {
                        if (reader.IsStartElement())
                        {
                            reader.Read();
                            serial_baud = reader.Value;
                        }
                    }
                    else if (eName.ToLower().Equals("direction"))
                    {
                        if (reader.IsStartElement())
                        {
                            reader.Read();
                            direction = reader.Value;
                        }
                    }
                    else if (eName.ToLower().Equals("uav-system"))
                    {
                        if (reader.IsStartElement())
                        {
                            // GetAttribute gives null when the name attribute is missing, and the
                            // endpoint check then rejects every endpoint of that system.
                            uav_system_name = reader.GetAttribute("name");
                            uav = new UavSystem();
                            uav.UavSystemName = uav_system_name;
                            uav.Endpoints = new List<ConnectionEndpoint>();
                            uav.Channels = new List<ConnectionChannel>();
                        }
                        else
                        {
                            // On the closing tag the system is kept only if it gained an endpoint
                            // or a channel. A self-closing uav-system element counts as a start
                            // tag only and is never added.
                            if (uav.Endpoints.Count > 0 || uav.Channels.Count > 0)
                                config.Uavs.Add(uav);
                        }
                    }
                    else if (eName.ToLower().Equals("endpoint"))
                    {
                        // Built on the closing tag from the address, port and other fields read
                        // most recently, wherever they appeared; it needs a non-empty address and
                        // port and a named uav-system. Example: an endpoint holding address a and
                        // port p, with no systemid, inside a named system gives one endpoint (a,
                        // p, system id 1).
                        if (!reader.IsStartElement() && config.Address.Length > 0 && config.Port.Length > 0 &&
                            !string.IsNullOrEmpty(uav_system_name))
                        {
                            uav.Endpoints.Add(new ConnectionEndpoint
                            {
                                Address = config.Address,
                                Port = config.Port,
                                ListeningPort = config.ListeningPort,
                                SystemID = config.SystemID.Length > 0 ? config.SystemID : "1",
                                Key = config.Key
                            });
                            // Clearing stops the next endpoint from reusing these values, so the
                            // returned config's top-level Address, Port, ListeningPort, Key and
                            // SystemID are empty unless set again after the last endpoint.
                            config.Address = "";
                            config.Port = "";
                            config.ListeningPort = "";
                            config.Key = "";
                            config.SystemID = "";
                        }
                    }
                    else if (eName.ToLower().Equals("channel"))
                    {
                        // A channel needs only a serial port. Ports are compared upper-cased, so
                        // COM3 and com3 in one system give a single channel and the later one is
                        // dropped.
                        if (!reader.IsStartElement() && serial_port.Length > 0)
                        {
                            if (uav.Channels.Where(x =>
                                    x.SerialPort.Equals(serial_port.ToUpper())).Any() == false)
                            {
                                // Unset baud, direction and system id default to 57600, TX-RX and
                                // 1.
                                uav.Channels.Add(new ConnectionChannel
                                {
                                    SerialPort = serial_port.ToUpper(),
                                    SerialBaud = serial_baud.Length > 0 ? serial_baud : "57600",
                                    Direction = direction.Length > 0 ? direction : "TX-RX",
                                    SystemID = config.SystemID.Length > 0 ? config.SystemID : "1"
                                });
                            }

                            // Clearing happens even when a duplicate was dropped, and it also
                            // empties config.SystemID, so a systemid read before a channel is not
                            // left for a following endpoint.
                            serial_port = "";
                            serial_baud = "";
                            direction = "";
                            config.SystemID = "";
                        }
                    }
                }

                if (reader.EOF)
                {
                    break;
                }
            }
        }
        catch (System.Exception e)
        {
            // A parse error ends the loop here; the partly filled config is still returned and the
            // caller sees no exception.
            Console.WriteLine("Unable to parse connection config.", e);
        }

        return config;
    }

    /// <summary>
    /// Writes into the user data folder, whose .uav files make the connection list; a rooted
    /// filename is kept as it is. Only top-level fields are written; uav systems are not.
    /// </summary>
    public void WritetoFile(string filename, ConnectionConfig config)
    {
        var path = Dir.UserData;

        var settings = new XmlWriterSettings();
        settings.Indent = true;

        var configFilename = Path.Combine(path, filename);

        using var writer = XmlWriter.Create(configFilename, settings);
        // ReadFromFile ignores the root name and matches only the element names written inside it.
        writer.WriteStartElement("uav");
        writer.WriteElementString("name", config.Name);
        writer.WriteElementString("address", config.Address);
        writer.WriteElementString("port", config.Port);
        writer.WriteElementString("listeningport", config.ListeningPort);
        // Key must not be null. Reading the file back gives an empty Key whether or not the
        // element was written.
        if (config.Key.Length > 0)
        {
            writer.WriteElementString("key", config.Key);
        }
        writer.WriteElementString("systemid", config.SystemID);
        writer.WriteEndElement();
        writer.Flush();
    }

    /// <summary>
    /// Exact, case-sensitive match giving the first config with that name, or null when none
    /// matches; duplicate names are not prevented, so later ones cannot be reached here.
    /// </summary>
    public ConnectionConfig GetByName(string connectionName)
    {
        return connectionConfigs.Find(o => o.Name.Equals(connectionName));
    }

    public void ReadAllFromDirectory(string path)
    {
        // Only the top directory is searched.
        var files = Directory.GetFiles(path, "*.uav", SearchOption.TopDirectoryOnly);
        
        // Reloading is skipped when the file count matches the loaded count, so edited or renamed
        // files are not re-read unless the count changes. Files skipped as empty or nameless, and
        // links kept for the session only, keep the counts unequal, so every call then rereads.
        if (connectionConfigs.Count == files.Length)
        {
            return;
        }
        
        // A link kept for the session only has no file to be read again from.
        connectionConfigs.RemoveAll(c => !c.SessionOnly);
        
        // Files are read again from scratch and appended after any session-only links kept above.
        foreach (var file in files)
        {
            var filename = Path.Combine(path, file);
            if (File.Exists(filename))
            {
                // Zero-length files are skipped without parsing.
                if (new FileInfo(filename).Length == 0)
                {
                    continue;
                }

                // An exception from opening a file leaves the list holding only session-only links
                // and the files read before it.
                var config = ReadFromFile(filename);
                // Configs with no name element are not stored.
                if (config.Name.Length > 0)
                {
                    connectionConfigs.Add(config);
                }
            }
        }
    }
}
