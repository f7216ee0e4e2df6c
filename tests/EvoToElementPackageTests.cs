/*
 * Builds sample packages in memory, writes each with its package writer as the BIN input, and runs
 * the form's export handler. It then checks values in the XML and runs the import handler,
 * requiring a byte-identical BIN. Several packages are also exported and imported by direct calls
 * with relative paths inside InDirectory, and the second BIN must match as well. The theories at
 * the end feed hand-made byte files to the readers: a stray trailing byte, a negative first count,
 * or a record cut inside a fixed-width block. Each must throw before any XML appears.
 */
using System.Xml.Linq;
using BinXmlConverter.Classes;
using Xunit;

namespace BinXmlConverter.Tests;

/// <summary>
/// DigimonEvo, Npc, Skill, InfiniteWar, MasterCard, BattleTable, Data_Exchange, UIText,
/// MapMonsterList, MapCharLight, Nature and New_Element: each BIN goes to XML and back through the
/// handler names the form passes, then the checks their readers and importers make.
/// </summary>
public class EvoToElementPackageTests : ConverterTestBase
{
    /// <summary>
    /// Loads the exported XML file and returns the root's direct children with the given name, in
    /// file order.
    /// </summary>
    private static XElement[] Rows(string xmlFile, string name) => XDocument.Load(XmlFile(xmlFile)).Root!.Elements(name).ToArray();

    /// <summary>
    /// The round-trip rule used by every package: the rebuilt BIN must equal the input BIN byte for
    /// byte.
    /// </summary>
    private static void AssertBinKept(string fileName) => Assert.Equal(File.ReadAllBytes(DataFile(fileName)), File.ReadAllBytes(BinFile(fileName)));

    [Fact]
    public void DigimonEvoConvertsBothWays()
    {
        // StartTime is fractional and LevelEffect is text, so the round trip covers double and
        // string fields as well as ints.
        var evolution = new DigimonEvo.EvolutionObject { DigimonId = 31002, EvoSlot = 2, StartTime = 0.1, LevelEffect = "lv.eff" };
        evolution.EvolutionLinks.Add(new() { Slot = 3, Type = 1, DigimonId = 31003 });
        // The check at 145 reads the last Tactic and expects 77, so slot 2 must be the final
        // exported slot.
        evolution.JoGressTacticses[2] = 77;
        var package = new DigimonEvo.DigimonEvolutionPackage();
        package.Digimons.Add(new() { DigimonId = 31001, BattleEvoType = 1, Evolutions = { evolution, new() { DigimonId = 31005 } } });
        package.Digimons.Add(new() { DigimonId = 31004 });
        package.BattleInfos.Add(new() { TypeIndex = 1, MaxEP = 300, Elements = { new() { ElementIndex = 1, IsEnabled = true, EvolStep = 4 } } });
        package.BattleInfos.Add(new() { TypeIndex = 2, MaxEP = 500 });
        DigimonEvo.WriteToBinary(DataFile("DigimonEvo.bin"), package);

        RunBasic("DigimonEvoToXml_Click");
        // The second Digimon has no evolutions, so an empty list must survive the trip as well.
        var digimons = Rows("DigimonEvo/DigimonEvo.xml", "Digimon");
        Assert.Equal(["31001", "31004"], digimons.Select(e => e.Element("DigimonId")!.Value));
        var first = digimons[0].Elements("Evolution").First();
        Assert.Equal("31003", first.Element("EvolutionLink")!.Element("DigimonId")!.Value);
        Assert.Equal("77", first.Element("JoGressTacticses")!.Elements("Tactic").Last().Attribute("Value")!.Value);
        // Only two BattleInfos are added, yet five BattleEvolution rows are expected: the last
        // three appear with MaxEP 0. The byte comparison at 149 still holds with them.
        Assert.Equal(["300", "500", "0", "0", "0"], Rows("DigimonEvo/BattleEvo.xml", "BattleEvolution").Select(e => e.Element("MaxEP")!.Value));

        RunBasic("DigimonEvoToBin_Click");
        AssertBinKept("DigimonEvo.bin");
    }

    [Fact]
    public void NpcConvertsBothWays()
    {
        // The first NPC carries a trade list. The second has no trade list but a portal and quest
        // extras, so both shapes of record are covered.
        var package = new NpcPackage.PackageData();
        package.Npcs.Add(new() { NpcId = 90001, MapId = 1, Type = 1, Name = "Trader", Talk = "Hello", TradeItems = { 5001, 5002 } });
        var action = new NpcPackage.NpcQuestAction { ActionType = 2, CompleteState = 3, QuestIds = { 4001 } };
        package.Npcs.Add(new()
        {
            NpcId = 90002, Type = 3, PenName = "Gate",
            Portal = new() { PortalType = 2, Portals = { new() { EventId = 7 } } },
            QuestExtras = { new() { InitState = 1, Actions = { action } } },
        });
        package.ModelInfos.Add(new() { ModelId = 10, Offset0 = -5, Comment = "tall" });
        package.ModelInfos.Add(new() { ModelId = 11 });
        package.Events.Add(new() { NpcId = 90001, TryCount = 3, Items = { new() { ItemId = 6001, Count = 2 } } });
        package.Events.Add(new() { NpcId = 90002 });
        NpcPackage.WriteToBinary(DataFile("Npc.bin"), package);

        RunBasic("NpcToXml_Click");
        var npcs = Rows("Npc/Npc.xml", "Npc");
        Assert.Equal(["5001", "5002"], npcs[0].Element("TradeItems")!.Elements("ItemId").Select(e => e.Value));
        Assert.Equal("7", npcs[1].Element("Portal")!.Element("Portals")!.Element("PortalEntry")!.Element("EventId")!.Value);
        Assert.Equal("4001", npcs[1].Descendants("QuestId").Single().Value);
        // Offset0 is -5, so signed values must keep their sign in XML.
        Assert.Equal("-5", Rows("Npc/ModelInfo.xml", "ModelInfo")[0].Element("Offset0")!.Value);
        Assert.Equal("6001", Rows("Npc/NpcEvent.xml", "NpcEvent")[0].Descendants("ItemId").Single().Value);

        RunBasic("NpcToBin_Click");
        AssertBinKept("Npc.bin");

        // Relative paths, bare or in a folder not made yet, land in the current directory.
        InDirectory(BinFile(""), () =>
        {
            // The export makes the Model and Event subfolders under the current directory; the
            // import reads the same relative paths back.
            NpcPackage.ExportToXml("Npc.xml", "Model/ModelInfo.xml", "Event/NpcEvent.xml", NpcPackage.ReadFromBinary(DataFile("Npc.bin")));
            NpcPackage.WriteToBinary("Npc.bin", NpcPackage.ImportFromXml("Npc.xml", "Model/ModelInfo.xml", "Event/NpcEvent.xml"));
        });
        // BinFile("Npc.bin") now names the file written with the bare relative path, because
        // InDirectory ran inside that folder. It replaces the handler output checked at 179.
        AssertBinKept("Npc.bin");
    }

    [Fact]
    public void NpcWithAnUnknownExtraTypeFailsInTheReader()
    {
        // Builds one NPC by hand rather than with the writer, so an extra type the writer would
        // not produce can be planted.
        using (var writer = new BinaryWriter(File.Create(DataFile("Npc.bin"))))
        {
            // Count of NPCs is 1; the six ints that follow begin that NPC's record with id 90001.
            writer.Write(1);
            foreach (var value in new[] { 90001, 1, 0, 0, 0, 0 })
                writer.Write(value);
            // (32 + 32 + 512) * 2 = 1152 zero bytes, so the reader reaches the extras count.
            writer.Write(new byte[(32 + 32 + 512) * 2]);
            // One extra follows, and its type value 5 is one the reader does not accept.
            writer.Write(1);
            writer.Write(5);
        }

        // The reader rejects the record itself, so the failure comes before any XML is written.
        var ex = Assert.Throws<InvalidDataException>(() => RunBasic("NpcToXml_Click"));
        Assert.Contains("extra type: 5", ex.Message);
    }

    [Fact]
    public void SkillConvertsBothWays()
    {
        // The float range and timing fields and the item field check that non-integer and plain
        // int fields keep their values.
        var skill = new SkillPackage.SkillEntry { s_dwID = 1001, s_szName = "Slash", s_fAttRange = 2.5f, s_nDistanceTime = 0.3f, s_nReq_Item = 9 };
        // s_nIncrease_B_Point is -2 to check that a negative apply value survives.
        skill.SkillApply.Add(new() { s_nA = 1, s_nBuffCode = 40, s_nIncrease_B_Point = -2 });
        var area = new SkillPackage.AreaCheckEntry { s_dwIndex = 1 };
        // Sets one Area slot inside the fixed array; 224 reads slot 4 back by position.
        area.s_nArea[4] = 9;
        SkillPackage.WriteToBinary(DataFile("Skill.bin"),
            [skill, new() { s_dwID = 1002, s_szComment = "none" }],
            [new() { s_nIndex = 1, s_dwSkillCode = 8001 }, new() { s_nIndex = 2, s_nAvailable = 1 }],
            [area, new() { s_dwIndex = 2 }]);

        RunBasic("SkillToXml_Click");
        var skills = Rows("Skill/Skill.xml", "SkillData");
        // The second skill sets no name, and it comes out as an empty element, not a missing one.
        Assert.Equal(["Slash", ""], skills.Select(e => e.Element("s_szName")!.Value));
        Assert.Equal("-2", skills[0].Element("SkillApply")!.Elements("IncreaseApply").First().Element("s_nIncrease_B_Point")!.Value);
        Assert.Equal("8001", Rows("Skill/TamerSkill.xml", "TamerSkill")[0].Element("s_dwSkillCode")!.Value);
        Assert.Equal("9", Rows("Skill/AreaCheck.xml", "AreaCheck")[0].Element("s_nArea")!.Elements("Area").ElementAt(4).Value);

        RunBasic("SkillToBin_Click");
        AssertBinKept("Skill.bin");
    }

    [Fact]
    public void SkillXmlWithWrongSlotCountsIsRejected()
    {
        // Smallest package: one skill, no TamerSkill rows, one AreaCheck row, so each XML file has
        // at most one row to edit.
        SkillPackage.WriteToBinary(DataFile("Skill.bin"), [new() { s_dwID = 1001 }], [], [new() { s_dwIndex = 1 }]);
        RunBasic("SkillToXml_Click");
        var areaXml = XDocument.Load(XmlFile("Skill/AreaCheck.xml"));
        // Loaded before any edit, so skillXml still holds the clean export.
        var skillXml = XDocument.Load(XmlFile("Skill/Skill.xml"));

        // Removing one Area leaves 29; the message shows the importer wants exactly 30.
        areaXml.Descendants("Area").First().Remove();
        areaXml.Save(XmlFile("Skill/AreaCheck.xml"));
        Assert.Contains("exactly 30 Area values", Assert.Throws<InvalidDataException>(() => RunBasic("SkillToBin_Click")).Message);

        var applies = skillXml.Descendants("SkillApply").Single();
        // An XElement that already has a parent is copied when added again, so this appends a
        // fourth IncreaseApply.
        applies.Add(applies.Elements("IncreaseApply").First());
        skillXml.Save(XmlFile("Skill/Skill.xml"));
        // AreaCheck.xml is still short by one Area, yet the apply-count error is reported:
        // Skill.xml's check fires before AreaCheck.xml is read.
        Assert.Contains("more than 3 apply entries", Assert.Throws<InvalidDataException>(() => RunBasic("SkillToBin_Click")).Message);
        // Neither failure may leave a rebuilt Skill.bin.
        Assert.False(File.Exists(BinFile("Skill.bin")));
    }

    [Fact]
    public void InfiniteWarConvertsBothWaysAndRegroupsRowsByKey()
    {
        // Two stages share NpcId 70001, so the flat rows in StageInfo.xml must be grouped back
        // under one key on import.
        InfiniteWarPackage.WriteToBinary(DataFile("InfiniteWar.bin"),
            [new() { NpcId = 70001, Stage = 1, WinPoint = 10 }, new() { NpcId = 70001, Stage = 2 }, new() { NpcId = 70002, Stage = 1, MonsterInfoIndex = 4 }],
            [new() { SummonKey = 1, MonsterId = 81001, Count = 3 }, new() { SummonKey = 2, MonsterId = 81002 }],
            [new() { RewardDay = 1, NeedPoint = 50, RewardItems = { new() { ItemCode = 9001, Count = 1 } } }, new() { RewardDay = 2 }],
            [new() { RewardType = 1, RankMin = 1, RankMax = 10 }, new() { RewardType = 1, RankMin = 11, RankMax = 20, RewardItems = { new() { ItemCode = 9002, Count = 5 } } }],
            [new() { ServerIndex = 1, TableId = 1, TamerName = "Champion", TalkMessage = "Well done" }, new() { ServerIndex = 2, TableId = 1 }]);

        RunBasic("InfiniteWarToXml_Click");
        var stages = Rows("InfiniteWar/StageInfo.xml", "StageInfo");
        Assert.Equal(["70001", "70001", "70002"], stages.Select(e => e.Element("NpcId")!.Value));
        Assert.Equal("81001", Rows("InfiniteWar/SummonMonster.xml", "SummonMonster")[0].Element("MonsterId")!.Value);
        Assert.Equal("9001", Rows("InfiniteWar/DailyReward.xml", "DailyReward")[0].Descendants("ItemCode").Single().Value);
        Assert.Equal("20", Rows("InfiniteWar/RankReward.xml", "RankReward")[1].Element("RankMax")!.Value);
        Assert.Equal("Champion", Rows("InfiniteWar/AwardNpc.xml", "AwardNpc")[0].Element("TamerName")!.Value);

        // Rows are flat in the XML; the writer sorts and regroups them, so their order there does not count.
        new XDocument(new XElement("StageInfoTable", Enumerable.Reverse(stages))).Save(XmlFile("InfiniteWar/StageInfo.xml"));
        RunBasic("InfiniteWarToBin_Click");
        AssertBinKept("InfiniteWar.bin");
    }

    [Fact]
    public void MasterCardConvertsBothWays()
    {
        var package = new Mastercard.MasterCardPackage();
        // The card's Leader is 2, matching the first Leader's Id.
        var card = new Mastercard.MasterCardEntry { Id = 1, Name = "Dragon", DigimonId = 31001, Icon = 3, Leader = 2, Scale = 100 };
        card.GradeInfos.Add(new() { ItemId = 7001, Max = 5, Effect2Value = 12 });
        package.Cards.AddRange([card, new() { Id = 2, Name = "Bird" }]);
        package.Leaders.AddRange([new() { Id = 2, DigimonId = 31001, PetId = 4, Ability4 = 88 }, new() { Id = 3 }]);
        var ability = new Mastercard.LeaderAbilityEntry { Id = 88 };
        ability.Terms.Add(new() { Term = 1, TermValue = 20, Effect = 3 });
        package.LeaderAbilities.AddRange([ability, new() { Id = 89 }]);
        package.DigimonImgPaths.AddRange([new() { DigimonId = 31001, ImagePath = "img/dragon.dds" }, new() { DigimonId = 31002 }]);
        package.PlatePaths.AddRange([new() { Id = 1, Name = "Gold", NifFilePath = "gold.nif", GradeBackImagePath = "back.dds" }, new() { Id = 2 }]);
        package.Elementals.AddRange([new() { Type = 1, FilePath = "fire.dds" }, new() { Type = 2 }]);
        package.Attributes.AddRange([new() { Type = 1, FilePath = "vaccine.dds" }, new() { Type = 2 }]);
        package.Filters.AddRange([new() { MapGroupId = 1, MapAreaId = 101, SealItemId = 7001 }, new() { MapGroupId = 2 }]);
        Mastercard.WriteBinary(DataFile("MasterCard.bin"), package);

        // MasterCard and the packages after it run through RunAdvanced, not RunBasic.
        RunAdvanced("MastercardToXml_Click");
        var cards = Rows("MasterCard/MasterCards.xml", "MasterCard");
        Assert.Equal(["Dragon", "Bird"], cards.Select(e => e.Element("Name")!.Value));
        Assert.Equal("12", cards[0].Descendants("Effect2Value").First().Value);
        Assert.Equal("88", Rows("MasterCard/Leaders.xml", "Leader")[0].Element("Ability4")!.Value);
        Assert.Equal("20", Rows("MasterCard/LeaderAbilities.xml", "LeaderAbility")[0].Descendants("TermValue").First().Value);
        Assert.Equal("img/dragon.dds", Rows("MasterCard/DigimonImgPaths.xml", "DigimonImgPath")[0].Element("ImagePath")!.Value);
        Assert.Equal("Gold", Rows("MasterCard/PlatePaths.xml", "PlatePath")[0].Element("Name")!.Value);
        Assert.Equal("fire.dds", Rows("MasterCard/Elementals.xml", "Elemental")[0].Element("FilePath")!.Value);
        Assert.Equal("vaccine.dds", Rows("MasterCard/Attributes.xml", "Attribute")[0].Element("FilePath")!.Value);
        Assert.Equal("101", Rows("MasterCard/MasterFilters.xml", "MasterFilter")[0].Element("MapAreaId")!.Value);

        RunAdvanced("MastercardToBin_Click");
        AssertBinKept("MasterCard.bin");
    }

    [Fact]
    public void BattleTableConvertsBothWays()
    {
        BattleTable.WriteToBinary(DataFile("BattleTable.bin"),
            [new() { ModeType = 1, Modes = { new() { Active = true, VsType = 2, MapImageFile = "map01.dds", WinRewardTableIndex = 3 }, new() { MapId = 9 } } }, new() { ModeType = 2 }],
            [new() { RewardIndex = 3, Items = { new() { ItemCode = 9001, Count = 2 } } }, new() { RewardIndex = 4 }],
            [new() { SeasonIndex = 1, DigimonIds = { 31001, 31002 } }, new() { SeasonIndex = 2 }]);

        RunAdvanced("BattleTableToXml_Click");
        var modes = Rows("BattleTable/BattleInfo.xml", "BattleModeGroup")[0].Elements("BattleMode").ToArray();
        // The second mode sets no Active, and it is written as "false"; this package writes
        // booleans as true and false text.
        Assert.Equal(["true", "false"], modes.Select(e => e.Element("Active")!.Value));
        Assert.Equal("map01.dds", modes[0].Element("MapImageFile")!.Value);
        Assert.Equal("9001", Rows("BattleTable/BattleReward.xml", "BattleRewardGroup")[0].Descendants("ItemCode").Single().Value);
        Assert.Equal(["31001", "31002"], Rows("BattleTable/BattleEnterable.xml", "BattleEnterableGroup")[0].Descendants("DigimonId").Select(e => e.Value));

        RunAdvanced("BattleTableToBin_Click");
        AssertBinKept("BattleTable.bin");
    }

    [Fact]
    public void DataExchangeConvertsBothWays()
    {
        // Entries in a group share one ItemType: 5 in the first group and 6 in the second.
        DataExchangePackage.WriteToBinary(DataFile("Data_Exchange.bin"),
            [new() { Entries = { new() { ItemIndex = 1, ItemType = 5, ItemCode = 9001, ItemName = "Ticket", UseRank = 2, RequiredNumber = 10 }, new() { ItemIndex = 2, ItemType = 5 } } },
             new() { Entries = { new() { ItemIndex = 3, ItemType = 6, ItemName = "Coin" } } }]);

        RunAdvanced("DataExchangeToXml_Click");
        var groups = Rows("Data_Exchange/DataExchange.xml", "ExchangeGroup");
        // ItemType is set only on the entries, yet each ExchangeGroup row carries it, so the
        // export lifts it to the group.
        Assert.Equal(["5", "6"], groups.Select(e => e.Element("ItemType")!.Value));
        Assert.Equal("Ticket", groups[0].Descendants("ItemName").First().Value);

        RunAdvanced("DataExchangeToBin_Click");
        AssertBinKept("Data_Exchange.bin");
    }

    [Fact]
    public void UITextConvertsBothWays()
    {
        // 1234567890123 is larger than an int can hold, so HashKey is 64-bit, and -1 checks the
        // sign. Text "  " is whitespace only.
        UITextPackage.WriteToBinary(DataFile("UIText.bin"), [new() { HashKey = 1234567890123, Text = "Hello" }, new() { HashKey = -1, Text = "  " }]);

        RunAdvanced("UitextToXml_Click");
        var texts = Rows("UIText/UIText.xml", "UIText");
        Assert.Equal(["1234567890123", "-1"], texts.Select(e => e.Element("HashKey")!.Value));
        Assert.Equal("Hello", texts[0].Element("Text")!.Value);

        RunAdvanced("UitextToBin_Click");
        // The byte match shows that the whitespace-only text and the large key both survive XML.
        AssertBinKept("UIText.bin");

        // Relative paths, bare or in a folder not made yet, land in the current directory.
        InDirectory(BinFile(""), () =>
        {
            UITextPackage.ExportToXml("UIText.xml", UITextPackage.ReadFromBinary(DataFile("UIText.bin")));
            UITextPackage.WriteToBinary("UIText.bin", UITextPackage.ImportFromXml("UIText.xml"));
        });
        AssertBinKept("UIText.bin");
    }

    [Fact]
    public void MapMonsterListConvertsBothWays()
    {
        // MapMonsters takes the data first and the path second, the reverse of most writers here.
        MapMonsters.WriteMapMonstersToBinary(
            [new() { FileTableID = 1, MapGroups = { new() { GroupMapID = 101, Monsters = { new() { s_dwMapID = 101, s_dwMonsterTableID = 61001, s_nCenterX = -300, s_bInsRespon = true }, new() { s_nMoveType = 2 } } } } },
             new() { FileTableID = 2, MapGroups = { new() { GroupMapID = 102 } } }],
            DataFile("MapMonsterList.bin"));

        RunAdvanced("MapMonstersToXml_Click");
        // Descendants gathers Monster rows across all files and groups in file order; the second
        // monster's table id is its default 0.
        var monsters = XDocument.Load(XmlFile("MapMonsterList/MapMonsterList.xml")).Descendants("Monster").ToArray();
        Assert.Equal(["61001", "0"], monsters.Select(e => e.Element("s_dwMonsterTableID")!.Value));
        Assert.Equal("-300", monsters[0].Element("s_nCenterX")!.Value);
        // The bool s_bInsRespon is written as "1", unlike BattleTable's "true"; each package keeps
        // its own form.
        Assert.Equal("1", monsters[0].Element("s_bInsRespon")!.Value);

        RunAdvanced("MapMonsterToBin_Click");
        AssertBinKept("MapMonsterList.bin");

        // Relative paths, bare or in a folder not made yet, land in the current directory.
        InDirectory(BinFile(""), () =>
        {
            MapMonsters.ExportMapMonstersToXml(MapMonsters.ReadMapMonstersFromBinary(DataFile("MapMonsterList.bin")), "MapMonsterList.xml");
            MapMonsters.WriteMapMonstersToBinary(MapMonsters.ImportMapMonstersFromXml("MapMonsterList.xml"), "MapMonsterList.bin");
        });
        AssertBinKept("MapMonsterList.bin");
    }

    [Fact]
    public void MapCharLightConvertsBothWaysKeepingEveryFloatBit()
    {
        // 1.00000012f is the float just above 1, and 0.70710677f and 0.333333343f need all their
        // digits. The XML text must keep every bit for the byte match at 408.
        var direction = new MapCharLightPackage.DirectionLight { s_dwMapID = 101, s_bChar = true, s_nType = 0, s_fPower = 1.00000012f, s_fScale = 2f };
        // s_fRot is indexed by two subscripts, so a whole grid of values goes out and back.
        direction.s_fRot[0, 0] = 0.70710677f;
        direction.s_fRot[2, 1] = -0.1f;
        var point = new MapCharLightPackage.PointLight { s_dwMapID = 101, s_nType = 1, s_bEnableLight = true, s_Range = 350.25f };
        point.s_fDiffuse[2] = 0.333333343f;
        MapCharLightPackage.WriteToBinary(
            [new() { Lights = { direction, point } }, new() { Lights = { new MapCharLightPackage.PointLight { s_dwMapID = 102, s_nType = 1 } } }],
            DataFile("MapCharLight.bin"));

        RunAdvanced("MapCharLightToXml_Click");
        var groups = XDocument.Load(XmlFile("MapCharLight/MapCharLight.xml")).Descendants("Group").ToArray();
        Assert.Equal(["101", "102"], groups.Select(e => e.Element("MapID")!.Value));
        // Light elements are named by their record type and keep the input order within a group.
        Assert.Equal(["DirectionLight", "PointLight"], groups[0].Element("Lights")!.Elements().Select(e => e.Name.LocalName));

        RunAdvanced("MapCharLightToBin_Click");
        AssertBinKept("MapCharLight.bin");
    }

    [Fact]
    public void MapCharLightWithAnUnknownOrMismatchedTypeFailsInTheReader()
    {
        // One group holding one default DirectionLight, whose type is 0.
        MapCharLightPackage.WriteToBinary([new() { Lights = { new MapCharLightPackage.DirectionLight() } }], DataFile("MapCharLight.bin"));
        var bytes = File.ReadAllBytes(DataFile("MapCharLight.bin"));

        // Group count, light count and the outer type come first; the inner type sits 8 bytes into the record.
        bytes[20] = 1;
        File.WriteAllBytes(DataFile("MapCharLight.bin"), bytes);
        Assert.Contains("type mismatch", Assert.Throws<InvalidDataException>(() => RunAdvanced("MapCharLightToXml_Click")).Message);

        // Byte 20 still reads 1, but the outer type 2 is rejected first, so the message names the
        // unknown type, not the mismatch.
        bytes[8] = 2;
        File.WriteAllBytes(DataFile("MapCharLight.bin"), bytes);
        Assert.Contains("Unknown MapCharLight record type 2", Assert.Throws<InvalidDataException>(() => RunAdvanced("MapCharLightToXml_Click")).Message);
    }

    [Fact]
    public void NatureConvertsBothWays()
    {
        var data = new NaturePackage.NatureData();
        // -20 checks that a negative element value survives.
        data.Natures.Add(new() { Id = 1, Elements = { 10, -20, 30 } });
        data.Natures.Add(new() { Id = 2 });
        data.CompareTypes.Add(new() { CompareType = 1, BaseTypes = { new() { BaseType = 3, Points = { new() { TargetType = 4, Point = -15 } } }, new() { BaseType = 5 } } });
        data.CompareTypes.Add(new() { CompareType = 2 });
        NaturePackage.WriteToBinary(data, DataFile("Nature.bin"));

        RunAdvanced("NatureToXml_Click");
        var natures = Rows("Nature/Nature.xml", "Nature");
        Assert.Equal("-20", natures[0].Descendants("Value").ElementAt(1).Value);
        // The second nature sets no elements, yet 11 Element entries come out, so the export
        // writes a fixed count of slots.
        Assert.Equal(11, natures[1].Descendants("Element").Count());
        // Points sit two levels down, under a CompareType and then a BaseType.
        Assert.Equal("-15", Rows("Nature/BaseElement.xml", "CompareType")[0].Descendants("Point").Single().Element("Value")!.Value);

        RunAdvanced("NatureToBin_Click");
        AssertBinKept("Nature.bin");

        // Relative paths, bare or in a folder not made yet, land in the current directory.
        InDirectory(BinFile(""), () =>
        {
            NaturePackage.ExportToXml(NaturePackage.ReadFromBinary(DataFile("Nature.bin")), "Nature.xml", "Base/BaseElement.xml");
            NaturePackage.WriteToBinary(NaturePackage.ImportFromXml("Nature.xml", "Base/BaseElement.xml"), "Nature.bin");
        });
        AssertBinKept("Nature.bin");
    }

    [Fact]
    public void NewElementConvertsBothWays()
    {
        var data = new NewElementPackage.NewElementData();
        // BarY is -2 and an Angle is -45.5, to check that negative ints and fractional floats
        // survive.
        data.AttributeTypes.AddRange([new() { AttributeId = 1, Path = "ui/vaccine.tga", X = 4, BarY = -2 }, new() { AttributeId = 2 }]);
        data.NatureTypes.AddRange([new() { NatureId = 1, Path = "ui/fire.tga", GaugeX = 7, Angle = 0.1f }, new() { NatureId = 2, Angle = -45.5f }]);
        NewElementPackage.WriteToBinary(data, DataFile("New_Element.bin"));

        RunAdvanced("NewElementToXml_Click");
        Assert.Equal("ui/vaccine.tga", Rows("New_Element/AttributeTypeUI.xml", "AttributeTypeUI")[0].Element("Path")!.Value);
        // The second NatureTypeUI sets no path, and it comes out as an empty string.
        Assert.Equal(["ui/fire.tga", ""], Rows("New_Element/NatureTypeUI.xml", "NatureTypeUI").Select(e => e.Element("Path")!.Value));

        RunAdvanced("NewElementToBin_Click");
        AssertBinKept("New_Element.bin");

        // Relative paths, bare or in a folder not made yet, land in the current directory.
        InDirectory(BinFile(""), () =>
        {
            NewElementPackage.ExportToXml(NewElementPackage.ReadFromBinary(DataFile("New_Element.bin")), "AttributeTypeUI.xml", "Nature/NatureTypeUI.xml");
            NewElementPackage.WriteToBinary(NewElementPackage.ImportFromXml("AttributeTypeUI.xml", "Nature/NatureTypeUI.xml"), "New_Element.bin");
        });
        AssertBinKept("New_Element.bin");
    }

    /// <summary>
    /// emptyLength is four bytes per top-level count: DigimonEvo has two (8), Npc and Skill three
    /// (12), UIText and MapMonsterList one (4).
    /// </summary>
    [Theory]
    [InlineData(false, "DigimonEvoToXml_Click", "DigimonEvo.bin", 8)]
    [InlineData(false, "NpcToXml_Click", "Npc.bin", 12)]
    [InlineData(false, "SkillToXml_Click", "Skill.bin", 12)]
    [InlineData(true, "UitextToXml_Click", "UIText.bin", 4)]
    [InlineData(true, "MapMonstersToXml_Click", "MapMonsterList.bin", 4)]
    public void BinWithBytesLeftOverIsRejected(bool advanced, string handler, string binFile, int emptyLength)
    {
        // All-zero counts make an empty package; one byte more is never consumed.
        File.WriteAllBytes(DataFile(binFile), new byte[emptyLength + 1]);

        var ex = Assert.Throws<InvalidDataException>(() => Run(advanced, handler));
        Assert.Contains("not fully consumed. Remaining bytes: 1", ex.Message);
        // The XML folder holds nothing at all, so no file was written before the leftover byte was
        // found.
        Assert.Empty(Directory.GetFileSystemEntries(XmlFile("")));
    }

    [Theory]
    [InlineData(false, "NpcToXml_Click", "Npc.bin")]
    [InlineData(false, "SkillToXml_Click", "Skill.bin")]
    [InlineData(true, "UitextToXml_Click", "UIText.bin")]
    [InlineData(true, "MapMonstersToXml_Click", "MapMonsterList.bin")]
    public void BinWithANegativeCountIsRejected(bool advanced, string handler, string binFile)
    {
        // A lone -1 as the first count. These readers throw InvalidDataException, where Event and
        // Gotcha throw OverflowException.
        File.WriteAllBytes(DataFile(binFile), BitConverter.GetBytes(-1));

        // Only the exception type is checked here, not its message.
        Assert.Throws<InvalidDataException>(() => Run(advanced, handler));
        Assert.Empty(Directory.GetFileSystemEntries(XmlFile("")));
    }

    [Theory]
    [InlineData(false, "SkillToXml_Click", "Skill.bin", new[] { 1, 1001 })]
    [InlineData(true, "UitextToXml_Click", "UIText.bin", new[] { 1, 0, 0, 6 })]
    [InlineData(true, "MapMonstersToXml_Click", "MapMonsterList.bin", new[] { 1, 1, 1, 101, 1 })]
    public void BinCutInsideAFixedBlockFailsInTheReader(bool advanced, string handler, string binFile, int[] header)
    {
        // The header leads into a name, text or spawn block that needs more than the 10 bytes left.
        File.WriteAllBytes(DataFile(binFile), header.SelectMany(BitConverter.GetBytes).Concat(new byte[10]).ToArray());

        Assert.Throws<EndOfStreamException>(() => Run(advanced, handler));
    }

    /// <summary>
    /// Lets one theory mix packages run through RunBasic with those run through RunAdvanced.
    /// </summary>
    private static void Run(bool advanced, string handler)
    {
        if (advanced)
            RunAdvanced(handler);
        else
            RunBasic(handler);
    }
}
