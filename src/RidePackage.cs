using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the flat ride table. Binary layout: a little-endian Int32 count, then per ride a UInt32
/// Digimon ID followed by its two fixed open-info entries, each an Int32, in stored order. No
/// count precedes the two entries because there are always exactly two, and no other field is
/// exposed.
/// </summary>
public static class RidePackage
{
    public sealed class RideEntry
    {
        public uint DigimonId { get; set; }
        public int OpenInfo0 { get; set; }
        public int OpenInfo1 { get; set; }
    }

    /// <summary>
    /// A negative count fails at the array allocation, and a short file throws EndOfStreamException.
    /// </summary>
    public static RideEntry[] ReadFromBinary(string inputFile)
    {
        using BinaryReader reader = new(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        RideEntry[] rides = new RideEntry[reader.ReadInt32()];
        for (int i = 0; i < rides.Length; i++)
        {
            rides[i] = new RideEntry
            {
                DigimonId = reader.ReadUInt32(),
                OpenInfo0 = reader.ReadInt32(),
                OpenInfo1 = reader.ReadInt32()
            };
        }

        return rides;
    }

    public static void ExportToXml(string outputFile, RideEntry[] rides)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);
        XElement root = new("RideTable",
            rides.Select(ride => new XElement("Ride",
                new XElement("DigimonId", ride.DigimonId.ToString(CultureInfo.InvariantCulture)),
                new XElement("OpenInfo0", ride.OpenInfo0.ToString(CultureInfo.InvariantCulture)),
                new XElement("OpenInfo1", ride.OpenInfo1.ToString(CultureInfo.InvariantCulture)))));

        SaveXml(outputFile, root);
    }

    /// <summary>
    /// A missing child is read as 0; a non-numeric or out-of-range value throws.
    /// </summary>
    public static RideEntry[] ImportFromXml(string inputFile)
    {
        return XDocument.Load(inputFile).Root?
                   .Elements("Ride")
                   .Select(element => new RideEntry
                   {
                       DigimonId = uint.Parse(element.Element("DigimonId")?.Value ?? "0", CultureInfo.InvariantCulture),
                       OpenInfo0 = int.Parse(element.Element("OpenInfo0")?.Value ?? "0", CultureInfo.InvariantCulture),
                       OpenInfo1 = int.Parse(element.Element("OpenInfo1")?.Value ?? "0", CultureInfo.InvariantCulture)
                   })
                   .ToArray() ??
               [];
    }

    public static void WriteToBinary(string outputFile, RideEntry[] rides)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);
        using BinaryWriter writer = new(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        writer.Write(rides.Length);
        foreach (RideEntry ride in rides)
        {
            writer.Write(ride.DigimonId);
            writer.Write(ride.OpenInfo0);
            writer.Write(ride.OpenInfo1);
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
