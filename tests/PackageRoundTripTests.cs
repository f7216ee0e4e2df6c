/*
 * Runs a full round trip for a package named by its key in PackageTestBase, then checks values in
 * each XML file the profile writes and that the written BIN matches the sample byte for byte. All
 * and Values search a whole file, so rows nested in several groups come back as one flat list in
 * document order. A few checks note why the bytes still match where the XML text alone would not
 * show it, such as line ends and floats that need more than seven digits.
 */
using System.Xml.Linq;
using Xunit;

namespace BinXmlConverter.Tests;

/// <summary>
/// Each package's sample BIN goes to XML and back through the handler names the form passes: a
/// value is checked in every XML file of the profile, and the BIN written must match the input.
/// </summary>
public class PackageRoundTripTests : PackageTestBase
{
    /// <summary>
    /// Descendants searches the whole tree, so elements at any depth come back in document order.
    /// </summary>
    private static XElement[] All(string xmlFile, string element) => XDocument.Load(XmlFile(xmlFile)).Descendants(element).ToArray();

    private static string[] Values(string xmlFile, string element) => All(xmlFile, element).Select(e => e.Value).ToArray();

    [Fact]
    public void PassiveAbilityConvertsBothWays()
    {
        ConvertBothWays("Passive_Ability");
        Assert.Equal(["31001", "31002"], Values("Passive_Ability/PassiveAbility.xml", "DigimonId"));
        // -1 for EvolutionNumber shows this field is signed.
        Assert.Equal(["2", "-1"], Values("Passive_Ability/PassiveAbility.xml", "EvolutionNumber"));
        AssertBinKeptEveryByte("Passive_Ability");
    }

    [Fact]
    public void QuestConvertsBothWays()
    {
        ConvertBothWays("Quest");
        Assert.Equal(["1001", "1002"], Values("Quest/Quest.xml", "UniqID"));
        // Two quests but one TargetID element in the file, so a quest can be written with no
        // target.
        Assert.Equal(["77"], Values("Quest/Quest.xml", "TargetID"));
        Assert.Equal(["true", "false"], Values("Quest/Quest.xml", "ResetQuest"));
        // The body's CR LF comes back from the XML's plain line feed.
        AssertBinKeptEveryByte("Quest");
    }

    [Fact]
    public void RewardConvertsBothWays()
    {
        ConvertBothWays("Reward");
        Assert.Equal(["3"], Values("Reward/Reward.xml", "ServerIndex"));
        Assert.Equal(["5001", "5002"], Values("Reward/Reward.xml", "ItemCode1"));
        // ExpDate comes out as text to the minute; only the first reward's date is checked.
        Assert.Equal("2024-12-31 23:59", Values("Reward/Reward.xml", "ExpDate")[0]);
        AssertBinKeptEveryByte("Reward");
    }

    [Fact]
    public void TacticsConvertsBothWays()
    {
        ConvertBothWays("Tactics");
        Assert.Equal(["71001", "71002"], Values("Tactics/TDBTactic.xml", "Id"));
        // Four s_nLimitLevel elements across the two tactics, zeros included.
        Assert.Equal(["0", "25", "0", "0"], Values("Tactics/TDBTactic.xml", "s_nLimitLevel"));
        Assert.Equal(["Stands firm"], Values("Tactics/TacticsPlain.xml", "s_szTacticsExplain"));
        Assert.Equal(["1000"], Values("Tactics/EnchantItemInfo.xml", "dwNeedMoney"));
        Assert.Equal(["7"], Values("Tactics/EnchantStatInfo.xml", "nSpecialEnchantValue"));
        Assert.Equal(["100"], Values("Tactics/TranscendCorrect.xml", "nEnchentDefaultCorrect"));
        Assert.Equal(["50000"], Values("Tactics/TranscendInfo.xml", "dwMaxExp"));
        Assert.Equal(["61"], Values("Tactics/TranscendEvo.xml", "dwItemType"));
        Assert.Equal(["900"], Values("Tactics/ExpDigimon.xml", "Exp"));
        AssertBinKeptEveryByte("Tactics");
    }

    [Fact]
    public void TalkConvertsBothWays()
    {
        ConvertBothWays("Talk");
        Assert.Equal(["Hello", "Bye"], Values("Talk/TalkDigimon.xml", "s_szText"));
        Assert.Equal(["Event talk"], Values("Talk/TalkEvent.xml", "s_szText"));
        Assert.Equal(["Notice"], Values("Talk/TalkMessage.xml", "s_TitleName"));
        Assert.Equal(["Press F1"], Values("Talk/TalkTip.xml", "s_szTip"));
        Assert.Equal(["15"], Values("Talk/TalkLoadingTip.xml", "s_nLevel"));
        AssertBinKeptEveryByte("Talk");
    }

    [Fact]
    public void TimeChargeConvertsBothWays()
    {
        ConvertBothWays("TimeCharge");
        Assert.Equal(["9101", "9102"], Values("TimeCharge/ChargeItem.xml", "ItemCode"));
        Assert.Equal(["500"], Values("TimeCharge/BitCode.xml", "dwKeepPrice"));
        Assert.Equal(["2", "5"], Values("TimeCharge/CashCode.xml", "nNeedCount"));
        AssertBinKeptEveryByte("TimeCharge");
    }

    [Fact]
    public void TutorialConvertsBothWays()
    {
        ConvertBothWays("Tutorial");
        Assert.Equal(["0", "1"], Values("Tutorial/Tutorial.xml", "Index"));
        Assert.Equal(["Move with WASD", "Open the map"], Values("Tutorial/Tutorial.xml", "s_szText"));
        AssertBinKeptEveryByte("Tutorial");
    }

    [Fact]
    public void WorldMapConvertsBothWays()
    {
        ConvertBothWays("WorldMap");
        Assert.Equal(["File Island", "Server"], Values("WorldMap/WorldMap.xml", "s_szName"));
        Assert.Equal(["-4"], Values("WorldMap/AreaMap.xml", "s_nFTDetail"));
        // 0.5 is exact in a float, so its XML text is short; only the first Value is checked.
        Assert.Equal("0.5", Values("WorldMap/AreaMap.xml", "Value")[0]);
        // The other blur values need more than seven digits to come back as the same floats.
        AssertBinKeptEveryByte("WorldMap");
    }

    [Fact]
    public void WeatherConvertsBothWays()
    {
        ConvertBothWays("Weather");
        Assert.Equal(["101", "102"], Values("Weather/Weather.xml", "s_dwMapID"));
        Assert.Equal(["2", "0"], Values("Weather/Weather.xml", "s_nElementCount"));
        // Two s_Type values in the whole file, matching the first map's element count of 2 and the
        // second's 0.
        Assert.Equal(["3", "4"], Values("Weather/Weather.xml", "s_Type"));
        AssertBinKeptEveryByte("Weather");
    }

    [Fact]
    public void MapRegionConvertsBothWays()
    {
        ConvertBothWays("MapRegion");
        // An empty description and an empty sound name are kept as empty elements.
        Assert.Equal(["Beach", ""], Values("MapRegion/MapRegion.xml", "s_szDiscript"));
        Assert.Equal(["beach.wav", ""], Values("MapRegion/MapRegion.xml", "s_cBGSound"));
        Assert.Equal(["9"], Values("MapRegion/MapLimitEvo.xml", "s_nRadius"));
        Assert.Equal(["40001"], Values("MapRegion/MapBuffRegion.xml", "buffidx"));
        AssertBinKeptEveryByte("MapRegion");
    }

    [Fact]
    public void SceneConvertsBothWays()
    {
        ConvertBothWays("Scene");
        Assert.Equal(["1", "2"], Values("Scene/SceneData.xml", "s_dwSceneID"));
        // Five Target values across the scenes in document order, zeros included.
        Assert.Equal(["21", "0", "0", "0", "25"], Values("Scene/SceneData.xml", "Target"));
        // The fifth Target carries Index 5, its slot number.
        Assert.Equal("5", All("Scene/SceneData.xml", "Target")[4].Attribute("Index")!.Value);
        Assert.Equal(["Guide"], Values("Scene/SceneTargets.xml", "s_szName"));
        // The distance needs more than seven digits to come back as the same float.
        AssertBinKeptEveryByte("Scene");
    }

    [Fact]
    public void CashShopConvertsBothWays()
    {
        ConvertBothWays("CashShop");
        Assert.Equal(["Egg pack", "Single egg"], Values("CashShop/CashShopTables.xml", "wsName"));
        Assert.Equal(["3"], Values("CashShop/CashShopTables.xml", "s_nItemCnt"));
        Assert.Equal(["https://example.invalid/a"], Values("CashShop/CashShopWebData.xml", "sWebLinkUrl"));
        AssertBinKeptEveryByte("CashShop");
    }

    [Fact]
    public void ServerTransferConvertsBothWays()
    {
        ConvertBothWays("ServerTransfer");
        Assert.Equal(["1", "2"], Values("ServerTransfer/ServerTransfer.xml", "ServerIndex"));
        Assert.Equal(["true", "false"], Values("ServerTransfer/ServerTransfer.xml", "Enable"));
        Assert.Equal(["North", "South"], Values("ServerTransfer/ServerTransfer.xml", "ServerName"));
        // Each of the two servers holds exactly two Limit rows.
        Assert.Equal([2, 2], All("ServerTransfer/ServerTransfer.xml", "ServerTransfer").Select(server => server.Descendants("Limit").Count()));
        Assert.Equal(["1", "2", "3", "4"], Values("ServerTransfer/ServerTransfer.xml", "LimitType"));
        // 5000000000 needs more than 32 bits and 18446744073709551615 is UInt64.MaxValue, so
        // LimitValue holds unsigned 64-bit numbers.
        Assert.Equal(["100", "5000000000", "7", "18446744073709551615"], Values("ServerTransfer/ServerTransfer.xml", "LimitValue"));
        AssertBinKeptEveryByte("ServerTransfer");
    }
}
