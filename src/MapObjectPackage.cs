/*
 * Converts a four-level map object table between a counted little-endian binary file and indented
 * XML. ReadFromBinary walks map groups, buckets, instances and factor rows, reading the count of
 * each inner level right after its owner's id, and fails unless the stream ends exactly after the
 * last row. WriteToBinary emits the same layout, taking every count from the collections
 * themselves. ExportToXml mirrors the nesting as MapGroup, Bucket, Object and FactorRow elements
 * with invariant-culture numbers, and ImportFromXml rebuilds it. The binary field order and the
 * element names are repeated across all four methods and must change together.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the grouped map object table. Binary layout: an Int32 map group count, then per map
/// group a UInt32 map id and an Int32 bucket count; per bucket a UInt32 ObjectId and an Int32
/// instance count; per instance an Int32 OrderNumber and an Int32 factor count; per factor an
/// Int32 OpenType, an Int32 FactorCount and a UInt32 Factor (12 bytes).
/// </summary>
public static class MapObjectPackage
{
    /// <summary>
    /// The outermost level: the object buckets of one map.
    /// </summary>
    public sealed class MapGroup
    {
        public uint MapId { get; set; }
        /// <summary>
        /// Starts as an empty list, so ReadFromBinary can fill it with Add; ImportFromXml replaces
        /// it with a list of its own.
        /// </summary>
        public List<MapObjectBucket> Buckets { get; set; } = new List<MapObjectBucket>();
    }

    public static MapGroup[] ReadFromBinary(string inputFile)
    {
        using var reader = new BinaryReader(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        // The outer count sizes the array directly. A count of zero gives an empty array, and the
        // end check below then accepts only a file exactly 4 bytes long.
        var groups = new MapGroup[ReadCount(reader, "MapObject map group count")];
        for (var i = 0; i < groups.Length; i++)
        {
            var group = new MapGroup { MapId = reader.ReadUInt32() };
            // Worked size: one group holding one bucket, one instance and two factor rows takes 4
            // (group count) + 4 (MapId) + 4 (bucket count) + 4 (ObjectId) + 4 (instance count) + 4
            // (OrderNumber) + 4 (factor count) + 2 × 12 = 52 bytes.
            var bucketCount = ReadCount(reader, "MapObject bucket count");

            for (var j = 0; j < bucketCount; j++)
            {
                var bucket = new MapObjectBucket { ObjectId = reader.ReadUInt32() };
                var instanceCount = ReadCount(reader, "MapObject instance count");

                for (var k = 0; k < instanceCount; k++)
                {
                    var instance = new MapObjectInstance { OrderNumber = reader.ReadInt32() };
                    var factorCount = ReadCount(reader, "MapObject factor count");

                    for (var f = 0; f < factorCount; f++)
                    {
                        // The initializer reads OpenType, FactorCount and Factor in source order,
                        // which is the on-disk order of the row.
                        instance.Factors.Add(new MapObjectFactor
                        {
                            OpenType = reader.ReadInt32(),
                            FactorCount = reader.ReadInt32(),
                            Factor = reader.ReadUInt32(),
                        });
                    }

                    bucket.Objects.Add(instance);
                }

                group.Buckets.Add(bucket);
            }

            // The group is stored only after all its nested levels are read; any exception thrown
            // by a read leaves the method without returning a partial array.
            groups[i] = group;
        }

        // Leftover bytes mean the counts and the content disagree, so the read fails instead of
        // dropping the tail.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"MapObject.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return groups;
    }

    public static void ExportToXml(string outputFile, MapGroup[] groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(outputFile, settings);
        writer.WriteStartDocument();
        writer.WriteStartElement("MapObjectTable");

        foreach (var group in groups)
        {
            writer.WriteStartElement("MapGroup");
            // WriteElement formats with the invariant culture, so the digits do not depend on the
            // machine's culture, and ImportFromXml parses them back the same way.
            WriteElement(writer, "MapId", group.MapId);
            foreach (var bucket in group.Buckets)
            {
                writer.WriteStartElement("Bucket");
                WriteElement(writer, "ObjectId", bucket.ObjectId);
                foreach (var instance in bucket.Objects)
                {
                    writer.WriteStartElement("Object");
                    WriteElement(writer, "OrderNumber", instance.OrderNumber);
                    foreach (var factor in instance.Factors)
                    {
                        writer.WriteStartElement("FactorRow");
                        WriteElement(writer, "OpenType", factor.OpenType);
                        WriteElement(writer, "FactorCount", factor.FactorCount);
                        WriteElement(writer, "Factor", factor.Factor);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement(); // Object
                }

                writer.WriteEndElement(); // Bucket
            }

            writer.WriteEndElement(); // MapGroup
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// A missing root gives an empty table. A missing, non-numeric or out-of-range value throws.
    /// </summary>
    public static MapGroup[] ImportFromXml(string inputFile)
    {
        // The Select chains are lazy, but the ToList and ToArray calls run them before the method
        // returns, so parse errors surface here.
        var doc = XDocument.Load(inputFile);
        // Only elements with the expected names are read. A misspelled child such as "Buckets" is
        // skipped and gives an empty level rather than an error.
        return doc.Root?.Elements("MapGroup").Select(groupElement => new MapGroup
        {
            MapId = ReadUInt(groupElement, "MapId"),
            Buckets = groupElement.Elements("Bucket").Select(bucketElement => new MapObjectBucket
            {
                ObjectId = ReadUInt(bucketElement, "ObjectId"),
                Objects = bucketElement.Elements("Object").Select(objectElement => new MapObjectInstance
                {
                    OrderNumber = ReadInt(objectElement, "OrderNumber"),
                    Factors = objectElement.Elements("FactorRow").Select(factorElement => new MapObjectFactor
                    {
                        OpenType = ReadInt(factorElement, "OpenType"),
                        FactorCount = ReadInt(factorElement, "FactorCount"),
                        Factor = ReadUInt(factorElement, "Factor"),
                    }).ToList(),
                }).ToList(),
            }).ToList(),
        }).ToArray() ?? [];
    }

    public static void WriteToBinary(string outputFile, MapGroup[] groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using var writer = new BinaryWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));
        // Every count is taken from Length or Count right before its items are written, so a count
        // cannot disagree with the data written after it.
        writer.Write(groups.Length);

        foreach (var group in groups)
        {
            writer.Write(group.MapId);
            writer.Write(group.Buckets.Count);
            foreach (var bucket in group.Buckets)
            {
                writer.Write(bucket.ObjectId);
                writer.Write(bucket.Objects.Count);
                foreach (var instance in bucket.Objects)
                {
                    writer.Write(instance.OrderNumber);
                    writer.Write(instance.Factors.Count);
                    foreach (var factor in instance.Factors)
                    {
                        // FactorCount is a value of the row, not a list count: it is written as
                        // given.
                        writer.Write(factor.OpenType);
                        writer.Write(factor.FactorCount);
                        writer.Write(factor.Factor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A negative count cannot size an array or a loop, so it is reported as corrupt data.
    /// </summary>
    private static int ReadCount(BinaryReader reader, string label)
    {
        // Zero is a valid count and means the level is empty. A nested count larger than the data
        // left makes a later ReadInt32 or ReadUInt32 throw EndOfStreamException.
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException($"{label} cannot be negative: {count}.");

        return count;
    }

    private static void WriteElement(XmlWriter writer, string name, IFormattable value)
    {
        // A null format means the general format, so 42 is written as "42" with no grouping
        // separators.
        writer.WriteElementString(name, value.ToString(null, CultureInfo.InvariantCulture));
    }

    private static string Value(XElement parent, string name)
    {
        // An element that is present but empty returns an empty string, which the callers' Parse
        // then rejects with FormatException.
        return (parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.")).Value;
    }

    private static int ReadInt(XElement parent, string name)
    {
        return int.Parse(Value(parent, name), CultureInfo.InvariantCulture);
    }

    private static uint ReadUInt(XElement parent, string name)
    {
        // Text with a minus sign, such as "-1", fails with OverflowException rather than wrapping,
        // because uint cannot hold it.
        return uint.Parse(Value(parent, name), CultureInfo.InvariantCulture);
    }
}
