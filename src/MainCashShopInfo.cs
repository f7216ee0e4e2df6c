/*
 * Wraps the single 64-bit product id used in the main page lists.
 */
namespace BinXmlConverter.Classes
{
    public class MainCashShopInfo
    {
        public long ProductID;
    }
}
