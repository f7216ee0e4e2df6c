/*
 * Registers thirteen package cases by key, each pairing a BIN file name and two handler names with
 * a runner and a method that writes a small sample BIN into DATA through that package's own
 * writer. ConvertToXml writes the sample and then runs the to-XML handler, and ConvertBothWays
 * follows that with the to-BIN handler, so every conversion starts from a freshly written sample.
 * AssertBinKeptEveryByte then compares the DATA file with the file BinFile names. That comparison
 * is meaningful only after ConvertBothWays has run for the same key.
 */
using BinXmlConverter.Classes;
using Xunit;

namespace BinXmlConverter.Tests;

/// <summary>
/// The packages below: for each, its BIN, the two handler names the form passes, the converter
/// the form calls, and a small sample BIN in DATA written through the package's own model classes
/// and writer, with at least two records.
/// </summary>
public abstract class PackageTestBase : ConverterTestBase
{
    /// <summary>
    /// Run is called with ToXml or ToBin exactly as stored. Passive_Ability uses RunBasic and every
    /// other case uses RunAdvanced.
    /// </summary>
    protected sealed record PackageCase(string Bin, string ToXml, string ToBin, Action<string> Run, Action WriteSample);

    /// <summary>
    /// Handler strings are passed verbatim, so each must stay exactly as written. This includes
    /// entries that break the naming pattern of the others, because changing any of them changes
    /// which handler Run is asked to invoke.
    /// </summary>
    protected static readonly Dictionary<string, PackageCase> Packages = new()
    {
        ["Passive_Ability"] = new("Passive_Ability.bin", "PassiveAbilityToXml_Click", "PassiveAbilityToBin_Click", RunBasic, WritePassiveAbility),
        ["Quest"] = new("Quest.bin", "QuestsToXml_Click", "QuestToBin_Click", RunAdvanced, WriteQuest),
        ["Reward"] = new("Reward.bin", "RewardToXml_Click", "RewardToBin_Click", RunAdvanced, WriteReward),
        ["Tactics"] = new("Tactics.bin", "TacticsToXml_Click", "TacticsToBin_Click", RunAdvanced, WriteTactics),
        ["Talk"] = new("Talk.bin", "TalkToXml_Click", "button26_Click", RunAdvanced, WriteTalk),
        ["TimeCharge"] = new("TimeCharge.bin", "TimeChargeToXml_Click", "TimeChargeToBin_Click", RunAdvanced, WriteTimeCharge),
        ["Tutorial"] = new("Tutorial.bin", "TutorialToXml_Click", "TutorialToBin_Click", RunAdvanced, WriteTutorial),
        ["WorldMap"] = new("WorldMap.bin", "WorldMapToXml_Click", "WorlMapToBin_Click", RunAdvanced, WriteWorldMap),
        ["Weather"] = new("Weather.bin", "WeatherToXml_Click", "WeatherToBin_Click", RunAdvanced, WriteWeather),
        ["MapRegion"] = new("MapRegion.bin", "MapRegionToXml_Click", "MapRegionToBin_Click", RunAdvanced, WriteMapRegion),
        ["Scene"] = new("Scene.bin", "SceneToXml_Click", "SceneToBin_Click", RunAdvanced, WriteScene),
        ["CashShop"] = new("CashShop.bin", "CashShopToXml_Click", "CashShopToBin_Click", RunAdvanced, WriteCashShop),
        ["ServerTransfer"] = new("ServerTransfer.bin", "ServerTransferToXml_Click", "ServerTransferToBin_Click", RunAdvanced, WriteServerTransfer),
    };

    /// <summary>Writes the package's sample BIN into DATA and runs BIN -> XML.</summary>
    protected static PackageCase ConvertToXml(string key)
    {
        // An unknown key throws KeyNotFoundException here, before any file is written.
        var package = Packages[key];
        package.WriteSample();
        package.Run(package.ToXml);
        // The case is returned so ConvertBothWays can reuse it without a second lookup.
        return package;
    }

    /// <summary>Writes the package's sample BIN into DATA, runs BIN -> XML and then XML -> BIN.</summary>
    protected static void ConvertBothWays(string key)
    {
        // Going through ConvertToXml means the to-BIN step converts the XML that was just
        // produced, not a leftover from an earlier test.
        var package = ConvertToXml(key);
        package.Run(package.ToBin);
    }

    /// <summary>
    /// Assert.Equal on the two byte arrays compares them element by element, so any change in
    /// length, order or encoding fails the test.
    /// </summary>
    protected static void AssertBinKeptEveryByte(string key)
        => Assert.Equal(File.ReadAllBytes(DataFile(Packages[key].Bin)), File.ReadAllBytes(BinFile(Packages[key].Bin)));

    private static void WritePassiveAbility()
    {
        var group = new PassiveAbilityPackage.PassiveTypeGroup { Type = 1 };
        // The two entries use EvolutionNumber -1 and Value1 -20, so signed fields must survive the
        // trip to text and back.
        group.Entries.Add(new() { DigimonId = 31001, EvolutionNumber = 2, Type = 5, Value1 = 150 });
        group.Entries.Add(new() { DigimonId = 31002, EvolutionNumber = -1, Type = 6, Value1 = -20 });
        PassiveAbilityPackage.WriteToBinary(DataFile("Passive_Ability.bin"), [group]);
    }

    private static void WriteQuest()
    {
        // BodyText carries a CRLF pair, which the XML step has to preserve for the rebuilt file to
        // match byte for byte.
        var first = new QuestPackage.QuestEntry { UniqID = 1001, Level = 12, Active = true, ResetQuest = true, TitleText = "First steps", BodyText = "Line one\r\nLine two" };
        first.ApplyRequites.Add(new() { Type = 1, TypeID = 5001, TypeCount = 2 });
        first.PreRequires.Add(new() { Type = 2, TypeID = 1000, TypeCount = 1 });
        // SubValue1 is -1, which checks a negative value inside a nested requirement list.
        first.CompRequires.Add(new() { Type = 3, TypeID = 6001, TypeCount = 10, TargetID = 77, SubValue1 = -1, SubValue2 = 4 });
        first.Requites.Add(new() { Method = 1, Type = 4, TypeID = 9001, TypeCount = 3 });
        first.Events.Add(42);
        // The second quest sets only UniqID, Immediate and ExpertText, so its lists are empty and
        // its other fields keep their defaults.
        QuestPackage.WriteToBinary(DataFile("Quest.bin"), [first, new QuestPackage.QuestEntry { UniqID = 1002, Immediate = true, ExpertText = "Expert" }]);
    }

    private static void WriteReward()
    {
        var group = new RewardPackage.RewardServerGroup { ServerIndex = 3 };
        group.Rewards.Add(new() { ID = 1, Comment = "Welcome gift", StartDate = "2024-01-01 00:00", ExpDate = "2024-12-31 23:59", ItemCode1 = 5001, ItemCount1 = 10 });
        // This reward leaves both dates and the second comment unset, so defaults are written next
        // to the fully filled first record.
        group.Rewards.Add(new() { ID = 2, Comment = "Second", ItemCode1 = 5002, ItemCount1 = 1 });
        RewardPackage.WriteToBinary(DataFile("Reward.bin"), [group]);
    }

    private static void WriteTactics()
    {
        var tactic = new TacticsPackage.TacticEntry { Id = 71001, s_nDigimonID = 31001 };
        // Only single slots are set, so these lines rely on TacticEntry supplying the arrays; the
        // remaining slots keep their defaults.
        tactic.s_nReqItemS_Type[1] = 9;
        tactic.s_nReqItemCount[0] = 3;
        tactic.s_nLimitLevel[1] = 25;
        tactic.s_nViewWarning[0] = 1;
        // Each nested section gets one entry with one child, so every nesting level is written at
        // least once, while the second tactic stays default.
        TacticsPackage.WriteToBinary(DataFile("Tactics.bin"), new TacticsPackage.Package
        {
            Tactics = [tactic, new TacticsPackage.TacticEntry { Id = 71002 }],
            Explains = [new() { Id = 1, s_dwTacticsMonID = 71001, s_szTacticsName = "Guard", s_szTacticsExplain = "Stands firm" }],
            EnchantItems = [new() { ItemCode = 8001, nLowLevel = 1, nHighLevel = 5, dwNeedMoney = 1000 }],
            EnchantStats = [new() { StatId = 2, EnchantValues = [new() { nLowEnchantLv = 1, nSpecialEnchantValue = 7 }] }],
            nEnchentDefaultCorrect = 100,
            SameTypeGroups = [new() { SameType = 1, CorrectValues = [new() { Growth = 2, Value = 0.1f }] }],
            TranscendInfos = [new() { CurrentEvoType = 4, Entries = [new() { CurrentGrowth = 1, dwMaxExp = 50000 }] }],
            TranscendEvos = [new() { dwDigimonIndex = 31001, UseTypes = [new() { UseType = 1, Materials = [new() { nNeedCount = 2, dwItemType = 61, dwMinExp = 10 }] }] }],
            ExpDigimonGroups = [new() { DigimonId = 31002, Values = [new() { Growth = 3, Exp = 900 }] }],
        });
    }

    private static void WriteTalk()
    {
        // The five lists are positional arguments, so their order must match the writer's
        // parameters. The notice uses s_Type -1, and the second talk sets only Id and text.
        TalkPackage.WriteToBinary(DataFile("Talk.bin"),
            [new() { Id = 1, s_dwParam = 31001, s_nType = 2, s_szText = "Hello", s_szList = "a;b" }, new() { Id = 2, s_szText = "Bye" }],
            [new() { Id = 10, s_dwTalkNum = 3, s_szText = "Event talk" }],
            [new() { s_dwID = 20, s_MsgType = 1, s_Type = -1, s_TitleName = "Notice", s_Message = "Server restart", s_dwLinkID = 5 }],
            [new() { Id = 30, s_szTip = "Press F1" }],
            [new() { Id = 40, s_szLoadingTip = "Loading...", s_nLevel = 15 }]);
    }

    private static void WriteTimeCharge()
    {
        // Both charge items point at cash code 7, the same code this entry carries, and it holds
        // two NeedInfos to test a multi-row list.
        var cash = new TimeChargePackage.CashCodeEntry { CashCode = 7 };
        cash.NeedInfos.Add(new() { nTimeIndex = 1, nNeedCount = 2 });
        cash.NeedInfos.Add(new() { nTimeIndex = 2, nNeedCount = 5 });
        TimeChargePackage.WriteToBinary(DataFile("TimeCharge.bin"), new TimeChargePackage.Package
        {
            ChargeItems = [new() { ItemCode = 9101, nBitCode = 1, nCashCode = 7 }, new() { ItemCode = 9102, nBitCode = 2, nCashCode = 7 }],
            BitCodes = [new() { BitCode = 1, nKeepTime = 60, nChargeTime = 30, dwKeepPrice = 500 }],
            CashCodes = [cash],
        });
    }

    private static void WriteTutorial()
        => TutorialPackage.WriteToBinary(DataFile("Tutorial.bin"), [new() { Index = 0, s_szText = "Move with WASD" }, new() { Index = 1, s_szText = "Open the map" }]);

    private static void WriteWorldMap()
    {
        WorldMapPackage.WriteToBinary(DataFile("WorldMap.bin"),
            [new() { s_nID = 1, s_szName = "File Island", s_szComment = "Start", s_nWorldType = 2, s_nUI_X = 100, s_nUI_Y = 200 }, new() { s_nID = 2, s_szName = "Server" }],
            [new() { s_nMapID = 101, s_szName = "Beach", s_nAreaType = 1, s_nFieldType = 3, s_nFTDetail = -4, s_nUI_X = 5, s_nUI_Y = 6, s_fGaussianBlur = [0.5f, 3.14159274f, 123456.79f] }]);
    }

    private static void WriteWeather()
    {
        // Group 1 holds a weather with no elements, and the first group's s_nCenterY is negative,
        // so both empty and signed data pass through.
        WeatherPackage.WriteToBinary(DataFile("Weather.bin"),
        [
            new() { GroupIndex = 0, Weathers = [new() { s_dwMapID = 101, s_nCenterX = 10, s_nCenterY = -20, s_nRadius = 300, s_nTotalLoopMin = 60, Elements = [new() { s_nTime_Min = 5, s_nFatigue = 2, s_Type = 3, s_nLevel = 1 }, new() { s_nTime_Min = 10, s_Type = 4 }] }] },
            new() { GroupIndex = 1, Weathers = [new() { s_dwMapID = 102 }] },
        ]);
    }

    private static void WriteMapRegion()
    {
        // The three group lists are filled separately, one each for regions, limited-evolution
        // regions and buff regions.
        var data = new MapRegionData();
        data.RegionGroups.Add(new() { Regions = [new() { s_dwMapID = 101, s_nCenterX = 1, s_nCenterY = 2, s_nRadius = 3, s_szDiscript = "Beach", s_szDiscript_Eng = "Beach EN", s_cBGSound = "beach.wav", s_nFatigue_Type = 1, s_nFatigue_AddPoint = -5 }, new() { s_dwMapID = 102 }] });
        data.LimitEvoGroups.Add(new() { Regions = [new() { s_dwMapID = 201, s_nCenterX = 7, s_nCenterY = 8, s_nRadius = 9 }] });
        data.BuffRegionGroups.Add(new() { Regions = [new() { regionIdx = 1, mapidx = 301, buffidx = 40001, objuniqid = 12 }] });
        // Unlike the other writers, this one takes the data first and the path second.
        MapRegionPackage.WriteToBinary(data, DataFile("MapRegion.bin"));
    }

    private static void WriteScene()
    {
        var first = new ScenePackage.SceneInfoEntry { s_dwSceneID = 1, s_bUse = true, s_szTitle = "Opening", s_nMap = 101, s_nResion = 2, s_bSkip = true, s_szMusic = "intro.mp3" };
        var action = new ScenePackage.SceneActionEntry { s_dwMainTarget = 11, s_dwAni = 3, s_szTalk = "Welcome", s_szEffect = "fx.eff", s_szSound = "hi.wav" };
        // Slots 0 and 4 are set with gaps between them, so this relies on s_dwTarget holding at
        // least five elements; the unset slots stay default.
        action.s_dwTarget[0] = 21;
        action.s_dwTarget[4] = 25;
        first.Actions.Add(action);
        // Scene entries and the actor list are separate arguments, and the action's s_dwMainTarget
        // 11 matches the actor's s_dwUID 11.
        ScenePackage.WriteToBinary(DataFile("Scene.bin"), [first, new ScenePackage.SceneInfoEntry { s_dwSceneID = 2 }],
            [new() { s_dwUID = 11, s_dwModelID = 31001, s_fDist = 3.14159274f, s_fHeight = 1.5f, s_szName = "Guide" }]);
    }

    private static void WriteCashShop()
    {
        // The product sits under table, main category, sub-category and group, so the writer has
        // to walk every level of nesting.
        var product = new CashShopPackage.ProductEntry { wsName = "Egg pack", wsComment = "Three eggs", bActive = true, dwProductID = 60001, szStartTime = "2024-01-01", nRealSellingPrice = 900, nDispCount = 2 };
        product.packageItems.Add(new() { s_nItemID = 7001, s_nItemCnt = 3 });
        var group = new CashShopPackage.ProductGroupEntry { dwItemGroupID = 500 };
        group.Products.Add(product);
        // The second product sets only its name and ID, so an empty packageItems list is written.
        group.Products.Add(new() { wsName = "Single egg", dwProductID = 60002 });
        var sub = new CashShopPackage.SubCategoryEntry { Key = 2, wsCategoryName = "Eggs" };
        sub.ProductGroups.Add(group);
        var main = new CashShopPackage.MainCategoryEntry { Key = 1, wsCategoryName = "Partners" };
        main.SubCategories.Add(sub);
        var table = new CashShopPackage.CashShopTableEntry { TableType = 0 };
        table.MainCategories.Add(main);
        // The web table is a separate list from the category tables and uses TableType 1.
        var web = new CashShopPackage.WebDataTableEntry { TableType = 1 };
        web.Entries.Add(new() { sWebImageFile = "banner.png", sWebLinkUrl = "https://example.invalid/a" });
        CashShopPackage.WriteToBinary(DataFile("CashShop.bin"), new CashShopPackage.CashShopPackageData { Tables = [table], WebDataTables = [web] });
    }

    private static void WriteServerTransfer()
    {
        var first = new ServerTransferPackage.TransferServerEntry { ServerIndex = 1, Enable = true, ServerName = "North" };
        first.Limits.Add(new() { LimitType = 1, LimitValue = 100 });
        // 5000000000 is beyond the 32-bit unsigned range, so LimitValue must hold a 64-bit value
        // to round-trip.
        first.Limits.Add(new() { LimitType = 2, LimitValue = 5000000000 });
        var second = new ServerTransferPackage.TransferServerEntry { ServerIndex = 2, ServerName = "South" };
        second.Limits.Add(new() { LimitType = 3, LimitValue = 7 });
        // ulong.MaxValue checks the top of that range.
        second.Limits.Add(new() { LimitType = 4, LimitValue = ulong.MaxValue });
        ServerTransferPackage.WriteToBinary(DataFile("ServerTransfer.bin"), [first, second]);
    }
}
