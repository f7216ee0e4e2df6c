/*
 * Record of ints, a float and a nullable file-name string that may be absent.
 */
namespace BinXmlConverter.Classes
{
    public class StoreItems
    {
        public int s_nItemID;
        public int s_nDigimonID;
        public float s_fScale;
        public int s_nSlotCount;
        public string? s_szFileName;


    }
}
