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

    private void PassiveAbilityToXml_Click()
    {
        PassiveAbilityPackage.ExportToXml(XmlFile("Passive_Ability/PassiveAbility.xml"), PassiveAbilityPackage.ReadFromBinary(DataFile("Passive_Ability.bin")));
    }

    private void PassiveAbilityToBin_Click()
    {
        PassiveAbilityPackage.WriteToBinary(BinFile("Passive_Ability.bin"), PassiveAbilityPackage.ImportFromXml(XmlFile("Passive_Ability/PassiveAbility.xml")));
    }
}
