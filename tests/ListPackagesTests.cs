/*
 * Drives the list-style handlers of the basic form through RunBasic and checks the files they
 * leave in the data, XML and BIN folders. A test writes a BIN under DataFile, runs the To-XML
 * handler, reads the XML from XmlFile, then runs the To-BIN handler and compares the BIN written
 * under BinFile with the input byte for byte. The failure tests check both the exception type and
 * that the output file of the step that failed does not exist.
 */
using System.Xml.Linq;
using BinXmlConverter.Classes;
using Xunit;

namespace BinXmlConverter.Tests;

/// <summary>
/// Digimon_List, AddExp, Model, Ride and Buff: each BIN goes to XML and back through the handler
/// names the form passes, then the rules their readers and writers rest on.
/// </summary>
public class ListPackagesTests : ConverterTestBase
{
    /// <summary>
    /// Each of these stores an Int32 count, then 4 bytes a record: one 4-byte value, or for Buff a
    /// UInt16 and two zero alignment bytes, so the same bytes serve all four.
    /// </summary>
    [Theory]
    [InlineData("Digimon_List.bin", "Digimon_ListToXml_Click", "Digimon_ListToBin_Click", "Digimon_List/DigimonList.xml", "Digimon", "DigimonId")]
    [InlineData("AddExp.bin", "AddExpToXml_Click", "AddExpToBin_Click", "AddExp/AddExp.xml", "AddExp", "Exp")]
    [InlineData("Model.dat", "ModelToXml_Click", "ModelToBin_Click", "Model.xml", "ModelInfo", "ModelId")]
    [InlineData("Buff.bin", "BuffToXml_Click", "BuffToBinClick", "Buff/Buff.xml", "Buff", "BuffId")]
    public void OneValueTableConvertsBothWays(string binFile, string toXml, string toBin, string xmlFile, string record, string field)
    {
        // Count 2, then 101 and 255,255,0,0; as a little-endian 4-byte value the second is 255 +
        // 255×256 = 65535, and for Buff the same bytes read as UInt16 65535 followed by two zero
        // bytes, so one byte array fits every row.
        File.WriteAllBytes(DataFile(binFile), [2, 0, 0, 0, 101, 0, 0, 0, 255, 255, 0, 0]);

        RunBasic(toXml);
        Assert.Equal(["101", "65535"], XDocument.Load(XmlFile(xmlFile)).Root!.Elements(record).Select(e => e.Element(field)!.Value));

        RunBasic(toBin);
        // DataFile holds the input and BinFile the output, so equal bytes show the XML kept each
        // value and the record order.
        Assert.Equal(File.ReadAllBytes(DataFile(binFile)), File.ReadAllBytes(BinFile(binFile)));
    }

    [Fact]
    public void RideConvertsBothWaysKeepingBothOpenInfoEntriesInOrder()
    {
        // Ride's own writer builds the input; the second ride has OpenInfo0 = -1 so a signed value
        // is carried both ways.
        RidePackage.WriteToBinary(DataFile("Ride.bin"),
            [new() { DigimonId = 31001, OpenInfo0 = 7, OpenInfo1 = 9 }, new() { DigimonId = 31002, OpenInfo0 = -1, OpenInfo1 = 3 }]);

        RunBasic("RideToXml_Click");
        var rides = XDocument.Load(XmlFile("Ride/Ride.xml")).Root!.Elements("Ride").ToArray();
        Assert.Equal(["31001", "31002"], rides.Select(e => e.Element("DigimonId")!.Value));
        // Skip(1) passes over DigimonId, so the two OpenInfo entries must follow it in this order.
        Assert.Equal(["OpenInfo0", "OpenInfo1"], rides[1].Elements().Skip(1).Select(e => e.Name.LocalName));
        Assert.Equal(["7", "9"], rides[0].Elements().Skip(1).Select(e => e.Value));

        RunBasic("RideToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("Ride.bin")), File.ReadAllBytes(BinFile("Ride.bin")));
    }

    [Fact]
    public void BuffAlignmentBytesStayOutOfTheXmlAndComeBackAsZero()
    {
        // The two alignment bytes are 0xCD 0xAB here, not zero, so the test can see whether the
        // writer carries them through.
        File.WriteAllBytes(DataFile("Buff.bin"), [1, 0, 0, 0, 0x2A, 0x00, 0xCD, 0xAB]);

        RunBasic("BuffToXml_Click");
        var buff = XDocument.Load(XmlFile("Buff/Buff.xml")).Root!.Element("Buff")!;
        Assert.Equal(["BuffId"], buff.Elements().Select(e => e.Name.LocalName));
        // buff.Value joins the text of all its children; with BuffId the only child this is 42,
        // from 0x2A.
        Assert.Equal("42", buff.Value);

        RunBasic("BuffToBinClick");
        // The expected bytes are written out literally because the output is meant to differ from
        // the input in the last two bytes.
        Assert.Equal([1, 0, 0, 0, 0x2A, 0x00, 0, 0], File.ReadAllBytes(BinFile("Buff.bin")));
    }

    [Theory]
    [InlineData("Digimon_List.bin", "Digimon_ListToXml_Click", "Digimon_List/DigimonList.xml", 4)]
    [InlineData("AddExp.bin", "AddExpToXml_Click", "AddExp/AddExp.xml", 4)]
    [InlineData("Model.dat", "ModelToXml_Click", "Model.xml", 4)]
    [InlineData("Ride.bin", "RideToXml_Click", "Ride/Ride.xml", 12)]
    [InlineData("Buff.bin", "BuffToXml_Click", "Buff/Buff.xml", 4)]
    public void NegativeCountOrMissingRecordBytesFailBeforeAnyXmlIsWritten(string binFile, string handler, string xmlFile, int recordSize)
    {
        // The file is only a count of -1; the test expects OverflowException rather than a read
        // past the end.
        File.WriteAllBytes(DataFile(binFile), BitConverter.GetBytes(-1));
        Assert.Throws<OverflowException>(() => RunBasic(handler));

        // Count 2 but one byte short of two records: 4 + 7 bytes for the 4-byte tables, 4 + 23 for
        // Ride's 12-byte records.
        File.WriteAllBytes(DataFile(binFile), [.. BitConverter.GetBytes(2), .. new byte[recordSize * 2 - 1]]);
        Assert.Throws<EndOfStreamException>(() => RunBasic(handler));
        // Checked after both failing runs, so neither read left an XML file behind.
        Assert.False(File.Exists(XmlFile(xmlFile)));
    }

    [Fact]
    public void OutOfRangeXmlValueFailsBeforeAnyBinIsWritten()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(XmlFile("Buff/Buff.xml"))!);
        // 70000 is above 65535, the largest UInt16, so this BuffId cannot fit its field.
        File.WriteAllText(XmlFile("Buff/Buff.xml"), "<BuffTable><Buff><BuffId>70000</BuffId></Buff></BuffTable>");

        Assert.Throws<OverflowException>(() => RunBasic("BuffToBinClick"));
        Assert.False(File.Exists(BinFile("Buff.bin")));
    }
}
