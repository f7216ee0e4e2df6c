using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the achievement table between one little-endian binary file and two XML files. The
/// file holds the header/group section and then the achievement rows, each an Int32 count followed
/// by that many records: headers (Int32 GroupId, 4 bytes) and achievements (UInt32 AchieveId, Int32
/// GroupId, 8 bytes).
/// </summary>
public static class Achieve
{
    public sealed class AchieveHeaderEntry
    {
        public int GroupId { get; set; }
    }

    public sealed class AchieveEntry
    {
        public uint AchieveId { get; set; }
        public int GroupId { get; set; }
    }

    /// <summary>
    /// A negative count fails at the array allocation, and a short file throws
    /// EndOfStreamException. Bytes after the rows are not read.
    /// </summary>
    public static (AchieveHeaderEntry[] Headers, AchieveEntry[] Achieves) ReadFromBinary(string inputFile)
    {
        using BinaryReader reader = new(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        AchieveHeaderEntry[] headers = new AchieveHeaderEntry[reader.ReadInt32()];
        for (int i = 0; i < headers.Length; i++)
        {
            headers[i] = new AchieveHeaderEntry { GroupId = reader.ReadInt32() };
        }

        AchieveEntry[] achieves = new AchieveEntry[reader.ReadInt32()];
        for (int i = 0; i < achieves.Length; i++)
        {
            achieves[i] = new AchieveEntry { AchieveId = reader.ReadUInt32(), GroupId = reader.ReadInt32() };
        }

        return (headers, achieves);
    }

    public static void ExportToXml(string achieveXmlPath, string headerXmlPath, AchieveHeaderEntry[] headers, AchieveEntry[] achieves)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(achieveXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(headerXmlPath))!);

        SaveXml(achieveXmlPath, new XElement("AchieveTable",
            achieves.Select(entry => new XElement("Achieve",
                new XElement("AchieveId", entry.AchieveId),
                new XElement("GroupId", entry.GroupId)))));

        SaveXml(headerXmlPath, new XElement("AchieveHeaderTable",
            headers.Select(entry => new XElement("AchieveHeader",
                new XElement("GroupId", entry.GroupId)))));
    }

    /// <summary>
    /// A missing field reads as 0. A value that is not an invariant-culture integer, or a negative
    /// one in an unsigned field, throws FormatException or OverflowException.
    /// </summary>
    public static (AchieveHeaderEntry[] Headers, AchieveEntry[] Achieves) ImportFromXml(string achieveXmlPath, string headerXmlPath)
    {
        AchieveHeaderEntry[] headers = LoadElements(headerXmlPath, "AchieveHeader")
            .Select(element => new AchieveHeaderEntry { GroupId = ReadInt(element, "GroupId") }).ToArray();
        AchieveEntry[] achieves = LoadElements(achieveXmlPath, "Achieve")
            .Select(element => new AchieveEntry
            {
                AchieveId = uint.Parse(element.Element("AchieveId")?.Value ?? "0", CultureInfo.InvariantCulture),
                GroupId = ReadInt(element, "GroupId")
            }).ToArray();
        return (headers, achieves);
    }

    public static void WriteToBinary(string outputFile, AchieveHeaderEntry[] headers, AchieveEntry[] achieves)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using BinaryWriter writer = new(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        // Headers go out before the rows, each count first, as ReadFromBinary takes them.
        writer.Write(headers.Length);
        foreach (AchieveHeaderEntry entry in headers)
        {
            writer.Write(entry.GroupId);
        }

        writer.Write(achieves.Length);
        foreach (AchieveEntry entry in achieves)
        {
            writer.Write(entry.AchieveId);
            writer.Write(entry.GroupId);
        }
    }

    /// <summary>
    /// Writes UTF-8 without a BOM and with indentation.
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

    private static IEnumerable<XElement> LoadElements(string path, string elementName)
    {
        return XDocument.Load(path).Root?.Elements(elementName) ?? Enumerable.Empty<XElement>();
    }

    private static int ReadInt(XElement element, string name)
    {
        return int.Parse(element.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }
}
