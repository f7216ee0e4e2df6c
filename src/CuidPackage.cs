/*
 * Converts a table of names between one binary file and two XML files: one list pairs each name
 * with an Int32 message type, the other holds names alone. In binary, each name is a fixed
 * 32-character UTF-16 field, so ReadFixedUnicodeString and WriteFixedUnicodeString must agree on
 * that width for the records to line up. WriteToBinary lower-cases every name, so mixed-case names
 * imported from XML come back lower-case after a round trip. Both lists live in one binary file,
 * with the id list first.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class CuidPackage
{
    /// <summary>
    /// Width in UTF-16 code units, so each name field takes 64 bytes.
    /// </summary>
    private const int NameCharCount = 32;

    public sealed class CuidIdEntry
    {
        public string Name { get; set; } = string.Empty;
        public int MessageType { get; set; }
    }

    public sealed class CuidChatEntry
    {
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Names carry no length prefix. After its Int32 count, each id record is exactly 68 bytes (64
    /// for the name and 4 for the type), and each chat record is 64 bytes.
    /// </summary>
    public static (CuidIdEntry[] Ids, CuidChatEntry[] Chats) ReadFromBinary(string inputFile)
    {
        using var reader = new BinaryReader(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        var idCount = reader.ReadInt32();
        var ids = new CuidIdEntry[idCount];
        for (var i = 0; i < idCount; i++)
        {
            ids[i] = new CuidIdEntry
            {
                Name = ReadFixedUnicodeString(reader, NameCharCount),
                MessageType = reader.ReadInt32(),
            };
        }

        var chatCount = reader.ReadInt32();
        var chats = new CuidChatEntry[chatCount];
        for (var i = 0; i < chatCount; i++)
        {
            chats[i] = new CuidChatEntry
            {
                Name = ReadFixedUnicodeString(reader, NameCharCount),
            };
        }

        return (ids, chats);
    }

    /// <summary>
    /// Both directories are made before either file is written.
    /// </summary>
    public static void ExportToXml(string idXmlPath, string chatXmlPath, CuidIdEntry[] ids, CuidChatEntry[] chats)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(idXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(chatXmlPath))!);

        WriteIdXml(idXmlPath, ids);
        WriteChatXml(chatXmlPath, chats);
    }

    public static (CuidIdEntry[] Ids, CuidChatEntry[] Chats) ImportFromXml(string idXmlPath, string chatXmlPath)
    {
        var ids = ReadIdXml(idXmlPath);
        var chats = ReadChatXml(chatXmlPath);
        return (ids, chats);
    }

    /// <summary>
    /// Names are lower-cased with invariant rules and cut to 32 code units. A 40-character name
    /// keeps only its first 32, and a name of exactly 32 characters is stored with no NUL after it.
    /// </summary>
    public static void WriteToBinary(string outputFile, CuidIdEntry[] ids, CuidChatEntry[] chats)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using var writer = new BinaryWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        writer.Write(ids.Length);
        foreach (var entry in ids)
        {
            WriteFixedUnicodeString(writer, (entry.Name ?? string.Empty).ToLowerInvariant(), NameCharCount);
            writer.Write(entry.MessageType);
        }

        writer.Write(chats.Length);
        foreach (var entry in chats)
        {
            WriteFixedUnicodeString(writer, (entry.Name ?? string.Empty).ToLowerInvariant(), NameCharCount);
        }
    }

    /// <summary>
    /// Writes indented UTF-8 without a byte-order mark. MessageType uses the invariant culture so
    /// that ParseInt reads it back unchanged.
    /// </summary>
    private static void WriteIdXml(string path, IEnumerable<CuidIdEntry> ids)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(path, settings);
        writer.WriteStartDocument();
        writer.WriteStartElement("CuidIdTable");

        foreach (var entry in ids)
        {
            writer.WriteStartElement("CuidId");
            WriteFullStringElement(writer, "Name", entry.Name);
            writer.WriteElementString("MessageType", entry.MessageType.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    private static void WriteChatXml(string path, IEnumerable<CuidChatEntry> chats)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(path, settings);
        writer.WriteStartDocument();
        writer.WriteStartElement("CuidChatTable");

        foreach (var entry in chats)
        {
            writer.WriteStartElement("CuidChat");
            WriteFullStringElement(writer, "Name", entry.Name);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// Only root children named CuidId are read. A missing Name gives an empty string, and a
    /// missing MessageType gives 0.
    /// </summary>
    private static CuidIdEntry[] ReadIdXml(string path)
    {
        var doc = XDocument.Load(path);
        return doc.Root?.Elements("CuidId").Select(element => new CuidIdEntry
        {
            Name = ReadString(element, "Name"),
            MessageType = ParseInt(element, "MessageType"),
        }).ToArray() ?? Array.Empty<CuidIdEntry>();
    }

    private static CuidChatEntry[] ReadChatXml(string path)
    {
        var doc = XDocument.Load(path);
        return doc.Root?.Elements("CuidChat").Select(element => new CuidChatEntry
        {
            Name = ReadString(element, "Name"),
        }).ToArray() ?? Array.Empty<CuidChatEntry>();
    }

    /// <summary>
    /// Decodes charCount * 2 bytes as UTF-16 and cuts at the first NUL, so a field filled with all
    /// 32 characters has no NUL and is returned whole. If the stream ends early, ReadBytes returns
    /// fewer bytes and the shorter text is used.
    /// </summary>
    private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
    {
        var data = reader.ReadBytes(charCount * 2);
        var text = Encoding.Unicode.GetString(data);
        var terminator = text.IndexOf('\0');
        return terminator >= 0 ? text.Substring(0, terminator) : text;
    }

    /// <summary>
    /// Always writes exactly charCount code units, padding with NULs. BinaryWriter writes each
    /// ushort little-endian, which matches the Encoding.Unicode decode on read. For example, "abc"
    /// writes 3 units and then 29 zero units, 64 bytes in all.
    /// </summary>
    private static void WriteFixedUnicodeString(BinaryWriter writer, string value, int charCount)
    {
        var normalized = value ?? string.Empty;
        var copyCount = Math.Min(normalized.Length, charCount);
        for (var i = 0; i < charCount; i++)
        {
            var ch = i < copyCount ? normalized[i] : '\0';
            writer.Write((ushort)ch);
        }
    }

    private static string ReadString(XElement element, string name)
    {
        return (string?)element.Element(name) ?? string.Empty;
    }

    /// <summary>
    /// A missing element parses as 0. Text that is present but not numeric throws FormatException.
    /// </summary>
    private static int ParseInt(XElement element, string name)
    {
        return int.Parse((string?)element.Element(name) ?? "0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Writes both tags even for an empty value, so the Name element is always present in the
    /// output.
    /// </summary>
    private static void WriteFullStringElement(XmlWriter writer, string name, string? value)
    {
        writer.WriteStartElement(name);
        writer.WriteString(value ?? string.Empty);
        writer.WriteFullEndElement();
    }
}
