/*
 * Converts a table of grouped exchange entries between a binary file and one XML file. The binary
 * holds an Int32 group count, then for each group an Int32 entry count followed by fixed 276-byte
 * entries. No group-level field is stored, so a group's ItemType is derived from its first entry
 * on read and exists as its own value only in the XML. ImportFromXml uses the group's ItemType as
 * the fallback for any entry that omits its own. Item names are fixed 260-byte ASCII fields,
 * shared by reader and writer.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class DataExchangePackage
{
    /// <summary>
    /// Byte width of the name field. Names longer than this are cut on write.
    /// </summary>
    private const int ItemNameByteCount = 260;

    public sealed class ExchangeEntry
    {
        public int ItemIndex { get; set; }
        public int ItemType { get; set; }
        public int ItemCode { get; set; }
        public string ItemName { get; set; } = string.Empty;
        public ushort UseRank { get; set; }
        public ushort RequiredNumber { get; set; }
    }

    public sealed class ExchangeGroup
    {
        public int ItemType { get; set; }
        public List<ExchangeEntry> Entries { get; } = new();
    }

    /// <summary>
    /// Entry layout: three Int32 values, the 260-byte name, then two UInt16 values, which add up to
    /// 276 bytes. A negative group count throws on allocation, and a negative entry count reads no
    /// entries.
    /// </summary>
    public static ExchangeGroup[] ReadFromBinary(string inputFile)
    {
        using var reader = new BinaryReader(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        var groupCount = reader.ReadInt32();
        var groups = new ExchangeGroup[groupCount];

        for (var i = 0; i < groupCount; i++)
        {
            var entryCount = reader.ReadInt32();
            var group = new ExchangeGroup();

            for (var entryIndex = 0; entryIndex < entryCount; entryIndex++)
            {
                var entry = new ExchangeEntry
                {
                    ItemIndex = reader.ReadInt32(),
                    ItemType = reader.ReadInt32(),
                    ItemCode = reader.ReadInt32(),
                    ItemName = ReadFixedAsciiString(reader, ItemNameByteCount),
                    UseRank = reader.ReadUInt16(),
                    RequiredNumber = reader.ReadUInt16(),
                };

                // Only the first entry sets the group's ItemType, so a group whose later entries
                // carry a different ItemType still reports the first one. A group with no entries
                // keeps 0.
                if (entryIndex == 0)
                {
                    group.ItemType = entry.ItemType;
                }

                group.Entries.Add(entry);
            }

            groups[i] = group;
        }

        return groups;
    }

    /// <summary>
    /// Writes the group ItemType followed by an Entries element. WriteFullEndElement keeps an empty
    /// group's Entries as an open and close tag pair.
    /// </summary>
    public static void ExportToXml(string filePath, ExchangeGroup[] groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);

        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(filePath, settings);
        writer.WriteStartDocument();
        writer.WriteStartElement("DataExchangeTable");

        foreach (var group in groups)
        {
            writer.WriteStartElement("ExchangeGroup");
            writer.WriteElementString("ItemType", group.ItemType.ToString(CultureInfo.InvariantCulture));
            writer.WriteStartElement("Entries");

            foreach (var entry in group.Entries)
            {
                writer.WriteStartElement("ExchangeEntry");
                writer.WriteElementString("ItemIndex", entry.ItemIndex.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("ItemType", entry.ItemType.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("ItemCode", entry.ItemCode.ToString(CultureInfo.InvariantCulture));
                WriteFullStringElement(writer, "ItemName", entry.ItemName);
                writer.WriteElementString("UseRank", entry.UseRank.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("RequiredNumber", entry.RequiredNumber.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteFullEndElement();
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// Reads only root children named ExchangeGroup and their Entries/ExchangeEntry children, and a
    /// missing Entries element gives an empty group. An entry without its own ItemType takes the
    /// group's: in a group with ItemType 5, an entry missing that field gets ItemType 5.
    /// </summary>
    public static ExchangeGroup[] ImportFromXml(string filePath)
    {
        var doc = XDocument.Load(filePath);
        return doc.Root?.Elements("ExchangeGroup").Select(groupElement =>
        {
            var itemType = ParseInt(groupElement, "ItemType");
            var group = new ExchangeGroup
            {
                ItemType = itemType,
            };

            foreach (var entryElement in groupElement.Element("Entries")?.Elements("ExchangeEntry") ?? Enumerable.Empty<XElement>())
            {
                group.Entries.Add(new ExchangeEntry
                {
                    ItemIndex = ParseInt(entryElement, "ItemIndex"),
                    ItemType = ParseInt(entryElement, "ItemType", itemType),
                    ItemCode = ParseInt(entryElement, "ItemCode"),
                    ItemName = ReadString(entryElement, "ItemName"),
                    UseRank = ParseUShort(entryElement, "UseRank"),
                    RequiredNumber = ParseUShort(entryElement, "RequiredNumber"),
                });
            }

            return group;
        }).ToArray() ?? Array.Empty<ExchangeGroup>();
    }

    /// <summary>
    /// The group ItemType is not written, only entry counts and entries. So a group imported with
    /// ItemType 5 whose first entry has ItemType 7 reads back from binary with ItemType 7.
    /// </summary>
    public static void WriteToBinary(string outputFile, ExchangeGroup[] groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using var writer = new BinaryWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));
        writer.Write(groups.Length);

        foreach (var group in groups)
        {
            writer.Write(group.Entries.Count);
            foreach (var entry in group.Entries)
            {
                writer.Write(entry.ItemIndex);
                writer.Write(entry.ItemType);
                writer.Write(entry.ItemCode);
                WriteFixedAsciiString(writer, entry.ItemName, ItemNameByteCount);
                writer.Write(entry.UseRank);
                writer.Write(entry.RequiredNumber);
            }
        }
    }

    /// <summary>
    /// Cuts at the first zero byte, and a field with no zero byte decodes all 260 bytes. Bytes
    /// above 127 decode as '?'.
    /// </summary>
    private static string ReadFixedAsciiString(BinaryReader reader, int byteCount)
    {
        var data = reader.ReadBytes(byteCount);
        var terminator = Array.IndexOf(data, (byte)0);
        var length = terminator >= 0 ? terminator : data.Length;
        return Encoding.ASCII.GetString(data, 0, length);
    }

    /// <summary>
    /// Array.Resize pads with zero bytes or cuts the end, so exactly byteCount bytes are always
    /// written. For example, a 5-byte name gets 255 zero bytes after it, while a 300-byte name
    /// keeps only its first 260 bytes and has no terminator.
    /// </summary>
    private static void WriteFixedAsciiString(BinaryWriter writer, string? value, int byteCount)
    {
        var data = Encoding.ASCII.GetBytes(value ?? string.Empty);
        Array.Resize(ref data, byteCount);
        writer.Write(data);
    }

    private static string ReadString(XElement element, string name)
    {
        return (string?)element.Element(name) ?? string.Empty;
    }

    /// <summary>
    /// The fallback is formatted to text and parsed again, so missing elements go through the same
    /// parse path. An element that is present but empty still throws FormatException.
    /// </summary>
    private static int ParseInt(XElement element, string name, int fallback = 0)
    {
        var text = (string?)element.Element(name) ?? fallback.ToString(CultureInfo.InvariantCulture);
        return int.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A missing element gives 0. Negative values or values above 65535 throw OverflowException.
    /// </summary>
    private static ushort ParseUShort(XElement element, string name)
    {
        return ushort.Parse((string?)element.Element(name) ?? "0", CultureInfo.InvariantCulture);
    }

    private static void WriteFullStringElement(XmlWriter writer, string name, string? value)
    {
        writer.WriteStartElement(name);
        writer.WriteString(value ?? string.Empty);
        writer.WriteFullEndElement();
    }
}
