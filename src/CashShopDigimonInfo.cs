/*
 * Holds the digimon category of the cash shop as public fields: section names with integer fields
 * between them, and one list of item groups for each of the egg, evolution, hatch, reinforced,
 * riding and other sections.
 */
using System.Collections.Generic;

namespace BinXmlConverter.Classes
{
    public class CashShopDigimonInfo
    {
        public int CategoryNameSize;
        public string CategoryName;
        public int unknow;
        public int unknow1;

        public string AllName;
        public int unknow2;
        public int unknow3;

        /// <summary>
        /// In this section the integer comes before its name rather than after it, as it does in
        /// the other sections.
        /// </summary>
        public int unknow4;
        public string DigiEggName;
        public int unknow5;

        public string EvolutionName;
        public int unknow6;

        public string HatchName;
        public int unknow7;

        public string ReinforcedName;
        public int unknow8;

        public string RidingName;
        public int unknow9;

        public string EtcName;

        /// <summary>
        /// The lists start empty rather than null, and AllName is the one name with no list.
        /// </summary>
        public List<CashShopInformationCount> DigiEgg = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> EvolutionItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> HatchItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> ReinforcedItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> RidingItems = new List<CashShopInformationCount>();
        public List<CashShopInformationCount> EtcItems = new List<CashShopInformationCount>();
    }
}
