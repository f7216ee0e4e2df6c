/*
 * Converts UI layout records between one little-endian binary file and two XML files. The binary
 * holds two count-prefixed sections, attribute entries and then nature entries. Each entry is a
 * 32-bit id, a 128-byte NUL-padded ASCII path and four 32-bit integers, and nature entries add a
 * 32-bit float angle. ReadFromBinary and ImportFromXml build a NewElementData, and WriteToBinary
 * and ExportToXml serialize one, with one XML file per section. Paths pass through CleanString on
 * every read and binary write, so only the text before the first NUL is carried.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class NewElementPackage
{
    /// <summary>
    /// Byte width of the path field in both record kinds. An attribute record totals 4 + 128 + 16 =
    /// 148 bytes, and a nature record totals 152 bytes with its angle.
    /// </summary>
    private const int PathLength = 128;

    public sealed class NewElementData
    {
        public List<AttributeTypeUiEntry> AttributeTypes { get; } = new();
        public List<NatureTypeUiEntry> NatureTypes { get; } = new();
    }

    public sealed class AttributeTypeUiEntry
    {
        public uint AttributeId { get; set; }
        public string Path { get; set; } = string.Empty;
        public int X { get; set; }
        public int Y { get; set; }
        public int BarX { get; set; }
        public int BarY { get; set; }
    }

    public sealed class NatureTypeUiEntry
    {
        public uint NatureId { get; set; }
        public string Path { get; set; } = string.Empty;
        public int X { get; set; }
        public int Y { get; set; }
        public int GaugeX { get; set; }
        public int GaugeY { get; set; }
        public float Angle { get; set; }
    }

    /// <summary>
    /// Fields are read strictly in layout order. A truncated file throws EndOfStreamException at
    /// the next numeric read, and trailing bytes are ignored.
    /// </summary>
    public static NewElementData ReadFromBinary(string filePath)
    {
        using BinaryReader reader = new(File.OpenRead(filePath));

        NewElementData data = new();

        int attributeCount = reader.ReadInt32();
        for (int i = 0; i < attributeCount; i++)
        {
            AttributeTypeUiEntry entry = new()
            {
                AttributeId = reader.ReadUInt32(),
                Path = ReadFixedAsciiString(reader, PathLength),
                X = reader.ReadInt32(),
                Y = reader.ReadInt32(),
                BarX = reader.ReadInt32(),
                BarY = reader.ReadInt32()
            };

            data.AttributeTypes.Add(entry);
        }

        int natureCount = reader.ReadInt32();
        for (int i = 0; i < natureCount; i++)
        {
            NatureTypeUiEntry entry = new()
            {
                NatureId = reader.ReadUInt32(),
                Path = ReadFixedAsciiString(reader, PathLength),
                X = reader.ReadInt32(),
                Y = reader.ReadInt32(),
                GaugeX = reader.ReadInt32(),
                GaugeY = reader.ReadInt32(),
                Angle = reader.ReadSingle()
            };

            data.NatureTypes.Add(entry);
        }

        return data;
    }

    /// <summary>
    /// FileMode.Create truncates any existing file. Nothing in a record marks field boundaries, so
    /// the write order must match ReadFromBinary exactly.
    /// </summary>
    public static void WriteToBinary(NewElementData data, string filePath)
    {
        using BinaryWriter writer = new(File.Open(filePath, FileMode.Create, FileAccess.Write));

        writer.Write(data.AttributeTypes.Count);
        foreach (AttributeTypeUiEntry entry in data.AttributeTypes)
        {
            writer.Write(entry.AttributeId);
            WriteFixedAsciiString(writer, entry.Path, PathLength);
            writer.Write(entry.X);
            writer.Write(entry.Y);
            writer.Write(entry.BarX);
            writer.Write(entry.BarY);
        }

        writer.Write(data.NatureTypes.Count);
        foreach (NatureTypeUiEntry entry in data.NatureTypes)
        {
            writer.Write(entry.NatureId);
            WriteFixedAsciiString(writer, entry.Path, PathLength);
            writer.Write(entry.X);
            writer.Write(entry.Y);
            writer.Write(entry.GaugeX);
            writer.Write(entry.GaugeY);
            writer.Write(entry.Angle);
        }
    }

    public static void ExportToXml(NewElementData data, string attributeXmlPath, string natureXmlPath)
    {
        // Both directories are created, so the two files may sit in different folders.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(attributeXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(natureXmlPath))!);

        // XmlSafe strips characters the XML writer would reject, such as U+0001, so a path holding
        // stray control bytes still exports.
        XElement attributeRoot = new("AttributeTypeUITable",
            data.AttributeTypes.Select(entry => new XElement("AttributeTypeUI",
                new XElement("AttributeId", entry.AttributeId),
                new XElement("Path", XmlSafe(entry.Path)),
                new XElement("X", entry.X),
                new XElement("Y", entry.Y),
                new XElement("BarX", entry.BarX),
                new XElement("BarY", entry.BarY))));

        SaveXml(attributeXmlPath, attributeRoot);

        // Angle uses the "R" format with the invariant culture. The text therefore parses back to
        // the same float on any locale, with '.' as the decimal separator.
        XElement natureRoot = new("NatureTypeUITable",
            data.NatureTypes.Select(entry => new XElement("NatureTypeUI",
                new XElement("NatureId", entry.NatureId),
                new XElement("Path", XmlSafe(entry.Path)),
                new XElement("X", entry.X),
                new XElement("Y", entry.Y),
                new XElement("GaugeX", entry.GaugeX),
                new XElement("GaugeY", entry.GaugeY),
                new XElement("Angle", entry.Angle.ToString("R", CultureInfo.InvariantCulture)))));

        SaveXml(natureXmlPath, natureRoot);
    }

    /// <summary>
    /// Every field except Path is required. A missing one throws NullReferenceException, and
    /// malformed numbers throw from Parse. A missing Path becomes an empty string. Paths are not
    /// limited to ASCII or to 128 bytes at this point; that happens only when they are written to
    /// binary.
    /// </summary>
    public static NewElementData ImportFromXml(string attributeXmlPath, string natureXmlPath)
    {
        NewElementData data = new();

        XElement attributeRoot = XElement.Load(attributeXmlPath);
        foreach (XElement element in attributeRoot.Elements("AttributeTypeUI"))
        {
            data.AttributeTypes.Add(new AttributeTypeUiEntry
            {
                AttributeId = uint.Parse(element.Element("AttributeId")!.Value),
                Path = CleanString(element.Element("Path")?.Value),
                X = int.Parse(element.Element("X")!.Value),
                Y = int.Parse(element.Element("Y")!.Value),
                BarX = int.Parse(element.Element("BarX")!.Value),
                BarY = int.Parse(element.Element("BarY")!.Value)
            });
        }

        XElement natureRoot = XElement.Load(natureXmlPath);
        foreach (XElement element in natureRoot.Elements("NatureTypeUI"))
        {
            data.NatureTypes.Add(new NatureTypeUiEntry
            {
                NatureId = uint.Parse(element.Element("NatureId")!.Value),
                Path = CleanString(element.Element("Path")?.Value),
                X = int.Parse(element.Element("X")!.Value),
                Y = int.Parse(element.Element("Y")!.Value),
                GaugeX = int.Parse(element.Element("GaugeX")!.Value),
                GaugeY = int.Parse(element.Element("GaugeY")!.Value),
                Angle = float.Parse(element.Element("Angle")!.Value, CultureInfo.InvariantCulture)
            });
        }

        return data;
    }

    private static string ReadFixedAsciiString(BinaryReader reader, int length)
    {
        // At end of stream, ReadBytes returns fewer bytes instead of throwing. A short path field
        // is accepted, and the next numeric read then fails.
        byte[] buffer = reader.ReadBytes(length);
        // ASCII decoding turns bytes above 0x7F into '?'.
        return CleanString(System.Text.Encoding.ASCII.GetString(buffer));
    }

    private static void WriteFixedAsciiString(BinaryWriter writer, string value, int length)
    {
        // Non-ASCII characters become '?'. Array.Resize pads with zero bytes or cuts to length, so
        // "ui/a.png" writes 8 bytes followed by 120 zeros. A path of 130 characters keeps only its
        // first 128 bytes and has no NUL, which still reads back because the reader always takes
        // the full field.
        byte[] buffer = System.Text.Encoding.ASCII.GetBytes(CleanString(value));
        Array.Resize(ref buffer, length);
        writer.Write(buffer, 0, length);
    }

    /// <summary>
    /// Keeps only the text before the first NUL, so "abc\0def" becomes "abc". Null and empty input
    /// both give an empty string.
    /// </summary>
    private static string CleanString(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        int nullIndex = value.IndexOf('\0');
        string trimmed = nullIndex >= 0 ? value[..nullIndex] : value;
        return trimmed.TrimEnd('\0');
    }

    private static string XmlSafe(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        var builder = new System.Text.StringBuilder(value.Length);
        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            // Keeps valid XML characters and both halves of a proper surrogate pair. A lone
            // surrogate fails all three tests and is dropped.
            if (XmlConvert.IsXmlChar(c) || char.IsSurrogatePair(value, i) || (i > 0 && char.IsSurrogatePair(value, i - 1)))
            {
                builder.Append(c);
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Writes indented UTF-8 without a byte-order mark, overwriting any file already at path.
    /// </summary>
    private static void SaveXml(string path, XElement root)
    {
        XmlWriterSettings settings = new()
        {
            Indent = true,
            Encoding = new System.Text.UTF8Encoding(false)
        };

        using XmlWriter writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }
}
