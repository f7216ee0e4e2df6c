/*
 * Converts a two-level portal table between a counted binary file and indented XML. On disk, a
 * group is only a portal count followed by that many rows. ReadFromBinary reads each row straight
 * into a PortalInfo and requires the stream to end after the last row. ReadCount rejects a
 * negative count at either level. ExportToXml writes PortalGroup and Portal elements with one
 * child per field, named like the property. ImportFromXml reads the same names back, and
 * WriteToBinary writes the counts and fields again. The fifteen-field order appears in all four
 * methods and must stay identical in each.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the grouped portal table. Binary layout: an Int32 group count, then per group an Int32
/// portal count followed by that many fixed 60-byte rows: the fifteen 4-byte PortalInfo fields in
/// declared order. A group stores nothing but its portals.
/// </summary>
public static class MapPortalPackage
{
    /// <summary>
    /// Worked size: two groups with 3 and 0 portals take 4 + (4 + 3 × 60) + 4 = 192 bytes. Any
    /// other length fails either on a read or on the end check.
    /// </summary>
    public static PortalGroup[] ReadFromBinary(string inputFile)
    {
        using var reader = new BinaryReader(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        var groups = new PortalGroup[ReadCount(reader, "MapPortal group count")];
        for (var i = 0; i < groups.Length; i++)
        {
            // A group has no id, so only its position in the file identifies it. The XML keeps
            // that position through the order of the PortalGroup elements.
            var group = new PortalGroup();
            // A zero portal count is allowed and gives an empty group, which still counts toward
            // the group total.
            var portalCount = ReadCount(reader, "MapPortal portal count");

            for (var j = 0; j < portalCount; j++)
            {
                // The object initializer evaluates its members in source order, so this list is
                // the on-disk field order.
                group.Portals.Add(new PortalInfo
                {
                    s_dwPortalID = reader.ReadUInt32(),
                    s_dwPortalType = reader.ReadUInt32(),
                    s_dwSrcMapID = reader.ReadUInt32(),
                    s_nSrcTargetX = reader.ReadInt32(),
                    s_nSrcTargetY = reader.ReadInt32(),
                    s_nSrcRadius = reader.ReadInt32(),
                    s_dwDestMapID = reader.ReadUInt32(),
                    s_nDestTargetX = reader.ReadInt32(),
                    s_nDestTargetY = reader.ReadInt32(),
                    s_nDestRadius = reader.ReadInt32(),
                    s_ePortalType = reader.ReadInt32(),
                    s_dwUniqObjectID = reader.ReadUInt32(),
                    s_nPortalKindIndex = reader.ReadInt32(),
                    s_nViewTargetX = reader.ReadInt32(),
                    s_nViewTargetY = reader.ReadInt32(),
                });
            }

            groups[i] = group;
        }

        // Leftover bytes mean the counts and the content disagree, so the read fails instead of
        // dropping the tail.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"MapPortal.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return groups;
    }

    public static void ExportToXml(string outputFile, PortalGroup[] groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(outputFile, settings);
        writer.WriteStartDocument();
        writer.WriteStartElement("MapPortalTable");

        foreach (var group in groups)
        {
            // An empty group is still written as an empty PortalGroup element, so ImportFromXml
            // restores it and the group count survives a round trip.
            writer.WriteStartElement("PortalGroup");
            foreach (var portal in group.Portals)
            {
                writer.WriteStartElement("Portal");
                // s_dwPortalType and s_ePortalType are separate fields: the first is read as
                // UInt32 and the second as Int32. Each keeps its own element and signedness.
                WriteElement(writer, "s_dwPortalID", portal.s_dwPortalID);
                WriteElement(writer, "s_dwPortalType", portal.s_dwPortalType);
                WriteElement(writer, "s_dwSrcMapID", portal.s_dwSrcMapID);
                WriteElement(writer, "s_nSrcTargetX", portal.s_nSrcTargetX);
                WriteElement(writer, "s_nSrcTargetY", portal.s_nSrcTargetY);
                WriteElement(writer, "s_nSrcRadius", portal.s_nSrcRadius);
                WriteElement(writer, "s_dwDestMapID", portal.s_dwDestMapID);
                WriteElement(writer, "s_nDestTargetX", portal.s_nDestTargetX);
                WriteElement(writer, "s_nDestTargetY", portal.s_nDestTargetY);
                WriteElement(writer, "s_nDestRadius", portal.s_nDestRadius);
                WriteElement(writer, "s_ePortalType", portal.s_ePortalType);
                WriteElement(writer, "s_dwUniqObjectID", portal.s_dwUniqObjectID);
                WriteElement(writer, "s_nPortalKindIndex", portal.s_nPortalKindIndex);
                WriteElement(writer, "s_nViewTargetX", portal.s_nViewTargetX);
                WriteElement(writer, "s_nViewTargetY", portal.s_nViewTargetY);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// A missing root gives an empty table. A missing, non-numeric or out-of-range value throws.
    /// </summary>
    public static PortalGroup[] ImportFromXml(string inputFile)
    {
        // The lazy Select chains are forced by ToList and ToArray, so a bad value throws before
        // the method returns.
        var doc = XDocument.Load(inputFile);
        // A missing root gives an empty array. Portal elements outside a PortalGroup and children
        // with other names are ignored, not reported.
        return doc.Root?.Elements("PortalGroup").Select(groupElement => new PortalGroup
        {
            Portals = groupElement.Elements("Portal").Select(element => new PortalInfo
            {
                s_dwPortalID = ReadUInt(element, "s_dwPortalID"),
                s_dwPortalType = ReadUInt(element, "s_dwPortalType"),
                s_dwSrcMapID = ReadUInt(element, "s_dwSrcMapID"),
                s_nSrcTargetX = ReadInt(element, "s_nSrcTargetX"),
                s_nSrcTargetY = ReadInt(element, "s_nSrcTargetY"),
                s_nSrcRadius = ReadInt(element, "s_nSrcRadius"),
                s_dwDestMapID = ReadUInt(element, "s_dwDestMapID"),
                s_nDestTargetX = ReadInt(element, "s_nDestTargetX"),
                s_nDestTargetY = ReadInt(element, "s_nDestTargetY"),
                s_nDestRadius = ReadInt(element, "s_nDestRadius"),
                s_ePortalType = ReadInt(element, "s_ePortalType"),
                s_dwUniqObjectID = ReadUInt(element, "s_dwUniqObjectID"),
                s_nPortalKindIndex = ReadInt(element, "s_nPortalKindIndex"),
                s_nViewTargetX = ReadInt(element, "s_nViewTargetX"),
                s_nViewTargetY = ReadInt(element, "s_nViewTargetY"),
            }).ToList(),
        }).ToArray() ?? [];
    }

    public static void WriteToBinary(string outputFile, PortalGroup[] groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using var writer = new BinaryWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));
        // The counts come from Length and Count, so they always match the rows that follow.
        // FileMode.Create truncates an existing file first.
        writer.Write(groups.Length);

        foreach (var group in groups)
        {
            // Writing the count before the rows lets ReadFromBinary size its loop. An empty
            // Portals list writes only this 4-byte zero.
            writer.Write(group.Portals.Count);
            foreach (var portal in group.Portals)
            {
                // Order and property types must match ReadFromBinary; each field is 4 bytes.
                writer.Write(portal.s_dwPortalID);
                writer.Write(portal.s_dwPortalType);
                writer.Write(portal.s_dwSrcMapID);
                writer.Write(portal.s_nSrcTargetX);
                writer.Write(portal.s_nSrcTargetY);
                writer.Write(portal.s_nSrcRadius);
                writer.Write(portal.s_dwDestMapID);
                writer.Write(portal.s_nDestTargetX);
                writer.Write(portal.s_nDestTargetY);
                writer.Write(portal.s_nDestRadius);
                writer.Write(portal.s_ePortalType);
                writer.Write(portal.s_dwUniqObjectID);
                writer.Write(portal.s_nPortalKindIndex);
                writer.Write(portal.s_nViewTargetX);
                writer.Write(portal.s_nViewTargetY);
            }
        }
    }

    /// <summary>
    /// A negative count cannot size an array or a loop, so it is reported as corrupt data.
    /// </summary>
    private static int ReadCount(BinaryReader reader, string label)
    {
        // Zero passes and means an empty level. A count larger than the data left fails later when
        // a field read hits the end of the stream.
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException($"{label} cannot be negative: {count}.");

        return count;
    }

    private static void WriteElement(XmlWriter writer, string name, IFormattable value)
    {
        // With a null format the value uses the general format, so -5 is written as "-5" whatever
        // the current culture.
        writer.WriteElementString(name, value.ToString(null, CultureInfo.InvariantCulture));
    }

    private static string Value(XElement parent, string name)
    {
        // An empty element gives an empty string here, which int.Parse or uint.Parse then rejects
        // with FormatException.
        return (parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.")).Value;
    }

    private static int ReadInt(XElement parent, string name)
    {
        // Text outside the Int32 range throws OverflowException, and text that is not a number
        // throws FormatException.
        return int.Parse(Value(parent, name), CultureInfo.InvariantCulture);
    }

    private static uint ReadUInt(XElement parent, string name)
    {
        // A negative value such as "-1" throws OverflowException instead of wrapping to a large
        // unsigned number.
        return uint.Parse(Value(parent, name), CultureInfo.InvariantCulture);
    }
}
