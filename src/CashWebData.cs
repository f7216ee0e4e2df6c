/*
 * Holds a table type, an integer field and a list of web image and link entries.
 */
using System.Collections.Generic;

namespace BinXmlConverter.Classes
{
    public class CashWebData
    {
        public int nTableType;
        public int m_mapWebData;

        public List<CashWebDataInfo> CashWebInfo = new List<CashWebDataInfo>();
    }
}
