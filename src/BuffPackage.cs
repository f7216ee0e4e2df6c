using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the buff table. Binary layout: a little-endian Int32 count, then 4-byte records: a
/// UInt16 buff ID, the width skills refer to buffs by (s_nBuffCode), and 2 hidden alignment bytes.
/// The record holds only what the package name implies, the buff's ID.
/// </summary>
public static class BuffPackage
{
    public sealed class BuffEntry
    {
        public ushort BuffId { get; set; }
    }

    /// <summary>
    /// A negative count fails at the array allocation, and a short file throws EndOfStreamException.
    /// </summary>
    public static BuffEntry[] ReadFromBinary(string inputFile)
    {
        using BinaryReader reader = new(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        BuffEntry[] buffs = new BuffEntry[reader.ReadInt32()];
        for (int i = 0; i < buffs.Length; i++)
        {
            buffs[i] = new BuffEntry { BuffId = reader.ReadUInt16() };
            // The alignment bytes are discarded and stay out of the XML; they are written back
            // as zero.
            reader.ReadUInt16();
        }

        return buffs;
    }

    public static void ExportToXml(string outputFile, BuffEntry[] buffs)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);
        XElement root = new("BuffTable",
            buffs.Select(buff => new XElement("Buff",
                new XElement("BuffId", buff.BuffId.ToString(CultureInfo.InvariantCulture)))));

        SaveXml(outputFile, root);
    }

    /// <summary>
    /// A Buff without a BuffId child is read as ID 0; a non-numeric or out-of-range value, such as
    /// 70000, throws.
    /// </summary>
    public static BuffEntry[] ImportFromXml(string inputFile)
    {
        return XDocument.Load(inputFile).Root?
                   .Elements("Buff")
                   .Select(element => new BuffEntry
                   {
                       BuffId = ushort.Parse(element.Element("BuffId")?.Value ?? "0", CultureInfo.InvariantCulture)
                   })
                   .ToArray() ??
               [];
    }

    public static void WriteToBinary(string outputFile, BuffEntry[] buffs)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);
        using BinaryWriter writer = new(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        writer.Write(buffs.Length);
        foreach (BuffEntry buff in buffs)
        {
            writer.Write(buff.BuffId);
            writer.Write((ushort)0);
        }
    }

    private static void SaveXml(string path, XElement root)
    {
        XmlWriterSettings settings = new()
        {
            Indent = true,
            Encoding = new UTF8Encoding(false)
        };
        using XmlWriter writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }
}
