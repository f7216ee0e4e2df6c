using BinXmlConverter.Classes;

namespace BinXmlConverter;

/// <summary>
/// The first converter: handlers for the packages whose profiles call _legacyBasic.
/// </summary>
public sealed class BinToXml : LegacyConverter
{
    public BinToXml(bool loadBinFileOnStartup)
    {
    }

    private void CharCreateTableToXml_Click()
    {
        var (tamers, digimons) = CharCreateTablePackage.ReadFromBinary(DataFile("CharCreateTable.bin"));
        CharCreateTablePackage.ExportToXml(XmlFile("CharCreateTable/TamerCreate.xml"), XmlFile("CharCreateTable/DigimonCreate.xml"), tamers, digimons);
    }

    private void CharCreateTableToBin_CLick()
    {
        var (tamers, digimons) = CharCreateTablePackage.ImportFromXml(XmlFile("CharCreateTable/TamerCreate.xml"), XmlFile("CharCreateTable/DigimonCreate.xml"));
        CharCreateTablePackage.WriteToBinary(BinFile("CharCreateTable.bin"), tamers, digimons);
    }

    private void CuidToXml_Click()
    {
        var (ids, chats) = CuidPackage.ReadFromBinary(DataFile("Cuid.bin"));
        CuidPackage.ExportToXml(XmlFile("Cuid/CuidId.xml"), XmlFile("Cuid/CuidChat.xml"), ids, chats);
    }

    private void CuidToBin_Click()
    {
        var (ids, chats) = CuidPackage.ImportFromXml(XmlFile("Cuid/CuidId.xml"), XmlFile("Cuid/CuidChat.xml"));
        CuidPackage.WriteToBinary(BinFile("Cuid.bin"), ids, chats);
    }

    private void EffectListToXml_Click()
    {
        EffectListPackage.ExportToXml(XmlFile("EffectList/EffectList.xml"), EffectListPackage.ReadFromBinary(DataFile("EffectList.bin")));
    }

    private void EffectListToBin_Click()
    {
        EffectListPackage.WriteToBinary(BinFile("EffectList.bin"), EffectListPackage.ImportFromXml(XmlFile("EffectList/EffectList.xml")));
    }

    private void DigimonParcelToXml_Click()
    {
        DigimonParcelPackage.ExportToXml(XmlFile("DigimonParcel/DigimonParcel.xml"), DigimonParcelPackage.ReadFromBinary(DataFile("DigimonParcel.bin")));
    }

    private void DigimonParcelToBin_Click()
    {
        DigimonParcelPackage.WriteToBinary(BinFile("DigimonParcel.bin"), DigimonParcelPackage.ImportFromXml(XmlFile("DigimonParcel/DigimonParcel.xml")));
    }

    private void DigimonEvoToXml_Click()
    {
        DigimonEvo.ExportToXml(XmlFile("DigimonEvo/DigimonEvo.xml"), XmlFile("DigimonEvo/BattleEvo.xml"), DigimonEvo.ReadFromBinary(DataFile("DigimonEvo.bin")));
    }

    private void DigimonEvoToBin_Click()
    {
        DigimonEvo.WriteToBinary(BinFile("DigimonEvo.bin"), DigimonEvo.ImportFromXml(XmlFile("DigimonEvo/DigimonEvo.xml"), XmlFile("DigimonEvo/BattleEvo.xml")));
    }

    private void NpcToXml_Click()
    {
        NpcPackage.ExportToXml(XmlFile("Npc/Npc.xml"), XmlFile("Npc/ModelInfo.xml"), XmlFile("Npc/NpcEvent.xml"), NpcPackage.ReadFromBinary(DataFile("Npc.bin")));
    }

    private void NpcToBin_Click()
    {
        NpcPackage.WriteToBinary(BinFile("Npc.bin"), NpcPackage.ImportFromXml(XmlFile("Npc/Npc.xml"), XmlFile("Npc/ModelInfo.xml"), XmlFile("Npc/NpcEvent.xml")));
    }

    private void SkillToXml_Click()
    {
        var (skills, tamerSkills, areaChecks) = SkillPackage.ReadFromBinary(DataFile("Skill.bin"));
        SkillPackage.ExportToXml(XmlFile("Skill/Skill.xml"), XmlFile("Skill/TamerSkill.xml"), XmlFile("Skill/AreaCheck.xml"), skills, tamerSkills, areaChecks);
    }

    private void SkillToBin_Click()
    {
        var (skills, tamerSkills, areaChecks) = SkillPackage.ImportFromXml(XmlFile("Skill/Skill.xml"), XmlFile("Skill/TamerSkill.xml"), XmlFile("Skill/AreaCheck.xml"));
        SkillPackage.WriteToBinary(BinFile("Skill.bin"), skills, tamerSkills, areaChecks);
    }

    private void InfiniteWarToXml_Click()
    {
        var (stageInfos, summonMonsters, dailyRewards, rankRewards, awardNpcs) = InfiniteWarPackage.ReadFromBinary(DataFile("InfiniteWar.bin"));
        InfiniteWarPackage.ExportToXml(XmlFile("InfiniteWar"), stageInfos, summonMonsters, dailyRewards, rankRewards, awardNpcs);
    }

    private void InfiniteWarToBin_Click()
    {
        var (stageInfos, summonMonsters, dailyRewards, rankRewards, awardNpcs) = InfiniteWarPackage.ImportFromXml(XmlFile("InfiniteWar"));
        InfiniteWarPackage.WriteToBinary(BinFile("InfiniteWar.bin"), stageInfos, summonMonsters, dailyRewards, rankRewards, awardNpcs);
    }
}
