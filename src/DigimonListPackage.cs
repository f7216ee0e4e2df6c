using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the primary Digimon table. Binary layout: a little-endian Int32 count, then that many
/// UInt32 Digimon IDs. The record holds only what the package name implies, the Digimon's ID.
/// </summary>
public static class DigimonListPackage
{
    public sealed class DigimonEntry
    {
        public uint DigimonId { get; set; }
    }

    /// <summary>
    /// A negative count fails at the array allocation, and a short file throws EndOfStreamException.
    /// </summary>
    public static DigimonEntry[] ReadFromBinary(string inputFile)
    {
        using BinaryReader reader = new(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        DigimonEntry[] digimons = new DigimonEntry[reader.ReadInt32()];
        for (int i = 0; i < digimons.Length; i++)
        {
            digimons[i] = new DigimonEntry { DigimonId = reader.ReadUInt32() };
        }

        return digimons;
    }

    public static void ExportToXml(string outputFile, DigimonEntry[] digimons)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);
        XElement root = new("DigimonListTable",
            digimons.Select(digimon => new XElement("Digimon",
                new XElement("DigimonId", digimon.DigimonId.ToString(CultureInfo.InvariantCulture)))));

        SaveXml(outputFile, root);
    }

    /// <summary>
    /// A Digimon without a DigimonId child is read as ID 0; a non-numeric or out-of-range value
    /// throws instead of being skipped.
    /// </summary>
    public static DigimonEntry[] ImportFromXml(string inputFile)
    {
        return XDocument.Load(inputFile).Root?
                   .Elements("Digimon")
                   .Select(element => new DigimonEntry
                   {
                       DigimonId = uint.Parse(element.Element("DigimonId")?.Value ?? "0", CultureInfo.InvariantCulture)
                   })
                   .ToArray() ??
               [];
    }

    public static void WriteToBinary(string outputFile, DigimonEntry[] digimons)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);
        using BinaryWriter writer = new(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        writer.Write(digimons.Length);
        foreach (DigimonEntry digimon in digimons)
        {
            writer.Write(digimon.DigimonId);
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
