/*
 * Tests the base-table package end to end. One Sample package is written into DATA with
 * DMBasePackage.WriteToBinary, turned into twelve XML files under XML/DMBase by the to-XML
 * handler, and rebuilt by the to-BIN handler, and the rebuilt file must equal the input byte for
 * byte. Other tests corrupt the binary or edit the XML between the two handlers. They check that a
 * layout mismatch or a bad value fails before any output appears, and that list counts follow the
 * edited XML lists.
 */
using System.Xml.Linq;
using BinXmlConverter.Classes;
using Xunit;

namespace BinXmlConverter.Tests;

/// <summary>
/// The base table package: twelve sections to twelve XML files and back through the handler names
/// the form passes.
/// </summary>
public class DMBasePackageTests : ConverterTestBase
{
    /// <summary>
    /// Several values sit past common limits so that the XML must keep them exactly: Exp
    /// 5,000,000,000 is above the Int32 maximum of 2,147,483,647, and so is guild fame
    /// 3,000,000,000. Other edge values are 65535, a negative XG consume, and a character model of
    /// 80099 that has no enum name. Each list has a second row of defaults or empty arrays, so zero
    /// counts are written and read too.
    /// </summary>
    private static DMBasePackage.Package Sample() => new()
    {
        TamerBaseInfos =
        [
            new() { characterModel = BaseInfoCharacterModel.Masaru, Id = 1, Level = 1, Exp = 5_000_000_000, Hp = 100, Ds = 50, At = 10, De = 3, Ev = 4, Ct = 5, Ht = 6, Ms = 7 },
            new() { characterModel = (BaseInfoCharacterModel)80099, Id = 2, Level = 2, Exp = 20 },
        ],
        DigimonBaseInfos =
        [
            new() { digimonModel = BaseInfoDigimonModel.Agumon, Id = 1, Level = 1, Exp = 10, Hp = 200, Unknow1 = 8, Unknow2 = 9 },
            new() { digimonModel = BaseInfoDigimonModel.Falcomon, Id = 2, Level = 3, Exp = 30, At = 25 },
        ],
        MapInfos = [new() { s_nMapID = 101, s_nShoutSec = 30, s_bEnableCheckMacro = 1, unk = 2 }, new() { s_nMapID = 102 }],
        JumpBoosters =
        [
            new() { dwItemID = 9001, mapcount = 2, dwMapID = [101, 102], teste = 7 },
            new() { dwItemID = 9002, mapcount = 0, dwMapID = [] },
        ],
        Party = new() { distc = 0.1f },
        Guilds = [new() { s_nLevel = 1, s_nFame = 3_000_000_000, s_nMaxGuildPerson = 30 }, new() { s_nLevel = 2, s_nItemNo1 = 55 }],
        Limit = new() { s_nMaxTacticsHouse = 65535, s_nMaxWareHouse = 2, s_nUnionStore = 3, s_nMaxShareStash = 4, s_nConsume_XG = -5, s_nCharge_XG = 6 },
        Store = new()
        {
            s_fPerson_Charge = 1.5f, s_fEmployment_Charge = 2.25f, s_fStoreDist = 300f,
            StoreItems = [new() { s_nItemID = 1, s_nDigimonID = 31001, s_fScale = 0.7f, s_nSlotCount = 4, s_szFileName = "shop.nif" }, new() { s_nItemID = 2 }],
        },
        PaneltyInfos = [new() { s_nPaneltyLevel = 1, s_nExp = 10, s_nDrop = 20 }, new() { s_nPaneltyLevel = 2 }],
        EvolutionBaseApplies = [new() { EvolutionType = 1, EvolutionName = "Rookie", EvolutionApplyValue = 100, NameSize = 6 }, new() { EvolutionType = 2, EvolutionName = "" }],
        EvoMaxSkillLevels = [new() { nEvoType = 1, s_SkillExpStartLv = 5, nSubCount = 3, s_SkillMaxLvs = [10, 15, 20] }, new() { nEvoType = 2, s_SkillMaxLvs = [] }],
        ExpansionConditions = [new() { nOpenItemSubType = 3, nExpansionRank = 1, nEvoType = [4, 5] }, new() { nOpenItemSubType = 6, nEvoType = [] }],
    };

    /// <summary>
    /// Rows returns the repeated row elements of a list section. Value reads one child of the root
    /// instead, for sections holding a single record such as Party and Limit.
    /// </summary>
    private static XElement[] Rows(string file, string row) => XDocument.Load(XmlFile("DMBase/" + file)).Root!.Elements(row).ToArray();

    private static string Value(string file, string element) => XDocument.Load(XmlFile("DMBase/" + file)).Root!.Element(element)!.Value;

    [Fact]
    public void DMBaseConvertsBothWays()
    {
        DMBasePackage.WriteToBinary(DataFile("DMBase.bin"), Sample());

        RunBasic("DMBaseToXml_Click");
        var tamers = Rows("TamerBaseInfo.xml", "TamerBaseInfo");
        // A model value with an enum name is written as that name, and 80099, which has none, is
        // written as its number.
        Assert.Equal(["Masaru", "80099"], tamers.Select(e => e.Element("characterModel")!.Value));
        Assert.Equal("5000000000", tamers[0].Element("Exp")!.Value);
        Assert.Equal(["Agumon", "Falcomon"], Rows("DigimonBaseInfo.xml", "DigimonBaseInfo").Select(e => e.Element("digimonModel")!.Value));
        Assert.Equal("102", Rows("CsBaseMapInfo.xml", "CsBaseMapInfo")[1].Element("s_nMapID")!.Value);
        Assert.Equal(["101", "102"], Rows("JumpBooster.xml", "JumpBooster")[0].Element("Maps")!.Elements("MapId").Select(e => e.Value));
        // The float 0.1f must come out as the text 0.1.
        Assert.Equal("0.1", Value("Party.xml", "distc"));
        Assert.Equal("3000000000", Rows("Guild.xml", "Guild")[0].Element("s_nFame")!.Value);
        Assert.Equal("65535", Value("Limit.xml", "s_nMaxTacticsHouse"));
        Assert.Equal("shop.nif", XDocument.Load(XmlFile("DMBase/Store.xml")).Root!.Element("StoreItems")!.Elements("StoreItem").First().Element("s_szFileName")!.Value);
        Assert.Equal("2", Rows("PaneltyInfo.xml", "PaneltyInfo")[1].Element("s_nPaneltyLevel")!.Value);
        Assert.Equal("Rookie", Rows("EvolutionBaseApply.xml", "EvolutionBaseApply")[0].Element("EvolutionName")!.Value);
        Assert.Equal(["10", "15", "20"], Rows("DigimonEvoMaxSkill.xml", "DigimonEvoMaxSkill")[0].Element("SkillMaxLvs")!.Elements("SkillMaxLv").Select(e => e.Value));
        Assert.Equal(["4", "5"], Rows("ExpansionData.xml", "ExpansionCondition")[0].Element("EvoTypes")!.Elements("EvoType").Select(e => e.Value));

        // Every section must survive both conversions, or the rebuilt file differs from the DATA
        // input.
        RunBasic("DMBaseToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("DMBase.bin")), File.ReadAllBytes(BinFile("DMBase.bin")));
    }

    [Fact]
    public void DMBaseBinThatDoesNotFitTheLayoutFailsInTheReader()
    {
        DMBasePackage.WriteToBinary(DataFile("DMBase.bin"), Sample());
        var bytes = File.ReadAllBytes(DataFile("DMBase.bin"));

        // One extra trailing byte must raise an InvalidDataException reporting one remaining byte,
        // so the whole file has to be consumed for reading to succeed.
        File.WriteAllBytes(DataFile("DMBase.bin"), [.. bytes, 0]);
        Assert.Contains("Remaining bytes: 1", Assert.Throws<InvalidDataException>(() => RunBasic("DMBaseToXml_Click")).Message);

        // Two bytes short runs out of input before the layout is complete.
        File.WriteAllBytes(DataFile("DMBase.bin"), bytes.Take(bytes.Length - 2).ToArray());
        Assert.Throws<EndOfStreamException>(() => RunBasic("DMBaseToXml_Click"));

        // Replacing the first four bytes makes the file's leading Int32 -1, which must raise
        // OverflowException.
        File.WriteAllBytes(DataFile("DMBase.bin"), [.. BitConverter.GetBytes(-1), .. bytes.Skip(4)]);
        Assert.Throws<OverflowException>(() => RunBasic("DMBaseToXml_Click"));

        // None of the three failures may leave the DMBase folder behind, so XML output only
        // appears after a complete read.
        Assert.False(Directory.Exists(XmlFile("DMBase")));
    }

    [Fact]
    public void DMBaseCountsFollowTheListsEditedInXml()
    {
        DMBasePackage.WriteToBinary(DataFile("DMBase.bin"), Sample());
        RunBasic("DMBaseToXml_Click");
        // The second booster had mapcount 0 and an empty list. After one MapId is added here, the
        // rebuilt binary must hold mapcount 1 and map 103.
        var path = XmlFile("DMBase/JumpBooster.xml");
        var doc = XDocument.Load(path);
        doc.Root!.Elements("JumpBooster").Last().Element("Maps")!.Add(new XElement("MapId", 103));
        doc.Save(path);
        path = XmlFile("DMBase/DigimonEvoMaxSkill.xml");
        doc = XDocument.Load(path);
        // Removing the last of three skill levels must give nSubCount 2, while teste, which sits
        // beside the booster's map list, keeps 7.
        doc.Root!.Elements("DigimonEvoMaxSkill").First().Element("SkillMaxLvs")!.Elements().Last().Remove();
        doc.Save(path);

        RunBasic("DMBaseToBin_Click");
        var package = DMBasePackage.ReadFromBinary(BinFile("DMBase.bin"));
        Assert.Equal(1, package.JumpBoosters[1].mapcount);
        Assert.Equal([103], package.JumpBoosters[1].dwMapID);
        Assert.Equal(2, package.EvoMaxSkillLevels[0].nSubCount);
        Assert.Equal(7, package.JumpBoosters[0].teste);
    }

    [Fact]
    public void DMBaseXmlWithABadValueFails()
    {
        DMBasePackage.WriteToBinary(DataFile("DMBase.bin"), Sample());
        RunBasic("DMBaseToXml_Click");

        // Edit changes one element of the first row and saves the file in place. SetElementValue
        // with null removes the element, which is how s_nDrop goes missing below.
        void Edit(string file, string row, string element, string? value)
        {
            var doc = XDocument.Load(XmlFile("DMBase/" + file));
            doc.Root!.Elements(row).First().SetElementValue(element, value);
            doc.Save(XmlFile("DMBase/" + file));
        }

        // A model name outside the enum must fail. Each edit is undone after its check, so the
        // next failure has only one cause.
        Edit("DigimonBaseInfo.xml", "DigimonBaseInfo", "digimonModel", "Nobody");
        Assert.Throws<ArgumentException>(() => RunBasic("DMBaseToBin_Click"));
        Edit("DigimonBaseInfo.xml", "DigimonBaseInfo", "digimonModel", "Agumon");

        // A negative fame must throw OverflowException.
        Edit("Guild.xml", "Guild", "s_nFame", "-1");
        Assert.Throws<OverflowException>(() => RunBasic("DMBaseToBin_Click"));
        Edit("Guild.xml", "Guild", "s_nFame", "1");

        // Unlike the Monster and Ride packages, which read a missing field as 0, a missing s_nDrop
        // must fail with an InvalidDataException naming the field.
        Edit("PaneltyInfo.xml", "PaneltyInfo", "s_nDrop", null);
        Assert.Contains("s_nDrop", Assert.Throws<InvalidDataException>(() => RunBasic("DMBaseToBin_Click")).Message);

        // None of the failed imports may leave DMBase.bin in BIN.
        Assert.False(File.Exists(BinFile("DMBase.bin")));
    }
}
