/*
 * Reads camera presets from an XML file under the executing assembly's directory into one lazily
 * created instance, then serves the list of names and lookups by name. Loading happens once, in
 * the private constructor on the first GetInstance call. LoadPresetsFromFile walks a Cameras
 * element and, for each Camera inside it, collects known child values until the reader meets the
 * next node named Camera. A missing file gives an empty list, and a read or parse error keeps the
 * presets read so far.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace torsaFen.SeldaTra
{
    /// <summary>
    /// Represents all the static elements in the survey grids.
    /// </summary>
    
    public struct CameraPresetData
    {
        public String CameraName { get; set; }
        public float FocusLength { get; set; }
        public float SensorWidth { get; set; }
        public float SensorHeight { get; set; }
        public float ImageWidth { get; set; }
        public float ImageHeight { get; set; }
        public float MaxHeight { get; set; }
        public float AlphaAngle { get; set; }
        public string PayloadType { get; set; }
    }

    public class CameraPreset
    {
        /// <summary>
        /// Relative path; the constructor resolves it against the assembly's directory, not the
        /// working directory.
        /// </summary>
        private static readonly string presetsFileName = Path.Combine("xml_definitions", "CameraPresets.xml");
        static CameraPreset _cameraPreset;
        private List<CameraPresetData> CameraPresets;

        /// <summary>
        /// Runs once, so changes to the file after the first GetInstance call are not seen.
        /// </summary>
        private CameraPreset()
        {
            
            string var_dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            this.CameraPresets = LoadPresetsFromFile(Path.Combine(var_dir, presetsFileName));
        }

        private List<CameraPresetData> LoadPresetsFromFile(string filename)
        {
            var fileExists = File.Exists(filename);

            List<CameraPresetData> var_camera_presets = new List<CameraPresetData> { };

            // A missing file returns the empty list without logging.
            if (!fileExists) return var_camera_presets;

            try
            {
                // With a null XmlResolver, external resources referenced by the document are not
                // fetched.
                using (var xmlreader = new System.Xml.XmlTextReader(filename) { XmlResolver = null })
                {
                    while (xmlreader.Read())
                    {
                        xmlreader.MoveToElement();
                        if (xmlreader.Name == "Cameras")
                        {
                            while (xmlreader.Read())
                            {
                                // Matches the Camera start tag; the loop below then reads its
                                // children.
                                if (xmlreader.Name == "Camera")
                                {
                                    // Elements missing from the file leave numbers at NaN and
                                    // strings empty in the stored preset.
                                    string cameraName = string.Empty;
                                    float flen = float.NaN;
                                    float senw = float.NaN;
                                    float senh = float.NaN;
                                    float imgw = float.NaN;
                                    float imgh = float.NaN;
                                    float maxh = float.NaN;
                                    float alpha = float.NaN;
                                    string pType = string.Empty;

                                    while(xmlreader.Read())
                                    {
                                        
                                        // ReadString consumes the element's text and advances the
                                        // reader; element names not listed here are skipped.
                                        switch (xmlreader.Name)
                                        {
                                            case "name":
                                                cameraName = xmlreader.ReadString();
                                                break;
                                            case "flen":
                                                // en-US parsing makes "4.5" read as 4.5 on any
                                                // system culture. Malformed text throws and ends the
                                                // whole load through the catch below.
                                                flen = float.Parse(xmlreader.ReadString(),  new CultureInfo("en-US"));
                                                break;
                                            case "senw":
                                                senw = float.Parse(xmlreader.ReadString(), new CultureInfo("en-US")); ;
                                                break;
                                            case "senh":
                                                senh = float.Parse(xmlreader.ReadString(), new CultureInfo("en-US")); ;
                                                break;
                                            case "imgw":
                                                imgw = float.Parse(xmlreader.ReadString(), new CultureInfo("en-US")); ;
                                                break;
                                            case "imgh":
                                                imgh = float.Parse(xmlreader.ReadString(), new CultureInfo("en-US")); ;
                                                break;
                                            case "mh":
                                                maxh = float.Parse(xmlreader.ReadString(), new CultureInfo("en-US")); ;
                                                break;
                                            case "alpha":
                                                alpha = float.Parse(xmlreader.ReadString(), new CultureInfo("en-US")); ;
                                                break;
                                            case "ptype":
                                                pType = xmlreader.ReadString();
                                                break;

                                        }
                                        // After the children, the next node named Camera is the
                                        // end tag. The gathered values are stored and the break
                                        // returns to searching for the next Camera.
                                        if (xmlreader.Name.Equals("Camera"))
                                        {
                                            var_camera_presets.Add(new CameraPresetData()
                                            {
                                                CameraName = cameraName,
                                                FocusLength = flen,
                                                SensorWidth = senw,
                                                SensorHeight = senh,
                                                ImageWidth = imgw,
                                                ImageHeight = imgh,
                                                MaxHeight = maxh,
                                                AlphaAngle = alpha,
                                                PayloadType = pType
                                            });
                                            break;
                                        }
                                    } // end while
                                } 
                            }
                        } // end if
                    } // end while
                } // end using
            }
            catch (Exception ex) {
                // Presets added before the error are kept and returned.
                MainView.log.Error("CameraPreset: Failed to read xml camera presets data.", ex);
            }
            return var_camera_presets;
        }

        /// <summary>
        /// The first call builds and loads the instance; later calls return the same one.
        /// </summary>
        public static CameraPreset GetInstance()
        {
            if (_cameraPreset == null)
            {
                _cameraPreset = new CameraPreset();
            }

            return _cameraPreset;
        }

        /// <summary>
        /// Names come back in file order, duplicates included.
        /// </summary>
        public string[] GetCameraPresets()
        {
            List<string> retVal = new List<string> { };
            this.CameraPresets.ForEach(element => { 

                retVal.Add(element.CameraName); 

            });

            return retVal.ToArray();
        }

        public CameraPresetData GetPresetByName(string cameraName)
        {
            // Case-sensitive exact match, and the first duplicate wins. With no match,
            // FirstOrDefault returns a default struct: null name and zeros, not NaN.
            return this.CameraPresets.FirstOrDefault(x => x.CameraName.Equals(cameraName));
        }
    }
}
