/*
 * Moves four record tables between one binary file and four XML files in either direction.
 * ReadFromBinary and ImportFromXml each return a tuple of four arrays, and ExportToXml and
 * WriteToBinary take the same four arrays, so either reader can feed either writer. On the binary
 * side, one generic count-then-records loop reads every section, with a lambda per record type
 * supplying the fields, while the writer spells the same layout out field by field. On the XML
 * side, import matches only the child element names and field element names, not the root name. No
 * state is kept between calls.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the digimon encyclopedia between one little-endian binary file and four XML files, one
/// per section. The file holds four sections in this order, each an Int32 count followed by that
/// many records: encyclopedia options (UInt32 DigimonId, Int32 Option, 8 bytes), encyclopedia
/// exceptions (UInt32 DigimonId, 4 bytes), deck options (Int32 DeckId, Int32 Option, 8 bytes) and
/// deck compositions (Int32 DeckId, UInt32 DigimonId, 8 bytes). Every field is 4 bytes wide, so no
/// record carries alignment bytes.
/// </summary>
public static class DigimonBookPackage
{
    /// <summary>
    /// Record of the first section: DigimonId is read and written as UInt32 and Option as Int32, so
    /// a round trip keeps all 32 bits of each.
    /// </summary>
    public sealed class BookInfoEntry
    {
        public uint DigimonId { get; set; }
        public int Option { get; set; }
    }

    public sealed class EncyclopediaExceptionEntry
    {
        public uint DigimonId { get; set; }
    }

    public sealed class DeckOptionEntry
    {
        public int DeckId { get; set; }
        public int Option { get; set; }
    }

    public sealed class DeckCompositionEntry
    {
        public int DeckId { get; set; }
        public uint DigimonId { get; set; }
    }

    /// <summary>
    /// A negative count fails at the array allocation, and a short file throws
    /// EndOfStreamException. Bytes after the last section are not read.
    /// </summary>
    public static (BookInfoEntry[] BookInfos, EncyclopediaExceptionEntry[] Exceptions, DeckOptionEntry[] DeckOptions, DeckCompositionEntry[] DeckCompositions) ReadFromBinary(string inputFile)
    {
        using BinaryReader reader = new(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        // These four calls must stay in this order because each section's count starts where the
        // previous section ended. Object initializers run in textual order, so each lambda reads
        // fields in file order, and swapping DigimonId and Option here would exchange the two
        // values of every record.
        BookInfoEntry[] bookInfos = ReadSection(reader, () => new BookInfoEntry { DigimonId = reader.ReadUInt32(), Option = reader.ReadInt32() });
        EncyclopediaExceptionEntry[] exceptions = ReadSection(reader, () => new EncyclopediaExceptionEntry { DigimonId = reader.ReadUInt32() });
        DeckOptionEntry[] deckOptions = ReadSection(reader, () => new DeckOptionEntry { DeckId = reader.ReadInt32(), Option = reader.ReadInt32() });
        DeckCompositionEntry[] deckCompositions = ReadSection(reader, () => new DeckCompositionEntry { DeckId = reader.ReadInt32(), DigimonId = reader.ReadUInt32() });
        return (bookInfos, exceptions, deckOptions, deckCompositions);
    }

    public static void ExportToXml(string folderPath, BookInfoEntry[] bookInfos, EncyclopediaExceptionEntry[] exceptions, DeckOptionEntry[] deckOptions, DeckCompositionEntry[] deckCompositions)
    {
        // Creating the folder first lets the four saves below work on a new path; an existing
        // folder is kept.
        Directory.CreateDirectory(folderPath);

        // XElement writes each int or uint as culture-independent digits, for example an Option of
        // -5 is stored as the text -5, which ReadInt parses back unchanged.
        SaveXml(Path.Combine(folderPath, "BookInfo.xml"), new XElement("BookInfoTable",
            bookInfos.Select(entry => new XElement("BookInfo",
                new XElement("DigimonId", entry.DigimonId),
                new XElement("Option", entry.Option)))));

        SaveXml(Path.Combine(folderPath, "EncyclopediaException.xml"), new XElement("EncyclopediaExceptionTable",
            exceptions.Select(entry => new XElement("EncyclopediaException",
                new XElement("DigimonId", entry.DigimonId)))));

        SaveXml(Path.Combine(folderPath, "DeckOption.xml"), new XElement("DeckOptionTable",
            deckOptions.Select(entry => new XElement("DeckOption",
                new XElement("DeckId", entry.DeckId),
                new XElement("Option", entry.Option)))));

        SaveXml(Path.Combine(folderPath, "DeckComposition.xml"), new XElement("DeckCompositionTable",
            deckCompositions.Select(entry => new XElement("DeckComposition",
                new XElement("DeckId", entry.DeckId),
                new XElement("DigimonId", entry.DigimonId)))));
    }

    /// <summary>
    /// A missing field reads as 0. A value that is not an invariant-culture integer, or a negative
    /// one in an unsigned field, throws FormatException or OverflowException.
    /// </summary>
    public static (BookInfoEntry[] BookInfos, EncyclopediaExceptionEntry[] Exceptions, DeckOptionEntry[] DeckOptions, DeckCompositionEntry[] DeckCompositions) ImportFromXml(string folderPath)
    {
        // ToArray runs each query immediately, so a bad value throws here. A root with no matching
        // children gives an empty array.
        BookInfoEntry[] bookInfos = LoadElements(Path.Combine(folderPath, "BookInfo.xml"), "BookInfo")
            .Select(element => new BookInfoEntry { DigimonId = ReadUInt(element, "DigimonId"), Option = ReadInt(element, "Option") }).ToArray();
        EncyclopediaExceptionEntry[] exceptions = LoadElements(Path.Combine(folderPath, "EncyclopediaException.xml"), "EncyclopediaException")
            .Select(element => new EncyclopediaExceptionEntry { DigimonId = ReadUInt(element, "DigimonId") }).ToArray();
        DeckOptionEntry[] deckOptions = LoadElements(Path.Combine(folderPath, "DeckOption.xml"), "DeckOption")
            .Select(element => new DeckOptionEntry { DeckId = ReadInt(element, "DeckId"), Option = ReadInt(element, "Option") }).ToArray();
        DeckCompositionEntry[] deckCompositions = LoadElements(Path.Combine(folderPath, "DeckComposition.xml"), "DeckComposition")
            .Select(element => new DeckCompositionEntry { DeckId = ReadInt(element, "DeckId"), DigimonId = ReadUInt(element, "DigimonId") }).ToArray();
        return (bookInfos, exceptions, deckOptions, deckCompositions);
    }

    public static void WriteToBinary(string outputFile, BookInfoEntry[] bookInfos, EncyclopediaExceptionEntry[] exceptions, DeckOptionEntry[] deckOptions, DeckCompositionEntry[] deckCompositions)
    {
        // GetFullPath turns a bare file name into a path under the current directory, so
        // GetDirectoryName yields that directory rather than an empty string.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using BinaryWriter writer = new(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        // Sections and fields go out in the order ReadFromBinary takes them, each count first.
        writer.Write(bookInfos.Length);
        // BinaryWriter picks the 4-byte UInt32 or Int32 overload from each property's type, so
        // each record takes 8 bytes; a section of 3 records is 4 + 3 × 8 = 28 bytes.
        foreach (BookInfoEntry entry in bookInfos)
        {
            writer.Write(entry.DigimonId);
            writer.Write(entry.Option);
        }

        writer.Write(exceptions.Length);
        // Records here are 4 bytes each, so 2 exceptions take 4 + 2 × 4 = 12 bytes.
        foreach (EncyclopediaExceptionEntry entry in exceptions)
        {
            writer.Write(entry.DigimonId);
        }

        writer.Write(deckOptions.Length);
        // DeckId and Option are both Int32, so negative deck values survive the round trip as
        // written.
        foreach (DeckOptionEntry entry in deckOptions)
        {
            writer.Write(entry.DeckId);
            writer.Write(entry.Option);
        }

        writer.Write(deckCompositions.Length);
        // DeckId goes before DigimonId, matching the initializer order in ReadFromBinary.
        foreach (DeckCompositionEntry entry in deckCompositions)
        {
            writer.Write(entry.DeckId);
            writer.Write(entry.DigimonId);
        }
    }

    private static T[] ReadSection<T>(BinaryReader reader, Func<T> readEntry)
    {
        // The count read first sizes the array, and readEntry then pulls that many records from
        // the same reader, leaving it at the next section's count. A count of 0 gives an empty
        // array and reads nothing more.
        T[] entries = new T[reader.ReadInt32()];
        for (int i = 0; i < entries.Length; i++)
        {
            entries[i] = readEntry();
        }

        return entries;
    }

    private static void SaveXml(string path, XElement root)
    {
        // UTF8Encoding(false) writes no byte order mark, and Indent puts each element on its own
        // line.
        XmlWriterSettings settings = new()
        {
            Indent = true,
            Encoding = new System.Text.UTF8Encoding(false)
        };

        using XmlWriter writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }

    private static IEnumerable<XElement> LoadElements(string path, string elementName)
    {
        // Only direct children of the root with this exact name are returned. Children with other
        // names are skipped without error.
        return XDocument.Load(path).Root?.Elements(elementName) ?? Enumerable.Empty<XElement>();
    }

    private static int ReadInt(XElement element, string name)
    {
        // An element that is present but empty parses the empty string and throws FormatException.
        // The default integer style allows surrounding whitespace and a leading sign, so " 42 "
        // gives 42.
        return int.Parse(element.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }

    private static uint ReadUInt(XElement element, string name)
    {
        // Accepts 0 to 4294967295, the full UInt32 range that WriteToBinary stores. A larger value
        // throws OverflowException.
        return uint.Parse(element.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }
}
