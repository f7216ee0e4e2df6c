/*
 * Converts a table of text entries between a binary file and XML. ReadFromBinary and ImportFromXml
 * each build a UITextEntry array that ExportToXml or WriteToBinary can take, so any read can be
 * paired with any write. Each text goes through SanitizeXmlString on read and again on write, so
 * characters that XML cannot hold reach neither output.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class UITextPackage
{
    /// <summary>
    /// The file holds an Int32 entry count, then for each entry an Int64 key, an Int32 count of
    /// UTF-16 code units and two bytes per code unit. All values are little-endian, as BinaryReader
    /// reads them.
    /// </summary>
    public static UITextEntry[] ReadFromBinary(string inputPath)
    {
        using var reader = new BinaryReader(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read));
        var count = reader.ReadInt32();

        if (count < 0)
        {
            throw new InvalidDataException("UIText count cannot be negative.");
        }

        var entries = new UITextEntry[count];
        for (var i = 0; i < count; i++)
        {
            var hashKey = reader.ReadInt64();
            var charCount = reader.ReadInt32();
            if (charCount < 0)
            {
                throw new InvalidDataException($"UIText entry {i} has a negative character count.");
            }

            // ReadBytes returns fewer bytes on a short file instead of throwing, so the length
            // check is what turns a truncated entry into an error.
            var bytes = reader.ReadBytes(charCount * 2);
            if (bytes.Length != charCount * 2)
            {
                throw new EndOfStreamException($"Unable to read UIText entry {i} string bytes.");
            }

            entries[i] = new UITextEntry
            {
                HashKey = hashKey,
                Text = SanitizeXmlString(Encoding.Unicode.GetString(bytes)),
            };
        }

        // Bytes left after the last entry mean the counts and lengths did not describe the whole
        // file, so the read is rejected.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
        {
            throw new InvalidDataException($"UIText.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");
        }

        return entries;
    }

    public static void ExportToXml(string outputPath, UITextEntry[] entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);
        // xml:space="preserve" on each Text element keeps leading, trailing and repeated spaces
        // when the XML is loaded back.
        var root = new XElement(
            "UITexts",
            entries.Select(entry => new XElement(
                "UIText",
                new XElement("HashKey", entry.HashKey.ToString(CultureInfo.InvariantCulture)),
                new XElement(
                    "Text",
                    new XAttribute(XNamespace.Xml + "space", "preserve"),
                    SanitizeXmlString(entry.Text)))));

        SaveXml(outputPath, root);
    }

    public static UITextEntry[] ImportFromXml(string inputPath)
    {
        var root = XElement.Load(inputPath);
        return root.Elements("UIText").Select(element => new UITextEntry
        {
            HashKey = ReadLong(element, "HashKey"),
            Text = ReadString(element, "Text"),
        }).ToArray();
    }

    public static void WriteToBinary(string outputPath, UITextEntry[] entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);
        using var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None));
        writer.Write(entries.Length);

        foreach (var entry in entries)
        {
            var text = SanitizeXmlString(entry.Text);
            var bytes = Encoding.Unicode.GetBytes(text);
            writer.Write(entry.HashKey);
            // The length written is in UTF-16 code units, not bytes. Sanitizing leaves no lone
            // surrogates, so the byte array is exactly twice this length, which is what
            // ReadFromBinary expects.
            writer.Write(text.Length);
            writer.Write(bytes);
        }
    }

    private static void SaveXml(string path, XElement root)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }

    /// <summary>
    /// Drops every char XmlConvert rejects, but keeps both halves of a valid surrogate pair. A null
    /// value gives an empty string.
    /// </summary>
    private static string SanitizeXmlString(string value)
    {
        return new string((value ?? string.Empty).Where((c, i) => XmlConvert.IsXmlChar(c) || char.IsSurrogatePair(value!, i) || (i > 0 && char.IsSurrogatePair(value!, i - 1))).ToArray());
    }

    /// <summary>
    /// A missing HashKey throws here, and long.Parse throws on text that is not an integer.
    /// ReadString below instead turns a missing Text into an empty string.
    /// </summary>
    private static long ReadLong(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return long.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    private static string ReadString(XElement parent, string name) => parent.Element(name)?.Value ?? string.Empty;

    public sealed class UITextEntry
    {
        public long HashKey { get; set; }

        public string Text { get; set; } = string.Empty;
    }
}
