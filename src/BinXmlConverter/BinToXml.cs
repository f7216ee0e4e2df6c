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

    /// <summary>
    /// The form calls handlers by this exact name through InvokeLegacyAction, so renaming one,
    /// capitalisation included, breaks that button.
    /// </summary>
    private void CharCreateTableToXml_Click()
    {
        // Input is read from DATA/ and both XML files go to the same CharCreateTable folder under
        // XML/.
        var (tamers, digimons) = CharCreateTablePackage.ReadFromBinary(DataFile("CharCreateTable.bin"));
        CharCreateTablePackage.ExportToXml(XmlFile("CharCreateTable/TamerCreate.xml"), XmlFile("CharCreateTable/DigimonCreate.xml"), tamers, digimons);
    }

    private void CharCreateTableToBin_CLick()
    {
        var (tamers, digimons) = CharCreateTablePackage.ImportFromXml(XmlFile("CharCreateTable/TamerCreate.xml"), XmlFile("CharCreateTable/DigimonCreate.xml"));
        // Output goes to BIN/, not DATA/, so converting back never overwrites the binary that was
        // read.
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
        // The import is an argument, so it finishes before WriteToBinary runs. An XML file that
        // fails to parse leaves any existing BIN file as it was.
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

    private void Digimon_ListToXml_Click()
    {
        DigimonListPackage.ExportToXml(XmlFile("Digimon_List/DigimonList.xml"), DigimonListPackage.ReadFromBinary(DataFile("Digimon_List.bin")));
    }

    private void Digimon_ListToBin_Click()
    {
        DigimonListPackage.WriteToBinary(BinFile("Digimon_List.bin"), DigimonListPackage.ImportFromXml(XmlFile("Digimon_List/DigimonList.xml")));
    }

    private void AddExpToXml_Click()
    {
        AddExpPackage.ExportToXml(XmlFile("AddExp/AddExp.xml"), AddExpPackage.ReadFromBinary(DataFile("AddExp.bin")));
    }

    private void AddExpToBin_Click()
    {
        AddExpPackage.WriteToBinary(BinFile("AddExp.bin"), AddExpPackage.ImportFromXml(XmlFile("AddExp/AddExp.xml")));
    }

    private void ModelToXml_Click()
    {
        // Model uses Model.dat, and its XML sits directly under XML/ rather than in a subfolder.
        ModelInfo.ExportToXml(XmlFile("Model.xml"), ModelInfo.ReadFromBinary(DataFile("Model.dat")));
    }

    private void ModelToBin_Click()
    {
        ModelInfo.WriteToBinary(BinFile("Model.dat"), ModelInfo.ImportFromXml(XmlFile("Model.xml")));
    }

    private void RideToXml_Click()
    {
        RidePackage.ExportToXml(XmlFile("Ride/Ride.xml"), RidePackage.ReadFromBinary(DataFile("Ride.bin")));
    }

    private void RideToBin_Click()
    {
        RidePackage.WriteToBinary(BinFile("Ride.bin"), RidePackage.ImportFromXml(XmlFile("Ride/Ride.xml")));
    }

    private void BuffToXml_Click()
    {
        BuffPackage.ExportToXml(XmlFile("Buff/Buff.xml"), BuffPackage.ReadFromBinary(DataFile("Buff.bin")));
    }

    private void BuffToBinClick()
    {
        BuffPackage.WriteToBinary(BinFile("Buff.bin"), BuffPackage.ImportFromXml(XmlFile("Buff/Buff.xml")));
    }

    private void ItemListToXml_Click()
    {
        // The path has no extension. ExportToXml and ImportFromXml get the same path, so both must
        // treat it the same way.
        ItemList.ExportToXml(XmlFile("ItemList"), ItemList.ReadFromBinary(DataFile("ItemList.bin")));
    }

    private void ItemListToBin_Click()
    {
        ItemList.WriteToBinary(BinFile("ItemList.bin"), ItemList.ImportFromXml(XmlFile("ItemList")));
    }

    private void DMBaseToXml_Click()
    {
        DMBasePackage.ExportToXml(XmlFile("DMBase"), DMBasePackage.ReadFromBinary(DataFile("DMBase.bin")));
    }

    private void DMBaseToBin_Click()
    {
        DMBasePackage.WriteToBinary(BinFile("DMBase.bin"), DMBasePackage.ImportFromXml(XmlFile("DMBase")));
    }

    private void EventToXml_Click()
    {
        EventTotal.ExportToXml(XmlFile("Event"), EventTotal.ReadFromBinary(DataFile("Event.bin")));
    }

    private void EventToBin_Click()
    {
        EventTotal.WriteToBinary(BinFile("Event.bin"), EventTotal.ImportFromXml(XmlFile("Event")));
    }

    private void GotchaToXml_Click()
    {
        GotchaPackage.ExportToXml(XmlFile("Gotcha"), GotchaPackage.ReadFromBinary(DataFile("Gotcha.bin")));
    }

    private void GotchaToBin_Click()
    {
        GotchaPackage.WriteToBinary(BinFile("Gotcha.bin"), GotchaPackage.ImportFromXml(XmlFile("Gotcha")));
    }

    private void PassiveAbilityToXml_Click()
    {
        PassiveAbilityPackage.ExportToXml(XmlFile("Passive_Ability/PassiveAbility.xml"), PassiveAbilityPackage.ReadFromBinary(DataFile("Passive_Ability.bin")));
    }

    private void PassiveAbilityToBin_Click()
    {
        PassiveAbilityPackage.WriteToBinary(BinFile("Passive_Ability.bin"), PassiveAbilityPackage.ImportFromXml(XmlFile("Passive_Ability/PassiveAbility.xml")));
    }

    private void DigimonEvoToXml_Click()
    {
        // The DigimonEvo data splits across two XML files. ImportFromXml must get the paths in the
        // same order as ExportToXml.
        DigimonEvo.ExportToXml(XmlFile("DigimonEvo/DigimonEvo.xml"), XmlFile("DigimonEvo/BattleEvo.xml"), DigimonEvo.ReadFromBinary(DataFile("DigimonEvo.bin")));
    }

    private void DigimonEvoToBin_Click()
    {
        DigimonEvo.WriteToBinary(BinFile("DigimonEvo.bin"), DigimonEvo.ImportFromXml(XmlFile("DigimonEvo/DigimonEvo.xml"), XmlFile("DigimonEvo/BattleEvo.xml")));
    }

    private void NpcToXml_Click()
    {
        // Three Npc files are passed positionally, in the same order on export and import.
        NpcPackage.ExportToXml(XmlFile("Npc/Npc.xml"), XmlFile("Npc/ModelInfo.xml"), XmlFile("Npc/NpcEvent.xml"), NpcPackage.ReadFromBinary(DataFile("Npc.bin")));
    }

    private void NpcToBin_Click()
    {
        NpcPackage.WriteToBinary(BinFile("Npc.bin"), NpcPackage.ImportFromXml(XmlFile("Npc/Npc.xml"), XmlFile("Npc/ModelInfo.xml"), XmlFile("Npc/NpcEvent.xml")));
    }

    private void SkillToXml_Click()
    {
        // Tuple deconstruction is by position, not name, so the order here has to follow
        // SkillPackage's return order.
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
        // Five-part deconstruction is also positional; a wrong order compiles whenever the element
        // types match.
        var (stageInfos, summonMonsters, dailyRewards, rankRewards, awardNpcs) = InfiniteWarPackage.ReadFromBinary(DataFile("InfiniteWar.bin"));
        InfiniteWarPackage.ExportToXml(XmlFile("InfiniteWar"), stageInfos, summonMonsters, dailyRewards, rankRewards, awardNpcs);
    }

    private void InfiniteWarToBin_Click()
    {
        var (stageInfos, summonMonsters, dailyRewards, rankRewards, awardNpcs) = InfiniteWarPackage.ImportFromXml(XmlFile("InfiniteWar"));
        InfiniteWarPackage.WriteToBinary(BinFile("InfiniteWar.bin"), stageInfos, summonMonsters, dailyRewards, rankRewards, awardNpcs);
    }
}
