/*
 * Turns message text into colored, optionally translated and spoken messages, and delivers them
 * either through an event or through an in-memory list. Translate.ReadTranslation loads per-source
 * simple and complex JSON tables and sets the report file. TrnStr relies on both: it tries an
 * exact match in the simple table, then fragment matching against complex entries, and logs
 * misses. MessageColorManager lazily loads a colors file keyed by severity or color name, and
 * MessageColored resolves its color key through it. AddMessage raises OnMessageAdd with a prefixed
 * line, while PushWarningMessage appends a time-stamped entry to messagesColored instead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Utilities;

namespace Translate
{
    /// <summary>
    /// Pair of foreground and background colors; Color.Empty in either slot means no color was
    /// configured.
    /// </summary>
    public struct MessageColor
    {
        public Color TextColor { get; set; }
        public Color BackgroundColor { get; set; }

        public static MessageColor Empty
        {
            get
            {
                return new MessageColor
                {
                    TextColor = Color.Empty,
                    BackgroundColor = Color.Empty
                };
            }
        }

        /// <summary>
        /// Both arguments are HTML color strings such as "#FF0000" or "Red", not lookup keys.
        /// </summary>
        public MessageColor(string textColor = "", string backgroundColor = "")
        {
            TextColor = ColorFromString(textColor);
            BackgroundColor = ColorFromString(backgroundColor);
        }

        /// <summary>
        /// Blank input or anything ColorTranslator.FromHtml cannot parse yields Color.Empty instead
        /// of an exception.
        /// </summary>
        private static Color ColorFromString(string colorString)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(colorString))
                    return Color.Empty;

                return ColorTranslator.FromHtml(colorString);
            }
            catch
            {
                return Color.Empty;
            }
        }
    }
    /// <summary>
    /// One display line: its text, the resolved colors and whether it should be spoken.
    /// </summary>
    public struct MessageColored
    {
        public string Text { get; set; }
        public MessageColor TextColor { get; set; }
        public bool sayIt { get; set; }

        public static MessageColored Empty
        {
            get
            {
                return new MessageColored
                {
                    Text = String.Empty,
                    TextColor = MessageColor.Empty,
                    sayIt = false
                };
            }
        }

        /// <summary>
        /// textColor is a key into MessageColorManager's table, not a color string, so building a
        /// message triggers the lazy color load on first use; unknown keys give MessageColor.Empty.
        /// </summary>
        public MessageColored(string text = "", string textColor = "", bool SayIt = false)
        {
            Text = text;
            TextColor = MessageColorManager.GetMessageColor(textColor);
            sayIt = SayIt;
        }

    }
    /// <summary>
    /// Holds the color table and the warning list as shared static state for the whole process.
    /// </summary>
    public static class MessageColorManager
    {
        /// <summary>
        /// Keyed by the top-level group names of message_colors.json, exactly as written in the
        /// file, so lookups are case-sensitive.
        /// </summary>
        private static Dictionary<string, MessageColor> _messageColors = new Dictionary<string, MessageColor>();

        public static Dictionary<string, MessageColor> MessageColors
        {
            get {
                if (_messageColors == null)
                    GetMessageColors();
                return _messageColors; }
        }

        public static void AddOrUpdateMessageColor(string messageKey, MessageColor messageColor)
        {
            if (string.IsNullOrWhiteSpace(messageKey))
                throw new ArgumentException("Message key cannot be null or empty.", nameof(messageKey));
            MessageColors[messageKey] = messageColor;
        }

        /// <summary>
        /// Loads only while the table is empty; a failed load leaves one "" entry, so the count
        /// stays nonzero and loading is not retried.
        /// </summary>
        public static MessageColor GetMessageColor(string messageKey)
        {
            if(MessageColors.Count == 0)
                GetMessageColors();

            if (MessageColors.TryGetValue(messageKey, out MessageColor color))
                return color;
            return MessageColor.Empty;
        }

        /// <summary>
        /// Reads from a per-user copy of the bundled file, so user edits survive and the bundled
        /// file is copied only when no copy exists.
        /// </summary>
        public static void GetMessageColors()
        {
            string jsonFileSource = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "xml_definitions", "message_colors.json");
            string jsonFileDestination = Path.Combine(torsaFen.Dir.UserData, "message_colors.json");
            if (!File.Exists(jsonFileDestination))
            {
                try
                {
                    File.Copy(jsonFileSource, jsonFileDestination);
                }
                catch (Exception)
                {
                    // Marks the table as non-empty so that GetMessageColor does not attempt the
                    // copy again on every call.
                    _messageColors.Add("", MessageColor.Empty);
                    return;
                }
            }

            var groups = torsaFen.JsonFile.Read<Dictionary<string, Dictionary<string, string>>>(jsonFileDestination);
            // Inner keys and values are normalized by Capitalize so "TEXT" or "text" both match
            // the "Text" lookup below; "#ff00aa" keeps its form because '#' has no uppercase, and
            // FromHtml accepts hex in any case.
            var lcgroups = groups.ToDictionary(
                group => group.Key,
                group => group.Value.ToDictionary(pair => Capitalize(pair.Key), pair => Capitalize( pair.Value))
            );

            foreach (var group in lcgroups)
            {
                string key = group.Key;                
                // A missing "Text" or "Background" entry becomes "", which MessageColor turns into
                // Color.Empty.
                string FGcolor = getValue(group.Value, "Text");
                string BGcolor = getValue(group.Value, "Background");
                _messageColors.Add(key, new MessageColor(FGcolor,BGcolor));
                Console.WriteLine("messColor: " + group.Key + " " + getValue(group.Value, "Text"));
            }
            return;
        }
        /// <summary>
        /// Uppercases the first character and lowercases the rest, e.g. "wARNING" becomes
        /// "Warning"; null or empty returns "".
        /// </summary>
        static public string Capitalize(string word)
        {
            if (string.IsNullOrEmpty(word)) {
                return "";
            }
            if (word.Length == 1)
            {
                return char.ToUpper(word[0]).ToString();
            }
            return char.ToUpper(word[0]).ToString() + word.Substring(1).ToLower();
        }
        private static string getValue(Dictionary<string, string> group, string key)
        {
            if (group.TryGetValue(key, out string value))
                return value;
            else
                return "";
        }

        /// <summary>
        /// Returns the live list itself, so callers see later additions and removals.
        /// </summary>
        public static List<MessageColored> GetMessages()
        {
            return messagesColored;
        }
        public static MessageColored GetLastMessage()
        {
            if (messagesColored == null)
                return MessageColored.Empty;
            if (messagesColored.Count <= 0)
                return MessageColored.Empty;
            return messagesColored[messagesColored.Count - 1];
        }

        /// <summary>
        /// Filled only by PushWarningMessage; AddMessage does not store its messages here.
        /// </summary>
        public static List<MessageColored> messagesColored = new List<MessageColored>();
        /// <summary>
        /// severity is passed to TrnStr as the color key, which is why it is capitalized to match
        /// the table's casing.
        /// </summary>
        public static void AddMessage(string message, string prefix = "GCS", string severity = "", string source = "DockMessages", bool sayIt = false)
        {
            severity = Capitalize(severity);
            // Pads the bracketed prefix to ten characters: "[GCS]" is 5 long, so 5 blanks follow;
            // a prefix of 8 or more characters gets none.
            int l = ("[" + prefix + "]").Length;
            string blanks = "";
            for (int i = 0; i < 10-l; i++) { blanks += " "; }


            MessageColored messageColor = Translate.TrnStr(message, source, severity, sayIt);
            // Speech uses the translated text before the prefix is added, so the prefix is never
            // read aloud.
            if (sayIt)
                SpeechEngine.SpeechEngine.GetInstance().Say(messageColor.Text);

            messageColor.Text = "[" + prefix + "]:" + blanks +  messageColor.Text;
            RaiseOnMessageAdd(new MessageAdd { Message = messageColor });
        }
        public static event EventHandler<MessageAdd> OnMessageAdd;
        public static void RaiseOnMessageAdd(MessageAdd e)
        {
            // The sender is the type object because the class is static and has no instance.
            OnMessageAdd?.Invoke(typeof(MessageColorManager), e);
        }

        public class MessageAdd : EventArgs
        {
            public MessageColored Message { get; set; } = MessageColored.Empty;
        }
        /// <summary>
        /// Unlike AddMessage, raises no event; listeners must read the list via GetMessages or
        /// GetLastMessage.
        /// </summary>
        public static void PushWarningMessage(string message, string severity = "", string source = "DockMap", bool sayIt = false)
        {
            severity = Capitalize(severity);

            MessageColored messageColor = Translate.TrnStr(message, source, severity, sayIt);
            if (sayIt)
                SpeechEngine.SpeechEngine.GetInstance().Say(messageColor.Text);
            // Time stamp uses the current culture's long time format.
            messageColor.Text = DateTime.Now.ToLongTimeString() + " " + messageColor.Text;
            messagesColored.Add(messageColor);
        }

        static public void ClearMessages()
        {
            messagesColored.Clear();
        }
        /// <summary>
        /// An index outside the list still throws from List.RemoveAt; only the empty case is
        /// silently ignored.
        /// </summary>
        static public void RemoveMessageAt(int index)
        {
            if (messagesColored == null)
                return;
            if (messagesColored.Count <= 0)
                return;
            messagesColored.RemoveAt(index);
        }

    }
    public class Translate
    {
        /// <summary>
        /// Evaluated once when the class is first used, so a later change of the Language setting
        /// has no effect until restart.
        /// </summary>
        static bool isEnglish = (Settings.Instance["Language"].ToLower() == "en") ? true : false;
        /// <summary>
        /// Source window name (a folder name) to English text to entry object holding severity,
        /// color, sayIt and translation.
        /// </summary>
        static private Dictionary<string, Dictionary<string, JObject>> SimpleDict = new Dictionary<string, Dictionary<string, JObject>>();
        /// <summary>
        /// Same outer keying, but each entry holds a "parsed" array whose object items map English
        /// fragments to translated fragments.
        /// </summary>
        static private Dictionary<string, Dictionary<string, JObject>> ComplexDict = new Dictionary<string, Dictionary<string, JObject>>();
        /// <summary>
        /// Color precedence is entry severity, overridden by the caller's textColor, overridden by
        /// the entry's own color; with no match and no caller color, the key "MessageNotFound" is
        /// used.
        /// </summary>
        public static MessageColored TrnStr(string text, string source = "", string textColor = "", bool sayIt = false)
        {
            string SourceWin = source;
            string TextColor = String.IsNullOrWhiteSpace(textColor) ? "MessageNotFound" : textColor;

            if (!SimpleDict.ContainsKey(SourceWin))
            {
                ReportTranslation("SourceWin not found: " + SourceWin + "\\simple_messages.json text: " + text);
                return new MessageColored(text, TextColor, false);
            }

            if (SimpleDict[SourceWin].ContainsKey(text))
            {
                TextColor = (string)SimpleDict[SourceWin][text]["severity"];
                if (!String.IsNullOrWhiteSpace(textColor))          // Message has preference
                { TextColor = textColor; }
                if (!String.IsNullOrWhiteSpace((string)SimpleDict[SourceWin][text]["color"]))
                {
                    TextColor = (string)SimpleDict[SourceWin][text]["color"];
                }
                sayIt = (bool)SimpleDict[SourceWin][text]["sayIt"];
                text = isEnglish ? text : (string)SimpleDict[SourceWin][text]["translation"];
                // For English the original text is kept, but severity, color and sayIt still come
                // from the entry.
                return new MessageColored(text, TextColor, sayIt);
            }

            if (!ComplexDict.ContainsKey(SourceWin))
            {
                ReportTranslation(" SourceWin not found: " + SourceWin + "\\complex_messages.json text: " + text);
                ReportTranslation($"  ComplexDict: {ComplexDict.Count} keys: {ComplexDict.Keys.ToList()}\n");
                return new MessageColored(text, TextColor, false);
            }
            string auxStr = "";
            string originalText = text;
            bool found = false;
            // The first entry in enumeration order whose fragments all match wins.
            foreach (var kv in ComplexDict[SourceWin])
            {
                // Both accumulators and originalText are reset per entry, so each entry starts
                // from the whole text.
                auxStr = "";
                originalText = text;
                found = false;
                // Example: parsed [{"Battery ":"Bateria "},{" low":" baixa"}] on "Battery 12V low"
                // gives "Bateria ", then copies "12V" and appends " baixa", yielding "Bateria 12V
                // baixa" with nothing left over.
                foreach (var parse in kv.Value["parsed"])
                {
                    // Plain string items are skipped; only object items take part in matching, so
                    // an entry without any object never matches.
                    if (parse.Type == JTokenType.String)
                        continue;
                    if (parse.Type == JTokenType.Object)
                    {
                        // Only the first pair of each object is tried, because every path through
                        // the body breaks.
                        foreach (var kvr in parse.ToObject<Dictionary<string, string>>())
                        {
                            // Search starts in the unconsumed remainder, so fragments must appear
                            // in the same order as in the parsed array.
                            int index = originalText.IndexOf(kvr.Key);
                            if(index == -1)
                            {                             
                                found = false;
                                break;
                            }
                            // Text before the fragment, such as numbers or names, is copied
                            // through untranslated.
                            if (index != 0)
                            {
                                auxStr += originalText.Substring(0, index);
                            }
                            auxStr += kvr.Value;
                            // The remainder advances past the matched fragment; a fragment ending
                            // the text leaves it empty.
                            if (index + kvr.Key.Length < originalText.Length)
                                originalText = originalText.Substring(index + kvr.Key.Length);
                            else
                            {
                                originalText = "";
                            }
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        break;
                    }

                }
                if (found)
                {
                    // Any trailing text after the last fragment is appended unchanged.
                    if (originalText.Length > 0)
                        auxStr += originalText;
                    text = isEnglish ? text : auxStr;

                    TextColor = (string)kv.Value["severity"];
                    if (!String.IsNullOrWhiteSpace(textColor))          // Message has preference
                    { TextColor = textColor; }                    
                    if (!String.IsNullOrWhiteSpace((string)kv.Value["color"]))
                    {
                        TextColor = (string)kv.Value["color"];
                    }                    
                    sayIt = (bool)kv.Value["sayIt"];
                    return new MessageColored(text, TextColor, sayIt);
                }
            }

            // Unmatched text is logged and returned as given, with the caller's sayIt and color
            // key.
            ReportTranslation("text not found: '" + text + "' SourceWin: " + SourceWin);
            return new MessageColored(text, TextColor, sayIt);
        }

        /// <summary>
        /// Must run before TrnStr so the tables are filled and the report file path is set.
        /// </summary>
        public static void ReadTranslation()
        {
            DefineReportFile();
            string sourcePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Translation");
            string destinationPath = Path.Combine(torsaFen.Dir.UserData, "Translation");
            string path;
            // The bundled Translation folder is copied only when the user copy is missing, so an
            // existing copy is never refreshed.
            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
                CopyFilesRecursively(sourcePath, destinationPath);
            }
            // English uses the first language folder found; it supplies the colors and flags while
            // the text stays untranslated.
            if (isEnglish)
            {
                path = Directory.GetDirectories(destinationPath)[0];
            }
            else
            {
                path = Path.Combine(destinationPath, Settings.Instance["Language"]);
            }

            string file = "";
            // Each subfolder name becomes a source key matching TrnStr's source argument.
            foreach (string folder in Directory.GetDirectories(path))
            {
                string source = Path.GetFileName(folder);
                // A malformed file only shows a message box and loading continues; if the complex
                // file fails, the simple table for that source is already stored, and other
                // exception types are not caught.
                try
                {

                    file = Path.Combine(folder, "simple_messages.json");
                    SimpleDict[source] = torsaFen.JsonFile.Read<Dictionary<string, JObject>>(file);
                    file = Path.Combine(folder, "complex_messages.json");
                    ComplexDict[source] = torsaFen.JsonFile.Read<Dictionary<string, JObject>>(file);
                }
                catch (JsonReaderException e)
                {
                    MessageBox.Show(
                        $"JSON error\n" +
                        $"File: {file}\n" +
                        $"Line: {e.LineNumber}, Position: {e.LinePosition}\n" +
                        $"Path: {e.Path}\n\n");
                }
            }
        }
        /// <summary>
        /// Copies depth-first, overwriting existing files and creating each target subdirectory
        /// first.
        /// </summary>
        static private void CopyFilesRecursively(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);

            foreach (var file in Directory.GetFiles(sourceDir))
            {
                // Copia o arquivo para o diretório de destino
                string fileName = Path.GetFileName(file);
                string destFile = Path.Combine(targetDir, fileName);
                File.Copy(file, destFile, true);  // "true" para sobrescrever se já existir
            }

            foreach (var subDir in Directory.GetDirectories(sourceDir))
            {
                // Cria subdiretórios correspondentes no diretório de destino
                string subDirName = Path.GetFileName(subDir);
                string destSubDir = Path.Combine(targetDir, subDirName);
                CopyFilesRecursively(subDir, destSubDir);  // Chamada recursiva para subdiretórios
            }
        }
        private static string TRNreportFile = "";
        /// <summary>
        /// Frame 0 is this method, so level 1 is its direct caller; a level past the stack depth
        /// gives no frame and prints nothing.
        /// </summary>
        public static void GetInvocationDetails(string text, int level = 1)
        {
            StackTrace stackTrace = new StackTrace();
            StackFrame frame = stackTrace.GetFrame(level);

            if (frame != null)
            {
                MethodBase method = frame.GetMethod();
                string invokerClassName = method.DeclaringType.Name;
                string invokerNamespace = method.DeclaringType.Namespace;
       
                Console.WriteLine($"*** {text}. level: {level} Class: {invokerClassName}");
                Console.WriteLine($"*** {text}. Namespace: {invokerNamespace}");

            }
        }
        /// <summary>
        /// async void, so callers cannot await it or observe its errors; each call opens, appends
        /// one line and closes the file.
        /// </summary>
        static public async void ReportTranslation(string line)
        {

            // FileShare.ReadWrite allows other open handles on the report file while a line is
            // appended.
            using (var fs = new FileStream(TRNreportFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (var writer = new StreamWriter(fs))
                    await writer.WriteLineAsync(line);
        }
        /// <summary>
        /// Uses Documents\torsaFen\debug_logs, creating it when needed.
        /// </summary>
        static void DefineReportFile()
        {
            // Define the path for the new file inside the Documents folder
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", "debug_logs");
            Directory.CreateDirectory(path); // Ensures the path exists, creating it if it doesn't


            // Search for the .TRNreport file in the folder
            string[] trnReportFiles = Directory.GetFiles(path, "*.TRNreport", SearchOption.TopDirectoryOnly);

            // Create the new file name based on the current date and time
            TRNreportFile = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fffffff") + ".TRNreport";

            // The timestamped name is used only when no report exists yet; otherwise the first
            // existing .TRNreport file found is reused and keeps growing.
            if (trnReportFiles.Length == 0)
            {
                // Combine the path and the file name
                TRNreportFile = Path.Combine(path, TRNreportFile);
            }
            else
            {
                TRNreportFile = trnReportFiles[0];
            }

        }
    }
}
