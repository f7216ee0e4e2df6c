/*
 * Converts a server transfer table between a binary file and an XML file, in both directions.
 * ReadFromBinary decodes variable-length records into TransferServerEntry objects, each holding a
 * list of TransferLimitEntry type and value pairs. ExportToXml writes them as XML, ImportFromXml
 * parses that XML back, and WriteToBinary emits the layout ReadFromBinary consumes. Unlike the
 * scene readers, the XML readers here throw when a numeric or boolean element is missing.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class ServerTransferPackage
{
    /// <summary>
    /// One server record. On disk it is an int32 index, a one-byte flag, a length-prefixed name and
    /// a counted list of limits.
    /// </summary>
    public sealed class TransferServerEntry
    {
        public int ServerIndex { get; set; }
        public bool Enable { get; set; }
        public string ServerName { get; set; } = string.Empty;
        public List<TransferLimitEntry> Limits { get; } = [];
    }

    /// <summary>
    /// One limit, stored as an int32 type followed by a uint64 value: 12 bytes per limit.
    /// </summary>
    public sealed class TransferLimitEntry
    {
        public int LimitType { get; set; }
        public ulong LimitValue { get; set; }
    }

    /// <summary>
    /// Records vary in length because of the name and the limit list, so there are no fixed offsets
    /// and every field must be read in sequence. A negative count, a short string, or bytes left
    /// after the last record each raise an exception.
    /// </summary>
    public static TransferServerEntry[] ReadFromBinary(string inputPath)
    {
        using var reader = new BinaryReader(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read));

        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("ServerTransfer count cannot be negative.");

        var entries = new TransferServerEntry[count];
        for (var index = 0; index < count; index++)
        {
            // ReadBoolean consumes one byte and treats any nonzero value as true. The name follows
            // immediately after that byte.
            var entry = new TransferServerEntry
            {
                ServerIndex = reader.ReadInt32(),
                Enable = reader.ReadBoolean(),
                ServerName = ReadLengthPrefixedUnicodeString(reader)
            };

            var limitCount = reader.ReadInt32();
            if (limitCount < 0)
                throw new InvalidDataException($"ServerTransfer entry {entry.ServerIndex} has a negative limit count.");

            for (var limitIndex = 0; limitIndex < limitCount; limitIndex++)
            {
                entry.Limits.Add(new TransferLimitEntry
                {
                    LimitType = reader.ReadInt32(),
                    LimitValue = reader.ReadUInt64()
                });
            }

            entries[index] = entry;
        }

        // Leftover bytes mean some record did not match the expected layout.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"ServerTransfer.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return entries;
    }

    public static void ExportToXml(string xmlPath, TransferServerEntry[] entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(xmlPath))!);

        // XElement renders the Enable bool as "true" or "false", which bool.Parse in ImportFromXml
        // reads back. ServerName passes through SanitizeXmlString before it goes into the tree.
        var root = new XElement("ServerTransferTable",
            entries.Select(entry => new XElement("ServerTransfer",
                new XElement("ServerIndex", entry.ServerIndex.ToString(CultureInfo.InvariantCulture)),
                new XElement("Enable", entry.Enable),
                new XElement("ServerName", SanitizeXmlString(entry.ServerName)),
                new XElement("Limits",
                    entry.Limits.Select(limit => new XElement("Limit",
                        new XElement("LimitType", limit.LimitType.ToString(CultureInfo.InvariantCulture)),
                        new XElement("LimitValue", limit.LimitValue.ToString(CultureInfo.InvariantCulture))
                    ))
                )
            ))
        );

        SaveXml(xmlPath, root);
    }

    /// <summary>
    /// The root must be named ServerTransferTable, or an InvalidOperationException is thrown. An
    /// entry without a Limits element gets no limits. A missing ServerName gives an empty name, but
    /// a missing ServerIndex, Enable, LimitType or LimitValue throws.
    /// </summary>
    public static TransferServerEntry[] ImportFromXml(string xmlPath)
    {
        var doc = XDocument.Load(xmlPath);
        var root = doc.Element("ServerTransferTable") ?? throw new InvalidOperationException("ServerTransferTable root element not found.");

        var entries = new List<TransferServerEntry>();
        foreach (var element in root.Elements("ServerTransfer"))
        {
            var entry = new TransferServerEntry
            {
                ServerIndex = ReadInt(element, "ServerIndex"),
                Enable = ReadBool(element, "Enable"),
                ServerName = ReadString(element, "ServerName")
            };

            var limitsElement = element.Element("Limits");
            if (limitsElement is not null)
            {
                foreach (var limitElement in limitsElement.Elements("Limit"))
                {
                    entry.Limits.Add(new TransferLimitEntry
                    {
                        LimitType = ReadInt(limitElement, "LimitType"),
                        LimitValue = ReadUInt64(limitElement, "LimitValue")
                    });
                }
            }

            entries.Add(entry);
        }

        return entries.ToArray();
    }

    /// <summary>
    /// FileMode.Create replaces any existing file. Fields are written in exactly the order
    /// ReadFromBinary reads them.
    /// </summary>
    public static void WriteToBinary(string outputPath, TransferServerEntry[] entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

        using var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None));
        writer.Write(entries.Length);

        foreach (var entry in entries)
        {
            writer.Write(entry.ServerIndex);
            writer.Write(entry.Enable);
            WriteLengthPrefixedUnicodeString(writer, entry.ServerName);

            writer.Write(entry.Limits.Count);
            foreach (var limit in entry.Limits)
            {
                writer.Write(limit.LimitType);
                writer.Write(limit.LimitValue);
            }
        }
    }

    /// <summary>
    /// The prefix counts UTF-16 characters, not bytes, and no terminator follows: a prefix of 5 is
    /// followed by 10 bytes, and a prefix of 0 gives an empty string.
    /// </summary>
    private static string ReadLengthPrefixedUnicodeString(BinaryReader reader)
    {
        var length = reader.ReadInt32();
        if (length < 0)
            throw new InvalidDataException("Encountered negative ServerTransfer string length.");

        var bytes = reader.ReadBytes(length * sizeof(char));
        if (bytes.Length != length * sizeof(char))
            throw new EndOfStreamException("Unable to read the full ServerTransfer string payload.");

        return SanitizeXmlString(Encoding.Unicode.GetString(bytes));
    }

    /// <summary>
    /// Writes text.Length as the character count, then two bytes per character; "Alpha", for
    /// example, becomes 5 followed by 10 bytes. A null or empty name is written as just a 0 prefix.
    /// </summary>
    private static void WriteLengthPrefixedUnicodeString(BinaryWriter writer, string value)
    {
        var text = value ?? string.Empty;
        writer.Write(text.Length);

        if (text.Length > 0)
            writer.Write(Encoding.Unicode.GetBytes(text));
    }

    /// <summary>
    /// Writes indented UTF-8 without a byte order mark.
    /// </summary>
    private static void SaveXml(string path, XElement root)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false)
        };

        using var writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }

    /// <summary>
    /// Keeps XML-legal characters and both halves of a valid surrogate pair, and drops control
    /// characters and unpaired halves. Null becomes an empty sequence, so the lambda never sees
    /// null.
    /// </summary>
    private static string SanitizeXmlString(string value)
        => new string((value ?? string.Empty).Where((c, i) => XmlConvert.IsXmlChar(c) || char.IsSurrogatePair(value!, i) || (i > 0 && char.IsSurrogatePair(value!, i - 1))).ToArray());

    /// <summary>
    /// A missing element throws, and non-numeric text makes int.Parse throw a FormatException.
    /// </summary>
    private static int ReadInt(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return int.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    private static ulong ReadUInt64(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return ulong.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// bool.Parse accepts "true" or "false" in any case; "1" and "0" throw a FormatException.
    /// </summary>
    private static bool ReadBool(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return bool.Parse(element.Value);
    }

    private static string ReadString(XElement parent, string name)
        => parent.Element(name)?.Value ?? string.Empty;
}
