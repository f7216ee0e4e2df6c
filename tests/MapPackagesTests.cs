/*
 * Builds each map package's BIN with its own WriteToBinary, runs the advanced form's handlers
 * through RunAdvanced, and checks values in the XML and the bytes of the BIN written back. The
 * nested packages, MapPortal, MapObject and ExtraExchange, are given empty groups or empty inner
 * lists, so zero counts below the top level are carried both ways too. The failure tests write raw
 * Int32 values or hand-made XML and expect the reader or importer to throw while the output file
 * is still absent.
 */
using System.Xml.Linq;
using BinXmlConverter.Classes;
using Xunit;

namespace BinXmlConverter.Tests;

/// <summary>
/// MapNpc, MapList, MapPortal, MapObject and ExtraExchange: each BIN goes to XML and back through
/// the handler names the form passes, and corrupt input fails before anything is written.
/// </summary>
public class MapPackagesTests : ConverterTestBase
{
    [Fact]
    public void MapNpcConvertsBothWays()
    {
        // Two rows with different ids, so a swapped or lost row shows in the NPC id list and in
        // the bytes.
        MapNpcPackage.WriteToBinary(DataFile("MapNpc.bin"), [new() { s_dwMapID = 101, s_dwNpcID = 9001 }, new() { s_dwMapID = 102, s_dwNpcID = 9002 }]);

        // This handler name has XML in capitals as the form passes it; the other map handlers here
        // use Xml.
        RunAdvanced("MapNpcToXML_Click");
        var npcs = XDocument.Load(XmlFile("MapNpc/MapNpc.xml")).Root!.Elements("MapNpc").ToArray();
        Assert.Equal(["9001", "9002"], npcs.Select(e => e.Element("s_dwNpcID")!.Value));

        RunAdvanced("MapNpcToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("MapNpc.bin")), File.ReadAllBytes(BinFile("MapNpc.bin")));
    }

    [Fact]
    public void MapListConvertsBothWays()
    {
        // The second map has width -1, an empty description and s_bBattleTag left at false, so a
        // signed value, an empty string and a false flag all cross both ways.
        MapListPackage.WriteToBinary(DataFile("MapList.bin"),
            [new() { s_dwMapID = 101, s_nWidth = 512, s_nHeight = 256, s_szDescription = "Village", s_nFatigue = 3, s_bBattleTag = true },
             new() { s_dwMapID = 102, s_nWidth = -1, s_nHeight = 64, s_szDescription = "", s_nFatigue = 0 }]);

        RunAdvanced("MapListToXml_Click");
        var maps = XDocument.Load(XmlFile("MapList/MapList.xml")).Root!.Elements("Map").ToArray();
        Assert.Equal(["Village", ""], maps.Select(e => e.Element("s_szDescription")!.Value));
        // The flag is written to the XML as lower-case true or false.
        Assert.Equal(["true", "false"], maps.Select(e => e.Element("s_bBattleTag")!.Value));

        RunAdvanced("MapListToBin_Click");
        var bytes = File.ReadAllBytes(BinFile("MapList.bin"));
        // Two maps with descriptions of different length take the same 273 bytes each after the
        // 4-byte count, so a record has a fixed width whatever its text.
        Assert.Equal(4 + 2 * 273, bytes.Length);
        Assert.Equal(File.ReadAllBytes(DataFile("MapList.bin")), bytes);
    }

    [Fact]
    public void MapPortalConvertsBothWays()
    {
        // The first group gets two portals, the second one, and the third, passed as new(), none.
        PortalGroup first = new(), second = new();
        first.Portals.Add(new() { s_dwPortalID = 1, s_dwSrcMapID = 101, s_nSrcTargetX = -5, s_dwDestMapID = 102, s_nViewTargetY = 77 });
        first.Portals.Add(new() { s_dwPortalID = 2, s_ePortalType = 3, s_dwUniqObjectID = 4000000000 });
        second.Portals.Add(new() { s_dwPortalID = 3, s_nPortalKindIndex = 6, s_nDestRadius = 150 });
        MapPortalPackage.WriteToBinary(DataFile("MapPortal.bin"), [first, second, new()]);

        RunAdvanced("MapPortalToXml_Click");
        var groups = XDocument.Load(XmlFile("MapPortal/MapPortal.xml")).Root!.Elements("PortalGroup").ToArray();
        Assert.Equal([2, 1, 0], groups.Select(g => g.Elements("Portal").Count()));
        // 4000000000 is above Int32's range, so the unique object id is held as an unsigned 32-bit
        // value.
        Assert.Equal("4000000000", groups[0].Elements("Portal").Last().Element("s_dwUniqObjectID")!.Value);

        RunAdvanced("MapPortalToBin_Click");
        var bytes = File.ReadAllBytes(BinFile("MapPortal.bin"));
        // A 4-byte group count, a 4-byte portal count for each of the three groups, and 60 bytes
        // for each of the three portals: 4 + 12 + 180 = 196 bytes.
        Assert.Equal(4 + 3 * 4 + 3 * 60, bytes.Length);
        Assert.Equal(File.ReadAllBytes(DataFile("MapPortal.bin")), bytes);
    }

    [Fact]
    public void MapObjectConvertsBothWays()
    {
        // Local helper: each factor row takes the instance's order as OpenType and a FactorCount
        // of 2 whatever the number of factors given, and Instance(2) has no rows at all.
        MapObjectInstance Instance(int order, params uint[] factors) =>
            new() { OrderNumber = order, Factors = factors.Select(f => new MapObjectFactor { OpenType = order, FactorCount = 2, Factor = f }).ToList() };
        // Map 101 has bucket 7 with two objects, the second without factors, and bucket 8 with no
        // objects; map 102 has one bucket with one object.
        MapObjectPackage.WriteToBinary(DataFile("MapObject.bin"),
            [new() { MapId = 101, Buckets = [new() { ObjectId = 7, Objects = [Instance(1, 10, 11), Instance(2)] }, new() { ObjectId = 8 }] },
             new() { MapId = 102, Buckets = [new() { ObjectId = 9, Objects = [Instance(3, 12)] }] }]);

        RunAdvanced("MapObjectToXml_Click");
        var groups = XDocument.Load(XmlFile("MapObject/MapObject.xml")).Root!.Elements("MapGroup").ToArray();
        Assert.Equal(["101", "102"], groups.Select(g => g.Element("MapId")!.Value));
        // Element takes the first Bucket of map 101, the one with ObjectId 7.
        var objects = groups[0].Element("Bucket")!.Elements("Object").ToArray();
        Assert.Equal(["10", "11"], objects[0].Elements("FactorRow").Select(f => f.Element("Factor")!.Value));
        Assert.Empty(objects[1].Elements("FactorRow"));

        RunAdvanced("MapObjectToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("MapObject.bin")), File.ReadAllBytes(BinFile("MapObject.bin")));
    }

    [Fact]
    public void ExtraExchangeConvertsBothWays()
    {
        // NPC 9001's second exchange has no materials, so an empty inner list is carried both
        // ways.
        ExtraExchanges.WriteToBinary(DataFile("ExtraExchange.bin"),
            [new() { NpcId = 9001, Exchanges = [new() { ExchangeId = 1, Materials = [new() { ItemId = 5001, Amount = 3 }, new() { ItemId = 5002, Amount = 1 }] }, new() { ExchangeId = 2 }] },
             new() { NpcId = 9002, Exchanges = [new() { ExchangeId = 3, Materials = [new() { ItemId = 5003, Amount = 10 }] }] }]);

        RunAdvanced("ExtraExchangeToXml_Click");
        var groups = XDocument.Load(XmlFile("ExtraExchange/ExtraExchange.xml")).Root!.Elements("NpcGroup").ToArray();
        Assert.Equal(["9001", "9002"], groups.Select(g => g.Element("NpcId")!.Value));
        var materials = groups[0].Element("Exchange")!.Elements("Material").ToArray();
        Assert.Equal(["5001", "5002"], materials.Select(m => m.Element("ItemId")!.Value));
        Assert.Equal("3", materials[0].Element("Amount")!.Value);

        RunAdvanced("ExtraExchangeToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("ExtraExchange.bin")), File.ReadAllBytes(BinFile("ExtraExchange.bin")));
    }

    /// <summary>
    /// The file is the given Int32 values: a negative count at some level, or a valid table with
    /// four bytes left over.
    /// </summary>
    [Theory]
    [InlineData("MapNpc", "MapNpcToXML_Click", new[] { -1 })]
    [InlineData("MapNpc", "MapNpcToXML_Click", new[] { 1, 101, 9001, 0 })]
    [InlineData("MapList", "MapListToXml_Click", new[] { -2 })]
    [InlineData("MapList", "MapListToXml_Click", new[] { 0, 0 })]
    [InlineData("MapPortal", "MapPortalToXml_Click", new[] { 1, -1 })]
    [InlineData("MapPortal", "MapPortalToXml_Click", new[] { 1, 0, 0 })]
    [InlineData("MapObject", "MapObjectToXml_Click", new[] { 1, 101, 1, 7, 1, 1, -1 })]
    [InlineData("MapObject", "MapObjectToXml_Click", new[] { 1, 101, 0, 0 })]
    [InlineData("ExtraExchange", "ExtraExchangeToXml_Click", new[] { 1, 9001, 1, 1, -1 })]
    [InlineData("ExtraExchange", "ExtraExchangeToXml_Click", new[] { 1, 9001, 0, 0 })]
    public void CorruptBinFailsBeforeAnyXml(string package, string handler, int[] values)
    {
        // Each Int32 becomes its four little-endian bytes, so { 1, 101, 9001, 0 } is one whole
        // MapNpc row followed by four spare bytes.
        File.WriteAllBytes(DataFile(package + ".bin"), values.SelectMany(BitConverter.GetBytes).ToArray());

        // In these packages a negative count and leftover bytes both give InvalidDataException,
        // where the list packages give OverflowException for a negative count.
        Assert.Throws<InvalidDataException>(() => RunAdvanced(handler));
        // The XML path is built as package/package.xml, the file name each of these five handlers
        // writes.
        Assert.False(File.Exists(XmlFile($"{package}/{package}.xml")));
    }

    [Fact]
    public void MapListCutInsideADescriptionFailsTheRead()
    {
        MapListPackage.WriteToBinary(DataFile("MapList.bin"), [new() { s_dwMapID = 101, s_szDescription = "Village" }]);
        // Keeps the count, the 12 bytes before the description and 100 bytes of it, so the read
        // stops inside the description.
        File.WriteAllBytes(DataFile("MapList.bin"), File.ReadAllBytes(DataFile("MapList.bin")).Take(4 + 12 + 100).ToArray());

        Assert.Throws<EndOfStreamException>(() => RunAdvanced("MapListToXml_Click"));
    }

    /// <summary>A description is cut to its 128-unit field, and read only up to its first NUL.</summary>
    [Theory]
    [InlineData(130, "", 128)]
    [InlineData(3, "\0xyz", 3)]
    public void MapListDescriptionIsCutToItsFixedWidthAndFirstNul(int letters, string tail, int lettersInXml)
    {
        // Row one writes 130 letters and expects 128 back; row two writes "aaa", a NUL and "xyz"
        // and expects only "aaa".
        MapListPackage.WriteToBinary(DataFile("MapList.bin"), [new() { s_szDescription = new string('a', letters) + tail }]);

        RunAdvanced("MapListToXml_Click");
        Assert.Equal(new string('a', lettersInXml), XDocument.Load(XmlFile("MapList/MapList.xml")).Root!.Element("Map")!.Element("s_szDescription")!.Value);
    }

    /// <summary>
    /// Rows in order: yes is no boolean, -1 does not fit the unsigned NPC id, a Portal and a
    /// Material each lack elements the importer needs, and x is no number for MapId.
    /// </summary>
    [Theory]
    [InlineData("MapList", "MapListToBin_Click", "<MapListTable><Map><s_dwMapID>1</s_dwMapID><s_nWidth>1</s_nWidth><s_nHeight>1</s_nHeight><s_nFatigue>0</s_nFatigue><s_bBattleTag>yes</s_bBattleTag></Map></MapListTable>", typeof(FormatException))]
    [InlineData("MapNpc", "MapNpcToBin_Click", "<MapNpcTable><MapNpc><s_dwMapID>1</s_dwMapID><s_dwNpcID>-1</s_dwNpcID></MapNpc></MapNpcTable>", typeof(OverflowException))]
    [InlineData("MapPortal", "MapPortalToBin_Click", "<MapPortalTable><PortalGroup><Portal><s_dwPortalID>1</s_dwPortalID></Portal></PortalGroup></MapPortalTable>", typeof(InvalidOperationException))]
    [InlineData("MapObject", "MapObjectToBin_Click", "<MapObjectTable><MapGroup><MapId>x</MapId></MapGroup></MapObjectTable>", typeof(FormatException))]
    [InlineData("ExtraExchange", "ExtraExchangeToBin_Click", "<ExtraExchangeTable><NpcGroup><NpcId>1</NpcId><Exchange><ExchangeId>2</ExchangeId><Material><ItemId>5</ItemId></Material></Exchange></NpcGroup></ExtraExchangeTable>", typeof(InvalidOperationException))]
    public void BadXmlValueFailsBeforeAnyBin(string package, string handler, string xml, Type expected)
    {
        // The XML folder is made here since no earlier conversion in this test created it.
        Directory.CreateDirectory(Path.GetDirectoryName(XmlFile($"{package}/{package}.xml"))!);
        File.WriteAllText(XmlFile($"{package}/{package}.xml"), xml);

        Assert.Throws(expected, () => RunAdvanced(handler));
        // No BIN file exists, so the failure came before any output was created.
        Assert.False(File.Exists(BinFile(package + ".bin")));
    }
}
