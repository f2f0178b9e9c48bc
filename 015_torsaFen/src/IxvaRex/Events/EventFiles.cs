using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace torsaFen.IxvaRex.Events;

/// <summary>
/// The files of the vehicle messages. They ship in the program folder, but the pilot's copy in the Documents folder
/// wins, so the next torsaFen update does not erase a changed message text or an own rule of the events.
/// </summary>
public static class EventFiles
{
    private static readonly object sync = new();
    private static bool userFilesChecked;

    /// <summary>What came with the program</summary>
    public static string ProgramFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IxvaRex", "Events");
    /// <summary>The pilot's own copy, next to the other documents</summary>
    public static string UserFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", "VehicleMessages");

    private const string UserRulesTemplate =
        "{\n" +
        " \"note\": \"" +
        "Your changes to the torsaFen rules of PX4 events, for every firmware. torsaFen updates keep this file. " +
        "Per event (its PX4 name, as in event_rules_*.json) only the fields you give, the others stay as shipped. " +
        "mapSeconds: how long an orange alarm stays on the map, 0 = as long as it lasts (shipped default 60 s); " +
        "for a failsafe warning the cause counts first (check_gf_violation_max_alt = altitude limit). " +
        "Put your entries into " + "events" + "; " + "example_events" + " is not used, it shows the form. Read at the next connection." +

        "\",\n" +
        " \"events\": {\n" +
        " },\n" +
        " \"example_events\": {\n" +
        "  \"check_wind_too_high\": {\n" +
        "   \"mapSeconds\": 0\n" +
        "  }\n" +
        " }\n" +
        "}\n";

    /// <summary>
    /// At first start a copy of the files into the Documents folder, and then every new file that came with an update. 
    /// An existing copy of a definition file is never overwritten, a changed one is theirs. A rule file of a newer torsaFen 
    /// is taken with the remark into the pilot's messages, his own versions are kept as .bak.
    /// </summary>
    public static void EnsureUserFiles()
    {
        lock (sync)
        {
            // The check runs once per process, even if it failed; a later failure is not retried.
            if (userFilesChecked)
            {
                return;
            }
            // Set before the work so a failing copy is not repeated at every lookup.
            userFilesChecked = true;
            try
            {
                string userDefinitions = Path.Combine(UserFolder, "Definitions");
                string userRules = Path.Combine(UserFolder, "Rules");
                Directory.CreateDirectory(userDefinitions);
                Directory.CreateDirectory(userRules);
                copyWhenMissing(Path.Combine(ProgramFolder, "Definitions"), userDefinitions, "all_events_*.json");
                copyRulesWhenMissingOrOlder(Path.Combine(ProgramFolder, "Rules"), userRules);
                if (!File.Exists(UserRulesFile))
                {
                    File.WriteAllText(UserRulesFile, UserRulesTemplate);
                }
                // the pilot's folder is used once it holds definitions
                if (Directory.GetFiles(userDefinitions, "all_events_*.json").Length > 0)
                {
                    // Until then DefinitionsFolder stays on the program folder, also when anything
                    // above threw.
                    DefinitionsFolder = userDefinitions;
                }
            }
            catch (Exception ex)
            {
                MainView.log.Warning("Vehicle messages: " + UserFolder + " not usable, the program folder's files are used", ex);
            }
        }
    }

    private static void copyWhenMissing(string from, string to, string pattern)
    {
        if (!Directory.Exists(from))
        {
            return;
        }
        foreach (string file in Directory.GetFiles(from, pattern))
        {
            string target = Path.Combine(to, Path.GetFileName(file));
            if (!File.Exists(target))
            {
                File.Copy(file, target);
            }
        }
    }

    private static void copyRulesWhenMissingOrOlder(string from, string to)
    {
        if (!Directory.Exists(from))
        {
            return;
        }
        foreach (string file in Directory.GetFiles(from, "event_rules_*.json"))
        {
            string target = Path.Combine(to, Path.GetFileName(file));
            if (!File.Exists(target))
            {
                File.Copy(file, target);
                continue;
            }
            string incoming = VersionOf(file);
            string existing = VersionOf(target);
            // Versions are compared as ordinal strings, so "10" sorts before "9"; an unreadable
            // file counts as version "".
            if (string.CompareOrdinal(incoming, existing) <= 0)
            {
                continue; // not newer, the pilot's copy stays
            }
            string backup = target + ".v" + (existing.Length > 0 ? existing : "old") + ".bak";
            // The pilot's copy is saved before it is overwritten; an earlier backup of the same
            // version is replaced.
            File.Copy(target, backup, true);
            File.Copy(file, target, true);
            TellPilot("Vehicle messages: " + Path.GetFileName(target) + " updated to version " + incoming + "; the previous one is kept as " + Path.GetFileName(backup) + ".");
        }
    }

    /// <summary>One line in the pilot's messages</summary>
    public static void TellPilot(string text, string severity = "")
    {
        // Queued on the thread pool so the message is not added while the lock of EnsureUserFiles
        // is held.
        ThreadPool.QueueUserWorkItem(_ => Translate.MessageColorManager.AddMessage(text, "GCS", severity, "DockMessages", false));
    }

    public static string VersionOf(string path)
    {
        try
        {
            // Any read or parse failure and a missing version give "", the lowest version.
            return (string)JObject.Parse(File.ReadAllText(path))["version"] ?? "";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>Where the operational copies of the files are; <see cref="ProgramFolder"/> when the pilot's folder cannot be used</summary>
    public static string DefinitionsFolder { get; private set; } = Path.Combine(ProgramFolder, "Definitions");
    
    /// <summary>The file for the pilot's own rules, in a text editor</summary>
    public static string UserRulesFile => Path.Combine(UserFolder, "Rules", "event_rules_user.json");
}
