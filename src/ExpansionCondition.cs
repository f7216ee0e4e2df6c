/*
 * Plain data holder of two int values and an int array, with no behaviour.
 */
namespace BinXmlConverter.Classes
{
    public class ExpansionCondition
    {
        public int nOpenItemSubType;
        public int nExpansionRank;
        public int[] nEvoType;
    }
}
