/*
 * Pairs an item id with an amount.
 */
namespace BinXmlConverter.Classes
{
    public class Item
    {
        public int ItemId;
        public int Amount;
    }
}
