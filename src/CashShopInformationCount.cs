/*
 * Groups a list of CASHINFO entries under one cash shop id.
 */
using System.Collections.Generic;

namespace BinXmlConverter.Classes
{
    public class CashShopInformationCount
    {
        public int CashShopId;
        public List<CASHINFO> CashInfo = new List<CASHINFO>();
    }
}
