using BinXmlConverter.Classes;

namespace BinXmlConverter;

/// <summary>
/// The second converter: handlers for the packages whose profiles call _legacyAdvanced.
/// </summary>
public sealed class BinToXml2 : LegacyConverter
{
    private void MapNpcToXML_Click()
    {
        MapNpcPackage.ExportToXml(XmlFile("MapNpc/MapNpc.xml"), MapNpcPackage.ReadFromBinary(DataFile("MapNpc.bin")));
    }

    private void MapNpcToBin_Click()
    {
        MapNpcPackage.WriteToBinary(BinFile("MapNpc.bin"), MapNpcPackage.ImportFromXml(XmlFile("MapNpc/MapNpc.xml")));
    }

    private void MapListToXml_Click()
    {
        MapListPackage.ExportToXml(XmlFile("MapList/MapList.xml"), MapListPackage.ReadFromBinary(DataFile("MapList.bin")));
    }

    private void MapListToBin_Click()
    {
        MapListPackage.WriteToBinary(BinFile("MapList.bin"), MapListPackage.ImportFromXml(XmlFile("MapList/MapList.xml")));
    }

    private void MapPortalToXml_Click()
    {
        MapPortalPackage.ExportToXml(XmlFile("MapPortal/MapPortal.xml"), MapPortalPackage.ReadFromBinary(DataFile("MapPortal.bin")));
    }

    private void MapPortalToBin_Click()
    {
        MapPortalPackage.WriteToBinary(BinFile("MapPortal.bin"), MapPortalPackage.ImportFromXml(XmlFile("MapPortal/MapPortal.xml")));
    }

    private void MapObjectToXml_Click()
    {
        MapObjectPackage.ExportToXml(XmlFile("MapObject/MapObject.xml"), MapObjectPackage.ReadFromBinary(DataFile("MapObject.bin")));
    }

    private void MapObjectToBin_Click()
    {
        MapObjectPackage.WriteToBinary(BinFile("MapObject.bin"), MapObjectPackage.ImportFromXml(XmlFile("MapObject/MapObject.xml")));
    }

    private void ExtraExchangeToXml_Click()
    {
        ExtraExchanges.ExportToXml(XmlFile("ExtraExchange/ExtraExchange.xml"), ExtraExchanges.ReadFromBinary(DataFile("ExtraExchange.bin")));
    }

    private void ExtraExchangeToBin_Click()
    {
        ExtraExchanges.WriteToBinary(BinFile("ExtraExchange.bin"), ExtraExchanges.ImportFromXml(XmlFile("ExtraExchange/ExtraExchange.xml")));
    }
}
