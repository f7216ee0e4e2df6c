using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the map list. Binary layout: an Int32 map count, then per map a UInt32 map id, Int32
/// width, Int32 height, a description of 128 UTF-16 code units (256 bytes), Int32 fatigue and a
/// one-byte battle-tag flag, 273 bytes in all.
/// </summary>
public static class MapListPackage
{
    /// <summary>
    /// Width in UTF-16 characters, the same as the map region descriptions.
    /// </summary>
    private const int DescriptionLength = 128;

    public sealed class MapListInfo
    {
        public uint s_dwMapID { get; set; }
        public int s_nWidth { get; set; }
        public int s_nHeight { get; set; }
        public string s_szDescription { get; set; } = string.Empty;
        public int s_nFatigue { get; set; }
        public bool s_bBattleTag { get; set; }
    }

    public static MapListInfo[] ReadFromBinary(string inputFile)
    {
        using var reader = new BinaryReader(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        var count = reader.ReadInt32();
        // A negative count is reported as corrupt data before it sizes the array.
        if (count < 0)
            throw new InvalidDataException($"MapList count cannot be negative: {count}.");

        var maps = new MapListInfo[count];
        for (var i = 0; i < count; i++)
        {
            maps[i] = new MapListInfo
            {
                s_dwMapID = reader.ReadUInt32(),
                s_nWidth = reader.ReadInt32(),
                s_nHeight = reader.ReadInt32(),
                s_szDescription = ReadFixedUnicodeString(reader, DescriptionLength),
                s_nFatigue = reader.ReadInt32(),
                // bool takes one byte; any nonzero byte reads as true.
                s_bBattleTag = reader.ReadBoolean(),
            };
        }

        // Leftover bytes mean the count and the content disagree, so the read fails instead of
        // dropping the tail.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"MapList.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return maps;
    }

    public static void ExportToXml(string outputFile, MapListInfo[] maps)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(outputFile, settings);
        writer.WriteStartDocument();
        writer.WriteStartElement("MapListTable");

        foreach (var map in maps)
        {
            writer.WriteStartElement("Map");
            writer.WriteElementString("s_dwMapID", map.s_dwMapID.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("s_nWidth", map.s_nWidth.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("s_nHeight", map.s_nHeight.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("s_szDescription", map.s_szDescription);
            writer.WriteElementString("s_nFatigue", map.s_nFatigue.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("s_bBattleTag", map.s_bBattleTag ? "true" : "false");
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// A missing root gives an empty list and a missing description reads as empty. A missing,
    /// non-numeric or out-of-range number throws, and so does a flag other than true or false.
    /// </summary>
    public static MapListInfo[] ImportFromXml(string inputFile)
    {
        var doc = XDocument.Load(inputFile);
        return doc.Root?.Elements("Map").Select(element => new MapListInfo
        {
            s_dwMapID = uint.Parse(Value(element, "s_dwMapID"), CultureInfo.InvariantCulture),
            s_nWidth = ReadInt(element, "s_nWidth"),
            s_nHeight = ReadInt(element, "s_nHeight"),
            s_szDescription = element.Element("s_szDescription")?.Value ?? string.Empty,
            s_nFatigue = ReadInt(element, "s_nFatigue"),
            s_bBattleTag = bool.Parse(Value(element, "s_bBattleTag")),
        }).ToArray() ?? [];
    }

    public static void WriteToBinary(string outputFile, MapListInfo[] maps)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using var writer = new BinaryWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));
        writer.Write(maps.Length);

        foreach (var map in maps)
        {
            writer.Write(map.s_dwMapID);
            writer.Write(map.s_nWidth);
            writer.Write(map.s_nHeight);
            WriteFixedUnicodeString(writer, map.s_szDescription, DescriptionLength);
            writer.Write(map.s_nFatigue);
            writer.Write(map.s_bBattleTag);
        }
    }

    private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
    {
        // The text is read up to its first NUL, so the padding and anything left after the NUL do
        // not go into the XML. ReadBytes returns fewer bytes at the end of the stream; the fatigue
        // read that follows then throws EndOfStreamException, so a truncated description still
        // fails the read.
        var text = Encoding.Unicode.GetString(reader.ReadBytes(charCount * 2));
        var terminator = text.IndexOf('\0');
        return terminator >= 0 ? text.Substring(0, terminator) : text;
    }

    private static void WriteFixedUnicodeString(BinaryWriter writer, string value, int charCount)
    {
        // Text longer than the field is cut off; shorter text leaves the rest of the new array
        // zero.
        var bytes = Encoding.Unicode.GetBytes((value ?? string.Empty).TrimEnd('\0'));
        var buffer = new byte[charCount * 2];
        Array.Copy(bytes, buffer, Math.Min(bytes.Length, buffer.Length));
        writer.Write(buffer);
    }

    private static string Value(XElement parent, string name)
    {
        return (parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.")).Value;
    }

    private static int ReadInt(XElement parent, string name)
    {
        return int.Parse(Value(parent, name), CultureInfo.InvariantCulture);
    }
}
