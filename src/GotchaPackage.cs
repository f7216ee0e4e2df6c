using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the gotcha package. Gotcha.bin holds five sections in the order of its XML files:
/// gotchas, gotcha items, rare items, mystery items and mystery coins. Each section is an Int32
/// count followed by that many records. A gotcha record is its Int32 id; every other record is an
/// item stack (Item): Int32 item id, then Int32 amount. Two records in every section come to
/// 4 + 2 × 4 + 4 × (4 + 2 × 8) = 92 bytes.
/// </summary>
public static class GotchaPackage
{
    public sealed class GotchaEntry
    {
        public int GotchaId { get; set; }
    }

    public sealed class Package
    {
        public GotchaEntry[] Gotchas { get; set; } = [];
        public Item[] Items { get; set; } = [];
        public Item[] RareItems { get; set; } = [];
        public Item[] MysteryItems { get; set; } = [];
        public Item[] MysteryCoins { get; set; } = [];
    }

    /// <summary>
    /// Reads the five sections in file order. A negative count fails at the array allocation, a
    /// file cut short throws EndOfStreamException, and bytes left after the last section throw
    /// InvalidDataException, since they mean the file does not follow the layout above.
    /// </summary>
    public static Package ReadFromBinary(string inputFile)
    {
        using var reader = new BinaryReader(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        // Initializers run in order, which is the section order on disk.
        var package = new Package
        {
            Gotchas = ReadSection(reader, () => new GotchaEntry { GotchaId = reader.ReadInt32() }),
            Items = ReadSection(reader, () => ReadItem(reader)),
            RareItems = ReadSection(reader, () => ReadItem(reader)),
            MysteryItems = ReadSection(reader, () => ReadItem(reader)),
            MysteryCoins = ReadSection(reader, () => ReadItem(reader)),
        };

        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"Gotcha.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return package;
    }

    /// <summary>
    /// Writes the five XML files of the profile into outputDirectory: a &lt;File&gt;Table root in
    /// each, with Gotcha rows in Gotcha.xml and Item rows in the others.
    /// </summary>
    public static void ExportToXml(string outputDirectory, Package package)
    {
        Directory.CreateDirectory(outputDirectory);

        SaveSection(outputDirectory, "Gotcha", package.Gotchas.Select(entry => new XElement("Gotcha", IntElement("GotchaId", entry.GotchaId))));
        SaveSection(outputDirectory, "GotchaItems", package.Items.Select(ItemElement));
        SaveSection(outputDirectory, "GotchaRareItems", package.RareItems.Select(ItemElement));
        SaveSection(outputDirectory, "GotchaMysteryItems", package.MysteryItems.Select(ItemElement));
        SaveSection(outputDirectory, "GotchaMysteryCoins", package.MysteryCoins.Select(ItemElement));
    }

    /// <summary>
    /// Reads the five XML files back from inputDirectory. A row without a field reads it as 0, and
    /// a non-numeric or out-of-range value throws from int.Parse.
    /// </summary>
    public static Package ImportFromXml(string inputDirectory)
    {
        return new Package
        {
            Gotchas = Rows(inputDirectory, "Gotcha", "Gotcha").Select(row => new GotchaEntry { GotchaId = ReadInt(row, "GotchaId") }).ToArray(),
            Items = ReadItems(inputDirectory, "GotchaItems"),
            RareItems = ReadItems(inputDirectory, "GotchaRareItems"),
            MysteryItems = ReadItems(inputDirectory, "GotchaMysteryItems"),
            MysteryCoins = ReadItems(inputDirectory, "GotchaMysteryCoins"),
        };
    }

    /// <summary>
    /// Writes the sections in the order ReadFromBinary reads them, each count taken from its array.
    /// </summary>
    public static void WriteToBinary(string outputFile, Package package)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using var writer = new BinaryWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        writer.Write(package.Gotchas.Length);
        foreach (var entry in package.Gotchas)
            writer.Write(entry.GotchaId);

        foreach (var items in new[] { package.Items, package.RareItems, package.MysteryItems, package.MysteryCoins })
        {
            writer.Write(items.Length);
            foreach (var item in items)
            {
                writer.Write(item.ItemId);
                writer.Write(item.Amount);
            }
        }
    }

    private static T[] ReadSection<T>(BinaryReader reader, Func<T> readRecord)
    {
        var records = new T[reader.ReadInt32()];
        for (var i = 0; i < records.Length; i++)
            records[i] = readRecord();
        return records;
    }

    private static Item ReadItem(BinaryReader reader)
    {
        return new Item { ItemId = reader.ReadInt32(), Amount = reader.ReadInt32() };
    }

    private static XElement ItemElement(Item item)
    {
        return new XElement("Item", IntElement("ItemId", item.ItemId), IntElement("Amount", item.Amount));
    }

    private static Item[] ReadItems(string inputDirectory, string fileName)
    {
        return Rows(inputDirectory, fileName, "Item").Select(row => new Item { ItemId = ReadInt(row, "ItemId"), Amount = ReadInt(row, "Amount") }).ToArray();
    }

    private static IEnumerable<XElement> Rows(string inputDirectory, string fileName, string rowName)
    {
        return XDocument.Load(Path.Combine(inputDirectory, fileName + ".xml")).Root?.Elements(rowName) ?? [];
    }

    private static XElement IntElement(string name, int value)
    {
        return new XElement(name, value.ToString(CultureInfo.InvariantCulture));
    }

    private static int ReadInt(XElement element, string name)
    {
        return int.Parse((string?)element.Element(name) ?? "0", CultureInfo.InvariantCulture);
    }

    private static void SaveSection(string outputDirectory, string fileName, IEnumerable<XElement> rows)
    {
        using var writer = XmlWriter.Create(Path.Combine(outputDirectory, fileName + ".xml"), new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        });
        new XElement(fileName + "Table", rows).Save(writer);
    }
}
