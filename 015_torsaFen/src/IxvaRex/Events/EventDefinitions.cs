/*
 * Loads a JSON events definitions file into lookup tables and turns a received event's raw
 * argument bytes into the text shown to the pilot. Load reads the enums of every component before
 * any event, so an argument can name an enum from any component. It then files each event under a
 * 32-bit ID built from the component byte and the event number, and takes protocols and mode
 * groups from component 1. Format walks a message template and replaces escapes, tags and
 * placeholders. Each placeholder goes through formatArgument, which reads the value at an offset
 * summed from the sizes of the earlier arguments.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace torsaFen.IxvaRex.Events;

public class EventDefinitions
{
    public string Source { get; private set; } = "";
    /// <summary>
    /// Compared with the name attribute of a profile tag each time Format runs, so changing it
    /// changes which profile-specific text later messages keep.
    /// </summary>
    public string Profile = "normal";

    public class EnumDefinition
    {
        public string Name;
        public string Namespace;
        public BaseType Type;
        public bool IsBitfield;
        /// <summary>
        /// Put between the labels of the set bits of a bitfield value; Load replaces it when the
        /// file gives a separator.
        /// </summary>
        public string Separator = "|";
        /// <summary>
        /// Keyed by the numeric value, or for a bitfield by the single-bit mask; the second item
        /// holds the entry's description, which formatArgument shows.
        /// </summary>
        public readonly Dictionary<ulong, (string name, string label)> Entries = new();
    }
    public class Argument
    {
        public string Name;
        public BaseType Type;
        /// <summary>
        /// Set only when the type name is not a plain numeric type; Type then holds the enum's base
        /// type so argument offsets still add up.
        /// </summary>
        public EnumDefinition Enum;
    }
    public class EventDefinition
    {
        /// <summary>
        /// Component byte in the top 8 bits and event number in the low 24, as Load builds it.
        /// </summary>
        public uint Id;
        public string Namespace;
        public string Group;
        public string Type;
        public string Name;
        public string Message;
        public string Description;
        public readonly List<Argument> Arguments = new();
    }

    /// <summary>
    /// Keyed "namespace::name", the form both Load and findEnum build.
    /// </summary>
    private readonly Dictionary<string, EnumDefinition> enums = new();
    private readonly Dictionary<uint, EventDefinition> events = new();
    private readonly Dictionary<string, EventDefinition> eventsByName = new();
    /// <summary>
    /// Group number to the custom mode numbers in it, filled only from component 1.
    /// </summary>
    public readonly Dictionary<int, HashSet<uint>> ModeGroups = new();
    public readonly HashSet<string> SupportedProtocols = new();

    public int Count => events.Count;

    /// <summary>The definition for an event ID, null if unknown</summary>
    public EventDefinition Find(uint id) => events.TryGetValue(id, out var e) ? e : null;
    /// <summary>The definition of an event by its PX4 name, null if unknown</summary>
    public EventDefinition FindByName(string name) => eventsByName.TryGetValue(name, out var e) ? e : null;
    /// <returns>The group of a custom navigation mode, -1 if the mode is unknown</returns>
    public int ModeGroupOf(uint customMode)
    {
        // If a mode is listed in several groups, the result is whichever group the dictionary
        // enumerates first.
        foreach (var group in ModeGroups)
        {
            if (group.Value.Contains(customMode))
            {
                return group.Key;
            }
        }
        return -1;
    }

    /// <summary>
    /// Read a definitions file, the enums first, then the events of every component.
    /// </summary>
    public static EventDefinitions Load(string path)
    {
        var definitions = new EventDefinitions { Source = Path.GetFileName(path) };
        var root = JObject.Parse(File.ReadAllText(path));
        // A missing version or one below 1 rejects the file before anything is read.
        if (root["version"] == null || (int)root["version"] < 1)
        {
            throw new InvalidDataException(path + ": not an events definitions file (no version)");
        }
        // A file without components gives empty definitions rather than an error.
        var components = root["components"] as JObject;
        if (components == null)
        {
            return definitions;
        }

        // first all the component enums, the events reference them
        foreach (var component in components.Properties())
        {
            // A component without a namespace contributes nothing, neither enums here nor events,
            // protocols or mode groups in the second pass.
            var componentNamespace = (string)component.Value["namespace"];
            if (componentNamespace == null)
            {
                continue;
            }
            var enumList = component.Value["enums"] as JObject;
            if (enumList == null)
            {
                continue;
            }
            foreach (var enumProperty in enumList.Properties())
            {
                var e = new EnumDefinition
                {
                    Name = enumProperty.Name,
                    Namespace = componentNamespace,
                    Type = baseTypeOf((string)enumProperty.Value["type"]),
                    IsBitfield = enumProperty.Value["is_bitfield"] != null && (bool)enumProperty.Value["is_bitfield"],
                    Separator = (string)enumProperty.Value["separator"] ?? "|"
                };
                // An enum whose base type is not a plain numeric type is dropped, so arguments
                // naming it stay unresolved and their events are skipped.
                if (e.Type == BaseType.Invalid)
                {
                    continue;
                }
                var entries = enumProperty.Value["entries"] as JObject;
                if (entries != null)
                {
                    foreach (var entry in entries.Properties())
                    {
                        // The entry key must be a decimal number; any other key throws and the
                        // whole Load fails. A repeated key overwrites the earlier entry.
                        e.Entries[ulong.Parse(entry.Name, CultureInfo.InvariantCulture)] = ((string)entry.Value["name"], (string)entry.Value["description"]);
                    }
                }
                // A later enum with the same namespace and name replaces the earlier one.
                definitions.enums[componentNamespace + "::" + e.Name] = e;
            }
        }

        foreach (var component in components.Properties())
        {
            var componentNamespace = (string)component.Value["namespace"];
            if (componentNamespace == null)
            {
                continue;
            }
            // the component id is the top byte of the event ID
            uint componentId = uint.Parse(component.Name, CultureInfo.InvariantCulture) & 0xFF;
            if (component.Value["event_groups"] is JObject eventGroups)
            {
                foreach (var groupProperty in eventGroups.Properties())
                {
                    if (!(groupProperty.Value["events"] is JObject eventList))
                    {
                        continue;
                    }
                    foreach (var eventProperty in eventList.Properties())
                    {
                        EventDefinition e = new()
                        {
                            Id = (uint.Parse(eventProperty.Name, CultureInfo.InvariantCulture) & 0xFFFFFF) | (componentId << 24),
                            Namespace = componentNamespace,
                            Group = groupProperty.Name,
                            Type = (string)eventProperty.Value["type"] ?? "",
                            Name = (string)eventProperty.Value["name"],
                            Message = (string)eventProperty.Value["message"] ?? "",
                            Description = (string)eventProperty.Value["description"] ?? ""
                        };
                        // an argument of an enum type of an other component comes with that component's file, 
                        // without it such an event would read garbage so it's skipped entirely
                        bool unresolved = false;
                        if (eventProperty.Value["arguments"] is JArray argumentList)
                        {
                            foreach (var argument in argumentList)
                            {
                                string type = (string)argument["type"];
                                Argument a = new()
                                {
                                    Name = (string)argument["name"],
                                    Type = baseTypeOf(type)
                                };
                                // A type name that is not a numeric type is taken as an enum name,
                                // looked up in this component's namespace unless it carries its
                                // own "namespace::".
                                if (a.Type == BaseType.Invalid)
                                {
                                    a.Enum = definitions.findEnum(componentNamespace, type);
                                    if (a.Enum == null)
                                    {
                                        unresolved = true;
                                        // The remaining arguments are not read, since the whole
                                        // event is dropped.
                                        break;
                                    }
                                    // The enum's base type sets the argument's size, which
                                    // ArgumentInt needs to find the offsets of the arguments after
                                    // it.
                                    a.Type = a.Enum.Type;
                                }
                                e.Arguments.Add(a);
                            }
                        }
                        if (unresolved)
                        {
                            continue;
                        }
                        // the first definition of an ID wins
                        if (!definitions.events.ContainsKey(e.Id))
                        {
                            definitions.events[e.Id] = e;
                            // Names follow the same first-wins rule; an event without a name can
                            // be found only by ID.
                            if (e.Name != null && !definitions.eventsByName.ContainsKey(e.Name))
                            {
                                definitions.eventsByName[e.Name] = e;
                            }
                        }
                    }
                }
            }
            // Only component 1 supplies supported protocols and navigation mode groups; the same
            // keys on other components are ignored.
            if (componentId == 1)
            {
                if (component.Value["supported_protocols"] is JArray protocols)
                {
                    foreach (var protocol in protocols)
                    {
                        definitions.SupportedProtocols.Add((string)protocol);
                    }
                }
                if (component.Value["navigation_mode_groups"]?["groups"] is JObject groups)
                {
                    foreach (var group in groups.Properties())
                    {
                        // Each group's value must be a JSON array of mode numbers; a group number
                        // seen twice keeps the later list.
                        definitions.ModeGroups[int.Parse(group.Name, CultureInfo.InvariantCulture)] = new((from JToken m in (JArray)@group.Value select (uint)m));
                    }
                }
            }
        }
        return definitions;
    }

    /// <summary>An enum of an other component can be named as "namespace::type" in a definitions file</summary>
    private EnumDefinition findEnum(string eventNamespace, string type)
    {
        // Example: event namespace "alpha" with type "beta::mode" gives key "beta::mode", while
        // type "mode" alone gives "alpha::mode".
        string key = eventNamespace;
        string name = type;
        // Only the first "::" splits the name, so anything after it, further "::" included, is the
        // enum name.
        int scope = type.IndexOf("::", StringComparison.Ordinal);
        if (scope >= 0)
        {
            key = type.Substring(0, scope);
            name = type.Substring(scope + 2);
        }
        return enums.TryGetValue(key + "::" + name, out var e) ? e : null;
    }

    private static BaseType baseTypeOf(string type)
    {
        // Only these C type names map to numeric types; anything else, null included, yields
        // Invalid, which Load then reads as an enum name.
        return type switch
        {
            "uint8_t" => BaseType.UInt8,
            "int8_t" => BaseType.Int8,
            "uint16_t" => BaseType.UInt16,
            "int16_t" => BaseType.Int16,
            "uint32_t" => BaseType.UInt32,
            "int32_t" => BaseType.Int32,
            "uint64_t" => BaseType.UInt64,
            "int64_t" => BaseType.Int64,
            "float" => BaseType.Float,
            _ => BaseType.Invalid,
        };
    }

    /// <summary>
    /// Invalid sizes 0, so an argument of unknown type adds nothing to the offsets of the arguments
    /// after it.
    /// </summary>
    public static int SizeOf(BaseType type) => type switch
    {
        BaseType.UInt8 or BaseType.Int8 => 1,
        BaseType.UInt16 or BaseType.Int16 => 2,
        BaseType.UInt32 or BaseType.Int32 or BaseType.Float => 4,
        BaseType.UInt64 or BaseType.Int64 => 8,
        _ => 0
    };

    /// <summary>
    /// One argument of an event, zero beyond the end of the data or for an argument of unknown type. Garbage arguments are 
    /// common because the count of the arguments is not sent.
    /// </summary>
    public static ulong ArgumentInt(EventDefinition def, byte[] args, int index)
    {
        if (index >= def.Arguments.Count)
        {
            return 0;
        }
        // Arguments are packed without padding: the offset is the sum of the sizes of all earlier
        // arguments, e.g. for uint8, float, int16 the third starts at 1 + 4 = 5.
        int offset = 0;
        for (int i = 0; i < index; i++)
        {
            offset += SizeOf(def.Arguments[i].Type);
        }
        var type = def.Arguments[index].Type;
        // An argument that would run past the received bytes reads as 0 instead of throwing.
        if (offset + SizeOf(type) > args.Length)
        {
            return 0;
        }
        // Signed types are sign-extended into the ulong, so an int8 of -1 becomes
        // 0xFFFFFFFFFFFFFFFF and formatArgument casts it back to long. A float is truncated toward
        // zero, 2.7 giving 2. BitConverter reads in the machine's byte order.
        return type switch
        {
            BaseType.UInt8 => args[offset],
            BaseType.Int8 => (ulong)(sbyte)args[offset],
            BaseType.UInt16 => BitConverter.ToUInt16(args, offset),
            BaseType.Int16 => (ulong)BitConverter.ToInt16(args, offset),
            BaseType.UInt32 => BitConverter.ToUInt32(args, offset),
            BaseType.Int32 => (ulong)BitConverter.ToInt32(args, offset),
            BaseType.UInt64 => BitConverter.ToUInt64(args, offset),
            BaseType.Int64 => (ulong)BitConverter.ToInt64(args, offset),
            BaseType.Float => (ulong)(long)BitConverter.ToSingle(args, offset),
            _ => 0
        };
    }

    /// <summary>
    /// Uses the same offset sum as ArgumentInt but always reads four bytes as a float, giving NaN
    /// when they are not all present; the caller must pass an index within the arguments.
    /// </summary>
    private static float argumentFloat(EventDefinition def, byte[] args, int index)
    {
        int offset = 0;
        for (int i = 0; i < index; i++)
        {
            offset += SizeOf(def.Arguments[i].Type);
        }
        return offset + 4 > args.Length ? float.NaN : BitConverter.ToSingle(args, offset);
    }

    private static string formatArgument(EventDefinition def, byte[] args, int index, int decimals, string unit)
    {
        var a = def.Arguments[index];
        // Read for floats too, because an enum or bitfield lookup below needs the integer form.
        ulong value = ArgumentInt(def, args, index);
        string text;
        if (a.Type == BaseType.Float)
        {
            float f = argumentFloat(def, args, index);
            // Negative decimals mean none were given: G6 keeps up to six significant digits, so
            // 3.14159265 shows as 3.14159; with decimals 2 it shows 3.14.
            text = decimals >= 0 ? f.ToString("F" + decimals, CultureInfo.InvariantCulture) : f.ToString("G6", CultureInfo.InvariantCulture);
        }
        else if (a.Type is BaseType.Int8 or BaseType.Int16 or BaseType.Int32 or BaseType.Int64)
        {
            text = ((long)value).ToString(CultureInfo.InvariantCulture);
        }
        else
        {
            text = value.ToString(CultureInfo.InvariantCulture);
        }
        if (!string.IsNullOrEmpty(unit))
        {
            // The unit override "m_v" is shown as plain "m".
            text += " " + (unit == "m_v" ? "m" : unit);
        }
        // An enum label replaces the whole text, so the number and unit built above are dropped.
        if (a.Enum != null)
        {
            StringBuilder sb = new();
            if (a.Enum.IsBitfield)
            {
                // Bits are checked only up to the width of the enum's base type; a uint8 bitfield
                // of 5 has bits 0 and 2 set and shows the labels of masks 1 and 4 joined by the
                // separator.
                int bits = SizeOf(a.Enum.Type) * 8;
                // Becomes true once a label is written, so the separator goes only between labels.
                bool first = false;
                for (int bit = 0; bit < bits; bit++)
                {
                    ulong mask = 1UL << bit;
                    if ((value & mask) != 0)
                    {
                        if (first)
                        {
                            sb.Append(a.Enum.Separator);
                        }
                        // A set bit without an entry prints the whole value, not just that bit, in
                        // the unknown text.
                        sb.Append(a.Enum.Entries.TryGetValue(mask, out var entry) ? entry.label : string.Format("(unknown: {0})", value));
                        first = true;
                    }
                }
            }
            else
            {
                // A plain enum looks up the full value.
                sb.Append(a.Enum.Entries.TryGetValue(value, out var entry) ? entry.label : string.Format("(unknown: {0})", value));
            }
            text = sb.ToString();
        }
        return text;
    }

    /// <summary>
    /// The message shown to the pilot, the template of the message with the arguments filled in
    /// </summary>
    public string Format(EventDefinition def, byte[] args, string template)
    {
        if (string.IsNullOrEmpty(template))
        {
            return "";
        }
        // The template is edited in place: removals and insertions shift the text, so index is
        // adjusted after each one to land on the next character still to scan.
        var ret = new StringBuilder(template);
        for (int index = 0; index < ret.Length; index++)
        {
            char c = ret[index];
            if (c == '\\')
            {
                // The escaped character now sits at index and the loop's increment passes over it,
                // so "\{" yields a plain "{".
                ret.Remove(index, 1); // the next character is literal
                continue;
            }
            if (c == '<') // <tag attribute="value">body</tag>
            {
                // nameEnd stops at the first unescaped space or '>', ending the tag name;
                // bodyStart stops at the first unescaped '>', ending the opening tag. A tag that
                // cannot be closed stays in the text as it is.
                int nameEnd = findUnescaped(ret, "> ", index);
                int bodyStart = findUnescaped(ret, ">", index);
                if (nameEnd >= 0 && bodyStart >= 0)
                {
                    string name = ret.ToString(index + 1, nameEnd - index - 1);
                    // The closing tag is searched as plain text from the end of the name, so a tag
                    // pairs with the nearest closing tag of its name.
                    int closing = ret.ToString().IndexOf("</" + name + ">", nameEnd, StringComparison.Ordinal);
                    if (closing >= 0)
                    {
                        string body = ret.ToString(bodyStart + 1, closing - bodyStart - 1);
                        string attributeName = "", attributeValue = "";
                        if (ret[nameEnd] == ' ')
                        {
                            // Only one attribute is read, name="value" up to the first quote after
                            // '="'; without a well-formed attribute both stay empty.
                            string attribute = ret.ToString(nameEnd + 1, bodyStart - nameEnd - 1);
                            int eq = attribute.IndexOf("=\"", StringComparison.Ordinal);
                            if (eq >= 0)
                            {
                                int endQuote = attribute.IndexOf('"', eq + 2);
                                if (endQuote >= 0)
                                {
                                    attributeName = attribute.Substring(0, eq);
                                    attributeValue = attribute.Substring(eq + 2, endQuote - eq - 2);
                                }
                            }
                        }
                        // Zero means scanning resumes at the start of the inserted body, so
                        // placeholders and tags inside it are processed as well.
                        int rescanFrom = 0;
                        if (name is "param" or "a") // the body is kept as text
                        {
                            rescanFrom = body.Length;
                        }
                        else if (name == "profile") // a message of one reporting role only
                        {
                            if (attributeName == "name" && attributeValue.Length > 0)
                            {
                                bool negated = attributeValue[0] == '!';
                                string profile = negated ? attributeValue.Substring(1) : attributeValue;
                                // Example: with Profile "normal", name="dev" gives negated false
                                // and no match, false == false, so the body is dropped;
                                // name="!dev" gives true != false, so it is kept.
                                if (negated == (Profile == profile))
                                {
                                    body = "";
                                }
                            }
                        }
                        else
                        {
                            body = ""; // unknown tag, leave it out
                        }
                        // The removed span runs from '<' to the end of "</name>", 3 characters
                        // plus the name past closing: for "<param>x</param>" at 0, closing is 8
                        // and 8 + 5 + 3 = 16 characters go.
                        ret.Remove(index, closing + name.Length + 3 - index);
                        ret.Insert(index, body);
                        // The loop's increment adds one back, so scanning resumes at index +
                        // rescanFrom.
                        index = index - 1 + rescanFrom;
                    }
                }
                continue;
            }
            if (c == '{') // {number} or {number:.decimals unit_override}
            {
                // An unclosed '{' is kept as literal text.
                int close = ret.ToString().IndexOf('}', index);
                if (close < 0)
                {
                    continue;
                }
                string inner = ret.ToString(index + 1, close - index - 1);
                int number = 0;
                for (; number < inner.Length && char.IsDigit(inner[number]); number++)
                {
                }
                // A placeholder not starting with digits, like "{x}", stays in the text unchanged,
                // as does one whose index is out of range below.
                if (number == 0 || !int.TryParse(inner.Substring(0, number), out var argumentIndex))
                {
                    continue;
                }
                argumentIndex -= 1; // 1 based in the definitions file
                if (argumentIndex < 0 || argumentIndex >= def.Arguments.Count)
                {
                    continue;
                }
                int decimals = -1;
                string unit = "";
                // Example: "{1:.2m}" gives inner "1:.2m", argument index 0, decimals 2 and unit
                // "m", e.g. "3.14 m".
                if (number < inner.Length && inner[number] == ':')
                {
                    number++;
                    if (number < inner.Length && inner[number] == '.')
                    {
                        int start = ++number;
                        for (; number < inner.Length && char.IsDigit(inner[number]); number++)
                        {
                        }
                        // With no digits after '.', TryParse fails and sets decimals to 0, not -1.
                        int.TryParse(inner.Substring(start, number - start), out decimals);
                    }
                }
                // Whatever follows the digits, the ':' or the decimals becomes the unit, so
                // "{2:m}" and "{2m}" both carry unit "m".
                unit = number < inner.Length ? inner.Substring(number) : "";
                string value = formatArgument(def, args, argumentIndex, decimals, unit);
                ret.Remove(index, close - index + 1);
                ret.Insert(index, value);
                // Scanning continues after the inserted value, so text from an argument is never
                // read as a placeholder or tag.
                index += value.Length - 1;
            }
        }
        // Whitespace left at either end, for example by a dropped tag, is removed.
        return ret.ToString().Trim();
    }

    /// <summary>An index of the characters in <paramref name="chars"/>, not escaped with backslash</summary>
    private static int findUnescaped(StringBuilder s, string chars, int start)
    {
        // A backslash skips itself and the next character, so an escaped '>' or space does not end
        // a tag.
        for (int index = start; index < s.Length; index++)
        {
            if (s[index] == '\\')
            {
                index++;
                continue;
            }
            if (chars.IndexOf(s[index]) >= 0)
            {
                return index;
            }
        }
        return -1;
    }

    /// <summary>
    /// The file of the definitions matching the autopilot version, the newest file whose version does not exceed the 
    /// vehicle's, a checkout's dev file, or the newest file if the vehicle is older than them all.
    /// </summary>
    public static string FileFor(int major, int minor, int patch)
    {
        // Runs first so DefinitionsFolder points at the pilot's copies when they exist.
        EventFiles.EnsureUserFiles();
        string folder = EventFiles.DefinitionsFolder;
        if (!Directory.Exists(folder))
        {
            return null;
        }
        // a checkout builds dev, its own file replaces the numbered pick
        if (major == 1 && minor == 16)
        {
            string dev = Path.Combine(folder, "all_events_402661374.json");
            if (File.Exists(dev))
            {
                return dev;
            }
        }
        // Only names that yield a parseable version after "all_events_v" count;
        // "all_events_v1.14.0-beta.json" reads as 1.14.0.
        var candidates = Directory.GetFiles(folder, "all_events_v*.json")
            .Select(f => (f, version: versionOf(Path.GetFileNameWithoutExtension(f))))
            .Where(x => x.version != null)
            .OrderBy(x => x.version)
            .ToList();
        // Patch is clamped because Version rejects negative parts. With files 1.13.0, 1.14.0 and
        // 1.15.0, a vehicle at 1.14.3 gets 1.14.0, and one at 1.12.0 falls back to the newest,
        // 1.15.0.
        var vehicle = new Version(major, minor, Math.Max(0, patch));
        var fitting = candidates.Where(x => x.version <= vehicle).ToList();
        if (fitting.Count > 0)
        {
            return fitting.Last().f;
        }
        if (candidates.Count > 0)
        {
            return candidates.Last().f; // older than every definition, the newest is used
        }
        // files without a version in their name, keep using them
        return Directory.GetFiles(folder, "all_events_*.json").FirstOrDefault();
    }

    private static Version versionOf(string name)
    {
        // The name must start with "all_events_v", as the search pattern in FileFor ensures;
        // anything from the first '-' on is dropped.
        string v = name.Substring("all_events_v".Length);
        int dash = v.IndexOf('-');
        if (dash >= 0)
        {
            v = v.Substring(0, dash);
        }
        return Version.TryParse(v, out var ret) ? ret : null;
    }

    /// <summary>
    /// Invalid marks a type name that is not a plain numeric type, which Load then resolves as an
    /// enum name.
    /// </summary>
    public enum BaseType
    {
        Invalid = 0,
        UInt8 = 1,
        Int8 = 2,
        UInt16 = 3,
        Int16 = 4,
        UInt32 = 5,
        Int32 = 6,
        UInt64 = 7,
        Int64 = 8,
        Float = 9
    }
}
