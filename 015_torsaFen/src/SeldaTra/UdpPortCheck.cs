using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torsaFen.SeldaTra
{
    public static class UdpPortCheck
    {
        const int AF_INET = 2, UDP_TABLE_OWNER_PID = 1;

        /// <summary>
        /// Lists the programs that have <paramref name="port"/> bound.
        /// </summary>
        public static List<PortUser> UsersOf(int port)
        {
            var users = new List<PortUser>();
            foreach (var row in readUdpTable())
            {
                if (row.Port != port) continue;
                users.Add(new PortUser { Address = row.Address, ProcessId = row.ProcessId, ProgramName = programName(row.ProcessId) });
            }
            return users;
        }

        /// <summary>
        /// Explains in plain words why UDP port <paramref name="port"/> could not be opened, instead of the runtime's terse error.
        /// </summary>
        /// <param name="port">The UDP port number the bind failed on.</param>
        /// <param name="error">Exception raised by the failed bind.</param>
        /// <returns>Message naming the cause, e.g. a program already using the port; otherwise the runtime's own message.</returns>
        public static string WhyNotOpened(int port, Exception error)
        {
            // A bind failure may arrive wrapped, so the inner exception is checked too.
            var failure = error as System.Net.Sockets.SocketException ?? error?.InnerException as System.Net.Sockets.SocketException;
            if (failure == null) return $"UDP port {port}: {error?.Message}";

            var others = UsersOf(port);
            string who = others.Count > 0 ? string.Join(", ", others) : null;
            switch (failure.SocketErrorCode)
            {
                case System.Net.Sockets.SocketError.AddressAlreadyInUse:
                    if (who == null) return $"UDP port {port} is used by another program";
                    return $"UDP port {port} is used by another program: {who}";
                case System.Net.Sockets.SocketError.AccessDenied:
                    // Access denied with a listed owner means that program bound the port
                    // exclusively.
                    if (who != null) return $"UDP port {port} is used exclusively by another program: {who}";
                    // Only with no owner is netsh asked, since starting it is slow.
                    if (IsReservedByWindows(port)) return $"UDP port {port} is reserved by Windows (excluded port range, e.g. for Hyper-V or WSL)";
                    return $"UDP port {port}: access denied by Windows";
                case System.Net.Sockets.SocketError.AddressNotAvailable:
                    return $"UDP port {port}: the local address does not exist on this PC";
                default:
                    return $"UDP port {port}: {failure.Message} (socket error {(int)failure.SocketErrorCode})";
            }
        }

        /// <summary>
        /// True when UDP port <paramref name="port"/> lies in one of Windows' excluded port ranges, the ranges Hyper-V, WSL and Docker claim ports from.
        /// </summary>
        /// <param name="port">The UDP port number to check.</param>
        public static bool IsReservedByWindows(int port)
        {
            try
            {
                var start = new System.Diagnostics.ProcessStartInfo("netsh", "interface ipv4 show excludedportrange protocol=udp")
                { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                using (var netsh = System.Diagnostics.Process.Start(start))
                {
                    string output = netsh.StandardOutput.ReadToEnd();
                    // The output is read to the end before waiting, so a full pipe cannot block
                    // netsh; the wait is capped at three seconds.
                    netsh.WaitForExit(3000);
                    // Only lines starting with two numbers are range rows; header and separator
                    // lines do not match.
                    foreach (System.Text.RegularExpressions.Match row in System.Text.RegularExpressions.Regex.Matches(output, @"^\s*(\d+)\s+(\d+)", System.Text.RegularExpressions.RegexOptions.Multiline))
                    {
                        int first = int.Parse(row.Groups[1].Value);
                        int last = int.Parse(row.Groups[2].Value);
                        if (port >= first && port <= last) return true;
                    }
                }
            }
            catch (Exception ex) { MainView.log.Warning("UDP port check: excluded port ranges not read", ex); }
            return false;
        }

        /// <summary>
        /// The programs, other than torsaFen itself, that have <paramref name="port"/> open.
        /// </summary>
        /// <param name="port">The UDP port number to check.</param>
        public static string SharedWith(int port)
        {
            int ownProcess = System.Diagnostics.Process.GetCurrentProcess().Id;
            // Own bindings are left out so only other programs are reported.
            var others = UsersOf(port).FindAll(u => u.ProcessId != ownProcess);
            return others.Count > 0 ? string.Join(", ", others) : null;
        }

        static string programName(int processId)
        {
            if (processId == System.Diagnostics.Process.GetCurrentProcess().Id) return "torsaFen itself";
            // A process that exited or cannot be opened is named generically rather than failing.
            try { using (var process = System.Diagnostics.Process.GetProcessById(processId)) return process.ProcessName + ".exe"; }
            catch (Exception) { return "a program"; }
        }

        /// <summary>
        /// The UDP ports that are bound, with the address and owner of each — the same table netstat prints.
        /// </summary>
        static List<UdpRow> readUdpTable()
        {
            var rows = new List<UdpRow>();
            int size = 0;
            IntPtr table = IntPtr.Zero;
            try
            {
                // The first call with no buffer only returns the size needed in size.
                GetExtendedUdpTable(IntPtr.Zero, ref size, false, AF_INET, UDP_TABLE_OWNER_PID, 0);
                table = Marshal.AllocHGlobal(size);
                // A nonzero result, e.g. the table having grown since the size query, yields an
                // empty list rather than a partial read.
                if (GetExtendedUdpTable(table, ref size, false, AF_INET, UDP_TABLE_OWNER_PID, 0) != 0) return rows;
                // The table begins with a 32-bit row count, followed by the rows.
                int count = Marshal.ReadInt32(table);
                int rowSize = Marshal.SizeOf(typeof(MIB_UDPROW_OWNER_PID));
                IntPtr row = table + 4;
                for (int i = 0; i < count; i++)
                {
                    var raw = (MIB_UDPROW_OWNER_PID)Marshal.PtrToStructure(row, typeof(MIB_UDPROW_OWNER_PID));
                    rows.Add(new UdpRow
                    {
                        Address = new System.Net.IPAddress((long)raw.localAddr),
                        Port = ((int)raw.localPort & 0xFF) << 8 | (int)(raw.localPort >> 8) & 0xFF,
                        ProcessId = (int)raw.owningPid,
                    });
                    row += rowSize;
                }
            }
            catch (Exception ex) { MainView.log.Warning("UDP port check: Windows' UDP table not read", ex); }
            finally { Marshal.FreeHGlobal(table); }
            return rows;
        }

        /// <summary>
        /// A program bound to a UDP port, with the process that owns it.
        /// </summary>
        public class PortUser
        {
            public System.Net.IPAddress Address;
            public int ProcessId;
            public string ProgramName;

            public override string ToString() => $"{ProgramName} (process {ProcessId}) on {Address}";
        }

        /// <summary>Windows' UDP table is filled with MIB_UDPROW_OWNER_PID rows: local address and port in network order, owner process id.</summary>
        struct MIB_UDPROW_OWNER_PID
        {
            /// <summary>
            /// The fields follow the native row layout in order, so they must not be reordered.
            /// </summary>
            public uint localAddr;
            public uint localPort;
            public uint owningPid;
        }

        struct UdpRow
        {
            public System.Net.IPAddress Address;
            public int Port;
            public int ProcessId;
        }

        /// <summary>
        /// Windows' own UDP table — the same ports netstat lists, with the process that owns each.
        /// </summary>
        /// <param name="pUdpTable">Destination for iphlpapi.dll - GetExtendedUdpTable Function</param>
        /// <param name="pdwSize">See [iphlpapi.dll - GetExtendedUdpTable Function]( https://msdn.microsoft.com/en-us/library/windows/desktop/aa365928(v=vs.85).aspx )</param>
        /// <param name="bOrder">See [iphlpapi.dll - GetExtendedUdpTable Function]( https://msdn.microsoft.com/en-us/library/windows/desktop/aa365928(v=vs.85).aspx )</param>
        /// <param name="ulAf">See [iphlpapi.dll - GetExtendedUdpTable Function]( https://msdn.microsoft.com/en-us/library/windows/desktop/aa365928(v=vs.85).aspx )</param>
        /// <param name="tableClass">See [iphlpapi.dll - GetExtendedUdpTable Function]( https://msdn.microsoft.com/en-us/library/windows/desktop/aa365928(v=vs.85).aspx )</param>
        /// <param name="reserved">See [iphlpapi.dll - GetExtendedUdpTable Function]( https://msdn.microsoft.com/en-us/library/windows/desktop/aa365928(v=vs.85).aspx )</param>
        /// <returns>See [iphlpapi.dll - GetExtendedUdpTable Function]( https://msdn.microsoft.com/en-us/library/windows/desktop/aa365928(v=vs.85).aspx )</returns>
        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern uint GetExtendedUdpTable(IntPtr pUdpTable, ref int pdwSize, bool bOrder, int ulAf, int tableClass, uint reserved);
    }
}
