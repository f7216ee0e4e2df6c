/*
 * Round-trip tests for the handler dispatch and four packages. Each test writes a sample BIN into
 * DATA with the package's own WriteToBinary, runs the to-XML handler by name, and checks selected
 * XML values. It then runs the to-BIN handler and requires the file under BIN to match the DATA
 * input byte for byte. The base constructor empties DATA, XML and BIN before every test, so any
 * file a test did not write is absent, and the failure tests rely on that.
 */
using System.Xml.Linq;
using BinXmlConverter.Classes;
using Xunit;

namespace BinXmlConverter.Tests;

/// <summary>
/// The converter classes themselves, and the four packages of the first handlers: each BIN goes
/// to XML and back through the handler names the form passes.
/// </summary>
public class ConverterBasicsTests : ConverterTestBase
{
    /// <summary>
    /// Both converter types must reject a name they do not know with an ArgumentException that
    /// carries the name. CuidToXml_Click is accepted by the basic converter in the next test, so
    /// its rejection here shows that BinToXml2 does not take the basic converter's names.
    /// </summary>
    [Fact]
    public void UnknownHandlerNameFailsWithItsName()
    {
        var basic = Assert.Throws<ArgumentException>(() => RunBasic("NoSuchPackageToXml_Click"));
        Assert.Contains("NoSuchPackageToXml_Click", basic.Message);
        var advanced = Assert.Throws<ArgumentException>(() => RunAdvanced("CuidToXml_Click"));
        Assert.Contains("CuidToXml_Click", advanced.Message);
    }

    /// <summary>
    /// DATA is empty, so the Cuid handler cannot find its input. The test requires the
    /// FileNotFoundException itself, not an exception wrapping it, with a message naming Cuid.bin.
    /// </summary>
    [Fact]
    public void HandlerExceptionReachesTheCallerUnwrapped()
    {
        var ex = Assert.Throws<FileNotFoundException>(() => RunBasic("CuidToXml_Click"));
        Assert.Contains("Cuid.bin", ex.Message);
    }

    [Fact]
    public void CuidConvertsBothWays()
    {
        // Two ID rows and two chat rows give each list more than one element, so the checks below
        // can tell the first row from the last.
        CuidPackage.WriteToBinary(DataFile("Cuid.bin"),
            [new() { Name = "admin", MessageType = 3 }, new() { Name = "gm", MessageType = 7 }],
            [new() { Name = "badword" }, new() { Name = "worse" }]);

        // The handler splits the package into CuidId.xml and CuidChat.xml under XML/Cuid. The
        // message type of the second ID row must come out as the text 7.
        RunBasic("CuidToXml_Click");
        var ids = XDocument.Load(XmlFile("Cuid/CuidId.xml")).Root!.Elements("CuidId").ToArray();
        Assert.Equal(["admin", "gm"], ids.Select(e => e.Element("Name")!.Value));
        Assert.Equal("7", ids[1].Element("MessageType")!.Value);
        Assert.Equal("worse", XDocument.Load(XmlFile("Cuid/CuidChat.xml")).Root!.Elements("CuidChat").Last().Element("Name")!.Value);

        // The handler writes BIN/Cuid.bin, and any field dropped or reordered in either direction
        // makes it differ from the DATA input.
        RunBasic("CuidToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("Cuid.bin")), File.ReadAllBytes(BinFile("Cuid.bin")));
    }

    [Fact]
    public void CharCreateTableConvertsBothWays()
    {
        // The first tamer sets every field and carries two costume IDs, while the second keeps
        // defaults, so both a filled and an empty costume list go through the round trip. The
        // second digimon has an empty voice file name.
        var tamer = new CharCreateTablePackage.TamerCreateEntry { TableId = 80001, Show = true, Enable = false, SeasonType = 2, VoiceFile = "v1.wav", IconIndex = 4 };
        tamer.CostumeItemIds.Add(9001);
        tamer.CostumeItemIds.Add(9002);
        CharCreateTablePackage.WriteToBinary(DataFile("CharCreateTable.bin"),
            [tamer, new CharCreateTablePackage.TamerCreateEntry { TableId = 80002, VoiceFile = "v2.wav" }],
            [new CharCreateTablePackage.DigimonCreateEntry { TableId = 31001, Show = true, VoiceFile = "d1.wav" }, new CharCreateTablePackage.DigimonCreateEntry { TableId = 31002, Enable = true, VoiceFile = "" }]);

        RunBasic("CharCreateTableToXml_Click");
        var tamers = XDocument.Load(XmlFile("CharCreateTable/TamerCreate.xml")).Root!.Elements("Tamer").ToArray();
        Assert.Equal(2, tamers.Length);
        Assert.Equal(["9001", "9002"], tamers[0].Element("CostumeItems")!.Elements("ItemId").Select(e => e.Value));
        var digimons = XDocument.Load(XmlFile("CharCreateTable/DigimonCreate.xml")).Root!.Elements("Digimon").ToArray();
        Assert.Equal("31002", digimons[1].Element("TableId")!.Value);

        RunBasic("CharCreateTableToBin_CLick");
        Assert.Equal(File.ReadAllBytes(DataFile("CharCreateTable.bin")), File.ReadAllBytes(BinFile("CharCreateTable.bin")));

        // Bare file names land in the current directory.
        InDirectory(BinFile(""), () =>
        {
            // With BIN as the current directory, these bare names resolve inside BIN, so the final
            // WriteToBinary replaces the file the handler wrote there.
            var (bareTamers, bareDigimons) = CharCreateTablePackage.ReadFromBinary(DataFile("CharCreateTable.bin"));
            CharCreateTablePackage.ExportToXml("TamerCreate.xml", "DigimonCreate.xml", bareTamers, bareDigimons);
            (bareTamers, bareDigimons) = CharCreateTablePackage.ImportFromXml("TamerCreate.xml", "DigimonCreate.xml");
            CharCreateTablePackage.WriteToBinary("CharCreateTable.bin", bareTamers, bareDigimons);
        });
        // This compares the file written from bare names, not the handler's output, against the
        // same DATA input.
        Assert.Equal(File.ReadAllBytes(DataFile("CharCreateTable.bin")), File.ReadAllBytes(BinFile("CharCreateTable.bin")));
    }

    [Fact]
    public void EffectListConvertsBothWays()
    {
        // The second effect has an empty file name, so a zero-length string must round trip as
        // well.
        EffectListPackage.WriteToBinary(DataFile("EffectList.bin"),
            [new() { ItemCode = 5001, EffectFile = "fx.eff" }, new() { ItemCode = 5002, EffectFile = "" }]);

        RunBasic("EffectListToXml_Click");
        var effects = XDocument.Load(XmlFile("EffectList/EffectList.xml")).Root!.Elements("Effect").ToArray();
        Assert.Equal(["5001", "5002"], effects.Select(e => e.Element("ItemCode")!.Value));
        Assert.Equal("fx.eff", effects[0].Element("EffectFile")!.Value);

        RunBasic("EffectListToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("EffectList.bin")), File.ReadAllBytes(BinFile("EffectList.bin")));
    }

    [Fact]
    public void EffectListWithATruncatedStringFailsInTheReader()
    {
        // Dropping the last three bytes cuts into the string of the only entry.
        EffectListPackage.WriteToBinary(DataFile("EffectList.bin"), [new() { ItemCode = 1, EffectFile = "effect.eff" }]);
        var bytes = File.ReadAllBytes(DataFile("EffectList.bin"));
        File.WriteAllBytes(DataFile("EffectList.bin"), bytes.Take(bytes.Length - 3).ToArray());

        // Reading must fail with EndOfStreamException before any XML is written, so EffectList.xml
        // must not exist afterwards.
        Assert.Throws<EndOfStreamException>(() => RunBasic("EffectListToXml_Click"));
        Assert.False(File.Exists(XmlFile("EffectList/EffectList.xml")));
    }

    [Fact]
    public void DigimonParcelConvertsBothWays()
    {
        DigimonParcelPackage.WriteToBinary(DataFile("DigimonParcel.bin"), [new() { DigimonId = 31001 }, new() { DigimonId = 31004 }]);

        RunBasic("DigimonParcelToXml_Click");
        // Parcel IDs must appear as the DigimonId of each ParcelDigimon element, in stored order.
        var ids = XDocument.Load(XmlFile("DigimonParcel/DigimonParcel.xml")).Root!.Elements("ParcelDigimon").Select(e => e.Element("DigimonId")!.Value);
        Assert.Equal(["31001", "31004"], ids);

        RunBasic("DigimonParcelToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("DigimonParcel.bin")), File.ReadAllBytes(BinFile("DigimonParcel.bin")));
    }
}
