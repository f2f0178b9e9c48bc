// Stand-in for the video player's common library, which no package registry here serves: the
// connection profile the video plugin reads and saves. Defaults are the values the plugin's own code
// used before a profile existed (SD browser and key folder); the profile file can change each one.
namespace GDVideoPlayerCommon
{
    public class ConnectionSetting
    {
        // Video stream
        public string Host { get; set; }
        public string Port { get; set; }
        public string AESKey { get; set; } = "";
        public bool UseAESKey { get; set; }

        // The camera's machine: MAVLink target and the SFTP host that holds the SD card.
        public string MavlinkHost { get; set; } = "192.168.0.203";
        public byte MavlinkSystemID { get; set; } = 1;
        public string Trip5Host { get; set; } = "192.168.0.203";
        public string SDUser { get; set; } = "admin";
        public string SDPassw { get; set; } = "";

        // Folder names on the SD card
        public string RemoteSDRoot { get; set; } = "recordings";
        public string LocalSDRoot { get; set; } = "recordings";
        public string SD_channel0 { get; set; } = "channel_0";
        public string SD_channel1 { get; set; } = "channel_1";
        public string SDSnapshots { get; set; } = "snapshots";

        // Local folders under the user's documents/torsaFen
        public string SDCopyTo { get; set; } = "fromSD";
        public string SDDecryptTo { get; set; } = "decrypted";
        public string MyKeys { get; set; } = "mykeys";
    }
}
