/*
 * Converts a nature table between one little-endian binary file and a pair of XML files. The
 * binary holds two count-prefixed sections: nature entries, each a 16-bit id plus eleven signed
 * 16-bit values, then a three-level tree of compare types, base types and (target type, point)
 * pairs. ReadFromBinary and ImportFromXml each build a fresh NatureData, and WriteToBinary and
 * ExportToXml serialize one. Binary to XML is therefore ReadFromBinary then ExportToXml, and the
 * reverse is ImportFromXml then WriteToBinary. The nature entries go to one XML file and the
 * compare tree to the other, both written through SaveXml.
 */
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class NaturePackage
{
    /// <summary>
    /// Fixed number of 16-bit values per nature record. The binary stores no per-entry count, so
    /// the reader and the writer must both use this value.
    /// </summary>
    private const int NatureElementCount = 11;

    /// <summary>
    /// Holds both sections in file order. The lists are get-only, so callers fill them rather than
    /// replace them.
    /// </summary>
    public sealed class NatureData
    {
        public List<NatureEntry> Natures { get; } = new();
        public List<BaseElementCompareType> CompareTypes { get; } = new();
    }

    public sealed class NatureEntry
    {
        public ushort Id { get; set; }
        /// <summary>
        /// May hold any number of values in memory or in XML, but only the first eleven reach the
        /// binary file.
        /// </summary>
        public List<short> Elements { get; } = new();
    }

    public sealed class BaseElementCompareType
    {
        public int CompareType { get; set; }
        public List<BaseElementGroup> BaseTypes { get; } = new();
    }

    public sealed class BaseElementGroup
    {
        public int BaseType { get; set; }
        public List<BaseElementPoint> Points { get; } = new();
    }

    public sealed class BaseElementPoint
    {
        public int TargetType { get; set; }
        public int Point { get; set; }
    }

    /// <summary>
    /// Fields are read strictly in layout order. A file that ends early throws
    /// EndOfStreamException, and bytes after the last section are ignored. A zero or negative count
    /// leaves that list empty.
    /// </summary>
    public static NatureData ReadFromBinary(string filePath)
    {
        using BinaryReader reader = new(File.OpenRead(filePath));

        NatureData data = new();

        // After this 4-byte count, each nature record takes 2 + 11 * 2 = 24 bytes.
        int natureCount = reader.ReadInt32();
        for (int i = 0; i < natureCount; i++)
        {
            NatureEntry entry = new()
            {
                Id = reader.ReadUInt16()
            };

            for (int j = 0; j < NatureElementCount; j++)
            {
                entry.Elements.Add(reader.ReadInt16());
            }

            data.Natures.Add(entry);
        }

        // Every level carries its own count prefix, so record sizes vary. A compare type with one
        // base type holding two points takes 4 + 4 + 4 + 4 + 2 * 8 = 32 bytes.
        int compareTypeCount = reader.ReadInt32();
        for (int i = 0; i < compareTypeCount; i++)
        {
            BaseElementCompareType compareType = new()
            {
                CompareType = reader.ReadInt32()
            };

            int baseTypeCount = reader.ReadInt32();
            for (int j = 0; j < baseTypeCount; j++)
            {
                BaseElementGroup group = new()
                {
                    BaseType = reader.ReadInt32()
                };

                int pointCount = reader.ReadInt32();
                for (int k = 0; k < pointCount; k++)
                {
                    group.Points.Add(new BaseElementPoint
                    {
                        TargetType = reader.ReadInt32(),
                        Point = reader.ReadInt32()
                    });
                }

                compareType.BaseTypes.Add(group);
            }

            data.CompareTypes.Add(compareType);
        }

        return data;
    }

    /// <summary>
    /// FileMode.Create truncates any existing file. The layout mirrors ReadFromBinary field for
    /// field, so the output reads back to the same data, except for element lists whose length is
    /// not eleven.
    /// </summary>
    public static void WriteToBinary(NatureData data, string filePath)
    {
        using BinaryWriter writer = new(File.Open(filePath, FileMode.Create, FileAccess.Write));

        writer.Write(data.Natures.Count);
        foreach (NatureEntry entry in data.Natures)
        {
            writer.Write(entry.Id);
            for (int i = 0; i < NatureElementCount; i++)
            {
                // Short lists are padded with zeros and long ones are cut. An entry with 3
                // elements writes those 3 values and then 8 zeros, while one with 13 writes only
                // the first 11.
                short value = i < entry.Elements.Count ? entry.Elements[i] : (short)0;
                writer.Write(value);
            }
        }

        writer.Write(data.CompareTypes.Count);
        foreach (BaseElementCompareType compareType in data.CompareTypes)
        {
            writer.Write(compareType.CompareType);
            writer.Write(compareType.BaseTypes.Count);

            foreach (BaseElementGroup group in compareType.BaseTypes)
            {
                writer.Write(group.BaseType);
                writer.Write(group.Points.Count);

                foreach (BaseElementPoint point in group.Points)
                {
                    writer.Write(point.TargetType);
                    writer.Write(point.Point);
                }
            }
        }
    }

    /// <summary>
    /// Every element an entry holds is written with its list position as Index, so lengths other
    /// than eleven survive in XML until the data is written to binary.
    /// </summary>
    public static void ExportToXml(NatureData data, string natureXmlPath, string baseElementXmlPath)
    {
        // Both directories are created, so the two files may sit in different folders.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(natureXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(baseElementXmlPath))!);

        XElement natureRoot = new("NatureTable");
        foreach (NatureEntry entry in data.Natures)
        {
            XElement nature = new("Nature",
                new XElement("Id", entry.Id));

            XElement elements = new("Elements");
            for (int i = 0; i < entry.Elements.Count; i++)
            {
                elements.Add(new XElement("Element",
                    new XElement("Index", i),
                    new XElement("Value", entry.Elements[i])));
            }

            nature.Add(elements);
            natureRoot.Add(nature);
        }

        // The nature file is fully saved before the compare tree is built, so a failure on the
        // second file leaves the first one in place.
        SaveXml(natureXmlPath, natureRoot);

        XElement compareRoot = new("BaseElementTable");
        foreach (BaseElementCompareType compareType in data.CompareTypes)
        {
            XElement compare = new("CompareType",
                new XElement("Type", compareType.CompareType));

            XElement baseTypes = new("BaseTypes");
            foreach (BaseElementGroup group in compareType.BaseTypes)
            {
                XElement baseType = new("BaseType",
                    new XElement("Type", group.BaseType));

                XElement points = new("Points");
                foreach (BaseElementPoint point in group.Points)
                {
                    points.Add(new XElement("Point",
                        new XElement("TargetType", point.TargetType),
                        new XElement("Value", point.Point)));
                }

                baseType.Add(points);
                baseTypes.Add(baseType);
            }

            compare.Add(baseTypes);
            compareRoot.Add(compare);
        }

        SaveXml(baseElementXmlPath, compareRoot);
    }

    /// <summary>
    /// Each scalar child (Id, Type, TargetType, Value) is required. A missing one throws
    /// NullReferenceException, and a non-numeric or out-of-range value throws from Parse. Missing
    /// Elements, BaseTypes or Points containers just give empty lists, and unknown elements are
    /// ignored.
    /// </summary>
    public static NatureData ImportFromXml(string natureXmlPath, string baseElementXmlPath)
    {
        NatureData data = new();

        XElement natureRoot = XElement.Load(natureXmlPath);
        foreach (XElement natureElement in natureRoot.Elements("Nature"))
        {
            NatureEntry entry = new()
            {
                Id = ushort.Parse(natureElement.Element("Id")!.Value)
            };

            XElement? elementsRoot = natureElement.Element("Elements");
            if (elementsRoot is not null)
            {
                // Index only fixes the order, because values are appended in sorted order. Indices
                // 0, 2 and 5 therefore become positions 0, 1 and 2. OrderBy is stable, so
                // duplicate indices keep document order. A missing or non-integer Index throws.
                foreach (XElement element in elementsRoot.Elements("Element").OrderBy(e => (int)e.Element("Index")!))
                {
                    entry.Elements.Add(short.Parse(element.Element("Value")!.Value));
                }
            }

            data.Natures.Add(entry);
        }

        XElement compareRoot = XElement.Load(baseElementXmlPath);
        foreach (XElement compareElement in compareRoot.Elements("CompareType"))
        {
            BaseElementCompareType compareType = new()
            {
                CompareType = int.Parse(compareElement.Element("Type")!.Value)
            };

            XElement? baseTypesRoot = compareElement.Element("BaseTypes");
            if (baseTypesRoot is not null)
            {
                foreach (XElement baseTypeElement in baseTypesRoot.Elements("BaseType"))
                {
                    BaseElementGroup group = new()
                    {
                        BaseType = int.Parse(baseTypeElement.Element("Type")!.Value)
                    };

                    XElement? pointsRoot = baseTypeElement.Element("Points");
                    if (pointsRoot is not null)
                    {
                        foreach (XElement pointElement in pointsRoot.Elements("Point"))
                        {
                            group.Points.Add(new BaseElementPoint
                            {
                                TargetType = int.Parse(pointElement.Element("TargetType")!.Value),
                                Point = int.Parse(pointElement.Element("Value")!.Value)
                            });
                        }
                    }

                    compareType.BaseTypes.Add(group);
                }
            }

            data.CompareTypes.Add(compareType);
        }

        return data;
    }

    /// <summary>
    /// Writes indented UTF-8 without a byte-order mark. XmlWriter.Create overwrites any file
    /// already at path.
    /// </summary>
    private static void SaveXml(string path, XElement root)
    {
        XmlWriterSettings settings = new()
        {
            Indent = true,
            Encoding = new System.Text.UTF8Encoding(false)
        };

        using XmlWriter writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }
}
