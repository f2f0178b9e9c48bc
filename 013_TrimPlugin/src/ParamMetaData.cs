/*
 * Loads the parameter metadata JSON once, on the first GetInstance call, into a static list and
 * looks entries up by name. The file is read from a Metadata folder under the current directory;
 * if it is absent, the constructor throws, _instance stays null, and the next call retries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace TrimPlugin
{
    internal class ParamMetaData
    {
        private static ParamMetaData _instance = null;
        private static List<Metadata> metaDataCollection;

        public static ParamMetaData GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ParamMetaData();
            }

            return _instance;
        }

        private static string GetMetaPath()
        {
            return $"{Environment.CurrentDirectory}{Path.DirectorySeparatorChar}Metadata{Path.DirectorySeparatorChar}MockLink.Parameter.MetaData.json";
        }

        private ParamMetaData()
        {
            LoadMetaData();
        }



        private static void LoadMetaData()
        {
            string path = GetMetaPath();

            if (File.Exists(path))
            {
                using (StreamReader r = new StreamReader(path))
                {
                    string json = r.ReadToEnd();
                    metaDataCollection = JsonConvert.DeserializeObject<List<Metadata>>(json);
                }
            }
            else
            {
                throw new FileNotFoundException("Metafile not found");
            }
        }

        public Metadata FindMetaByParamName(string paramName)
        {
            if (String.IsNullOrEmpty(paramName))
            {
                return null;
            }


            // Only the stored name is upper-cased, so paramName must already be upper case: "ROLL"
            // finds an entry named "roll", while "roll" finds nothing and null is returned.
            return metaDataCollection.Find(x => x.Name.ToUpper().Equals(paramName));
        }
    }
}
