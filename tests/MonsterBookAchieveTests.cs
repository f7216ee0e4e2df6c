/*
 * Checks the three packages whose one BIN holds several tables, with one XML file written for each
 * table. The Write helpers build a two-row sample BIN with each package's WriteToBinary,
 * WriteSample picks one of them by BIN name, and Value reads one field of one record from an XML
 * file. The tests convert both ways and compare the BIN bytes, then break the BIN or the XML and
 * check the exception type and that the output is absent.
 */
using System.Xml.Linq;
using BinXmlConverter.Classes;
using Xunit;

namespace BinXmlConverter.Tests;

/// <summary>
/// Monster, Digimon_Book and Achieve: each BIN goes to XML and back through the handler names the
/// form passes, and broken input fails before anything is written.
/// </summary>
public class MonsterBookAchieveTests : ConverterTestBase
{
    /// <summary>
    /// Loads the file again on each call and takes the field of the index-th child of the root
    /// named record.
    /// </summary>
    private static string Value(string xmlPath, string record, int index, string field) =>
        XDocument.Load(XmlFile(xmlPath)).Root!.Elements(record).ElementAt(index).Element(field)!.Value;

    /// <summary>
    /// Four lists, one per table; Hit -1 checks that a signed value survives.
    /// </summary>
    private static void WriteMonster() => MonsterPackage.WriteToBinary(DataFile("Monster.bin"),
        [new() { MonsterId = 41001 }, new() { MonsterId = 41002 }],
        [new() { MonsterId = 41001, Hit = 3 }, new() { MonsterId = 41002, Hit = -1 }],
        [new() { MonsterId = 41001, SkillId = 7001 }, new() { MonsterId = 41002, SkillId = 7002 }],
        [new() { SkillId = 7001, Term = 10 }, new() { SkillId = 7002, Term = 20 }]);

    private static void WriteDigimonBook() => DigimonBookPackage.WriteToBinary(DataFile("Digimon_Book.bin"),
        [new() { DigimonId = 31001, Option = 2 }, new() { DigimonId = 31002, Option = 5 }],
        [new() { DigimonId = 31003 }, new() { DigimonId = 31004 }],
        [new() { DeckId = 1, Option = 8 }, new() { DeckId = 2, Option = 9 }],
        [new() { DeckId = 1, DigimonId = 31001 }, new() { DeckId = 2, DigimonId = 31002 }]);

    private static void WriteAchieve() => Achieve.WriteToBinary(DataFile("Achieve.bin"),
        [new() { GroupId = 1 }, new() { GroupId = 2 }],
        [new() { AchieveId = 501, GroupId = 1 }, new() { AchieveId = 502, GroupId = 2 }]);

    /// <summary>
    /// Any name other than Monster.bin and Digimon_Book.bin writes the Achieve sample.
    /// </summary>
    private static void WriteSample(string bin)
    {
        if (bin == "Monster.bin") WriteMonster();
        else if (bin == "Digimon_Book.bin") WriteDigimonBook();
        else WriteAchieve();
    }

    [Fact]
    public void MonsterConvertsBothWays()
    {
        WriteMonster();

        RunAdvanced("MonstersToXml_Click");
        // Each table has its own XML file, and the second record is read from each, so both rows
        // of every table must be present.
        Assert.Equal("41002", Value("Monster/Monster.xml", "Monster", 1, "MonsterId"));
        Assert.Equal("-1", Value("Monster/MonsterHit.xml", "MonsterHit", 1, "Hit"));
        Assert.Equal("7002", Value("Monster/MonsterSkill.xml", "MonsterSkill", 1, "SkillId"));
        Assert.Equal("20", Value("Monster/MonsterSkillTerms.xml", "MonsterSkillTerm", 1, "Term"));

        RunAdvanced("MonstersToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("Monster.bin")), File.ReadAllBytes(BinFile("Monster.bin")));
    }

    [Fact]
    public void DigimonBookConvertsBothWays()
    {
        WriteDigimonBook();

        RunAdvanced("Digimon_BookToXML_Click");
        Assert.Equal("5", Value("Digimon_Book/BookInfo.xml", "BookInfo", 1, "Option"));
        Assert.Equal("31004", Value("Digimon_Book/EncyclopediaException.xml", "EncyclopediaException", 1, "DigimonId"));
        Assert.Equal("9", Value("Digimon_Book/DeckOption.xml", "DeckOption", 1, "Option"));
        Assert.Equal("31002", Value("Digimon_Book/DeckComposition.xml", "DeckComposition", 1, "DigimonId"));

        RunAdvanced("Digimon_BookToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("Digimon_Book.bin")), File.ReadAllBytes(BinFile("Digimon_Book.bin")));
    }

    [Fact]
    public void AchieveConvertsBothWays()
    {
        WriteAchieve();

        RunAdvanced("AchieveToXML_Click");
        Assert.Equal("502", Value("Achieve/Achieve.xml", "Achieve", 1, "AchieveId"));
        Assert.Equal("2", Value("Achieve/AchieveHeader.xml", "AchieveHeader", 1, "GroupId"));

        RunAdvanced("AchieveToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("Achieve.bin")), File.ReadAllBytes(BinFile("Achieve.bin")));
    }

    [Theory]
    [InlineData("Monster.bin", "MonstersToXml_Click", "Monster/Monster.xml")]
    [InlineData("Digimon_Book.bin", "Digimon_BookToXML_Click", "Digimon_Book/BookInfo.xml")]
    [InlineData("Achieve.bin", "AchieveToXML_Click", "Achieve/Achieve.xml")]
    public void NegativeCountOrTruncatedFileFailsInTheReader(string bin, string handler, string xml)
    {
        WriteSample(bin);
        var bytes = File.ReadAllBytes(DataFile(bin));
        // Dropping the last 2 bytes leaves the final field partly present, so the reader runs into
        // the end of the stream.
        File.WriteAllBytes(DataFile(bin), bytes.Take(bytes.Length - 2).ToArray());
        Assert.Throws<EndOfStreamException>(() => RunAdvanced(handler));

        // Only the first count becomes -1 while the rest of the sample stays; here the reader
        // throws OverflowException.
        File.WriteAllBytes(DataFile(bin), [0xFF, 0xFF, 0xFF, 0xFF, .. bytes.Skip(4)]);
        Assert.Throws<OverflowException>(() => RunAdvanced(handler));
        // Only the first XML file of the profile is checked, after both failures.
        Assert.False(File.Exists(XmlFile(xml)));
    }

    [Theory]
    [InlineData("Monster.bin", "MonstersToXml_Click", "MonstersToBin_Click", "Monster/MonsterSkillTerms.xml", "Term")]
    [InlineData("Digimon_Book.bin", "Digimon_BookToXML_Click", "Digimon_BookToBin_Click", "Digimon_Book/DeckComposition.xml", "DeckId")]
    [InlineData("Achieve.bin", "AchieveToXML_Click", "AchieveToBin_Click", "Achieve/AchieveHeader.xml", "GroupId")]
    public void NonNumericXmlValueFailsBeforeTheBinIsWritten(string bin, string toXml, string toBin, string xml, string field)
    {
        WriteSample(bin);
        RunAdvanced(toXml);
        var doc = XDocument.Load(XmlFile(xml));
        // Sets the field of the last record in the file to text that is not a number.
        doc.Root!.Elements().Last().Element(field)!.Value = "x1";
        doc.Save(XmlFile(xml));

        Assert.Throws<FormatException>(() => RunAdvanced(toBin));
        Assert.False(File.Exists(BinFile(bin)));
    }
}
