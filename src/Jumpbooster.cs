/*
 * Holds an int array of map IDs and, separately, a list of JumpMaps objects that each wrap one map
 * ID.
 */
using System.Collections.Generic;

namespace BinXmlConverter.Classes
{
    public class Jumpbooster
    {
        public int dwItemID;
        public int mapcount;
        public int[] dwMapID;
        public int teste;
        /// <summary>
        /// Starts as an empty list, so callers can add entries without a null check.
        /// </summary>
        public List<JumpMaps> JumpMaps = new List<JumpMaps>();

    }
    public class JumpMaps
    {
        public int MapId;
    }
}
