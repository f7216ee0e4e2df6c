/*
 * Converts the character-creation table between one binary file and two XML files, one for tamer
 * rows and one for digimon rows. ReadFromBinary and WriteToBinary handle the same fields in the
 * same order, and each XML writer has a matching reader, so values pass through every form in
 * step. The binary holds the tamer block first and the digimon block second, and each block is led
 * by an Int32 row count. For that reason both arrays are read and written together. The static
 * class keeps no state between calls.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class CharCreateTablePackage
{
    /// <summary>
    /// Reads little-endian values strictly in record order with no seeking, so changing the order
    /// of any read shifts every field after it. A negative count makes the array allocation throw
    /// OverflowException. A file that ends early throws EndOfStreamException from the next numeric
    /// or boolean read.
    /// </summary>
    public static (TamerCreateEntry[] Tamers, DigimonCreateEntry[] Digimons) ReadFromBinary(string inputFile)
    {
        using var reader = new BinaryReader(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        var tamerCount = reader.ReadInt32();
        var tamers = new TamerCreateEntry[tamerCount];
        for (var i = 0; i < tamerCount; i++)
        {
            // Tamer record: UInt32 id, one byte each for Show and Enable (any nonzero byte reads
            // as true), Int32 SeasonType, a length-prefixed voice name, Int32 IconIndex, then the
            // costume list.
            var entry = new TamerCreateEntry
            {
                TableId = reader.ReadUInt32(),
                Show = reader.ReadBoolean(),
                Enable = reader.ReadBoolean(),
                SeasonType = reader.ReadInt32(),
                VoiceFile = ReadSizedAsciiString(reader),
                IconIndex = reader.ReadInt32(),
            };

            // Costume ids follow as an Int32 count and that many UInt32 values. A count of zero or
            // less adds none.
            var costumeCount = reader.ReadInt32();
            for (var j = 0; j < costumeCount; j++)
            {
                entry.CostumeItemIds.Add(reader.ReadUInt32());
            }

            tamers[i] = entry;
        }

        // The digimon block begins right after the last tamer's costume list. Its record has no
        // SeasonType, IconIndex or costume list.
        var digimonCount = reader.ReadInt32();
        var digimons = new DigimonCreateEntry[digimonCount];
        for (var i = 0; i < digimonCount; i++)
        {
            digimons[i] = new DigimonCreateEntry
            {
                TableId = reader.ReadUInt32(),
                Show = reader.ReadBoolean(),
                Enable = reader.ReadBoolean(),
                VoiceFile = ReadSizedAsciiString(reader),
            };
        }

        return (tamers, digimons);
    }

    /// <summary>
    /// Both directories are created before either file is written, so if the second directory
    /// cannot be made, neither XML file is written. CreateDirectory does nothing when the directory
    /// already exists, so both paths may share one folder.
    /// </summary>
    public static void ExportToXml(string tamerXmlPath, string digimonXmlPath, TamerCreateEntry[] tamers, DigimonCreateEntry[] digimons)
    {
        // GetDirectoryName returns an empty string for a bare file name, and CreateDirectory
        // throws on an empty string, so both paths are made full paths first.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(tamerXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(digimonXmlPath))!);

        WriteTamerXml(tamerXmlPath, tamers);
        WriteDigimonXml(digimonXmlPath, digimons);
    }

    public static (TamerCreateEntry[] Tamers, DigimonCreateEntry[] Digimons) ImportFromXml(string tamerXmlPath, string digimonXmlPath)
    {
        var tamers = ReadTamerXml(tamerXmlPath);
        var digimons = ReadDigimonXml(digimonXmlPath);
        return (tamers, digimons);
    }

    /// <summary>
    /// FileMode.Create truncates any existing file. Fields are written in exactly the order
    /// ReadFromBinary reads them.
    /// </summary>
    public static void WriteToBinary(string outputFile, TamerCreateEntry[] tamers, DigimonCreateEntry[] digimons)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using var writer = new BinaryWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        writer.Write(tamers.Length);
        foreach (var tamer in tamers)
        {
            writer.Write(tamer.TableId);
            writer.Write(tamer.Show);
            writer.Write(tamer.Enable);
            writer.Write(tamer.SeasonType);
            WriteSizedAsciiString(writer, tamer.VoiceFile);
            writer.Write(tamer.IconIndex);
            // The prefix is taken from the list itself, so it always matches the number of ids
            // written after it.
            writer.Write(tamer.CostumeItemIds.Count);
            foreach (var costumeId in tamer.CostumeItemIds)
            {
                writer.Write(costumeId);
            }
        }

        writer.Write(digimons.Length);
        foreach (var digimon in digimons)
        {
            writer.Write(digimon.TableId);
            writer.Write(digimon.Show);
            writer.Write(digimon.Enable);
            WriteSizedAsciiString(writer, digimon.VoiceFile);
        }
    }

    /// <summary>
    /// Writes indented UTF-8 without a byte-order mark. Numbers use the invariant culture so that
    /// ReadTamerXml parses them back the same way under any machine locale. Booleans are written as
    /// lower-case true or false, which ParseBool accepts.
    /// </summary>
    private static void WriteTamerXml(string path, IEnumerable<TamerCreateEntry> tamers)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(path, settings);
        writer.WriteStartDocument();
        writer.WriteStartElement("TamerCreateTable");

        foreach (var tamer in tamers)
        {
            writer.WriteStartElement("Tamer");
            writer.WriteElementString("TableId", tamer.TableId.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Show", tamer.Show ? "true" : "false");
            writer.WriteElementString("Enable", tamer.Enable ? "true" : "false");
            writer.WriteElementString("SeasonType", tamer.SeasonType.ToString(CultureInfo.InvariantCulture));
            WriteFullStringElement(writer, "VoiceFile", tamer.VoiceFile);
            writer.WriteElementString("IconIndex", tamer.IconIndex.ToString(CultureInfo.InvariantCulture));

            // WriteFullEndElement keeps an empty costume list as an open and close tag pair rather
            // than a self-closing tag. ReadTamerXml reads either form as no ids.
            writer.WriteStartElement("CostumeItems");
            foreach (var costumeId in tamer.CostumeItemIds)
            {
                writer.WriteElementString("ItemId", costumeId.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteFullEndElement();

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    private static void WriteDigimonXml(string path, IEnumerable<DigimonCreateEntry> digimons)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(path, settings);
        writer.WriteStartDocument();
        writer.WriteStartElement("DigimonCreateTable");

        foreach (var digimon in digimons)
        {
            writer.WriteStartElement("Digimon");
            writer.WriteElementString("TableId", digimon.TableId.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Show", digimon.Show ? "true" : "false");
            writer.WriteElementString("Enable", digimon.Enable ? "true" : "false");
            WriteFullStringElement(writer, "VoiceFile", digimon.VoiceFile);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// Only direct children of the root named Tamer are read, and other elements are ignored.
    /// Missing fields fall back to 0, false or an empty string through the helpers. A field that is
    /// present but whose text is not a number makes Parse throw, and the whole load fails.
    /// </summary>
    private static TamerCreateEntry[] ReadTamerXml(string path)
    {
        var doc = XDocument.Load(path);
        return doc.Root?.Elements("Tamer").Select(element =>
        {
            var entry = new TamerCreateEntry
            {
                TableId = ParseUInt(element, "TableId"),
                Show = ParseBool(element, "Show"),
                Enable = ParseBool(element, "Enable"),
                SeasonType = ParseInt(element, "SeasonType"),
                VoiceFile = ReadString(element, "VoiceFile"),
                IconIndex = ParseInt(element, "IconIndex"),
            };

            // A missing CostumeItems element counts as an empty list. Each ItemId must hold an
            // unsigned number: for example, "-1" throws OverflowException.
            foreach (var costumeElement in element.Element("CostumeItems")?.Elements("ItemId") ?? Enumerable.Empty<XElement>())
            {
                entry.CostumeItemIds.Add(uint.Parse(costumeElement.Value, CultureInfo.InvariantCulture));
            }

            return entry;
        }).ToArray() ?? Array.Empty<TamerCreateEntry>();
    }

    private static DigimonCreateEntry[] ReadDigimonXml(string path)
    {
        var doc = XDocument.Load(path);
        return doc.Root?.Elements("Digimon").Select(element => new DigimonCreateEntry
        {
            TableId = ParseUInt(element, "TableId"),
            Show = ParseBool(element, "Show"),
            Enable = ParseBool(element, "Enable"),
            VoiceFile = ReadString(element, "VoiceFile"),
        }).ToArray() ?? Array.Empty<DigimonCreateEntry>();
    }

    /// <summary>
    /// Reads an Int32 byte count, then that many ASCII bytes, and a count of zero or less reads
    /// nothing more. Trailing NULs are trimmed, so a stored count of 6 for "a.wav\0" yields
    /// "a.wav". Bytes above 127 decode as '?'.
    /// </summary>
    private static string ReadSizedAsciiString(BinaryReader reader)
    {
        var length = reader.ReadInt32();
        if (length <= 0)
        {
            return string.Empty;
        }

        var data = reader.ReadBytes(length);
        return Encoding.ASCII.GetString(data).TrimEnd('\0');
    }

    /// <summary>
    /// Writes the byte count of the text alone, with no NUL appended, so a value read with trailing
    /// NULs is written back shorter. Null and empty both write a count of 0 and no bytes.
    /// Characters outside ASCII are encoded as '?'.
    /// </summary>
    private static void WriteSizedAsciiString(BinaryWriter writer, string? value)
    {
        var data = Encoding.ASCII.GetBytes(value ?? string.Empty);
        writer.Write(data.Length);
        if (data.Length > 0)
        {
            writer.Write(data);
        }
    }

    private static string ReadString(XElement element, string name)
    {
        return (string?)element.Element(name) ?? string.Empty;
    }

    /// <summary>
    /// A missing element parses as 0. An element that is present but empty makes int.Parse throw
    /// FormatException.
    /// </summary>
    private static int ParseInt(XElement element, string name)
    {
        return int.Parse((string?)element.Element(name) ?? "0", CultureInfo.InvariantCulture);
    }

    private static uint ParseUInt(XElement element, string name)
    {
        return uint.Parse((string?)element.Element(name) ?? "0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Accepts "1" or "true" in any letter case as true. A missing element and any other text, such
    /// as "yes" or "0", give false.
    /// </summary>
    private static bool ParseBool(XElement element, string name)
    {
        var text = (string?)element.Element(name) ?? "false";
        return text.Equals("1", StringComparison.OrdinalIgnoreCase) ||
               text.Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Writes an open and close tag even for a null or empty value, so the element is always
    /// present and reads back as an empty string.
    /// </summary>
    private static void WriteFullStringElement(XmlWriter writer, string name, string? value)
    {
        writer.WriteStartElement(name);
        writer.WriteString(value ?? string.Empty);
        writer.WriteFullEndElement();
    }

    /// <summary>
    /// CostumeItemIds has no setter and starts empty, so readers add ids to the existing list
    /// rather than replacing it.
    /// </summary>
    public sealed class TamerCreateEntry
    {
        public uint TableId { get; set; }
        public bool Show { get; set; }
        public bool Enable { get; set; }
        public int SeasonType { get; set; }
        public string VoiceFile { get; set; } = string.Empty;
        public int IconIndex { get; set; }
        public List<uint> CostumeItemIds { get; } = new();
    }

    public sealed class DigimonCreateEntry
    {
        public uint TableId { get; set; }
        public bool Show { get; set; }
        public bool Enable { get; set; }
        public string VoiceFile { get; set; } = string.Empty;
    }
}
