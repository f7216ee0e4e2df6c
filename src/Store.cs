/*
 * Three float fields plus a StoreItems list that starts empty, ready for appending.
 */
namespace BinXmlConverter.Classes
{
    public class Store
    {
        public float s_fPerson_Charge;
        public float s_fEmployment_Charge;
        public float s_fStoreDist;

        public List<StoreItems> StoreItems = new();
    }
}
