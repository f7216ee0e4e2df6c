using BinXmlConverter.Classes;

namespace BinXmlConverter;

/// <summary>
/// The second converter: handlers for the packages whose profiles call _legacyAdvanced.
/// </summary>
public sealed class BinToXml2 : LegacyConverter
{
    private void MonstersToXml_Click()
    {
        var (monsters, hits, skills, skillTerms) = MonsterPackage.ReadFromBinary(DataFile("Monster.bin"));
        MonsterPackage.ExportToXml(XmlFile("Monster"), monsters, hits, skills, skillTerms);
    }

    private void MonstersToBin_Click()
    {
        var (monsters, hits, skills, skillTerms) = MonsterPackage.ImportFromXml(XmlFile("Monster"));
        MonsterPackage.WriteToBinary(BinFile("Monster.bin"), monsters, hits, skills, skillTerms);
    }

    private void Digimon_BookToXML_Click()
    {
        var (bookInfos, exceptions, deckOptions, deckCompositions) = DigimonBookPackage.ReadFromBinary(DataFile("Digimon_Book.bin"));
        DigimonBookPackage.ExportToXml(XmlFile("Digimon_Book"), bookInfos, exceptions, deckOptions, deckCompositions);
    }

    private void Digimon_BookToBin_Click()
    {
        var (bookInfos, exceptions, deckOptions, deckCompositions) = DigimonBookPackage.ImportFromXml(XmlFile("Digimon_Book"));
        DigimonBookPackage.WriteToBinary(BinFile("Digimon_Book.bin"), bookInfos, exceptions, deckOptions, deckCompositions);
    }

    private void AchieveToXML_Click()
    {
        var (headers, achieves) = Achieve.ReadFromBinary(DataFile("Achieve.bin"));
        Achieve.ExportToXml(XmlFile("Achieve/Achieve.xml"), XmlFile("Achieve/AchieveHeader.xml"), headers, achieves);
    }

    private void AchieveToBin_Click()
    {
        var (headers, achieves) = Achieve.ImportFromXml(XmlFile("Achieve/Achieve.xml"), XmlFile("Achieve/AchieveHeader.xml"));
        Achieve.WriteToBinary(BinFile("Achieve.bin"), headers, achieves);
    }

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
