/*
 * Converts a weather table between a nested binary layout and XML: groups hold weather entries,
 * and each entry holds timed elements. ReadFromBinary and ImportFromXml build WeatherGroup arrays
 * that ExportToXml or WriteToBinary serialize. The binary form stores groups only by their
 * position, while XML carries an explicit GroupIndex, so both the import and the binary write sort
 * by that index. Both outputs take element counts from the Elements array, not from the stored
 * s_nElementCount.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class WeatherPackage
{
    /// <summary>
    /// The layout is little-endian. It starts with an Int32 group count. Each group has an Int32
    /// weather count. Each weather is a UInt32, four Int32 values and a UInt32 (24 bytes), followed
    /// by s_nElementCount elements of 12 bytes each.
    /// </summary>
    public static WeatherGroup[] ReadFromBinary(string inputPath)
    {
        using var reader = new BinaryReader(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read));
        var groupCount = reader.ReadInt32();
        if (groupCount < 0)
        {
            throw new InvalidDataException("Weather group count cannot be negative.");
        }

        var groups = new WeatherGroup[groupCount];
        for (var groupIndex = 0; groupIndex < groupCount; groupIndex++)
        {
            var weatherCount = reader.ReadInt32();
            if (weatherCount < 0)
            {
                throw new InvalidDataException($"Weather group {groupIndex} has a negative weather count.");
            }

            var weathers = new WeatherEntry[weatherCount];
            for (var weatherIndex = 0; weatherIndex < weatherCount; weatherIndex++)
            {
                var weather = new WeatherEntry
                {
                    s_dwMapID = reader.ReadUInt32(),
                    s_nCenterX = reader.ReadInt32(),
                    s_nCenterY = reader.ReadInt32(),
                    s_nRadius = reader.ReadInt32(),
                    s_nElementCount = reader.ReadInt32(),
                    s_nTotalLoopMin = reader.ReadUInt32(),
                };

                // The count read just above sizes the element array and drives the loop, so a
                // negative value is rejected before the array is allocated.
                if (weather.s_nElementCount < 0)
                {
                    throw new InvalidDataException($"Weather group {groupIndex}, weather {weatherIndex} has a negative element count.");
                }

                var elements = new WeatherElement[weather.s_nElementCount];
                for (var elementIndex = 0; elementIndex < weather.s_nElementCount; elementIndex++)
                {
                    elements[elementIndex] = new WeatherElement
                    {
                        s_nTime_Min = reader.ReadInt32(),
                        s_nFatigue = reader.ReadInt32(),
                        s_Type = reader.ReadByte(),
                        s_nLevel = reader.ReadByte(),
                    };
                    // Two trailing bytes end each element: 4 + 4 + 1 + 1 + 2 = 12. Their value is
                    // discarded here, and WriteToBinary writes zero in their place.
                    _ = reader.ReadUInt16();
                }

                weather.Elements = elements;
                weathers[weatherIndex] = weather;
            }

            // GroupIndex is not stored in the file. It is the group's position in the file, so the
            // first group is 0, the next is 1, and so on.
            groups[groupIndex] = new WeatherGroup
            {
                GroupIndex = groupIndex,
                Weathers = weathers,
            };
        }

        // Leftover bytes mean the counts did not describe the whole file, so the read fails
        // instead of returning a partial table.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
        {
            throw new InvalidDataException($"Weather.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");
        }

        return groups;
    }

    public static void ExportToXml(string outputPath, WeatherGroup[] groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);
        // s_nElementCount is written from Elements.Length, so it always matches the listed
        // elements. The child order inside Element differs from the binary order, which import
        // tolerates because it looks each child up by name.
        var root = new XElement(
            "WeatherTable",
            groups.Select(group => new XElement(
                "WeatherGroup",
                new XElement("GroupIndex", group.GroupIndex.ToString(CultureInfo.InvariantCulture)),
                group.Weathers.Select(weather => new XElement(
                    "Weather",
                        new XElement("s_dwMapID", weather.s_dwMapID.ToString(CultureInfo.InvariantCulture)),
                        new XElement("s_nCenterX", weather.s_nCenterX.ToString(CultureInfo.InvariantCulture)),
                        new XElement("s_nCenterY", weather.s_nCenterY.ToString(CultureInfo.InvariantCulture)),
                        new XElement("s_nRadius", weather.s_nRadius.ToString(CultureInfo.InvariantCulture)),
                        new XElement("s_nElementCount", weather.Elements.Length.ToString(CultureInfo.InvariantCulture)),
                        new XElement("s_nTotalLoopMin", weather.s_nTotalLoopMin.ToString(CultureInfo.InvariantCulture)),
                        new XElement(
                            "Elements",
                            weather.Elements.Select(element => new XElement(
                                "Element",
                                new XElement("s_Type", element.s_Type.ToString(CultureInfo.InvariantCulture)),
                                new XElement("s_nLevel", element.s_nLevel.ToString(CultureInfo.InvariantCulture)),
                                new XElement("s_nTime_Min", element.s_nTime_Min.ToString(CultureInfo.InvariantCulture)),
                                new XElement("s_nFatigue", element.s_nFatigue.ToString(CultureInfo.InvariantCulture))))))))));

        SaveXml(outputPath, root);
    }

    public static WeatherGroup[] ImportFromXml(string inputPath)
    {
        var root = XElement.Load(inputPath);
        // A group without GroupIndex takes its position among the WeatherGroup elements. OrderBy
        // is stable, so groups with equal indexes keep their document order. For example, indexes
        // 2 then 0 import as 0 then 2.
        return root.Elements("WeatherGroup")
            .Select((groupElement, groupIndex) => new WeatherGroup
            {
                GroupIndex = ReadOptionalInt(groupElement, "GroupIndex", groupIndex),
                Weathers = groupElement.Elements("Weather").Select(weatherElement =>
                {
                    // A Weather with no Elements child gets an empty array rather than an error.
                    // Its s_nElementCount in the XML is never read; the count is recomputed from
                    // the parsed elements.
                    var elementsElement = weatherElement.Element("Elements");
                    var elements = elementsElement?.Elements("Element").Select(element => new WeatherElement
                    {
                        s_Type = ReadByte(element, "s_Type"),
                        s_nLevel = ReadByte(element, "s_nLevel"),
                        s_nTime_Min = ReadInt(element, "s_nTime_Min"),
                        s_nFatigue = ReadInt(element, "s_nFatigue"),
                    }).ToArray() ?? Array.Empty<WeatherElement>();

                    return new WeatherEntry
                    {
                        s_dwMapID = ReadUInt(weatherElement, "s_dwMapID"),
                        s_nCenterX = ReadInt(weatherElement, "s_nCenterX"),
                        s_nCenterY = ReadInt(weatherElement, "s_nCenterY"),
                        s_nRadius = ReadInt(weatherElement, "s_nRadius"),
                        s_nElementCount = elements.Length,
                        s_nTotalLoopMin = ReadUInt(weatherElement, "s_nTotalLoopMin"),
                        Elements = elements,
                    };
                }).ToArray(),
            })
            .OrderBy(group => group.GroupIndex)
            .ToArray();
    }

    public static void WriteToBinary(string outputPath, WeatherGroup[] groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);
        // Sorting again here keeps the output ordered even for arrays not built by ImportFromXml.
        // Only the order survives: groups indexed 2 and 5 are written first and second and read
        // back with GroupIndex 0 and 1.
        var orderedGroups = groups.OrderBy(group => group.GroupIndex).ToArray();
        using var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None));
        writer.Write(orderedGroups.Length);

        foreach (var group in orderedGroups)
        {
            writer.Write(group.Weathers.Length);
            foreach (var weather in group.Weathers)
            {
                writer.Write(weather.s_dwMapID);
                writer.Write(weather.s_nCenterX);
                writer.Write(weather.s_nCenterY);
                writer.Write(weather.s_nRadius);
                // Elements.Length, not s_nElementCount, is the count the reader will loop over, so
                // it must match the number of elements written below.
                writer.Write(weather.Elements.Length);
                writer.Write(weather.s_nTotalLoopMin);

                foreach (var element in weather.Elements)
                {
                    writer.Write(element.s_nTime_Min);
                    writer.Write(element.s_nFatigue);
                    writer.Write(element.s_Type);
                    writer.Write(element.s_nLevel);
                    // Zero fills the two bytes that ReadFromBinary skips after each element.
                    writer.Write((ushort)0);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same settings as the UIText writer: indented UTF-8 with no byte order mark.
    /// </summary>
    private static void SaveXml(string path, XElement root)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new System.Text.UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }

    /// <summary>
    /// A missing or blank element returns fallback. Any other text must parse as an int, or
    /// int.Parse throws.
    /// </summary>
    private static int ReadOptionalInt(XElement parent, string name, int fallback)
    {
        var element = parent.Element(name);
        return element == null || string.IsNullOrWhiteSpace(element.Value)
            ? fallback
            : int.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// ReadInt, ReadUInt and ReadByte throw InvalidOperationException for a missing element. Their
    /// Parse calls throw on text outside the type's range, such as 300 for a byte.
    /// </summary>
    private static int ReadInt(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return int.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    private static uint ReadUInt(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return uint.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    private static byte ReadByte(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return byte.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// GroupIndex only orders groups; it is not written to the binary file.
    /// </summary>
    public sealed class WeatherGroup
    {
        public int GroupIndex { get; set; }

        public WeatherEntry[] Weathers { get; set; } = Array.Empty<WeatherEntry>();
    }

    public sealed class WeatherEntry
    {
        public uint s_dwMapID { get; set; }

        public int s_nCenterX { get; set; }

        public int s_nCenterY { get; set; }

        public int s_nRadius { get; set; }

        /// <summary>
        /// This is set from the binary count on read and from Elements.Length on import, and
        /// neither output uses it.
        /// </summary>
        public int s_nElementCount { get; set; }

        public uint s_nTotalLoopMin { get; set; }

        public WeatherElement[] Elements { get; set; } = Array.Empty<WeatherElement>();
    }

    public sealed class WeatherElement
    {
        public int s_nTime_Min { get; set; }

        public int s_nFatigue { get; set; }

        public byte s_Type { get; set; }

        public byte s_nLevel { get; set; }
    }
}
