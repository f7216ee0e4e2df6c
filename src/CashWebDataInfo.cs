/*
 * Pairs a web image file and a link, each after its own size field.
 */
namespace BinXmlConverter.Classes
{
    public class CashWebDataInfo
    {
        public int Size;
        public string sWebImageFile;
        public int Size2;
        public string sWebLinkUrl;
    }
}
