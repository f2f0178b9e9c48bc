/*
 * Maps flight-mode names to pairs of main and sub mode numbers, and sorts mission commands by
 * numeric id. The three mode lookups each rebuild the same fixed table from getAvailableModesList
 * and scan it in table order, so the order of entries decides which entry GetModeByName returns.
 * The command helpers use overlapping id lists, and isValidPosition combines the navigation test
 * with a check on the waypoint's coordinates. DeepCopy is a separate helper that serializes an
 * object and reads it back.
 */
using MavLinkNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Utilities;

namespace torsaFen
{
    public class Common
    {
        /// <summary>
        /// One entry of the mode table: the main and sub mode numbers, whether GetAvailableModes
        /// offers the mode, and two vehicle-type flags that are true for every entry in the table.
        /// </summary>
        public struct Modes2Name
        {
            public uint main_mode;
            public uint sub_mode;
            public bool canBeSet;
            public bool fixedWing;
            public bool multiRotor;

            public Modes2Name(uint main_mode, uint sub_mode, bool canBeSet, bool fixedWing, bool multiRotor)
            {
                this.main_mode = main_mode;
                this.sub_mode = sub_mode;
                this.canBeSet = canBeSet;
                this.fixedWing = fixedWing;
                this.multiRotor = multiRotor;
            }
        }

        /// <summary>
        /// Values count up from MANUAL = 1, so ALTCTL = 2, POSCTL = 3 and AUTO = 4; these are the
        /// numbers stored in main_mode.
        /// </summary>
        public enum PX4_CUSTOM_MAIN_MODE
        {
            PX4_CUSTOM_MAIN_MODE_MANUAL = 1,
            PX4_CUSTOM_MAIN_MODE_ALTCTL,
            PX4_CUSTOM_MAIN_MODE_POSCTL,
            PX4_CUSTOM_MAIN_MODE_AUTO,
            PX4_CUSTOM_MAIN_MODE_ACRO,
            PX4_CUSTOM_MAIN_MODE_OFFBOARD,
            PX4_CUSTOM_MAIN_MODE_STABILIZED,
            PX4_CUSTOM_MAIN_MODE_RATTITUDE,
            PX4_CUSTOM_MAIN_MODE_SIMPLE /* unused, but reserved for future use */
        };

        /// <summary>
        /// Also numbered from 1: READY = 1, TAKEOFF = 2, LOITER = 3, MISSION = 4, RTL = 5 and LAND
        /// = 6. Entries that are not AUTO use sub mode 0.
        /// </summary>
        public enum PX4_CUSTOM_SUB_MODE_AUTO
        {
            PX4_CUSTOM_SUB_MODE_AUTO_READY = 1,
            PX4_CUSTOM_SUB_MODE_AUTO_TAKEOFF,
            PX4_CUSTOM_SUB_MODE_AUTO_LOITER,
            PX4_CUSTOM_SUB_MODE_AUTO_MISSION,
            PX4_CUSTOM_SUB_MODE_AUTO_RTL,
            PX4_CUSTOM_SUB_MODE_AUTO_LAND,
            PX4_CUSTOM_SUB_MODE_AUTO_RTGS,
            PX4_CUSTOM_SUB_MODE_AUTO_FOLLOW_TARGET,
            PX4_CUSTOM_SUB_MODE_AUTO_PRECLAND,
        }

        /// <summary>
        /// Builds a new list on every call, so callers can change it without affecting later calls.
        /// Only LOITER, MISSION, RETURN and LAND have canBeSet true. Entries with no sub mode use
        /// 0, so GetNameByMode(4, 0) finds nothing.
        /// </summary>
        public static List<KeyValuePair<Modes2Name, string>> getAvailableModesList()
        {
            return new List<KeyValuePair<Modes2Name, string>>
            {
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_MANUAL,0, false,true,true),"MANUAL"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_STABILIZED,0, false,true,true),"STABILIZED"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_ACRO,0, false,true,true),"ACRO"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_RATTITUDE,0, false,true,true),"RATTITUDE"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_ALTCTL,0, false,true,true),"ALTITUDE"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_POSCTL,0, false,true,true),"POSITION"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_OFFBOARD,0, false,true,true),"OFFBOARD"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_AUTO,
                    (uint)PX4_CUSTOM_SUB_MODE_AUTO.PX4_CUSTOM_SUB_MODE_AUTO_LOITER,true,true,true),"LOITER"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_AUTO,
                    (uint)PX4_CUSTOM_SUB_MODE_AUTO.PX4_CUSTOM_SUB_MODE_AUTO_MISSION,true,true,true),"MISSION"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_AUTO,
                    (uint)PX4_CUSTOM_SUB_MODE_AUTO.PX4_CUSTOM_SUB_MODE_AUTO_RTL,true,true,true),"RETURN"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_AUTO,
                    (uint)PX4_CUSTOM_SUB_MODE_AUTO.PX4_CUSTOM_SUB_MODE_AUTO_FOLLOW_TARGET,false,true,true),"FOLLOWME"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_AUTO,
                    (uint)PX4_CUSTOM_SUB_MODE_AUTO.PX4_CUSTOM_SUB_MODE_AUTO_LAND,true,true,true),"LAND"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_AUTO,
                    (uint)PX4_CUSTOM_SUB_MODE_AUTO.PX4_CUSTOM_SUB_MODE_AUTO_PRECLAND,false,true,true),"PRECLAND"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_AUTO,
                    (uint)PX4_CUSTOM_SUB_MODE_AUTO.PX4_CUSTOM_SUB_MODE_AUTO_READY,false,true,true),"READY"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_AUTO,
                    (uint)PX4_CUSTOM_SUB_MODE_AUTO.PX4_CUSTOM_SUB_MODE_AUTO_RTGS,false,true,true),"RTGS"),
                new KeyValuePair<Modes2Name,string>(new Modes2Name((uint)PX4_CUSTOM_MAIN_MODE.PX4_CUSTOM_MAIN_MODE_AUTO,
                    (uint)PX4_CUSTOM_SUB_MODE_AUTO.PX4_CUSTOM_SUB_MODE_AUTO_TAKEOFF,false,true,true),"TAKEOFF"),
            };
        }

        /// <summary>
        /// Takes the first entry whose display name contains the upper-cased input, so it also
        /// matches part of a name. "pos" gives POSITION, (3, 0), and "land" gives LAND, (4, 6),
        /// because LAND comes before PRECLAND. An empty string matches the first entry, MANUAL (1,
        /// 0). No match leaves both outputs at 0, and a null name throws on ToUpper.
        /// </summary>
        public static void GetModeByName(String ModeName, out uint mainMode, out uint subMode)
        {
            mainMode = 0;
            subMode = 0;
            foreach (var availableMode in getAvailableModesList())
            {
                if (availableMode.Value.Contains(ModeName.ToUpper()))
                {
                    mainMode = availableMode.Key.main_mode;
                    subMode = availableMode.Key.sub_mode;
                    return;
                }
            }
        }

        /// <summary>
        /// Both numbers must match exactly: (4, 3) returns "LOITER". A pair that is not in the
        /// table returns an empty string, not null.
        /// </summary>
        public static string GetNameByMode(uint mainMode, uint subMode)
        {
            foreach (var availableMode in getAvailableModesList())
            {
                if (availableMode.Key.main_mode == mainMode && availableMode.Key.sub_mode == subMode)
                {
                    return availableMode.Value;
                }
            }
            return "";
        }

        /// <summary>
        /// Keeps table order, so the result is LOITER, MISSION, RETURN, LAND.
        /// </summary>
        public static List<String> GetAvailableModes()
        {
            List<String> list = new List<String>();
            foreach (var availableMode in getAvailableModesList())
            {
                if (availableMode.Key.canBeSet) list.Add(availableMode.Value);
            }
            return list;
        }

        /// <summary>
        /// True only when the command id is not one of the ids isNavigationCommand excludes and the
        /// waypoint's latitude, longitude and altitude pass isValid.
        /// </summary>
        public static bool isValidPosition(Locationwp waypoint)
        {
            return isNavigationCommand(waypoint) && waypoint.toLatLonAlt().isValid();
        }

        public static bool isNavigationCommand(Locationwp waypoint)
        {
            return isNavigationCommand(waypoint.id);
        }

        /// <summary>
        /// Returns false for the eleven ids listed and true for every other id, including ids that
        /// no other part of this code uses.
        /// </summary>
        public static bool isNavigationCommand(ushort command)
        {
            switch (command)
            {
                case 20:
                case 93:
                case 177:
                case 178:
                case 189:
                case 195:
                case 203:
                case 206:
                case 530:
                case 3000:
                case 5100:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// True for ids below 95 except 30 and 92, and for the higher ids listed. For example, 16
        /// is true, 30 is false, 95 is false and 201 is true. Ids 530 and 5100 are not drawable,
        /// and isNavigationCommand also singles them out.
        /// </summary>
        public static bool isWaypointDrawable(ushort command)
        {
            if ((command < 95 && command != 30 && command != 92) ||
                command == 178 ||
                command == 20 ||
                command == 93 ||
                command == 3000 ||
                command == 189 ||
                command == 206 ||
                command == 203 ||
                command == 195 ||
                command == 177 ||
                command == 201 ||
                command == 50000 ||
                command == 50001)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the waypoint's own frame for some ids. Nine of the ids isNavigationCommand
        /// rejects get MavFrame.MISSION and id 195 gets GLOBAL. Id 5100, which that method also
        /// rejects, keeps wp_defined_frame like every other id.
        /// </summary>
        public static MavFrame getWaypointFrame(ushort command, MavFrame wp_defined_frame)
        {
            switch (command)
            {
                case 20:
                case 93:
                case 177:
                case 178:
                case 189:
                case 203:
                case 206:
                case 530:
                case 3000:
                    return MavFrame.MISSION;
                case 195:
                    return MavFrame.GLOBAL;
                default:
                    return wp_defined_frame;
            }
        }

        /// <summary>
        /// Copies an object graph by serializing it to memory with BinaryFormatter and reading it
        /// back, so the result shares no references with item. Every type in the graph must be
        /// marked serializable, or Serialize throws.
        /// </summary>
        public static T DeepCopy<T>(T item)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, item);
            // Serialize leaves the position at the end of the stream. Without this rewind,
            // Deserialize would find no data.
            stream.Seek(0, SeekOrigin.Begin);
            T result = (T)formatter.Deserialize(stream);
            stream.Close();
            return result;
        }
    }
}
