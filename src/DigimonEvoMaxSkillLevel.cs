/*
 * Field container pairing an int count, nSubCount, with an int array; the class itself doesn't
 * make the count match the array length.
 */
namespace BinXmlConverter.Classes
{
    public class DigimonEvoMaxSkillLevel
    {
        public int     nEvoType;
        public int       s_SkillExpStartLv;
        public int     nSubCount;
        public int[]   s_SkillMaxLvs;
    }

}
