/*
 * Writes small Event and Gotcha packages to their BIN input with the package writers. It runs the
 * form handlers to split each BIN into XML files, checks one field per file, then runs the reverse
 * handler and requires the rebuilt BIN to match the input byte for byte. The same sample BINs are
 * then damaged with a trailing byte, a cut end or a negative count, or their exported XML is given
 * a non-numeric value. Each failure must throw its own exception type and leave no output file.
 */
using System.Xml.Linq;
using BinXmlConverter.Classes;
using Xunit;

namespace BinXmlConverter.Tests;

/// <summary>
/// The Event and Gotcha packages: each BIN goes to its XML files and back through the handler
/// names the form passes, and a BIN or XML that does not follow the layout is rejected.
/// </summary>
public class EventGotchaTests : ConverterTestBase
{
    /// <summary>
    /// Reads the row elements under the root in document order and returns the text of each row's
    /// named child. A row without that child ends in a NullReferenceException instead of being
    /// skipped.
    /// </summary>
    private static string[] Values(string xmlPath, string row, string field) =>
        XDocument.Load(xmlPath).Root!.Elements(row).Select(e => e.Element(field)!.Value).ToArray();

    /// <summary>
    /// Every section gets two rows with distinct values, so each exported XML file can be told
    /// apart by its numbers.
    /// </summary>
    private static void WriteEventBin() => EventTotal.WriteToBinary(DataFile("Event.bin"), new EventTotal.Package
    {
        AttendenceTimes = [new() { Time = 30 }, new() { Time = 60 }],
        Events = [new() { Day = 1 }, new() { Day = 2 }],
        MensalEvents = [new() { Month = 3 }, new() { Month = 4 }],
        MonthlyEvents = [new() { Month = 5 }, new() { Month = 6 }],
        TimeEvents = [new() { Time = 1200 }, new() { Time = 1800 }],
        Event100Days = [new() { Day = 99 }, new() { Day = 100 }],
    });

    private static void WriteGotchaBin() => GotchaPackage.WriteToBinary(DataFile("Gotcha.bin"), new GotchaPackage.Package
    {
        Gotchas = [new() { GotchaId = 7 }, new() { GotchaId = 8 }],
        Items = [new() { ItemId = 100, Amount = 1 }, new() { ItemId = 101, Amount = 2 }],
        RareItems = [new() { ItemId = 200, Amount = 3 }, new() { ItemId = 201, Amount = 4 }],
        MysteryItems = [new() { ItemId = 300, Amount = 5 }, new() { ItemId = 301, Amount = 6 }],
        MysteryCoins = [new() { ItemId = 400, Amount = 7 }, new() { ItemId = 401, Amount = 8 }],
    });

    [Fact]
    public void EventConvertsBothWays()
    {
        WriteEventBin();

        // RunBasic gets the handler by its name as a string, so a renamed handler breaks only at
        // run time.
        RunBasic("EventToXml_Click");
        Assert.Equal(["30", "60"], Values(XmlFile("Event/AttendenceTime.xml"), "AttendenceTime", "Time"));
        Assert.Equal(["1", "2"], Values(XmlFile("Event/Event.xml"), "Event", "Day"));
        Assert.Equal(["3", "4"], Values(XmlFile("Event/MensalEvent.xml"), "MensalEvent", "Month"));
        Assert.Equal(["5", "6"], Values(XmlFile("Event/MonthlyEvent.xml"), "MonthlyEvent", "Month"));
        Assert.Equal(["1200", "1800"], Values(XmlFile("Event/TimeEvent.xml"), "TimeEvent", "Time"));
        Assert.Equal(["99", "100"], Values(XmlFile("Event/Event100Days.xml"), "Event100Days", "Day"));

        RunBasic("EventToBin_Click");
        // The test writes its input to DataFile and reads the handler's output from BinFile, so
        // equal bytes mean no field was lost on the way through XML.
        Assert.Equal(File.ReadAllBytes(DataFile("Event.bin")), File.ReadAllBytes(BinFile("Event.bin")));
    }

    [Fact]
    public void GotchaConvertsBothWays()
    {
        WriteGotchaBin();

        RunBasic("GotchaToXml_Click");
        Assert.Equal(["7", "8"], Values(XmlFile("Gotcha/Gotcha.xml"), "Gotcha", "GotchaId"));
        Assert.Equal(["100", "101"], Values(XmlFile("Gotcha/GotchaItems.xml"), "Item", "ItemId"));
        Assert.Equal(["3", "4"], Values(XmlFile("Gotcha/GotchaRareItems.xml"), "Item", "Amount"));
        Assert.Equal(["300", "301"], Values(XmlFile("Gotcha/GotchaMysteryItems.xml"), "Item", "ItemId"));
        Assert.Equal(["7", "8"], Values(XmlFile("Gotcha/GotchaMysteryCoins.xml"), "Item", "Amount"));

        RunBasic("GotchaToBin_Click");
        Assert.Equal(File.ReadAllBytes(DataFile("Gotcha.bin")), File.ReadAllBytes(BinFile("Gotcha.bin")));
    }

    [Theory]
    [InlineData("Event.bin", "EventToXml_Click", "Event/Event.xml")]
    [InlineData("Gotcha.bin", "GotchaToXml_Click", "Gotcha/Gotcha.xml")]
    public void BinThatDoesNotFollowTheLayoutIsRejected(string binName, string handler, string xmlPath)
    {
        // Each case first rebuilds a valid BIN, so good always holds bytes the reader accepts.
        if (binName == "Event.bin") WriteEventBin(); else WriteGotchaBin();
        var good = File.ReadAllBytes(DataFile(binName));

        // One zero byte after the last section: every section still parses, and the leftover byte
        // is what the reader reports.
        File.WriteAllBytes(DataFile(binName), good.Concat(new byte[] { 0 }).ToArray());
        Assert.Contains("not fully consumed", Assert.Throws<InvalidDataException>(() => RunBasic(handler)).Message);

        // Dropping the last 2 bytes cuts the final row short, so reading runs past the end of the
        // stream.
        File.WriteAllBytes(DataFile(binName), good.Take(good.Length - 2).ToArray());
        Assert.Throws<EndOfStreamException>(() => RunBasic(handler));

        // The last section's count made negative.
        var negative = good.ToArray();
        // The offset steps back over the last section's two rows and its 4-byte count. The shown
        // writes give 8 bytes of Event100Days rows and 16 of MysteryCoins rows, so for Event the
        // -1 lands at Length - 12.
        BitConverter.GetBytes(-1).CopyTo(negative, good.Length - 4 - (binName == "Event.bin" ? 8 : 16));
        File.WriteAllBytes(DataFile(binName), negative);
        Assert.Throws<OverflowException>(() => RunBasic(handler));

        // None of the three failed runs may leave the package's first XML file behind.
        Assert.False(File.Exists(XmlFile(xmlPath)));
    }

    [Fact]
    public void ABadXmlNumberStopsTheBinWrite()
    {
        WriteEventBin();
        RunBasic("EventToXml_Click");
        // Only TimeEvent.xml is replaced, and "noon" cannot be parsed as a number, so the rebuild
        // throws FormatException.
        File.WriteAllText(XmlFile("Event/TimeEvent.xml"), "<TimeEventTable><TimeEvent><Time>noon</Time></TimeEvent></TimeEventTable>");
        Assert.Throws<FormatException>(() => RunBasic("EventToBin_Click"));

        WriteGotchaBin();
        RunBasic("GotchaToXml_Click");
        File.WriteAllText(XmlFile("Gotcha/GotchaMysteryCoins.xml"), "<GotchaMysteryCoinsTable><Item><ItemId>400</ItemId><Amount>x</Amount></Item></GotchaMysteryCoinsTable>");
        Assert.Throws<FormatException>(() => RunBasic("GotchaToBin_Click"));

        // Neither failed rebuild may leave a BIN in the output folder.
        Assert.False(File.Exists(BinFile("Event.bin")));
        Assert.False(File.Exists(BinFile("Gotcha.bin")));
    }
}
