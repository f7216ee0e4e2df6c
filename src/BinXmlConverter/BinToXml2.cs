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
}
