/*
 * Plain data record of eleven numeric fields, ten int and one uint, with no methods; item numbers
 * and item counts come in two numbered pairs.
 */
namespace BinXmlConverter.Classes
{
    public class Guild
    {
        public int   s_nLevel;
        public uint  s_nFame;
        public int   s_nItemNo1;
        public int   s_nItemCount1;
        public int   s_nItemNo2;
        public int   s_nItemCount2;
        public int   s_nMasterLevel;
        public int   s_nNeedPerson;
        public int   s_nMaxGuildPerson;
        public int   s_nIncMember;
        public int   s_nMaxGuild2Master;
    }


}
