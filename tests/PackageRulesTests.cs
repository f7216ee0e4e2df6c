/*
 * Breaks the sample BIN or the converted XML of a package in one known way and checks where the
 * conversion fails and what it leaves on disk. Packages, from PackageTestBase, gives for a key the
 * package's BIN name, handler names, sample writer and runner, and the MemberData properties turn
 * its keys into theory rows. Other tests pin down package rules that only show across a
 * conversion: defaults for missing numbers, dropped zero codes, rows ordered by an index, and
 * targets placed by an attribute. RoundTripsOnRelativePaths calls each package's reader, exporter,
 * importer and writer directly so that relative paths are resolved from the current directory.
 */
using System.Xml.Linq;
using BinXmlConverter.Classes;
using Xunit;

namespace BinXmlConverter.Tests;

/// <summary>
/// The checks and rules these packages' handlers rest on: how a bad BIN fails in the reader,
/// how a bad XML value fails before a BIN is written, and the package rules that change what
/// reaches the other side.
/// </summary>
public class PackageRulesTests : PackageTestBase
{
    /// <summary>
    /// Load, edit in memory, then save back to the same file, so the handler that runs next reads
    /// the edited XML.
    /// </summary>
    private static void EditXml(string xmlFile, Action<XDocument> edit)
    {
        var document = XDocument.Load(XmlFile(xmlFile));
        edit(document);
        document.Save(XmlFile(xmlFile));
    }

    /// <summary>
    /// One theory row for each key in Packages.
    /// </summary>
    public static TheoryData<string> AllPackages => new(Packages.Keys);

    /// <summary>MapRegion's reader checks neither its counts nor that it reached the end.</summary>
    public static TheoryData<string> PackagesCheckingCountsAndEnd => new(Packages.Keys.Where(key => key != "MapRegion"));

    /// <summary>
    /// XmlFile("") is the XML folder itself; it must hold no file or folder at all, so not even one
    /// file of a profile was written.
    /// </summary>
    private static void AssertNoXmlWritten() => Assert.Empty(Directory.GetFileSystemEntries(XmlFile("")));

    [Theory]
    [MemberData(nameof(PackagesCheckingCountsAndEnd))]
    public void BinWithABytePastTheLastRecordIsRejected(string key)
    {
        var package = Packages[key];
        package.WriteSample();
        // Appends one zero byte after the last record of an otherwise valid sample.
        using (var stream = File.Open(DataFile(package.Bin), FileMode.Append))
            stream.WriteByte(0);

        var ex = Assert.Throws<InvalidDataException>(() => package.Run(package.ToXml));
        // The message must report exactly one leftover byte.
        Assert.Contains("was not fully consumed. Remaining bytes: 1.", ex.Message);
        AssertNoXmlWritten();
    }

    [Theory]
    [MemberData(nameof(PackagesCheckingCountsAndEnd))]
    public void BinWithANegativeFirstCountIsRejected(string key)
    {
        var package = Packages[key];
        package.WriteSample();
        var bytes = File.ReadAllBytes(DataFile(package.Bin));
        // Overwrites the first Int32 with -1; for these packages the reader throws
        // InvalidDataException.
        BitConverter.GetBytes(-1).CopyTo(bytes, 0);
        File.WriteAllBytes(DataFile(package.Bin), bytes);

        Assert.Throws<InvalidDataException>(() => package.Run(package.ToXml));
        AssertNoXmlWritten();
    }

    [Fact]
    public void MapRegionReadsNegativeCountsAsEmptySections()
    {
        // Three counts of -1, one for each section, and nothing else.
        File.WriteAllBytes(DataFile("MapRegion.bin"), [.. BitConverter.GetBytes(-1), .. BitConverter.GetBytes(-1), .. BitConverter.GetBytes(-1)]);

        RunAdvanced("MapRegionToXml_Click");
        Assert.Empty(XDocument.Load(XmlFile("MapRegion/MapRegion.xml")).Root!.Elements());
        Assert.Empty(XDocument.Load(XmlFile("MapRegion/MapBuffRegion.xml")).Root!.Elements());

        RunAdvanced("MapRegionToBin_Click");
        // The negative counts come back as three zero counts, 12 zero bytes, not as the input.
        Assert.Equal(new byte[12], File.ReadAllBytes(BinFile("MapRegion.bin")));
    }

    [Theory]
    [MemberData(nameof(AllPackages))]
    public void TruncatedBinFailsInTheReader(string key)
    {
        var package = Packages[key];
        package.WriteSample();
        var bytes = File.ReadAllBytes(DataFile(package.Bin));
        // Drops the last 3 bytes; this includes MapRegion, whose reader still fails at the end of
        // the stream.
        File.WriteAllBytes(DataFile(package.Bin), bytes.Take(bytes.Length - 3).ToArray());

        Assert.Throws<EndOfStreamException>(() => package.Run(package.ToXml));
        AssertNoXmlWritten();
    }

    /// <summary>
    /// Each package's own BIN -> XML -> BIN, run in the BIN folder with its paths given as bare file
    /// names, a file in a folder not made yet, or, where the importer takes a folder, the path of one
    /// of its files.
    /// </summary>
    private static readonly Dictionary<string, Action> RoundTripsOnRelativePaths = new()
    {
        ["Quest"] = () =>
        {
            // Quest's export takes the data first and the path second, the other way round from
            // Reward's.
            QuestPackage.ExportToXml(QuestPackage.ReadFromBinary(DataFile("Quest.bin")), "Quest.xml");
            QuestPackage.WriteToBinary("Quest.bin", QuestPackage.ImportFromXml("Quest.xml"));
        },
        ["Reward"] = () =>
        {
            RewardPackage.ExportToXml("Reward.xml", RewardPackage.ReadFromBinary(DataFile("Reward.bin")));
            RewardPackage.WriteToBinary("Reward.bin", RewardPackage.ImportFromXml("Reward.xml"));
        },
        ["Tactics"] = () =>
        {
            // Tactics exports into a folder and imports from the path of one file in it,
            // TDBTactic.xml.
            TacticsPackage.ExportToXml("Tactics", TacticsPackage.ReadFromBinary(DataFile("Tactics.bin")));
            TacticsPackage.WriteToBinary("Tactics.bin", TacticsPackage.ImportFromXml("Tactics/TDBTactic.xml"));
        },
        ["Talk"] = () =>
        {
            var (digimon, events, messages, tips, loadingTips) = TalkPackage.ReadFromBinary(DataFile("Talk.bin"));
            // Five tables, each exported to its own bare file name and imported back from the same
            // five names.
            TalkPackage.ExportToXml("TalkDigimon.xml", "TalkEvent.xml", "TalkMessage.xml", "TalkTip.xml", "TalkLoadingTip.xml", digimon, events, messages, tips, loadingTips);
            (digimon, events, messages, tips, loadingTips) = TalkPackage.ImportFromXml("TalkDigimon.xml", "TalkEvent.xml", "TalkMessage.xml", "TalkTip.xml", "TalkLoadingTip.xml");
            TalkPackage.WriteToBinary("Talk.bin", digimon, events, messages, tips, loadingTips);
        },
        ["TimeCharge"] = () =>
        {
            // TimeCharge, like Tactics, exports into a folder and imports from the path of
            // ChargeItem.xml inside it.
            TimeChargePackage.ExportToXml("TimeCharge", TimeChargePackage.ReadFromBinary(DataFile("TimeCharge.bin")));
            TimeChargePackage.WriteToBinary("TimeCharge.bin", TimeChargePackage.ImportFromXml("TimeCharge/ChargeItem.xml"));
        },
        ["Tutorial"] = () =>
        {
            TutorialPackage.ExportToXml("Tutorial.xml", TutorialPackage.ReadFromBinary(DataFile("Tutorial.bin")));
            TutorialPackage.WriteToBinary("Tutorial.bin", TutorialPackage.ImportFromXml("Tutorial.xml"));
        },
        ["WorldMap"] = () =>
        {
            var (worlds, areas) = WorldMapPackage.ReadFromBinary(DataFile("WorldMap.bin"));
            WorldMapPackage.ExportToXml("WorldMap.xml", "AreaMap.xml", worlds, areas);
            (worlds, areas) = WorldMapPackage.ImportFromXml("WorldMap.xml", "AreaMap.xml");
            WorldMapPackage.WriteToBinary("WorldMap.bin", worlds, areas);
        },
        ["Weather"] = () =>
        {
            WeatherPackage.ExportToXml("Weather.xml", WeatherPackage.ReadFromBinary(DataFile("Weather.bin")));
            WeatherPackage.WriteToBinary("Weather.bin", WeatherPackage.ImportFromXml("Weather.xml"));
        },
        ["MapRegion"] = () =>
        {
            // MapRegion writes two of its files into subfolders that do not exist yet, and its
            // WriteToBinary takes the data before the path.
            MapRegionPackage.ExportToXml(MapRegionPackage.ReadFromBinary(DataFile("MapRegion.bin")), "MapRegion.xml", "Limit/MapLimitEvo.xml", "Buff/MapBuffRegion.xml");
            MapRegionPackage.WriteToBinary(MapRegionPackage.ImportFromXml("MapRegion.xml", "Limit/MapLimitEvo.xml", "Buff/MapBuffRegion.xml"), "MapRegion.bin");
        },
        ["CashShop"] = () =>
        {
            CashShopPackage.ExportToXml("CashShopTables.xml", "CashShopWebData.xml", CashShopPackage.ReadFromBinary(DataFile("CashShop.bin")));
            CashShopPackage.WriteToBinary("CashShop.bin", CashShopPackage.ImportFromXml("CashShopTables.xml", "CashShopWebData.xml"));
        },
        ["ServerTransfer"] = () =>
        {
            ServerTransferPackage.ExportToXml("ServerTransfer.xml", ServerTransferPackage.ReadFromBinary(DataFile("ServerTransfer.bin")));
            ServerTransferPackage.WriteToBinary("ServerTransfer.bin", ServerTransferPackage.ImportFromXml("ServerTransfer.xml"));
        },
    };

    /// <summary>
    /// Only the keys with an entry above; Passive_Ability and Scene have none here.
    /// </summary>
    public static TheoryData<string> PackagesOnRelativePaths => new(RoundTripsOnRelativePaths.Keys);

    [Theory]
    [MemberData(nameof(PackagesOnRelativePaths))]
    public void RelativePathsResolveAgainstTheCurrentDirectory(string key)
    {
        Packages[key].WriteSample();

        // BinFile("") is the BIN folder, so the bare names resolve there and
        // AssertBinKeptEveryByte finds the BIN written under its usual name.
        InDirectory(BinFile(""), RoundTripsOnRelativePaths[key]);
        AssertBinKeptEveryByte(key);
    }

    /// <summary>
    /// Each value lies outside its field's range: 40000 is above Int16's 32767, 70000 above
    /// UInt16's 65535, 256 above a byte's 255, and -1 below zero for an unsigned field.
    /// </summary>
    [Theory]
    [InlineData("Passive_Ability", "Passive_Ability/PassiveAbility.xml", "EvolutionNumber", "40000")]
    [InlineData("Quest", "Quest/Quest.xml", "Level", "40000")]
    [InlineData("Reward", "Reward/Reward.xml", "ItemCount1", "70000")]
    [InlineData("Tactics", "Tactics/TDBTactic.xml", "s_nLimitLevel", "256")]
    [InlineData("Talk", "Talk/TalkDigimon.xml", "s_nType", "70000")]
    [InlineData("TimeCharge", "TimeCharge/BitCode.xml", "dwKeepPrice", "-1")]
    [InlineData("WorldMap", "WorldMap/WorldMap.xml", "s_nWorldType", "256")]
    [InlineData("Weather", "Weather/Weather.xml", "s_nLevel", "256")]
    [InlineData("MapRegion", "MapRegion/MapRegion.xml", "s_nFatigue_AddPoint", "40000")]
    [InlineData("Scene", "Scene/SceneData.xml", "s_dwSceneID", "-1")]
    [InlineData("CashShop", "CashShop/CashShopTables.xml", "dwItemGroupID", "-1")]
    public void XmlValueOutsideItsBinaryFieldIsRejected(string key, string xmlFile, string element, string value)
    {
        var package = ConvertToXml(key);
        // Only the first such element in the file is changed.
        EditXml(xmlFile, document => document.Descendants(element).First().Value = value);

        Assert.Throws<OverflowException>(() => package.Run(package.ToBin));
        Assert.False(File.Exists(BinFile(package.Bin)));
    }

    /// <summary>
    /// The exception type differs by package, but in each case the importer must stop before a BIN
    /// is written.
    /// </summary>
    [Theory]
    [InlineData("Quest", "Quest/Quest.xml", "ManageID", typeof(InvalidOperationException))]
    [InlineData("Reward", "Reward/Reward.xml", "ServerIndex", typeof(InvalidOperationException))]
    [InlineData("Tactics", "Tactics/EnchantItemInfo.xml", "nHighLevel", typeof(InvalidDataException))]
    [InlineData("Talk", "Talk/TalkEvent.xml", "s_dwTalkNum", typeof(InvalidOperationException))]
    [InlineData("TimeCharge", "TimeCharge/CashCode.xml", "nTimeIndex", typeof(InvalidDataException))]
    [InlineData("WorldMap", "WorldMap/AreaMap.xml", "s_fGaussianBlur", typeof(InvalidOperationException))]
    [InlineData("Weather", "Weather/Weather.xml", "s_nRadius", typeof(InvalidOperationException))]
    [InlineData("MapRegion", "MapRegion/MapBuffRegion.xml", "objuniqid", typeof(InvalidOperationException))]
    [InlineData("CashShop", "CashShop/CashShopTables.xml", "PackageItems", typeof(InvalidOperationException))]
    public void XmlWithoutAnElementItNeedsIsRejected(string key, string xmlFile, string element, Type exceptionType)
    {
        var package = ConvertToXml(key);
        EditXml(xmlFile, document => document.Descendants(element).First().Remove());

        var ex = Assert.Throws(exceptionType, () => package.Run(package.ToBin));
        // The message must name the missing element.
        Assert.Contains(element, ex.Message);
        Assert.False(File.Exists(BinFile(package.Bin)));
    }

    [Fact]
    public void PassiveAbilityAndSceneReadAMissingNumberAsZero()
    {
        ConvertToXml("Passive_Ability");
        EditXml("Passive_Ability/PassiveAbility.xml", document => document.Descendants("Value1").First().Remove());
        RunBasic("PassiveAbilityToBin_Click");
        // Reads the BIN back with the package's own reader: the removed Value1 of the first entry
        // is 0.
        Assert.Equal(0, PassiveAbilityPackage.ReadFromBinary(BinFile("Passive_Ability.bin"))[0].Entries[0].Value1);

        ConvertToXml("Scene");
        EditXml("Scene/SceneData.xml", document => document.Descendants("s_nMap").First().Remove());
        RunAdvanced("SceneToBin_Click");
        Assert.Equal(0, ScenePackage.ReadFromBinary(BinFile("Scene.bin")).Scenes[0].s_nMap);
    }

    [Fact]
    public void PassiveAbilityWritesOneCountForTypeOneOnlyAndRejectsARepeatedType()
    {
        Directory.CreateDirectory(XmlFile("Passive_Ability"));
        File.WriteAllText(XmlFile("Passive_Ability/PassiveAbility.xml"),
            "<PassiveAbilityTable><PassiveType><Type>2</Type><Entries><PassiveAbility><DigimonId>5</DigimonId></PassiveAbility></Entries></PassiveType></PassiveAbilityTable>");
        RunBasic("PassiveAbilityToBin_Click");
        // A Type 2 group that has a row gives only a 4-byte zero count, so no row of that type
        // reaches the BIN.
        Assert.Equal(new byte[4], File.ReadAllBytes(BinFile("Passive_Ability.bin")));

        File.WriteAllText(XmlFile("Passive_Ability/PassiveAbility.xml"),
            "<PassiveAbilityTable><PassiveType><Type>1</Type></PassiveType><PassiveType><Type>1</Type></PassiveType></PassiveAbilityTable>");
        // Two groups with Type 1 make the handler throw ArgumentException.
        Assert.Throws<ArgumentException>(() => RunBasic("PassiveAbilityToBin_Click"));
    }

    [Fact]
    public void TimeChargeDropsRecordsWhoseCodeIsZero()
    {
        var zeroCash = new TimeChargePackage.CashCodeEntry { CashCode = 0 };
        zeroCash.NeedInfos.Add(new() { nTimeIndex = 9, nNeedCount = 9 });
        var cash = new TimeChargePackage.CashCodeEntry { CashCode = 7 };
        cash.NeedInfos.Add(new() { nTimeIndex = 1, nNeedCount = 2 });
        // Each table gets a row with code 0 beside a valid one, and the zero rows have nonzero
        // fields so a kept row would show.
        TimeChargePackage.WriteToBinary(DataFile("TimeCharge.bin"), new TimeChargePackage.Package
        {
            ChargeItems = [new() { ItemCode = 0, nBitCode = 1 }, new() { ItemCode = 9101, nBitCode = 1 }],
            BitCodes = [new() { BitCode = 0, nKeepTime = 5 }, new() { BitCode = 1, nKeepTime = 60 }],
            CashCodes = [zeroCash, cash],
        });

        RunAdvanced("TimeChargeToXml_Click");
        // Only the rows with a nonzero code reach the XML files.
        Assert.Equal(["9101"], XDocument.Load(XmlFile("TimeCharge/ChargeItem.xml")).Descendants("ItemCode").Select(e => e.Value));
        Assert.Equal(["60"], XDocument.Load(XmlFile("TimeCharge/BitCode.xml")).Descendants("nKeepTime").Select(e => e.Value));
        Assert.Equal(["1"], XDocument.Load(XmlFile("TimeCharge/CashCode.xml")).Descendants("nTimeIndex").Select(e => e.Value));

        RunAdvanced("TimeChargeToBin_Click");
        // The expected BIN is the same package with the zero-code rows left out.
        TimeChargePackage.WriteToBinary(DataFile("Expected.bin"), new TimeChargePackage.Package
        {
            ChargeItems = [new() { ItemCode = 9101, nBitCode = 1 }],
            BitCodes = [new() { BitCode = 1, nKeepTime = 60 }],
            CashCodes = [cash],
        });
        Assert.Equal(File.ReadAllBytes(DataFile("Expected.bin")), File.ReadAllBytes(BinFile("TimeCharge.bin")));
    }

    [Fact]
    public void TutorialAndWeatherWriteRowsInTheOrderOfTheirXmlIndex()
    {
        ConvertToXml("Tutorial");
        EditXml("Tutorial/Tutorial.xml", document =>
        {
            var indexes = document.Descendants("Index").ToArray();
            indexes[0].Value = "5";
            indexes[1].Remove();
        });
        RunAdvanced("TutorialToBin_Click");
        // The row without an Index takes its position, 1, and so comes before Index 5.
        Assert.Equal(["Open the map", "Move with WASD"], TutorialPackage.ReadFromBinary(BinFile("Tutorial.bin")).Select(entry => entry.s_szText));

        ConvertToXml("Weather");
        EditXml("Weather/Weather.xml", document =>
        {
            // Swapping the group indexes makes map 102's group come first.
            var indexes = document.Descendants("GroupIndex").ToArray();
            (indexes[0].Value, indexes[1].Value) = ("1", "0");
            // The element count written is the number of Element rows, not this value.
            document.Descendants("s_nElementCount").First().Value = "9";
        });
        RunAdvanced("WeatherToBin_Click");
        var groups = WeatherPackage.ReadFromBinary(BinFile("Weather.bin"));
        // The group given GroupIndex 0 is written first, so map 102 now leads.
        Assert.Equal([102u, 101u], groups.Select(group => group.Weathers[0].s_dwMapID));
        // groups[1] is map 101, which keeps its two Element rows despite the count of 9.
        Assert.Equal(2, groups[1].Weathers[0].Elements.Length);
    }

    [Fact]
    public void TacticsRequirementGradeOutsideTheTwoGradesIsRejected()
    {
        ConvertToXml("Tactics");
        // Sets the first GradeIndex to 2.
        EditXml("Tactics/TDBTactic.xml", document => document.Descendants("GradeIndex").First().Value = "2");

        var ex = Assert.Throws<InvalidDataException>(() => RunAdvanced("TacticsToBin_Click"));
        // The message must name the grade value that was refused.
        Assert.Contains("GradeIndex 2", ex.Message);
        Assert.False(File.Exists(BinFile("Tactics.bin")));
    }

    [Fact]
    public void SceneActionTargetsArePlacedByTheirIndexAttribute()
    {
        ConvertToXml("Scene");
        EditXml("Scene/SceneData.xml", document =>
        {
            // Only the first Targets block is reordered.
            var targets = document.Descendants("Targets").First();
            var reversed = targets.Elements("Target").Reverse().ToArray();
            // An Index outside 1..5 is ignored.
            targets.ReplaceNodes(reversed, new XElement("Target", new XAttribute("Index", "6"), "99"));
        });

        RunAdvanced("SceneToBin_Click");
        // The BIN equals the sample, so targets are placed by their Index and not by their order
        // in the XML, and the row with Index 6 adds nothing.
        AssertBinKeptEveryByte("Scene");
    }
}
