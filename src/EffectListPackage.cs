/*
 * Converts a list of item-code and effect-file pairs between a binary file and an XML file, in
 * both directions. ReadFromBinary and ImportFromXml produce EffectEntry arrays, and ExportToXml
 * and WriteToBinary consume them, so a round trip goes binary to array to XML and back.
 * WriteToBinary lays out an int count, then for each entry a uint code, an int byte length and the
 * ASCII bytes. Both writers create the target's directory before opening the file.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes
{
    public static class EffectListPackage
    {
        public sealed class EffectEntry
        {
            public uint ItemCode { get; init; }
            public string EffectFile { get; init; } = string.Empty;
        }

        public static EffectEntry[] ReadFromBinary(string filePath)
        {
            using var reader = new BitReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));

            // The count is taken from the file, and entries are then read strictly in order, so
            // the fields must appear in the same layout WriteToBinary produces.
            int count = reader.ReadInt();
            var entries = new EffectEntry[count];

            for (int i = 0; i < count; i++)
            {
                entries[i] = new EffectEntry
                {
                    ItemCode = reader.ReadUInt(),
                    EffectFile = reader.ReadString(4, false, Encoding.ASCII)
                };
            }

            return entries;
        }

        public static void ExportToXml(string filePath, EffectEntry[] entries)
        {
            EnsureDirectory(filePath);

            var settings = new XmlWriterSettings
            {
                Indent = true,
                Encoding = new UTF8Encoding(false)
            };

            using var writer = XmlWriter.Create(filePath, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement("EffectList");

            foreach (var entry in entries)
            {
                writer.WriteStartElement("Effect");
                writer.WriteElementString("ItemCode", entry.ItemCode.ToString(CultureInfo.InvariantCulture));
                // Going through WriteFullStringElement means an empty name still gives an explicit
                // open and close tag rather than a self-closing one.
                WriteFullStringElement(writer, "EffectFile", entry.EffectFile);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        public static EffectEntry[] ImportFromXml(string filePath)
        {
            var document = XDocument.Load(filePath);
            // Only direct Effect children of the root are read; if Root is null the result is an
            // empty array, and an Effect with no EffectFile gets an empty string.
            return document.Root?.Elements("Effect")
                .Select(element => new EffectEntry
                {
                    ItemCode = ParseUInt(element, "ItemCode"),
                    EffectFile = (string?)element.Element("EffectFile") ?? string.Empty
                })
                .ToArray() ?? [];
        }

        public static void WriteToBinary(string filePath, EffectEntry[] entries)
        {
            EnsureDirectory(filePath);

            using var writer = new BinaryWriter(File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None));
            writer.Write(entries.Length);

            foreach (var entry in entries)
            {
                writer.Write(entry.ItemCode);
                // A null name is written as a zero-length string, so every entry still carries its
                // length prefix.
                WriteAsciiString(writer, entry.EffectFile ?? string.Empty);
            }
        }

        private static void EnsureDirectory(string filePath)
        {
            string? directory = Path.GetDirectoryName(filePath);
            // A bare file name has no directory part, so nothing is created and the file is opened
            // relative to the working directory.
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
        }

        private static uint ParseUInt(XElement element, string name)
        {
            // A missing element parses as 0, while text that isn't a valid uint, such as -1 or
            // 4294967296, makes uint.Parse throw.
            return uint.Parse((string?)element.Element(name) ?? "0", CultureInfo.InvariantCulture);
        }

        private static void WriteFullStringElement(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement(name);
            writer.WriteString(value ?? string.Empty);
            writer.WriteFullEndElement();
        }

        private static void WriteAsciiString(BinaryWriter writer, string value)
        {
            // Encoding.ASCII turns characters outside ASCII into '?', so a name like é.eff is
            // stored as ?.eff; the written length is the byte count, which equals the character
            // count for ASCII.
            byte[] bytes = Encoding.ASCII.GetBytes(value ?? string.Empty);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
    }
}
