using BinXmlConverter.Classes;

namespace BinXmlConverter;

/// <summary>
/// The second converter: handlers for the packages whose profiles call _legacyAdvanced.
/// </summary>
public sealed class BinToXml2 : LegacyConverter
{
    private void MastercardToXml_Click()
    {
        Mastercard.ExportMastercardToXml(XmlFile("MasterCard"), Mastercard.ExportMastercardFromBinary(DataFile("MasterCard.bin")));
    }

    private void MastercardToBin_Click()
    {
        Mastercard.WriteBinary(BinFile("MasterCard.bin"), Mastercard.ImportMastercardsFromXml(XmlFile("MasterCard")));
    }

    private void BattleTableToXml_Click()
    {
        var (battleInfos, rewardInfos, enterableInfos) = BattleTable.ReadFromBinary(DataFile("BattleTable.bin"));
        BattleTable.ExportBattleInfoToXml(XmlFile("BattleTable/BattleInfo.xml"), battleInfos);
        BattleTable.ExportBattleRewardToXml(XmlFile("BattleTable/BattleReward.xml"), rewardInfos);
        BattleTable.ExportBattleEnterableToXml(XmlFile("BattleTable/BattleEnterable.xml"), enterableInfos);
    }

    private void BattleTableToBin_Click()
    {
        BattleTable.WriteToBinary(BinFile("BattleTable.bin"),
            BattleTable.ImportBattleInfoFromXml(XmlFile("BattleTable/BattleInfo.xml")),
            BattleTable.ImportBattleRewardFromXml(XmlFile("BattleTable/BattleReward.xml")),
            BattleTable.ImportBattleEnterableFromXml(XmlFile("BattleTable/BattleEnterable.xml")));
    }

    private void DataExchangeToXml_Click()
    {
        DataExchangePackage.ExportToXml(XmlFile("Data_Exchange/DataExchange.xml"), DataExchangePackage.ReadFromBinary(DataFile("Data_Exchange.bin")));
    }

    private void DataExchangeToBin_Click()
    {
        DataExchangePackage.WriteToBinary(BinFile("Data_Exchange.bin"), DataExchangePackage.ImportFromXml(XmlFile("Data_Exchange/DataExchange.xml")));
    }

    private void UitextToXml_Click()
    {
        UITextPackage.ExportToXml(XmlFile("UIText/UIText.xml"), UITextPackage.ReadFromBinary(DataFile("UIText.bin")));
    }

    private void UitextToBin_Click()
    {
        UITextPackage.WriteToBinary(BinFile("UIText.bin"), UITextPackage.ImportFromXml(XmlFile("UIText/UIText.xml")));
    }

    private void MapMonstersToXml_Click()
    {
        MapMonsters.ExportMapMonstersToXml(MapMonsters.ReadMapMonstersFromBinary(DataFile("MapMonsterList.bin")), XmlFile("MapMonsterList/MapMonsterList.xml"));
    }

    private void MapMonsterToBin_Click()
    {
        MapMonsters.WriteMapMonstersToBinary(MapMonsters.ImportMapMonstersFromXml(XmlFile("MapMonsterList/MapMonsterList.xml")), BinFile("MapMonsterList.bin"));
    }

    private void MapCharLightToXml_Click()
    {
        MapCharLightPackage.ExportToXml(MapCharLightPackage.ReadFromBinary(DataFile("MapCharLight.bin")), XmlFile("MapCharLight/MapCharLight.xml"));
    }

    private void MapCharLightToBin_Click()
    {
        MapCharLightPackage.WriteToBinary(MapCharLightPackage.ImportFromXml(XmlFile("MapCharLight/MapCharLight.xml")), BinFile("MapCharLight.bin"));
    }

    private void NatureToXml_Click()
    {
        NaturePackage.ExportToXml(NaturePackage.ReadFromBinary(DataFile("Nature.bin")), XmlFile("Nature/Nature.xml"), XmlFile("Nature/BaseElement.xml"));
    }

    private void NatureToBin_Click()
    {
        NaturePackage.WriteToBinary(NaturePackage.ImportFromXml(XmlFile("Nature/Nature.xml"), XmlFile("Nature/BaseElement.xml")), BinFile("Nature.bin"));
    }

    private void NewElementToXml_Click()
    {
        NewElementPackage.ExportToXml(NewElementPackage.ReadFromBinary(DataFile("New_Element.bin")), XmlFile("New_Element/AttributeTypeUI.xml"), XmlFile("New_Element/NatureTypeUI.xml"));
    }

    private void NewElementToBin_Click()
    {
        NewElementPackage.WriteToBinary(NewElementPackage.ImportFromXml(XmlFile("New_Element/AttributeTypeUI.xml"), XmlFile("New_Element/NatureTypeUI.xml")), BinFile("New_Element.bin"));
    }
}
