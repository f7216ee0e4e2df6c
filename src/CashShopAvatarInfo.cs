/*
 * Holds the avatar category of the cash shop as plain public fields with no behaviour. It has a
 * category name, a name string for each section followed by integer fields, and one list of item
 * groups per section from reinforced through costume.
 */
using System.Collections.Generic;

namespace BinXmlConverter.Classes
{
    public class CashShopAvatarInfo
    {
        /// <summary>
        /// Kept apart from CategoryName, and nothing here keeps the two in step, so code that sets
        /// one must also set the other.
        /// </summary>
        public int CategoryNameSize;
        public string CategoryName;
        public int unknow;
        public int unknow1;

        public string AllName;
        public int unknow2;
        public int unknow3;

        public string ReinforcedName;
        public int unknow4;
        public int unknow5;

        public string HeadName;
        public int unknow6;

        public string TopName;
        public int unknow7;

        public string BottomName;
        public int unknow8;

        public string GlovesName;
        public int unknow9;

        public string ShoesName;
        public int unknow10;

        public string FashionName;
        public int unknow11;

        public string CostumeName;

        /// <summary>
        /// Every list starts empty rather than null, so callers can add to it at once; each section
        /// name except AllName has a matching list.
        /// </summary>
        public List<CashShopInformationCount> ReinforcedItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> HeadItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> TopItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> BottomItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> GlovesItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> ShoesItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> FashionItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> CostumeItems = new List<CashShopInformationCount>();
    }
}
