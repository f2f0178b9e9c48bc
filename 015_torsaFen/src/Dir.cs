/*
 * Holds four static folder paths, each filled with a default on first read if unset. User data
 * defaults under the Personal folder, the executable and plugin folders default to the application
 * base directory, and user plugins come from Settings.
 */
using System;
using System.IO;
using Utilities;


namespace torsaFen
{
    public static class Dir
    {

        static private string _userData;
        static public string UserData
        {
            get
            {
                // For non modal plugins
                if (String.IsNullOrEmpty(_userData))
                {
                    // Defaults to a "torsaFen" folder in the user's documents.
                    _userData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen");
                }
                return _userData;
            }
            set
            {
                _userData = value;
            }
        }

        static private string _exe;
        static public string Exe
        {
            get
            {
                // For non modal plugins
                if (String.IsNullOrEmpty(_exe))
                {
                    _exe = AppDomain.CurrentDomain.BaseDirectory;
                }
                return _exe;
            }
            set
            {
                _exe = value;
            }
        }

        static private string _plugins;
        static public string Plugins
        {
            get
            {
                // For non modal plugins
                if (String.IsNullOrEmpty(_plugins))
                {
                    // Plugins and Exe share the same default, so they differ only after one of
                    // them is set.
                    _plugins = AppDomain.CurrentDomain.BaseDirectory;
                }
                return _plugins;
            }
            set
            {
                _plugins = value;
            }
        }

        static private string _userPlugins;
        static public string UserPlugins
        {
            get
            {
                // For non modal plugins
                if (String.IsNullOrEmpty(_userPlugins))
                {
                    // Taken from Settings on first read and then cached, so later results of
                    // GetUserPluginsDirectory are not seen unless this property is set.
                    _userPlugins = Settings.GetUserPluginsDirectory(); // Auch Benutzerspezifisch
                }
                return _userPlugins;
            }
            set
            {
                _userPlugins = value;
            }
        }
    }
}
