using BinXmlConverter.Classes;

namespace BinXmlConverter;

/// <summary>
/// The second converter: handlers for the packages whose profiles call _legacyAdvanced.
/// </summary>
public sealed class BinToXml2 : LegacyConverter
{
    /// <summary>
    /// The four parts are deconstructed in the order ReadFromBinary returns them and passed on in
    /// that order. MonstersToBin_Click below keeps the same order.
    /// </summary>
    private void MonstersToXml_Click()
    {
        var (monsters, hits, skills, skillTerms) = MonsterPackage.ReadFromBinary(DataFile("Monster.bin"));
        MonsterPackage.ExportToXml(XmlFile("Monster"), monsters, hits, skills, skillTerms);
    }

    /// <summary>
    /// XmlFile("Monster") resolves to XML/Monster with no extension, the same path the export above
    /// received, so the import reads from where that export wrote.
    /// </summary>
    private void MonstersToBin_Click()
    {
        var (monsters, hits, skills, skillTerms) = MonsterPackage.ImportFromXml(XmlFile("Monster"));
        MonsterPackage.WriteToBinary(BinFile("Monster.bin"), monsters, hits, skills, skillTerms);
    }

    /// <summary>
    /// Same four-part pattern as the monster pair. bookInfos, exceptions, deckOptions and
    /// deckCompositions keep one order across read, export, import and write.
    /// </summary>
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

    /// <summary>
    /// Achieve.ExportToXml creates the XML/Achieve folder for both paths itself, so a first run
    /// needs no folder prepared. The binary is read in full before either XML file is written.
    /// </summary>
    private void AchieveToXML_Click()
    {
        var (headers, achieves) = Achieve.ReadFromBinary(DataFile("Achieve.bin"));
        Achieve.ExportToXml(XmlFile("Achieve/Achieve.xml"), XmlFile("Achieve/AchieveHeader.xml"), headers, achieves);
    }

    /// <summary>
    /// The achieve path comes first and the header path second. If they were swapped, LoadElements
    /// would find no AchieveHeader or Achieve rows under the other file's root, both tables would
    /// import empty with no exception, and the binary would be just two zero counts, 8 bytes.
    /// </summary>
    private void AchieveToBin_Click()
    {
        var (headers, achieves) = Achieve.ImportFromXml(XmlFile("Achieve/Achieve.xml"), XmlFile("Achieve/AchieveHeader.xml"));
        Achieve.WriteToBinary(BinFile("Achieve.bin"), headers, achieves);
    }

    /// <summary>
    /// The reader's result is an argument, so it is evaluated in full before ExportToXml is
    /// entered, and a read that throws leaves the XML untouched. The single-file pairs that follow
    /// have this same shape.
    /// </summary>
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

    /// <summary>
    /// QuestPackage.ExportToXml takes the data before the path, unlike most exports here. Argument
    /// order follows each package's own signature.
    /// </summary>
    private void QuestsToXml_Click()
    {
        QuestPackage.ExportToXml(QuestPackage.ReadFromBinary(DataFile("Quest.bin")), XmlFile("Quest/Quest.xml"));
    }

    /// <summary>
    /// Here the binary path comes first again, although QuestPackage's export took its data first.
    /// </summary>
    private void QuestToBin_Click()
    {
        QuestPackage.WriteToBinary(BinFile("Quest.bin"), QuestPackage.ImportFromXml(XmlFile("Quest/Quest.xml")));
    }

    private void RewardToXml_Click()
    {
        RewardPackage.ExportToXml(XmlFile("Reward/Reward.xml"), RewardPackage.ReadFromBinary(DataFile("Reward.bin")));
    }

    private void RewardToBin_Click()
    {
        RewardPackage.WriteToBinary(BinFile("Reward.bin"), RewardPackage.ImportFromXml(XmlFile("Reward/Reward.xml")));
    }

    /// <summary>
    /// XmlFile("Tactics") has no extension and is the same path in both directions, as with
    /// Monster.
    /// </summary>
    private void TacticsToXml_Click()
    {
        TacticsPackage.ExportToXml(XmlFile("Tactics"), TacticsPackage.ReadFromBinary(DataFile("Tactics.bin")));
    }

    private void TacticsToBin_Click()
    {
        TacticsPackage.WriteToBinary(BinFile("Tactics.bin"), TacticsPackage.ImportFromXml(XmlFile("Tactics")));
    }

    /// <summary>
    /// The five parts and the five Talk XML paths are paired by position: digimon with
    /// TalkDigimon.xml, events with TalkEvent.xml, and so on through loadingTips with
    /// TalkLoadingTip.xml.
    /// </summary>
    private void TalkToXml_Click()
    {
        var (digimon, events, messages, tips, loadingTips) = TalkPackage.ReadFromBinary(DataFile("Talk.bin"));
        TalkPackage.ExportToXml(XmlFile("Talk/TalkDigimon.xml"), XmlFile("Talk/TalkEvent.xml"), XmlFile("Talk/TalkMessage.xml"), XmlFile("Talk/TalkTip.xml"), XmlFile("Talk/TalkLoadingTip.xml"), digimon, events, messages, tips, loadingTips);
    }

    /// <summary>
    /// Reverse of TalkToXml_Click. The five paths go in the same order, and the parts come back in
    /// the order WriteToBinary takes them.
    /// </summary>
    private void button26_Click()
    {
        var (digimon, events, messages, tips, loadingTips) = TalkPackage.ImportFromXml(XmlFile("Talk/TalkDigimon.xml"), XmlFile("Talk/TalkEvent.xml"), XmlFile("Talk/TalkMessage.xml"), XmlFile("Talk/TalkTip.xml"), XmlFile("Talk/TalkLoadingTip.xml"));
        TalkPackage.WriteToBinary(BinFile("Talk.bin"), digimon, events, messages, tips, loadingTips);
    }

    /// <summary>
    /// TimeCharge also uses one extensionless XML path, the same for export and import.
    /// </summary>
    private void TimeChargeToXml_Click()
    {
        TimeChargePackage.ExportToXml(XmlFile("TimeCharge"), TimeChargePackage.ReadFromBinary(DataFile("TimeCharge.bin")));
    }

    private void TimeChargeToBin_Click()
    {
        TimeChargePackage.WriteToBinary(BinFile("TimeCharge.bin"), TimeChargePackage.ImportFromXml(XmlFile("TimeCharge")));
    }

    private void TutorialToXml_Click()
    {
        TutorialPackage.ExportToXml(XmlFile("Tutorial/Tutorial.xml"), TutorialPackage.ReadFromBinary(DataFile("Tutorial.bin")));
    }

    private void TutorialToBin_Click()
    {
        TutorialPackage.WriteToBinary(BinFile("Tutorial.bin"), TutorialPackage.ImportFromXml(XmlFile("Tutorial/Tutorial.xml")));
    }

    /// <summary>
    /// worlds goes with WorldMap.xml and areas with AreaMap.xml, in that order for both export and
    /// import.
    /// </summary>
    private void WorldMapToXml_Click()
    {
        var (worlds, areas) = WorldMapPackage.ReadFromBinary(DataFile("WorldMap.bin"));
        WorldMapPackage.ExportToXml(XmlFile("WorldMap/WorldMap.xml"), XmlFile("WorldMap/AreaMap.xml"), worlds, areas);
    }

    private void WorlMapToBin_Click()
    {
        var (worlds, areas) = WorldMapPackage.ImportFromXml(XmlFile("WorldMap/WorldMap.xml"), XmlFile("WorldMap/AreaMap.xml"));
        WorldMapPackage.WriteToBinary(BinFile("WorldMap.bin"), worlds, areas);
    }

    private void WeatherToXml_Click()
    {
        WeatherPackage.ExportToXml(XmlFile("Weather/Weather.xml"), WeatherPackage.ReadFromBinary(DataFile("Weather.bin")));
    }

    private void WeatherToBin_Click()
    {
        WeatherPackage.WriteToBinary(BinFile("Weather.bin"), WeatherPackage.ImportFromXml(XmlFile("Weather/Weather.xml")));
    }

    /// <summary>
    /// MapRegionPackage takes the data first and then its three paths, MapRegion, MapLimitEvo and
    /// MapBuffRegion. The XML -&gt; BIN handler passes the same three paths in the same order.
    /// </summary>
    private void MapRegionToXml_Click()
    {
        MapRegionPackage.ExportToXml(MapRegionPackage.ReadFromBinary(DataFile("MapRegion.bin")), XmlFile("MapRegion/MapRegion.xml"), XmlFile("MapRegion/MapLimitEvo.xml"), XmlFile("MapRegion/MapBuffRegion.xml"));
    }

    /// <summary>
    /// Here the imported data comes before the BIN path, the reverse of most WriteToBinary calls in
    /// this class.
    /// </summary>
    private void MapRegionToBin_Click()
    {
        MapRegionPackage.WriteToBinary(MapRegionPackage.ImportFromXml(XmlFile("MapRegion/MapRegion.xml"), XmlFile("MapRegion/MapLimitEvo.xml"), XmlFile("MapRegion/MapBuffRegion.xml")), BinFile("MapRegion.bin"));
    }

    private void SceneToXml_Click()
    {
        var (scenes, targets) = ScenePackage.ReadFromBinary(DataFile("Scene.bin"));
        ScenePackage.ExportToXml(XmlFile("Scene/SceneData.xml"), XmlFile("Scene/SceneTargets.xml"), scenes, targets);
    }

    private void SceneToBin_Click()
    {
        var (scenes, targets) = ScenePackage.ImportFromXml(XmlFile("Scene/SceneData.xml"), XmlFile("Scene/SceneTargets.xml"));
        ScenePackage.WriteToBinary(BinFile("Scene.bin"), scenes, targets);
    }

    /// <summary>
    /// One read result goes to ExportToXml with two paths, tables then web data. The import takes
    /// the same two paths in the same order.
    /// </summary>
    private void CashShopToXml_Click()
    {
        CashShopPackage.ExportToXml(XmlFile("CashShop/CashShopTables.xml"), XmlFile("CashShop/CashShopWebData.xml"), CashShopPackage.ReadFromBinary(DataFile("CashShop.bin")));
    }

    private void CashShopToBin_Click()
    {
        CashShopPackage.WriteToBinary(BinFile("CashShop.bin"), CashShopPackage.ImportFromXml(XmlFile("CashShop/CashShopTables.xml"), XmlFile("CashShop/CashShopWebData.xml")));
    }

    private void ServerTransferToXml_Click()
    {
        ServerTransferPackage.ExportToXml(XmlFile("ServerTransfer/ServerTransfer.xml"), ServerTransferPackage.ReadFromBinary(DataFile("ServerTransfer.bin")));
    }

    private void ServerTransferToBin_Click()
    {
        ServerTransferPackage.WriteToBinary(BinFile("ServerTransfer.bin"), ServerTransferPackage.ImportFromXml(XmlFile("ServerTransfer/ServerTransfer.xml")));
    }

    /// <summary>
    /// ExportMastercardFromBinary is the call that takes the DATA file. Its result goes to
    /// ExportMastercardToXml at XML/MasterCard, the same extensionless path
    /// ImportMastercardsFromXml reads below.
    /// </summary>
    private void MastercardToXml_Click()
    {
        Mastercard.ExportMastercardToXml(XmlFile("MasterCard"), Mastercard.ExportMastercardFromBinary(DataFile("MasterCard.bin")));
    }

    private void MastercardToBin_Click()
    {
        Mastercard.WriteBinary(BinFile("MasterCard.bin"), Mastercard.ImportMastercardsFromXml(XmlFile("MasterCard")));
    }

    /// <summary>
    /// The three sections are written as three files, one after another. If the second export
    /// throws, BattleInfo.xml has already been written and the other two have not.
    /// </summary>
    private void BattleTableToXml_Click()
    {
        var (battleInfos, rewardInfos, enterableInfos) = BattleTable.ReadFromBinary(DataFile("BattleTable.bin"));
        BattleTable.ExportBattleInfoToXml(XmlFile("BattleTable/BattleInfo.xml"), battleInfos);
        BattleTable.ExportBattleRewardToXml(XmlFile("BattleTable/BattleReward.xml"), rewardInfos);
        BattleTable.ExportBattleEnterableToXml(XmlFile("BattleTable/BattleEnterable.xml"), enterableInfos);
    }

    /// <summary>
    /// All three imports are arguments, evaluated left to right before WriteToBinary is entered. A
    /// missing or bad XML file therefore throws before the binary is written.
    /// </summary>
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

    /// <summary>
    /// MapMonsters' methods take the data before the path in both directions, and the DATA file is
    /// MapMonsterList.bin.
    /// </summary>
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

    /// <summary>
    /// Nature.xml and BaseElement.xml are passed in that order in both handlers.
    /// </summary>
    private void NatureToXml_Click()
    {
        NaturePackage.ExportToXml(NaturePackage.ReadFromBinary(DataFile("Nature.bin")), XmlFile("Nature/Nature.xml"), XmlFile("Nature/BaseElement.xml"));
    }

    private void NatureToBin_Click()
    {
        NaturePackage.WriteToBinary(NaturePackage.ImportFromXml(XmlFile("Nature/Nature.xml"), XmlFile("Nature/BaseElement.xml")), BinFile("Nature.bin"));
    }

    /// <summary>
    /// New_Element.bin maps to two XML files, AttributeTypeUI then NatureTypeUI, in the same order
    /// for export and import.
    /// </summary>
    private void NewElementToXml_Click()
    {
        NewElementPackage.ExportToXml(NewElementPackage.ReadFromBinary(DataFile("New_Element.bin")), XmlFile("New_Element/AttributeTypeUI.xml"), XmlFile("New_Element/NatureTypeUI.xml"));
    }

    private void NewElementToBin_Click()
    {
        NewElementPackage.WriteToBinary(NewElementPackage.ImportFromXml(XmlFile("New_Element/AttributeTypeUI.xml"), XmlFile("New_Element/NatureTypeUI.xml")), BinFile("New_Element.bin"));
    }
}
