/*
 * Writes an ItemList package in which every one of its sixteen sections holds two rows, then runs
 * the form handler to export it to XML. It checks one value in each XML file, rebuilds the BIN and
 * requires it to match the input byte for byte. Other tests damage the BIN or one exported XML
 * value and check that the reader or importer throws and writes no output. The last test checks
 * that an over-long type name is cut to its fixed width.
 */
using System.Xml.Linq;
using BinXmlConverter.Classes;
using Xunit;

namespace BinXmlConverter.Tests;

/// <summary>
/// ItemList.bin to its sixteen XML files and back through the handler names the form passes.
/// </summary>
public class ItemListTests : ConverterTestBase
{
    /// <summary>
    /// Numbers run first to first + 3, so a checked value shows which section it came from.
    /// Values(10) gives rows (10, 11) and (12, 13), so ItemTap row 1 reads Tap 13.
    /// </summary>
    private static List<ItemList.ItemValue> Values(int first) => [new() { ItemId = first, Value = first + 1 }, new() { ItemId = first + 2, Value = first + 3 }];

    private static Item Stack(int itemId, int amount) => new() { ItemId = itemId, Amount = amount };

    /// <summary>
    /// The second type name is empty and the second making has no materials, so empty text and an
    /// empty list are covered too.
    /// </summary>
    private static void WriteSample() => ItemList.WriteToBinary(DataFile("ItemList.bin"), new ItemList.Package
    {
        Items = [1001, 1002],
        Taps = Values(10),
        CoolTimes = Values(20),
        Displays = Values(30),
        TypeNames = [new() { Type = 1, Name = "Weapon" }, new() { Type = 2, Name = "" }],
        Ranks = Values(40),
        ElementItems = Values(50),
        ElementItems1 = Values(60),
        Exchanges = [new() { Item = Stack(7001, 1), ExchangeItem = Stack(7002, 5) }, new() { Item = Stack(7003, 2), ExchangeItem = Stack(7004, 9) }],
        Acessorys = [8001, 8002],
        AcessorysEnchants = Values(70),
        Makings = [new() { Item = Stack(9001, 1), Materials = [Stack(9101, 3), Stack(9102, 4)] }, new() { Item = Stack(9002, 2) }],
        MakingGroups = Values(80),
        Xais = Values(90),
        RankEffects = [new() { Rank = 1, Effect = 501 }, new() { Rank = 2, Effect = 502 }],
        Looks = Values(100),
    });

    /// <summary>
    /// Walks a slash-separated path down child elements, so "ExchangeItem/Amount" reads a nested
    /// value; a missing step throws NullReferenceException.
    /// </summary>
    private static string Field(string file, string row, int index, string path)
    {
        var element = XDocument.Load(XmlFile($"ItemList/{file}.xml")).Root!.Elements(row).ElementAt(index);
        foreach (var name in path.Split('/'))
            element = element.Element(name)!;
        return element.Value;
    }

    /// <summary>Converts the sample to XML, then sets one field of the first row of a file.</summary>
    private static void ExportSampleWith(string file, string row, string field, string value)
    {
        WriteSample();
        RunBasic("ItemListToXml_Click");
        var path = XmlFile($"ItemList/{file}.xml");
        var doc = XDocument.Load(path);
        // Only the first row element with that name is changed; the rest of the export stays
        // valid.
        doc.Root!.Element(row)!.Element(field)!.Value = value;
        doc.Save(path);
    }

    [Fact]
    public void ItemListConvertsBothWays()
    {
        WriteSample();

        RunBasic("ItemListToXml_Click");
        (string File, string Row, int Index, string Path, string Expected)[] checks =
        [
            ("ItemList", "Item", 1, "ItemId", "1002"),
            ("ItemTap", "ItemTap", 1, "Tap", "13"),
            ("ItemCoolTime", "ItemCoolTime", 0, "CoolTime", "21"),
            ("ItemDisplay", "ItemDisplay", 1, "ItemId", "32"),
            ("ItemTypeName", "ItemTypeName", 0, "Name", "Weapon"),
            ("ItemRank", "ItemRank", 1, "Rank", "43"),
            ("ElementItem", "ElementItem", 0, "Element", "51"),
            ("ElementItem1", "ElementItem", 1, "Element", "63"),
            ("ItemExchange", "ItemExchange", 1, "ExchangeItem/Amount", "9"),
            ("ItemAcessorys", "ItemAcessory", 1, "ItemId", "8002"),
            ("AcessorysEnchant", "AcessorysEnchant", 0, "Enchant", "71"),
            ("ItemMaking", "ItemMaking", 0, "Materials/Item/Amount", "3"),
            ("ItemMakingGroupList", "ItemMakingGroup", 1, "Group", "83"),
            ("ItemXai", "ItemXai", 0, "Xai", "91"),
            ("ItemRankEffectList", "ItemRankEffect", 1, "Effect", "502"),
            ("ItemLook", "ItemLook", 1, "Look", "103"),
        ];
        // Each tuple names a file, its row element, a row index, a field path and the expected
        // text, checked one at a time.
        foreach (var check in checks)
            Assert.Equal(check.Expected, Field(check.File, check.Row, check.Index, check.Path));

        RunBasic("ItemListToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("ItemList.bin")), File.ReadAllBytes(BinFile("ItemList.bin")));
    }

    [Fact]
    public void ItemListWithABadCountFailsInTheReader()
    {
        WriteSample();
        var bytes = File.ReadAllBytes(DataFile("ItemList.bin"));

        // A file cut short runs off its end in the last section; a negative count fails at once.
        File.WriteAllBytes(DataFile("ItemList.bin"), bytes.Take(bytes.Length - 3).ToArray());
        Assert.Throws<EndOfStreamException>(() => RunBasic("ItemListToXml_Click"));

        // The first section's count becomes -1, and this reader throws
        // ArgumentOutOfRangeException, not OverflowException.
        BitConverter.GetBytes(-1).CopyTo(bytes, 0);
        File.WriteAllBytes(DataFile("ItemList.bin"), bytes);
        Assert.Throws<ArgumentOutOfRangeException>(() => RunBasic("ItemListToXml_Click"));

        // Neither failure may leave an ItemList XML folder behind.
        Assert.False(Directory.Exists(XmlFile("ItemList")));
    }

    [Fact]
    public void ItemListWithABadXmlValueWritesNoBin()
    {
        // "big" is not a number, so the rebuild throws FormatException at ItemLook.xml.
        ExportSampleWith("ItemLook", "ItemLook", "Look", "big");

        Assert.Throws<FormatException>(() => RunBasic("ItemListToBin_Click"));
        Assert.False(File.Exists(BinFile("ItemList.bin")));
    }

    [Fact]
    public void ItemTypeNameIsCutToItsFixedWidth()
    {
        // 32 characters plus "tail"; the name field is fixed at 32 characters.
        ExportSampleWith("ItemTypeName", "ItemTypeName", "Name", new string('a', 32) + "tail");

        RunBasic("ItemListToBin_Click");
        // The BIN length does not change, so the extra text is dropped and the record does not
        // grow.
        Assert.Equal(File.ReadAllBytes(DataFile("ItemList.bin")).Length, File.ReadAllBytes(BinFile("ItemList.bin")).Length);
        // Reading the rebuilt BIN returns only the first 32 characters.
        Assert.Equal(new string('a', 32), ItemList.ReadFromBinary(BinFile("ItemList.bin")).TypeNames[0].Name);
    }
}
