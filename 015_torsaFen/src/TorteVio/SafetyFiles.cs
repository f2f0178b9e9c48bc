using System;
using System.IO;
using Translate;
using Utilities;

namespace torsaFen.TorteVio
{
    public static class SafetyFiles
    {
        public const string SettingsFileName = "safety_settings.json";

        public static string ProgramFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TorteVio"); }
        }

        /// <summary>
        /// The UAV's settings files, one folder for all UAVs on this PC:
        /// My Documents\torsaFen\TorteVio\ with safety_settings.json and Profiles\.
        /// </summary>
        public static string UserFolder
        {
            // Personal is My Documents, so each Windows user has their own settings and profiles.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", "TorteVio"); }
        }

        public static string ProfilesFolder
        {
            get { return Path.Combine(UserFolder, "Profiles"); }
        }

        public static string SettingsFile
        {
            get { return Path.Combine(UserFolder, SettingsFileName); }
        }

        private static string DefaultSettingsFile
        {
            get { return Path.Combine(ProgramFolder, SettingsFileName); }
        }

        private static string DefaultProfilesFolder
        {
            get { return Path.Combine(ProgramFolder, "Profiles"); }
        }

        /// <summary>
        /// Ensures the user's settings file and profiles folder exist, staffed from
        /// the default tree next to the EXE. The file is copied when missing, and
        /// replaced when the default is newer (its "version"), with the old one
        /// kept as a backup. A profile already present in Profiles is never touched.
        /// </summary>
        public static void EnsureUserFiles()
        {
            // Creating Profiles also creates UserFolder, which the settings copy below needs.
            Directory.CreateDirectory(ProfilesFolder);
            CopySettingsWhenMissingOrOlder();

            if (!Directory.Exists(DefaultProfilesFolder))
                return;
            foreach (string source in Directory.GetFiles(DefaultProfilesFolder, "*.json"))
            {
                string target = Path.Combine(ProfilesFolder, Path.GetFileName(source));
                // A user's profile with the same name is kept; default profiles only fill gaps.
                if (!File.Exists(target))
                    File.Copy(source, target);
            }
        }

        private static void CopySettingsWhenMissingOrOlder()
        {
            if (!File.Exists(DefaultSettingsFile))
                return;
            if (!File.Exists(SettingsFile))
            {
                File.Copy(DefaultSettingsFile, SettingsFile);
                return;
            }

            // ISO dates ("2026-07-18") compare correctly as text.
            string defaultVersion = VersionOf(DefaultSettingsFile);
            string userVersion = VersionOf(SettingsFile);
            // Ordinal text comparison: an unreadable or missing version is "", so any default with
            // a version replaces it, and equal versions are left alone.
            if (string.CompareOrdinal(defaultVersion, userVersion) <= 0)
                return;

            // The backup name carries the user's old version, e.g.
            // safety_settings.json.v2025-01-01.bak, and an existing backup of that name is
            // overwritten.
            string backup = SettingsFile + ".v" + (string.IsNullOrEmpty(userVersion) ? "old" : userVersion) + ".bak";
            File.Copy(SettingsFile, backup, true);
            File.Copy(DefaultSettingsFile, SettingsFile, true);
            MessageColorManager.AddMessage(
                "Emergency actions: settings file updated to version " + defaultVersion + "; the previous one is kept as " + Path.GetFileName(backup) + ".",
                "GCS", "", "DockMessages", false);
        }

        private static string VersionOf(string path)
        {
            // Any read failure counts as no version, so a broken user file is replaced by the
            // default.
            try { return JsonFile.Read<SafetySettingsFile>(path)?.Version ?? ""; }
            catch { return ""; }
        }
    }
}
