using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the flat map NPC placement table. Binary layout: an Int32 entry count, then per entry
/// a UInt32 map id and a UInt32 NPC id, 8 bytes in all.
/// </summary>
public static class MapNpcPackage
{
    public sealed class MapNpcInfo
    {
        public uint s_dwMapID { get; set; }
        public uint s_dwNpcID { get; set; }
    }

    public static MapNpcInfo[] ReadFromBinary(string inputFile)
    {
        using var reader = new BinaryReader(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        var count = reader.ReadInt32();
        // A negative count is reported as corrupt data before it sizes the array.
        if (count < 0)
            throw new InvalidDataException($"MapNpc count cannot be negative: {count}.");

        var npcs = new MapNpcInfo[count];
        for (var i = 0; i < count; i++)
        {
            npcs[i] = new MapNpcInfo
            {
                s_dwMapID = reader.ReadUInt32(),
                s_dwNpcID = reader.ReadUInt32(),
            };
        }

        // Leftover bytes mean the count and the content disagree, so the read fails instead of
        // dropping the tail.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"MapNpc.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return npcs;
    }

    public static void ExportToXml(string outputFile, MapNpcInfo[] npcs)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(outputFile, settings);
        writer.WriteStartDocument();
        writer.WriteStartElement("MapNpcTable");

        foreach (var npc in npcs)
        {
            writer.WriteStartElement("MapNpc");
            writer.WriteElementString("s_dwMapID", npc.s_dwMapID.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("s_dwNpcID", npc.s_dwNpcID.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// A missing root gives an empty table. A missing, non-numeric or out-of-range value throws.
    /// </summary>
    public static MapNpcInfo[] ImportFromXml(string inputFile)
    {
        var doc = XDocument.Load(inputFile);
        return doc.Root?.Elements("MapNpc").Select(element => new MapNpcInfo
        {
            s_dwMapID = ReadUInt(element, "s_dwMapID"),
            s_dwNpcID = ReadUInt(element, "s_dwNpcID"),
        }).ToArray() ?? [];
    }

    public static void WriteToBinary(string outputFile, MapNpcInfo[] npcs)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using var writer = new BinaryWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));
        writer.Write(npcs.Length);

        foreach (var npc in npcs)
        {
            writer.Write(npc.s_dwMapID);
            writer.Write(npc.s_dwNpcID);
        }
    }

    private static uint ReadUInt(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return uint.Parse(element.Value, CultureInfo.InvariantCulture);
    }
}
