/*
 * Loads the command parameter name map from Helpers.readCMDXML on the first call, caches it in a
 * static field and returns that same dictionary to every later caller.
 */
using System.Collections.Generic;

namespace torsaFen.GDMission
{
    public class CmdParamName
    {
        private static Dictionary<string, string> cmdParamNames;
        public static Dictionary<string, string> GetValue()
        {
            if (cmdParamNames == null)
            {
                 cmdParamNames = Helpers.readCMDXML();
            }
            return cmdParamNames;
        }
    }
}
