using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the item package: base item data plus the supporting item tables, sixteen sections in
/// the order of their XML files, each an Int32 count followed by that many records. Every number
/// is an Int32; an item stack is an ItemId and an Amount.
///   ItemList            ItemId
///   ItemTap             ItemId, Tap
///   ItemCoolTime        ItemId, CoolTime
///   ItemDisplay         ItemId, Display
///   ItemTypeName        Type, Name (32 UTF-16 code units)
///   ItemRank            ItemId, Rank
///   ElementItem         ItemId, Element
///   ElementItem1        ItemId, Element
///   ItemExchange        item stack, the stack it is exchanged for
///   ItemAcessorys       ItemId
///   AcessorysEnchant    ItemId, Enchant
///   ItemMaking          item stack made, Int32 count, that many material stacks
///   ItemMakingGroupList ItemId, Group
///   ItemXai             ItemId, Xai
///   ItemRankEffectList  Rank, Effect
///   ItemLook            ItemId, Look
/// </summary>
public static class ItemList
{
    /// <summary>
    /// Type names are stored as exactly 32 UTF-16 code units, which is 64 bytes per name.
    /// </summary>
    private const int NameCharCount = 32;

    /// <summary>
    /// A row of an item and the one value its section names (Tap, CoolTime, Display, Rank,
    /// Element, Enchant, Group, Xai or Look).
    /// </summary>
    public sealed class ItemValue
    {
        public int ItemId { get; set; }
        public int Value { get; set; }
    }

    public sealed class TypeName
    {
        public int Type { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public sealed class Exchange
    {
        public Item Item { get; set; } = new();
        public Item ExchangeItem { get; set; } = new();
    }

    public sealed class Making
    {
        public Item Item { get; set; } = new();
        public List<Item> Materials { get; set; } = new();
    }

    public sealed class RankEffect
    {
        public int Rank { get; set; }
        public int Effect { get; set; }
    }

    public sealed class Package
    {
        public List<int> Items { get; set; } = new();
        public List<ItemValue> Taps { get; set; } = new();
        public List<ItemValue> CoolTimes { get; set; } = new();
        public List<ItemValue> Displays { get; set; } = new();
        public List<TypeName> TypeNames { get; set; } = new();
        public List<ItemValue> Ranks { get; set; } = new();
        public List<ItemValue> ElementItems { get; set; } = new();
        public List<ItemValue> ElementItems1 { get; set; } = new();
        public List<Exchange> Exchanges { get; set; } = new();
        public List<int> Acessorys { get; set; } = new();
        public List<ItemValue> AcessorysEnchants { get; set; } = new();
        public List<Making> Makings { get; set; } = new();
        public List<ItemValue> MakingGroups { get; set; } = new();
        public List<ItemValue> Xais { get; set; } = new();
        public List<RankEffect> RankEffects { get; set; } = new();
        public List<ItemValue> Looks { get; set; } = new();
    }

    public static Package ReadFromBinary(string inputFile)
    {
        using var reader = new BinaryReader(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        // Object initializers run in the order written, which is the section order of the file.
        return new Package
        {
            Items = ReadList(reader, r => r.ReadInt32()),
            Taps = ReadList(reader, ReadValue),
            CoolTimes = ReadList(reader, ReadValue),
            Displays = ReadList(reader, ReadValue),
            TypeNames = ReadList(reader, r => new TypeName { Type = r.ReadInt32(), Name = ReadFixedUnicodeString(r, NameCharCount) }),
            Ranks = ReadList(reader, ReadValue),
            ElementItems = ReadList(reader, ReadValue),
            ElementItems1 = ReadList(reader, ReadValue),
            Exchanges = ReadList(reader, r => new Exchange { Item = ReadItem(r), ExchangeItem = ReadItem(r) }),
            Acessorys = ReadList(reader, r => r.ReadInt32()),
            AcessorysEnchants = ReadList(reader, ReadValue),
            Makings = ReadList(reader, r => new Making { Item = ReadItem(r), Materials = ReadList(r, ReadItem) }),
            MakingGroups = ReadList(reader, ReadValue),
            Xais = ReadList(reader, ReadValue),
            RankEffects = ReadList(reader, r => new RankEffect { Rank = r.ReadInt32(), Effect = r.ReadInt32() }),
            Looks = ReadList(reader, ReadValue),
        };
    }

    /// <summary>
    /// Writes the sixteen XML files into outputDirectory, one per section.
    /// </summary>
    public static void ExportToXml(string outputDirectory, Package package)
    {
        Directory.CreateDirectory(outputDirectory);

        SaveXml(outputDirectory, "ItemList", "Item", package.Items, id => [new XElement("ItemId", id)]);
        SaveValues(outputDirectory, "ItemTap", "ItemTap", package.Taps, "Tap");
        SaveValues(outputDirectory, "ItemCoolTime", "ItemCoolTime", package.CoolTimes, "CoolTime");
        SaveValues(outputDirectory, "ItemDisplay", "ItemDisplay", package.Displays, "Display");
        SaveXml(outputDirectory, "ItemTypeName", "ItemTypeName", package.TypeNames, row => [new XElement("Type", row.Type), new XElement("Name", row.Name)]);
        SaveValues(outputDirectory, "ItemRank", "ItemRank", package.Ranks, "Rank");
        SaveValues(outputDirectory, "ElementItem", "ElementItem", package.ElementItems, "Element");
        SaveValues(outputDirectory, "ElementItem1", "ElementItem", package.ElementItems1, "Element");
        SaveXml(outputDirectory, "ItemExchange", "ItemExchange", package.Exchanges, row => [ItemElement("Item", row.Item), ItemElement("ExchangeItem", row.ExchangeItem)]);
        SaveXml(outputDirectory, "ItemAcessorys", "ItemAcessory", package.Acessorys, id => [new XElement("ItemId", id)]);
        SaveValues(outputDirectory, "AcessorysEnchant", "AcessorysEnchant", package.AcessorysEnchants, "Enchant");
        SaveXml(outputDirectory, "ItemMaking", "ItemMaking", package.Makings, row => [ItemElement("Item", row.Item), new XElement("Materials", row.Materials.Select(item => ItemElement("Item", item)))]);
        SaveValues(outputDirectory, "ItemMakingGroupList", "ItemMakingGroup", package.MakingGroups, "Group");
        SaveValues(outputDirectory, "ItemXai", "ItemXai", package.Xais, "Xai");
        SaveXml(outputDirectory, "ItemRankEffectList", "ItemRankEffect", package.RankEffects, row => [new XElement("Rank", row.Rank), new XElement("Effect", row.Effect)]);
        SaveValues(outputDirectory, "ItemLook", "ItemLook", package.Looks, "Look");
    }

    /// <summary>
    /// Reads the sixteen XML files from inputDirectory. A missing number reads as 0; a value that
    /// is not an Int32 throws from int.Parse.
    /// </summary>
    public static Package ImportFromXml(string inputDirectory)
    {
        return new Package
        {
            Items = LoadXml(inputDirectory, "ItemList", "Item", element => ParseInt(element, "ItemId")),
            Taps = LoadValues(inputDirectory, "ItemTap", "ItemTap", "Tap"),
            CoolTimes = LoadValues(inputDirectory, "ItemCoolTime", "ItemCoolTime", "CoolTime"),
            Displays = LoadValues(inputDirectory, "ItemDisplay", "ItemDisplay", "Display"),
            TypeNames = LoadXml(inputDirectory, "ItemTypeName", "ItemTypeName", element => new TypeName { Type = ParseInt(element, "Type"), Name = (string?)element.Element("Name") ?? string.Empty }),
            Ranks = LoadValues(inputDirectory, "ItemRank", "ItemRank", "Rank"),
            ElementItems = LoadValues(inputDirectory, "ElementItem", "ElementItem", "Element"),
            ElementItems1 = LoadValues(inputDirectory, "ElementItem1", "ElementItem", "Element"),
            Exchanges = LoadXml(inputDirectory, "ItemExchange", "ItemExchange", element => new Exchange { Item = ParseItem(element.Element("Item")), ExchangeItem = ParseItem(element.Element("ExchangeItem")) }),
            Acessorys = LoadXml(inputDirectory, "ItemAcessorys", "ItemAcessory", element => ParseInt(element, "ItemId")),
            AcessorysEnchants = LoadValues(inputDirectory, "AcessorysEnchant", "AcessorysEnchant", "Enchant"),
            Makings = LoadXml(inputDirectory, "ItemMaking", "ItemMaking", element => new Making
            {
                Item = ParseItem(element.Element("Item")),
                Materials = element.Element("Materials")?.Elements("Item").Select(ParseItem).ToList() ?? new List<Item>(),
            }),
            MakingGroups = LoadValues(inputDirectory, "ItemMakingGroupList", "ItemMakingGroup", "Group"),
            Xais = LoadValues(inputDirectory, "ItemXai", "ItemXai", "Xai"),
            RankEffects = LoadXml(inputDirectory, "ItemRankEffectList", "ItemRankEffect", element => new RankEffect { Rank = ParseInt(element, "Rank"), Effect = ParseInt(element, "Effect") }),
            Looks = LoadValues(inputDirectory, "ItemLook", "ItemLook", "Look"),
        };
    }

    public static void WriteToBinary(string outputFile, Package package)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using var writer = new BinaryWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        WriteList(writer, package.Items, (w, id) => w.Write(id));
        WriteList(writer, package.Taps, WriteValue);
        WriteList(writer, package.CoolTimes, WriteValue);
        WriteList(writer, package.Displays, WriteValue);
        WriteList(writer, package.TypeNames, (w, row) =>
        {
            w.Write(row.Type);
            WriteFixedUnicodeString(w, row.Name, NameCharCount);
        });
        WriteList(writer, package.Ranks, WriteValue);
        WriteList(writer, package.ElementItems, WriteValue);
        WriteList(writer, package.ElementItems1, WriteValue);
        WriteList(writer, package.Exchanges, (w, row) =>
        {
            WriteItem(w, row.Item);
            WriteItem(w, row.ExchangeItem);
        });
        WriteList(writer, package.Acessorys, (w, id) => w.Write(id));
        WriteList(writer, package.AcessorysEnchants, WriteValue);
        WriteList(writer, package.Makings, (w, row) =>
        {
            WriteItem(w, row.Item);
            WriteList(w, row.Materials, WriteItem);
        });
        WriteList(writer, package.MakingGroups, WriteValue);
        WriteList(writer, package.Xais, WriteValue);
        WriteList(writer, package.RankEffects, (w, row) =>
        {
            w.Write(row.Rank);
            w.Write(row.Effect);
        });
        WriteList(writer, package.Looks, WriteValue);
    }

    /// <summary>
    /// A negative count throws from Enumerable.Range before any record of the section is read.
    /// </summary>
    private static List<T> ReadList<T>(BinaryReader reader, Func<BinaryReader, T> read)
    {
        return Enumerable.Range(0, reader.ReadInt32()).Select(_ => read(reader)).ToList();
    }

    private static void WriteList<T>(BinaryWriter writer, List<T> rows, Action<BinaryWriter, T> write)
    {
        writer.Write(rows.Count);
        foreach (var row in rows)
        {
            write(writer, row);
        }
    }

    private static ItemValue ReadValue(BinaryReader reader)
    {
        return new ItemValue { ItemId = reader.ReadInt32(), Value = reader.ReadInt32() };
    }

    private static void WriteValue(BinaryWriter writer, ItemValue row)
    {
        writer.Write(row.ItemId);
        writer.Write(row.Value);
    }

    private static Item ReadItem(BinaryReader reader)
    {
        return new Item { ItemId = reader.ReadInt32(), Amount = reader.ReadInt32() };
    }

    private static void WriteItem(BinaryWriter writer, Item item)
    {
        writer.Write(item.ItemId);
        writer.Write(item.Amount);
    }

    /// <summary>
    /// The name is cut at the first NUL. A short final read gives fewer characters rather than
    /// throwing.
    /// </summary>
    private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
    {
        var text = Encoding.Unicode.GetString(reader.ReadBytes(charCount * 2));
        var terminator = text.IndexOf('\0');
        return terminator >= 0 ? text.Substring(0, terminator) : text;
    }

    /// <summary>
    /// Longer names are cut to charCount units and shorter ones are NUL-padded, so a record is
    /// always charCount * 2 bytes.
    /// </summary>
    private static void WriteFixedUnicodeString(BinaryWriter writer, string? value, int charCount)
    {
        var text = value ?? string.Empty;
        for (var i = 0; i < charCount; i++)
        {
            // Each char as a ushort gives little-endian UTF-16, which Encoding.Unicode reads back.
            writer.Write((ushort)(i < text.Length ? text[i] : '\0'));
        }
    }

    private static void SaveValues(string directory, string file, string rowName, List<ItemValue> rows, string valueName)
    {
        SaveXml(directory, file, rowName, rows, value => [new XElement("ItemId", value.ItemId), new XElement(valueName, value.Value)]);
    }

    private static List<ItemValue> LoadValues(string directory, string file, string rowName, string valueName)
    {
        return LoadXml(directory, file, rowName, element => new ItemValue { ItemId = ParseInt(element, "ItemId"), Value = ParseInt(element, valueName) });
    }

    /// <summary>
    /// Each file has a root named after it plus "Table" and one element a row.
    /// </summary>
    private static void SaveXml<T>(string directory, string file, string rowName, List<T> rows, Func<T, object[]> fields)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(Path.Combine(directory, file + ".xml"), settings);
        new XElement(file + "Table", rows.Select(value => new XElement(rowName, fields(value)))).Save(writer);
    }

    private static List<T> LoadXml<T>(string directory, string file, string rowName, Func<XElement, T> read)
    {
        var doc = XDocument.Load(Path.Combine(directory, file + ".xml"));
        return doc.Root?.Elements(rowName).Select(read).ToList() ?? new List<T>();
    }

    private static XElement ItemElement(string name, Item item)
    {
        return new XElement(name, new XElement("ItemId", item.ItemId), new XElement("Amount", item.Amount));
    }

    private static Item ParseItem(XElement? element)
    {
        return new Item { ItemId = ParseInt(element, "ItemId"), Amount = ParseInt(element, "Amount") };
    }

    private static int ParseInt(XElement? element, string name)
    {
        return int.Parse((string?)element?.Element(name) ?? "0", CultureInfo.InvariantCulture);
    }
}
