using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the event package. Event.bin holds six sections in the order of its XML files:
/// attendance times, daily events, mensal events, monthly events, time events and 100-day events.
/// Each section is an Int32 count followed by that many records, and each record is one Int32:
/// the time of an attendance, the day of a daily event, the month of a mensal or a monthly event,
/// the time of a time event and the day of a 100-day event. Two records in every section come to
/// 6 × (4 + 2 × 4) = 72 bytes.
/// </summary>
public static class EventTotal
{
    public sealed class AttendenceTimeEntry
    {
        public int Time { get; set; }
    }

    public sealed class EventEntry
    {
        public int Day { get; set; }
    }

    public sealed class MensalEventEntry
    {
        public int Month { get; set; }
    }

    public sealed class MonthlyEventEntry
    {
        public int Month { get; set; }
    }

    public sealed class TimeEventEntry
    {
        public int Time { get; set; }
    }

    public sealed class Event100DaysEntry
    {
        public int Day { get; set; }
    }

    public sealed class Package
    {
        public AttendenceTimeEntry[] AttendenceTimes { get; set; } = [];
        public EventEntry[] Events { get; set; } = [];
        public MensalEventEntry[] MensalEvents { get; set; } = [];
        public MonthlyEventEntry[] MonthlyEvents { get; set; } = [];
        public TimeEventEntry[] TimeEvents { get; set; } = [];
        public Event100DaysEntry[] Event100Days { get; set; } = [];
    }

    /// <summary>
    /// Reads the six sections in file order. A negative count fails at the array allocation, a
    /// file cut short throws EndOfStreamException, and bytes left after the last section throw
    /// InvalidDataException, since they mean the file does not follow the layout above.
    /// </summary>
    public static Package ReadFromBinary(string inputFile)
    {
        using var reader = new BinaryReader(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        // Initializers run in order, which is the section order on disk.
        var package = new Package
        {
            AttendenceTimes = ReadSection(reader, () => new AttendenceTimeEntry { Time = reader.ReadInt32() }),
            Events = ReadSection(reader, () => new EventEntry { Day = reader.ReadInt32() }),
            MensalEvents = ReadSection(reader, () => new MensalEventEntry { Month = reader.ReadInt32() }),
            MonthlyEvents = ReadSection(reader, () => new MonthlyEventEntry { Month = reader.ReadInt32() }),
            TimeEvents = ReadSection(reader, () => new TimeEventEntry { Time = reader.ReadInt32() }),
            Event100Days = ReadSection(reader, () => new Event100DaysEntry { Day = reader.ReadInt32() }),
        };

        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"Event.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return package;
    }

    /// <summary>
    /// Writes the six XML files of the profile into outputDirectory, one table per section.
    /// </summary>
    public static void ExportToXml(string outputDirectory, Package package)
    {
        Directory.CreateDirectory(outputDirectory);

        SaveSection(outputDirectory, "AttendenceTime", package.AttendenceTimes, entry => IntElement("Time", entry.Time));
        SaveSection(outputDirectory, "Event", package.Events, entry => IntElement("Day", entry.Day));
        SaveSection(outputDirectory, "MensalEvent", package.MensalEvents, entry => IntElement("Month", entry.Month));
        SaveSection(outputDirectory, "MonthlyEvent", package.MonthlyEvents, entry => IntElement("Month", entry.Month));
        SaveSection(outputDirectory, "TimeEvent", package.TimeEvents, entry => IntElement("Time", entry.Time));
        SaveSection(outputDirectory, "Event100Days", package.Event100Days, entry => IntElement("Day", entry.Day));
    }

    /// <summary>
    /// Reads the six XML files back from inputDirectory. A row without its field reads as 0, and a
    /// non-numeric or out-of-range value throws from int.Parse.
    /// </summary>
    public static Package ImportFromXml(string inputDirectory)
    {
        return new Package
        {
            AttendenceTimes = Rows(inputDirectory, "AttendenceTime").Select(row => new AttendenceTimeEntry { Time = ReadInt(row, "Time") }).ToArray(),
            Events = Rows(inputDirectory, "Event").Select(row => new EventEntry { Day = ReadInt(row, "Day") }).ToArray(),
            MensalEvents = Rows(inputDirectory, "MensalEvent").Select(row => new MensalEventEntry { Month = ReadInt(row, "Month") }).ToArray(),
            MonthlyEvents = Rows(inputDirectory, "MonthlyEvent").Select(row => new MonthlyEventEntry { Month = ReadInt(row, "Month") }).ToArray(),
            TimeEvents = Rows(inputDirectory, "TimeEvent").Select(row => new TimeEventEntry { Time = ReadInt(row, "Time") }).ToArray(),
            Event100Days = Rows(inputDirectory, "Event100Days").Select(row => new Event100DaysEntry { Day = ReadInt(row, "Day") }).ToArray(),
        };
    }

    /// <summary>
    /// Writes the sections in the order ReadFromBinary reads them, each count taken from its array.
    /// </summary>
    public static void WriteToBinary(string outputFile, Package package)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using var writer = new BinaryWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        WriteSection(writer, package.AttendenceTimes, entry => writer.Write(entry.Time));
        WriteSection(writer, package.Events, entry => writer.Write(entry.Day));
        WriteSection(writer, package.MensalEvents, entry => writer.Write(entry.Month));
        WriteSection(writer, package.MonthlyEvents, entry => writer.Write(entry.Month));
        WriteSection(writer, package.TimeEvents, entry => writer.Write(entry.Time));
        WriteSection(writer, package.Event100Days, entry => writer.Write(entry.Day));
    }

    private static T[] ReadSection<T>(BinaryReader reader, Func<T> readRecord)
    {
        var records = new T[reader.ReadInt32()];
        for (var i = 0; i < records.Length; i++)
            records[i] = readRecord();
        return records;
    }

    private static void WriteSection<T>(BinaryWriter writer, T[] records, Action<T> writeRecord)
    {
        writer.Write(records.Length);
        foreach (var record in records)
            writeRecord(record);
    }

    /// <summary>
    /// The &lt;Name&gt; rows of &lt;Name&gt;.xml, as SaveSection writes them.
    /// </summary>
    private static IEnumerable<XElement> Rows(string inputDirectory, string sectionName)
    {
        return XDocument.Load(Path.Combine(inputDirectory, sectionName + ".xml")).Root?.Elements(sectionName) ?? [];
    }

    private static XElement IntElement(string name, int value)
    {
        return new XElement(name, value.ToString(CultureInfo.InvariantCulture));
    }

    private static int ReadInt(XElement element, string name)
    {
        return int.Parse((string?)element.Element(name) ?? "0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Writes &lt;Name&gt;.xml: a &lt;Name&gt;Table root with one &lt;Name&gt; row per record.
    /// </summary>
    private static void SaveSection<T>(string outputDirectory, string sectionName, IEnumerable<T> records, Func<T, XElement> field)
    {
        using var writer = XmlWriter.Create(Path.Combine(outputDirectory, sectionName + ".xml"), new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        });
        new XElement(sectionName + "Table", records.Select(record => new XElement(sectionName, field(record)))).Save(writer);
    }
}
