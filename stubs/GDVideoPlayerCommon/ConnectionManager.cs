// Stand-in for the video player's common library, which no package registry here serves: connection
// profiles kept as XML files in the user's documents folder.
using System;
using System.IO;
using System.Xml.Serialization;

namespace GDVideoPlayerCommon
{
    public static class ConnectionManager
    {
        /// <summary>The folder for profiles and keys, with a trailing separator: callers append file names.</summary>
        public static string GetDocumentsPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen") + Path.DirectorySeparatorChar;

        public static ConnectionSetting ReadProfile(string path)
        {
            using (var stream = File.OpenRead(path))
                return (ConnectionSetting)new XmlSerializer(typeof(ConnectionSetting)).Deserialize(stream);
        }

        public static void SaveProfile(string path, ConnectionSetting setting)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(ConnectionSetting)).Serialize(stream, setting);
        }
    }
}
