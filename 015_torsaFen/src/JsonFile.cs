/*
 * Writes objects as indented JSON and reads them back. Both sides use StringEnumConverter, so
 * enums are stored by name and read back from those names.
 */
using Newtonsoft.Json;
using System.IO;

namespace torsaFen
{
    public class JsonFile
    {
        public static void Write(object obj, string file)
        {
            // CreateText replaces any existing file.
            using (StreamWriter stream = File.CreateText(file))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
                serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
                serializer.Serialize(stream, obj);
            }
        }
        
        public static T Read<T>(string file) where T: class
        {
            using (StreamReader stream = File.OpenText(file))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
                // Returns null when the file holds JSON null or a value that is not a T.
                return serializer.Deserialize(stream, typeof(T)) as T;
            }
        }
    }
}
