/*
 * Holds the main cash shop page as public fields: a title, then product lists for new, hot, event
 * and one further group, each list preceded by integer fields.
 */
using System.Collections.Generic;

namespace BinXmlConverter.Classes
{
    public class CashShopMainInformation
    {
        public int unknow;
        public int unknow1;
        public int unknow2;
        public string MainTitle;


        public int unknow3;
        public int unknow4;
        public string MainNewTitle;
        public List<MainCashShopInfo> MainNewItems = new List<MainCashShopInfo>();

        
        public int unknow5;
        public string MainHotTitle;
        public List<MainCashShopInfo> MainHotItems = new List<MainCashShopInfo>();

        public int unknow6;
        public string MainEventTitle;
        public List<MainCashShopInfo> MainEventItems = new List<MainCashShopInfo>();

        /// <summary>
        /// Declared long, unlike the int fields around it, so it holds a 64-bit value.
        /// </summary>
        public long unknow7;
        public string UnknowItemsTitle;
        public List<MainCashShopInfo> MainUnknowItems = new List<MainCashShopInfo>();

        public int unknow8;
    }
}
