/*
 * Plain record of three int fields with no methods or checks.
 */
namespace BinXmlConverter.Classes
{
    public class PaneltyInfo
    {
        public int s_nPaneltyLevel;
        public int s_nExp;
        public int s_nDrop;
    }
}
