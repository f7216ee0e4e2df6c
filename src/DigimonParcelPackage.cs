/*
 * Converts a table of digimon ids between a binary layout and XML, in both directions. The binary
 * form is a 32-bit signed count followed by that many 32-bit unsigned ids, little-endian as
 * BinaryReader and BinaryWriter use. ReadFromBinary feeds ExportToXml, and ImportFromXml feeds
 * WriteToBinary. The methods share no state and pass data only as arrays.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class DigimonParcelPackage
{
    public sealed class ParcelDigimon
    {
        public uint DigimonId { get; set; }
    }

    public static ParcelDigimon[] ReadFromBinary(string inputFile)
    {
        using BinaryReader reader = new(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        // A negative count makes the array allocation throw. A count larger than the file holds
        // makes ReadUInt32 throw at end of stream.
        int count = reader.ReadInt32();
        ParcelDigimon[] digimons = new ParcelDigimon[count];
        
        for (int i = 0; i < count; i++)
        {
            digimons[i] = new ParcelDigimon
            {
                DigimonId = reader.ReadUInt32()
            };
        }
        
        return digimons;
    }

    public static void ExportToXml(string outputFile, ParcelDigimon[] digimons)
    {
        // The path is made full first so that a bare file name still yields a directory. Creating
        // a directory that already exists does nothing.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        // Output is UTF-8 without a byte order mark.
        XmlWriterSettings settings = new()
        {
            Indent = true,
            Encoding = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false)
        };

        using XmlWriter xml = XmlWriter.Create(outputFile, settings);
        xml.WriteStartDocument();
        xml.WriteStartElement("DigimonParcelTable");

        foreach (ParcelDigimon digimon in digimons)
        {
            xml.WriteStartElement("ParcelDigimon");
            // The invariant culture keeps the digits plain on any machine locale.
            xml.WriteElementString("DigimonId", digimon.DigimonId.ToString(CultureInfo.InvariantCulture));
            xml.WriteEndElement(); // ParcelDigimon
        }

        xml.WriteEndElement(); // DigimonParcelTable
        xml.WriteEndDocument();
    }

    public static ParcelDigimon[] ImportFromXml(string inputFile)
    {
        XDocument doc = XDocument.Load(inputFile);
        // Only direct children named ParcelDigimon are read, and the root's own name is not
        // checked. A file with no root gives an empty array. An element lacking DigimonId becomes
        // id 0, and non-numeric text makes uint.Parse throw.
        return doc.Root?
                   .Elements("ParcelDigimon")
                   .Select(element => new ParcelDigimon
                   {
                       DigimonId = uint.Parse(element.Element("DigimonId")?.Value ?? "0", CultureInfo.InvariantCulture)
                   })
                   .ToArray() ??
               [];
    }

    public static void WriteToBinary(string outputFile, ParcelDigimon[] digimons)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using BinaryWriter writer = new(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        // The length is written as Int32 to match ReadInt32 on load. For example, two ids give 4 +
        // 2×4 = 12 bytes.
        writer.Write(digimons.Length);

        foreach (ParcelDigimon digimon in digimons)
        {
            writer.Write(digimon.DigimonId);
        }
    }
}
