// Stands in for the vehicle (a PX4 VTOL autopilot, a device these machines lack): the NuttX shell over SERIAL_CONTROL
// (device 10). Typed text is echoed; a line runs when its newline arrives; the answer goes back in 70-byte chunks.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MavLinkNet;

namespace VehicleSim
{
    partial class Vehicle
    {
        readonly StringBuilder shellLine = new StringBuilder();
        /// <summary>What the vehicle said since it started, for dmesg.</summary>
        readonly StringBuilder shellLog = new StringBuilder();

        void Shell(UasSerialControl s)
        {
            if (s.Count == 0 || s.Data == null) return; // opening or releasing the shell: nothing to answer
            var output = new StringBuilder();
            foreach (byte b in s.Data.Take(Math.Min(s.Count, s.Data.Length)))
            {
                if (b == 3) { shellLine.Clear(); output.Append("^C\nnsh> "); }
                else if (b == '\n' || b == '\r')
                {
                    if (b == '\r') continue;
                    string line = shellLine.ToString().Trim();
                    shellLine.Clear();
                    output.Append(line).Append('\n');
                    if (line.Length > 0) output.Append(RunShellCommand(line));
                    output.Append("nsh> ");
                }
                else shellLine.Append((char)b);
            }
            byte[] bytes = Encoding.ASCII.GetBytes(output.ToString());
            for (int offset = 0; offset < bytes.Length; offset += 70)
            {
                var data = new byte[70];
                int count = Math.Min(70, bytes.Length - offset);
                Array.Copy(bytes, offset, data, 0, count);
                Send(new UasSerialControl { Device = SerialControlDev.SHELL, Flags = SerialControlFlag.REPLY, Count = (byte)count, Data = data });
            }
        }

        /// <summary>The output of one command line, each line ending in a newline.</summary>
        string RunShellCommand(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var o = new StringBuilder();
            switch (words[0])
            {
                case "help":
                    o.Append("Builtin Apps:\n  dmesg\n  echo\n  help\n  ls\n  param\n  reboot\n  ver\n");
                    break;
                case "ver":
                    // The version lines are fixed text, so they show the same hardware and
                    // firmware whatever the settings.
                    o.Append("HW arch: VEHICLESIM\nFW version: 1.15.0 0 (17760511)\nOS: simulated\nBuild: VehicleSim stand-in\n");
                    break;
                case "echo":
                    o.Append(string.Join(" ", words.Skip(1))).Append('\n');
                    break;
                case "dmesg":
                    o.Append(shellLog.ToString().Replace("\r", ""));
                    break;
                case "ls":
                    string dir = options.FtpRoot == null ? null : Path.GetFullPath(Path.Combine(options.FtpRoot, (words.Length > 1 ? words[1] : "").TrimStart('/')));
                    if (dir == null || !dir.StartsWith(options.FtpRoot) || !Directory.Exists(dir)) { o.Append($"nsh: ls: stat failed: {(words.Length > 1 ? words[1] : "/")}\n"); break; }
                    o.Append((words.Length > 1 ? words[1] : "/") + ":\n");
                    foreach (string d in Directory.GetDirectories(dir).OrderBy(d => d)) o.Append(" " + Path.GetFileName(d) + "/\n");
                    foreach (string f in Directory.GetFiles(dir).OrderBy(f => f)) o.Append(" " + Path.GetFileName(f) + "\n");
                    break;
                case "param":
                    o.Append(ParamCommand(words));
                    break;
                case "reboot":
                    if (armed) { o.Append("reboot: vehicle is armed\n"); break; }
                    Reboot();
                    break;
                // Only the seven commands that help lists are known; any other, including usual
                // PX4 shell commands such as ps, top, free or listener, answers command not found,
                // unlike a real vehicle's shell.
                default:
                    o.Append($"nsh: {words[0]}: command not found\n");
                    break;
            }
            return o.ToString();
        }

        string ParamCommand(string[] words)
        {
            string verb = words.Length > 1 ? words[1] : "";
            if (verb == "show")
            {
                string pattern = words.Length > 2 ? words[2].TrimEnd('*') : "";
                var shown = parameters.Where(p => p.Name.StartsWith(pattern, StringComparison.OrdinalIgnoreCase)).ToList();
                return string.Concat(shown.Select(p => $"    {p.Name} [{parameters.IndexOf(p)}] : {Format(p)}\n")) +
                       $"\n {parameters.Count}/{parameters.Count} parameters used.\n";
            }
            if (verb == "set" && words.Length > 3)
            {
                Parameter p = parameters.FirstOrDefault(x => x.Name == words[2]);
                if (p == null) return $"ERROR: Parameter {words[2]} not found.\n";
                if (!double.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double value) || (p.Type == Int && value != Math.Round(value)))
                    return $"ERROR: Parameter {p.Name} cannot be set to {words[3]}.\n";
                string old = Format(p);
                p.Value = p.Type == Int ? value : (float)value;
                Send(ParamValue(p, parameters.IndexOf(p)));
                return $"+ {p.Name}: curr: {old} -> new: {Format(p)}\n";
            }
            return "usage: param show [NAME_PREFIX] | param set NAME VALUE\n";
        }

        static string Format(Parameter p) => p.Type == Int ? ((int)p.Value).ToString(CultureInfo.InvariantCulture) : ((float)p.Value).ToString("0.0000", CultureInfo.InvariantCulture);
    }
}
