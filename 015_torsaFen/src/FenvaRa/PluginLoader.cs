/*
 * Finds plugins in the Plugins folder under the user plugins directory. It loads each DLL not
 * named in a switched-off list kept in Settings, and creates every concrete type that implements
 * IPlugin. A plugin is kept only when the application's version is at least the version the plugin
 * requires, as splitVersion and isPluginCompatible compare them. Problems go to the caller's log
 * builder instead of being thrown. Each LoadPlugins call resets the two static lists that record
 * which DLLs were loaded or switched off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Text;
using Utilities;
using torsaFen;

namespace FenvaRa
{
    public class PluginLoader
    {
        // Switch-off list (names without .dll, ';'-separated)
        private const string SwitchedOffSetting = "ExtensionsSwitchedOff";

        /// <summary>
        /// Reads the setting on every call. A missing setting gives an empty list, and empty
        /// entries are dropped, so "a;;b;" gives a and b.
        /// </summary>
        public static List<string> SwitchedOffDllNames()
        {
            return new List<string>((Settings.Instance[SwitchedOffSetting] ?? "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Matching ignores case, so "Foo" counts as switched off when the list holds "foo".
        /// </summary>
        public static bool IsSwitchedOff(string dllName)
        {
            return SwitchedOffDllNames().Exists(delegate(string name) { return name.Equals(dllName, StringComparison.OrdinalIgnoreCase); });
        }

        /// <summary>
        /// Removes every case-insensitive match before adding, so one name never appears twice,
        /// then saves at once. "Foo;bar" with ("foo", false) becomes "bar"; with ("foo", true) it
        /// becomes "bar;foo".
        /// </summary>
        public static void SetSwitchedOff(string dllName, bool switchedOff)
        {
            List<string> list = SwitchedOffDllNames();
            list.RemoveAll(delegate(string name) { return name.Equals(dllName, StringComparison.OrdinalIgnoreCase); });
            if (switchedOff)
                list.Add(dllName);
            Settings.Instance[SwitchedOffSetting] = string.Join(";", list);
            Settings.Instance.Save();
        }

        public static Tuple<int, int, int> splitVersion(String version)
        {
            try
            {
                if (version.Split('.').Length < 3)
                {
                    throw new Exception("Application version is not full.");
                }
                int major = int.Parse(version.Split('.')[0]);
                int minor = int.Parse(version.Split('.')[1]);
                int build = int.Parse(version.Split('.')[2]);
                return new Tuple<int, int, int>(major, minor, build);
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// True when the application version is at or above the minimum, comparing major, then
        /// minor, then build. 2.0.0 against 1.9.9 is true on major alone; 1.4.2 against 1.4.3 is
        /// false on build. A version that cannot be parsed on either side gives false.
        /// </summary>
        public static bool isPluginCompatible(String gcsVersion, String minVersion)
        {
            Tuple<int, int, int> version_gcs = PluginLoader.splitVersion(gcsVersion);
            Tuple<int, int, int> version_min = PluginLoader.splitVersion(minVersion);
            if (version_gcs == null) { return false; }
            if (version_min == null) { return false; }
            if (version_gcs.Item1 > version_min.Item1)
            {
                return true;
            }
            // Reached only when the major numbers are equal: a larger major has already returned,
            // and a smaller one fails this test.
            if (version_gcs.Item1 >= version_min.Item1)
            {
                if (version_gcs.Item2 > version_min.Item2)
                {
                    return true;
                }
                else if (version_gcs.Item2 == version_min.Item2)
                {
                    if (version_gcs.Item3 >= version_min.Item3)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static List<string> LoadedDllNames = new List<string>();
        public static List<string> SwitchedOffAtStartDllNames = new List<string>();

        public static ICollection<IPlugin> LoadPlugins(ref StringBuilder sbLog)
        {
            // New lists on each call, so they describe only the latest load.
            LoadedDllNames = new List<string>();
            SwitchedOffAtStartDllNames = new List<string>();
            var userPluginsPath = Settings.GetUserPluginsDirectory();
            var pluginsPath = @userPluginsPath + Path.DirectorySeparatorChar + "Plugins";
            // A missing folder returns null, while an existing folder with no usable plugins
            // returns an empty collection.
            if (Directory.Exists(pluginsPath))
            {
                string[] dllFileNames = Directory.GetFiles(pluginsPath, "*.dll");
                ICollection<Assembly> assemblies = new List<Assembly>(dllFileNames.Length);
                foreach (string dllFile in dllFileNames)
                {
                    string dllName = Path.GetFileNameWithoutExtension(dllFile);
                    if (IsSwitchedOff(dllName))
                    {
                        SwitchedOffAtStartDllNames.Add(dllName);
                        MainView.log.Info("Extension " + dllName + " is switched off (Tools > Manage extensions), not loaded");
                        continue;
                    }
                    // A file that is not a valid assembly is logged and skipped.
                    AssemblyName an;
                    try
                    {
                        an = AssemblyName.GetAssemblyName(dllFile);
                    }
                    catch (Exception ex)
                    {
                        sbLog.AppendLine(String.Format("Plugin {0} {1}", dllName, ex));
                        continue;
                    }
                    try
                    {
                        // Loads by the identity read above, not by path. Any failure is logged as
                        // an incompatibility, and the file is skipped.
                        Assembly assembly = Assembly.Load(an);
                        assemblies.Add(assembly);
                    }
                    catch (Exception ex)
                    {
                        sbLog.AppendLine("Plugin " + an.Name + " is not compatible with current GCS version.");
                        sbLog.AppendLine(String.Format("Plugin {0} {1}", an.Name, ex));
                    }
                }

                Type pluginType = typeof(IPlugin);
                ICollection<Type> pluginTypes = new List<Type>();
                foreach (Assembly assembly in assemblies)
                {
                    if (assembly != null)
                    {
                        try
                        {
                            // A ReflectionTypeLoadException here is logged with every loader
                            // message and fusion log, and this assembly is skipped.
                            Type[] types = assembly.GetTypes();

                            foreach (Type type in types)
                            {
                                if (type.IsInterface || type.IsAbstract)
                                {
                                    continue;
                                }
                                else
                                {
                                    // Matches the interface by full name, so a type is accepted if
                                    // it implements any interface with IPlugin's full name.
                                    if (type.GetInterface(pluginType.FullName) != null)
                                    {
                                        pluginTypes.Add(type);
                                    }
                                }
                            }
                        }
                        catch (ReflectionTypeLoadException ex)
                        {

                            var sb = new StringBuilder();
                            sb.AppendLine(ex.Message);
                            foreach (var le in ex.LoaderExceptions)
                            {
                                sb.AppendLine(le.GetType().FullName);
                                sb.AppendLine(le.Message);
                                if (le is FileNotFoundException fnfEx && !string.IsNullOrEmpty(fnfEx.FusionLog))
                                {
                                    sb.AppendLine("FusionLog:");
                                    sb.AppendLine(fnfEx.FusionLog);
                                }
                                sb.AppendLine();
                            }
                            string errorMessage = sb.ToString();
                            sbLog.AppendLine("Unable to load plugin: " + assembly.FullName + ". Error:" + errorMessage);
                        }
                        catch (Exception ex)
                        {
                            sbLog.AppendLine("Unable to load plugin: " + assembly.FullName + ". Error:" + ex.Message);
                        }
                    }
                }

                ICollection<IPlugin> plugins = new List<IPlugin>(pluginTypes.Count);
                foreach (Type type in pluginTypes)
                {
                    try
                    {
                        // Needs a public parameterless constructor. Otherwise CreateInstance
                        // throws, and the catch below logs the type and skips it.
                        IPlugin plugin = (IPlugin) Activator.CreateInstance(type);
                        // The version check needs an instance because the required version is read
                        // from the plugin itself.
                        // The program's version: Mono gives no assembly version through Control.ProductVersion.
                        if (isPluginCompatible(Application.ProductVersion, plugin.gcsVersion))
                        {
                            plugins.Add(plugin);
                            // Added once per plugin type, so a DLL with two plugin types appears
                            // twice.
                            LoadedDllNames.Add(Path.GetFileNameWithoutExtension(type.Assembly.Location));
                        }
                        else
                        {
                            // The rejected instance is dropped. The log shows the plugin
                            // assembly's version and the version it requires.
                            sbLog.AppendLine("Plugin " + type.Name + " v" + type.Assembly.GetName().Version.ToString() + " not loaded, min. Drone Intelligence version rerquired: " + plugin.gcsVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        sbLog.AppendLine("Plugin " + type.Name + " was not loaded, Error: " + ex.Message);
                    }
                }
                return plugins;
            }
            return null;
        }
    }
}
