using System.Collections.Generic;

namespace torsaFen.SeldaTra;

/// <summary>
///     One .uav file (<see cref="ConnectionConfigs"/>): a plain UDP link (address, port, listening port, key,
///     system id) or the uav-systems with their endpoints and serial channels. All values are kept as the text of
///     the file.
/// </summary>
public class ConnectionConfig
{
    public string Name { get; set; }
    public string Address { get; set; }
    public string Port { get; set; }
    public string ListeningPort { get; set; }
    public string Key { get; set; }
    public string SystemID { get; set; }
    public List<UavSystem> Uavs { get; set; }
    /// <summary>Added without a .uav file ("Skip" at the name): kept until the program ends.</summary>
    public bool SessionOnly { get; set; }
}

/// <summary>A uav-system element: its UDP endpoints and serial channels.</summary>
public class UavSystem
{
    public string UavSystemName { get; set; }
    public List<ConnectionEndpoint> Endpoints { get; set; }
    public List<ConnectionChannel> Channels { get; set; }
}

/// <summary>A UDP endpoint of a uav-system.</summary>
public class ConnectionEndpoint
{
    public string Address { get; set; }
    public string Port { get; set; }
    public string ListeningPort { get; set; }
    public string SystemID { get; set; }
    public string Key { get; set; }
}

/// <summary>A serial channel of a uav-system; Direction is "TX-RX", "TX" or "RX".</summary>
public class ConnectionChannel
{
    public string SerialPort { get; set; }
    public string SerialBaud { get; set; }
    public string Direction { get; set; }
    public string SystemID { get; set; }
}
