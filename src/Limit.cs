/*
 * Data holder with four ushort fields and two int fields; the class does no range checks.
 */
namespace BinXmlConverter.Classes
{
    public class Limit
    {
        public ushort s_nMaxTacticsHouse;
        public ushort s_nMaxWareHouse;
        public ushort s_nUnionStore;
        public ushort s_nMaxShareStash;
        public int s_nConsume_XG;
        public int s_nCharge_XG;
    }

}
