/*
 * Converts the extra-exchange table between its binary file and one XML file, in both directions,
 * keeping the same three-level tree of NPC groups, exchanges and material stacks. ReadFromBinary
 * walks the nested counts depth-first and rejects negative counts or leftover bytes. WriteToBinary
 * writes the same nesting, taking each count from a list or array size, so it produces exactly
 * what ReadFromBinary expects. ExportToXml streams the tree as NpcGroup, Exchange and Material
 * elements, and ImportFromXml rebuilds it, requiring every field to be present.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the extra-exchange table. Binary layout: an Int32 NPC group count, then per group a
/// UInt32 NPC id and an Int32 exchange count; per exchange a UInt32 exchange id and an Int32
/// material count; per material an Item row, Int32 ItemId then Int32 Amount (8 bytes).
/// </summary>
public static class ExtraExchanges
{
    public sealed class NpcGroup
    {
        public uint NpcId { get; set; }
        public List<Exchange> Exchanges { get; set; } = new List<Exchange>();
    }

    public sealed class Exchange
    {
        public uint ExchangeId { get; set; }
        public List<Item> Materials { get; set; } = new List<Item>();
    }

    /// <summary>
    /// Reads groups, exchanges and materials depth-first in file order, and a file cut short throws
    /// EndOfStreamException. For example, one group with one exchange of two materials takes 4 + 4
    /// + 4 + 4 + 4 + 2 × 8 = 36 bytes: group count, NpcId, exchange count, ExchangeId, material
    /// count, then the two Item rows.
    /// </summary>
    public static NpcGroup[] ReadFromBinary(string inputFile)
    {
        using var reader = new BinaryReader(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        var groups = new NpcGroup[ReadCount(reader, "ExtraExchange NPC group count")];
        for (var i = 0; i < groups.Length; i++)
        {
            var group = new NpcGroup { NpcId = reader.ReadUInt32() };
            // The exchange count only bounds the loop. Exchanges are appended to the group's list
            // rather than preallocated.
            var exchangeCount = ReadCount(reader, "ExtraExchange exchange count");

            for (var j = 0; j < exchangeCount; j++)
            {
                var exchange = new Exchange { ExchangeId = reader.ReadUInt32() };
                var materialCount = ReadCount(reader, "ExtraExchange material count");

                for (var k = 0; k < materialCount; k++)
                {
                    // Object initializers run in the order written, so ItemId is read before
                    // Amount, matching the order WriteToBinary writes them.
                    exchange.Materials.Add(new Item
                    {
                        ItemId = reader.ReadInt32(),
                        Amount = reader.ReadInt32(),
                    });
                }

                group.Exchanges.Add(exchange);
            }

            groups[i] = group;
        }

        // Leftover bytes mean the counts and the content disagree, so the read fails instead of
        // dropping the tail.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"ExtraExchange.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return groups;
    }

    public static void ExportToXml(string outputFile, NpcGroup[] groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(outputFile, settings);
        // Elements go straight to the XmlWriter as the groups are visited, so no XElement tree is
        // built. The using declaration flushes and closes the file when the method returns.
        writer.WriteStartDocument();
        writer.WriteStartElement("ExtraExchangeTable");

        foreach (var group in groups)
        {
            writer.WriteStartElement("NpcGroup");
            WriteElement(writer, "NpcId", group.NpcId);
            foreach (var exchange in group.Exchanges)
            {
                writer.WriteStartElement("Exchange");
                WriteElement(writer, "ExchangeId", exchange.ExchangeId);
                foreach (var material in exchange.Materials)
                {
                    writer.WriteStartElement("Material");
                    WriteElement(writer, "ItemId", material.ItemId);
                    WriteElement(writer, "Amount", material.Amount);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement(); // Exchange
            }

            writer.WriteEndElement(); // NpcGroup
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// A missing root gives an empty table. A missing, non-numeric or out-of-range value throws.
    /// </summary>
    public static NpcGroup[] ImportFromXml(string inputFile)
    {
        var doc = XDocument.Load(inputFile);
        // Each level is turned into a List or array here, so all parsing errors surface during
        // this call rather than later when the lists are enumerated.
        return doc.Root?.Elements("NpcGroup").Select(groupElement => new NpcGroup
        {
            NpcId = ReadUInt(groupElement, "NpcId"),
            Exchanges = groupElement.Elements("Exchange").Select(exchangeElement => new Exchange
            {
                ExchangeId = ReadUInt(exchangeElement, "ExchangeId"),
                Materials = exchangeElement.Elements("Material").Select(materialElement => new Item
                {
                    ItemId = ReadInt(materialElement, "ItemId"),
                    Amount = ReadInt(materialElement, "Amount"),
                }).ToList(),
            }).ToList(),
        }).ToArray() ?? [];
    }

    public static void WriteToBinary(string outputFile, NpcGroup[] groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using var writer = new BinaryWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));
        // Every count is written just before the records it covers, taken from the collection's
        // size, so rows added or removed in the XML need no separate count field.
        writer.Write(groups.Length);

        foreach (var group in groups)
        {
            writer.Write(group.NpcId);
            writer.Write(group.Exchanges.Count);
            foreach (var exchange in group.Exchanges)
            {
                writer.Write(exchange.ExchangeId);
                writer.Write(exchange.Materials.Count);
                foreach (var material in exchange.Materials)
                {
                    writer.Write(material.ItemId);
                    writer.Write(material.Amount);
                }
            }
        }
    }

    /// <summary>
    /// A negative count cannot size an array or a loop, so it is reported as corrupt data.
    /// </summary>
    private static int ReadCount(BinaryReader reader, string label)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException($"{label} cannot be negative: {count}.");

        return count;
    }

    private static void WriteElement(XmlWriter writer, string name, IFormattable value)
    {
        // Formatting through IFormattable with the invariant culture gives the same digits for int
        // and uint on any machine, which the invariant-culture parses on import expect.
        writer.WriteElementString(name, value.ToString(null, CultureInfo.InvariantCulture));
    }

    private static string Value(XElement parent, string name)
    {
        // A missing element throws and names the field, so a row cannot silently take a default
        // value.
        return (parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.")).Value;
    }

    private static int ReadInt(XElement parent, string name)
    {
        return int.Parse(Value(parent, name), CultureInfo.InvariantCulture);
    }

    private static uint ReadUInt(XElement parent, string name)
    {
        // uint.Parse rejects negative ids, so an NpcId or ExchangeId of "-1" throws
        // OverflowException instead of wrapping to a large value.
        return uint.Parse(Value(parent, name), CultureInfo.InvariantCulture);
    }
}
