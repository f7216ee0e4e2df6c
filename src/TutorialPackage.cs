/*
 * Converts Tutorial.bin, a count followed by fixed 256-character UTF-16 text slots, to and from
 * one XML file of Tutorial elements. An entry's Index is not stored in the binary: reading sets it
 * from the slot position, export writes it to XML, and import and write use it only to order the
 * slots. Text passes through SanitizeXmlString on every path, so characters XML cannot hold are
 * dropped in both directions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes
{
    public static class TutorialPackage
    {
        private const int TutorialTextLength = 256;

        public sealed class TutorialEntry
        {
            public int Index { get; set; }
            public string s_szText { get; set; } = string.Empty;
        }

        /// <summary>
        /// Each entry takes 512 bytes after the 4-byte count, so a file with three entries must be
        /// exactly 1540 bytes; a shorter file fails while reading and a longer one in the trailing
        /// check.
        /// </summary>
        public static TutorialEntry[] ReadFromBinary(string inputPath)
        {
            using var stream = File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var reader = new BinaryReader(stream);

            int count = reader.ReadInt32();
            if (count < 0)
            {
                throw new InvalidDataException("Tutorial count cannot be negative.");
            }

            var entries = new TutorialEntry[count];
            for (int i = 0; i < count; i++)
            {
                entries[i] = new TutorialEntry
                {
                    Index = i,
                    s_szText = ReadFixedUnicodeString(reader, TutorialTextLength)
                };
            }

            if (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                throw new InvalidDataException($"Tutorial.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");
            }

            return entries;
        }

        public static void ExportToXml(string outputPath, TutorialEntry[] entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

            var root = new XElement("TutorialTable",
                entries.Select(entry => new XElement("Tutorial",
                    new XElement("Index", entry.Index.ToString(CultureInfo.InvariantCulture)),
                    new XElement("s_szText", SanitizeXmlString(entry.s_szText)))));

            SaveXml(outputPath, root);
        }

        /// <summary>
        /// An element without a usable Index takes its position among the Tutorial elements, and
        /// the stable sort keeps document order among equal indices; a missing s_szText becomes an
        /// empty string.
        /// </summary>
        public static TutorialEntry[] ImportFromXml(string inputPath)
        {
            var doc = XElement.Load(inputPath);

            return doc.Elements("Tutorial")
                .Select((element, index) => new TutorialEntry
                {
                    Index = ReadOptionalInt(element, "Index", index),
                    s_szText = ReadString(element, "s_szText")
                })
                .OrderBy(entry => entry.Index)
                .ToArray();
        }

        /// <summary>
        /// Only the texts are written, in Index order, so gaps and duplicates in Index disappear:
        /// indices 0, 5, 5 become slots 0, 1, 2 and read back as 0, 1, 2.
        /// </summary>
        public static void WriteToBinary(string outputPath, TutorialEntry[] entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

            var orderedEntries = entries.OrderBy(entry => entry.Index).ToArray();

            using var stream = File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None);
            using var writer = new BinaryWriter(stream);

            writer.Write(orderedEntries.Length);
            foreach (var entry in orderedEntries)
            {
                WriteFixedUnicodeString(writer, entry.s_szText, TutorialTextLength);
            }
        }

        /// <summary>
        /// Decodes the slot as little-endian UTF-16 and cuts at the first null, so anything after a
        /// terminator in the slot is ignored.
        /// </summary>
        private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
        {
            var bytes = reader.ReadBytes(charCount * 2);
            if (bytes.Length != charCount * 2)
            {
                throw new EndOfStreamException("Unable to read fixed-size Tutorial string.");
            }

            var value = Encoding.Unicode.GetString(bytes);
            var nullTerminatorIndex = value.IndexOf('\0');
            return SanitizeXmlString(nullTerminatorIndex >= 0 ? value[..nullTerminatorIndex] : value);
        }

        private static void WriteFixedUnicodeString(BinaryWriter writer, string value, int charCount)
        {
            var normalized = SanitizeXmlString(value ?? string.Empty);
            // At most 255 characters are kept so at least one zero character remains as
            // terminator; Array.Resize then pads with zero bytes, so "Hi" becomes 4 bytes followed
            // by 508 zeros.
            if (normalized.Length > charCount - 1)
            {
                normalized = normalized[..(charCount - 1)];
            }

            var bytes = Encoding.Unicode.GetBytes(normalized);
            Array.Resize(ref bytes, charCount * 2);
            writer.Write(bytes);
        }

        /// <summary>
        /// Writes straight to path, replacing any existing file, as UTF-8 without a byte order
        /// mark.
        /// </summary>
        private static void SaveXml(string path, XElement root)
        {
            using var writer = XmlWriter.Create(path, new XmlWriterSettings
            {
                Indent = true,
                Encoding = new UTF8Encoding(false)
            });

            root.Save(writer);
        }

        private static string SanitizeXmlString(string value)
        {
            // XmlConvert.IsXmlChar rejects control characters and every surrogate code unit, so a
            // valid surrogate pair is let through beside it; unpaired halves are removed.
            return string.Concat((value ?? string.Empty).Where((c, i) => XmlConvert.IsXmlChar(c) || char.IsSurrogatePair(value!, i) || (i > 0 && char.IsSurrogatePair(value!, i - 1))));
        }

        /// <summary>
        /// A missing or blank element gives the fallback; any other text must parse as an integer
        /// or int.Parse throws.
        /// </summary>
        private static int ReadOptionalInt(XElement parent, string name, int fallback)
        {
            var element = parent.Element(name);
            if (element == null || string.IsNullOrWhiteSpace(element.Value))
            {
                return fallback;
            }

            return int.Parse(element.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing element reads as an empty string, which WriteToBinary stores as an all-zero
        /// slot.
        /// </summary>
        private static string ReadString(XElement parent, string name)
        {
            return parent.Element(name)?.Value ?? string.Empty;
        }
    }
}
