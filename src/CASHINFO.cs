namespace BinXmlConverter.Classes
{
    /// <summary>
    /// One item row of a cash-shop product (CashShopInformationCount.CashInfo). Nothing reads a
    /// field of it yet, so it declares none.
    /// </summary>
    public class CASHINFO
    {
    }
}
