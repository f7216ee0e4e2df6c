/*
 * Holds the tamer category of the cash shop as public fields: section names separated by integer
 * fields, and one list of item groups per section from expansion through the other section.
 */
using System.Collections.Generic;

namespace BinXmlConverter.Classes
{
    public class CashShopTamerInfo
    {
        /// <summary>
        /// Unlike the avatar and digimon categories, no separate size field comes before the
        /// category name here.
        /// </summary>
        public string CategoryName;
        public int unknow;
        public int unknow1;

        public string AllName;
        public int unknow2;
        public int unknow3;

        public string ExpasionName;
        public int unknow4;

        public string ExpName;
        public int unknow5;

        public string MovimentName;
        public int unknow6;

        public string ChatName;
        public int unknow7;

        public string EtcName;

        public List<CashShopInformationCount> ExpansionItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> ExpItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> MovimentItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> ChatItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> EtcItems = new List<CashShopInformationCount>();
    }
}
