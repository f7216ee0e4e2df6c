/*
 * Plain field container with two int and two ushort values and no behaviour of its own.
 */
namespace BinXmlConverter.Classes
{
    public class CsBaseMapInfo
    {
        public int s_nMapID;
        public int s_nShoutSec;

        public ushort s_bEnableCheckMacro;
        public ushort unk;
    }
}
