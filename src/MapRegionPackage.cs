/*
 * Converts a map-region table between a binary file and three XML files, using MapRegionData as
 * the in-memory model in between. The binary layout has three sections back to back: region
 * groups, limit-evo groups and buff-region groups. Each section is a group count, then for each
 * group a record count followed by fixed-size records. ReadFromBinary and WriteToBinary walk this
 * layout in the same field order. ExportToXml and ImportFromXml map each section to its own XML
 * file. Text fields have trailing NULs trimmed and non-XML characters removed on read, and are
 * zero-padded to their fixed width on write.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Globalization;
using System.IO;
using System;
using System.Collections.Generic;

namespace BinXmlConverter.Classes;

public static class MapRegionPackage
{
    /// <summary>
    /// Width in UTF-16 code units, so each description field takes 256 bytes in the binary file.
    /// </summary>
    private const int RegionDescriptionLength = 128;
    /// <summary>
    /// Width in bytes of the single-byte sound field.
    /// </summary>
    private const int BackgroundSoundLength = 64;

    /// <summary>
    /// Reads the whole file front to back in one pass, with no seeking. The stream is opened for
    /// shared read, so other readers may have the file open at the same time. Counts are taken as
    /// read: a negative count makes its loop do nothing, and nothing checks for bytes left after
    /// the last section.
    /// </summary>
    public static MapRegionData ReadFromBinary(string inputPath)
    {
        using var reader =
            new BitReader(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read));

        var result = new MapRegionData();
        // Group count of the first section; each group then starts with its own record count.
        var regionGroupCount = reader.ReadInt();

        for (var groupIndex = 0; groupIndex < regionGroupCount; groupIndex++)
        {
            var group = new MapRegionGroup();
            var regionCount = reader.ReadInt();

            for (var regionIndex = 0; regionIndex < regionCount; regionIndex++)
            {
                // Object initializers run in source order, so the order of these assignments is
                // the on-disk field order. Each record is 4×4 + 256 + 256 + 64 + 4×2 + 2 + 2 = 604
                // bytes.
                group.Regions.Add(new MapRegionInfo
                {
                    s_dwMapID = reader.ReadUInt(),
                    s_nCenterX = reader.ReadInt(),
                    s_nCenterY = reader.ReadInt(),
                    s_nRadius = reader.ReadInt(),
                    s_szDiscript = ReadFixedUnicodeString(reader, RegionDescriptionLength),
                    s_szDiscript_Eng = ReadFixedUnicodeString(reader, RegionDescriptionLength),
                    s_cBGSound = ReadFixedAsciiString(reader, BackgroundSoundLength),
                    s_nFatigue_Type = reader.ReadUShort(),
                    s_nFatigue_DeBuff = reader.ReadUShort(),
                    s_nFatigue_StartTime = reader.ReadUShort(),
                    s_nFatigue_AddTime = reader.ReadUShort(),
                    s_nFatigue_AddPoint = reader.ReadShort(),
                    TailPadding = reader.ReadUShort(),
                });
            }

            result.RegionGroups.Add(group);
        }

        // This section starts right after the last region record; each record here is four 4-byte
        // fields, 16 bytes.
        var limitEvoGroupCount = reader.ReadInt();
        for (var groupIndex = 0; groupIndex < limitEvoGroupCount; groupIndex++)
        {
            var group = new LimitEvoGroup();
            var regionCount = reader.ReadInt();

            for (var regionIndex = 0; regionIndex < regionCount; regionIndex++)
            {
                group.Regions.Add(new LimitEvoRegionInfo
                {
                    s_dwMapID = reader.ReadUInt(),
                    s_nCenterX = reader.ReadInt(),
                    s_nCenterY = reader.ReadInt(),
                    s_nRadius = reader.ReadInt(),
                });
            }

            result.LimitEvoGroups.Add(group);
        }

        // Each buff record is thirteen 4-byte fields, 52 bytes.
        var buffGroupCount = reader.ReadInt();
        for (var groupIndex = 0; groupIndex < buffGroupCount; groupIndex++)
        {
            var group = new BuffRegionGroup();
            var regionCount = reader.ReadInt();

            for (var regionIndex = 0; regionIndex < regionCount; regionIndex++)
            {
                group.Regions.Add(new BuffRegionInfo
                {
                    regionIdx = reader.ReadInt(),
                    mapidx = reader.ReadUInt(),
                    centerx = reader.ReadInt(),
                    centery = reader.ReadInt(),
                    radius = reader.ReadInt(),
                    act = reader.ReadInt(),
                    buffidx = reader.ReadInt(),
                    time = reader.ReadInt(),
                    layerno = reader.ReadInt(),
                    applytype = reader.ReadInt(),
                    requirement_1 = reader.ReadInt(),
                    requirement_2 = reader.ReadInt(),
                    objuniqid = reader.ReadInt(),
                });
            }

            result.BuffRegionGroups.Add(group);
        }

        return result;
    }

    /// <summary>
    /// Writes each section to its own XML file, creating the directory of each. All numbers use the
    /// invariant culture so that ImportFromXml parses them back the same way on any locale.
    /// </summary>
    public static void ExportToXml(
        MapRegionData data,
        string regionXmlPath,
        string limitEvoXmlPath,
        string buffRegionXmlPath)
    {
        // Resolving to a full path first means a bare file name such as "a.xml" yields the current
        // directory. Path.GetDirectoryName("a.xml") alone returns an empty string, which
        // CreateDirectory rejects.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(regionXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(limitEvoXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(buffRegionXmlPath))!);

        // RegionCount mirrors the binary group header for readability only; ImportFromXml ignores
        // it and counts the Region elements instead. TailPadding is not written, so it does not
        // survive a trip through XML.
        var regionRoot = new XElement("MapRegionTable",
            data.RegionGroups.Select(group =>
                new XElement("MapRegionGroup",
                    new XElement("RegionCount", group.Regions.Count.ToString(CultureInfo.InvariantCulture)),
                    group.Regions.Select(region =>
                        new XElement("Region",
                            new XElement("s_dwMapID", region.s_dwMapID.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nCenterX", region.s_nCenterX.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nCenterY", region.s_nCenterY.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nRadius", region.s_nRadius.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_szDiscript", region.s_szDiscript),
                            new XElement("s_szDiscript_Eng", region.s_szDiscript_Eng),
                            new XElement("s_cBGSound", region.s_cBGSound),
                            new XElement("s_nFatigue_Type",
                                region.s_nFatigue_Type.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nFatigue_DeBuff",
                                region.s_nFatigue_DeBuff.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nFatigue_StartTime",
                                region.s_nFatigue_StartTime.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nFatigue_AddTime",
                                region.s_nFatigue_AddTime.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nFatigue_AddPoint",
                                region.s_nFatigue_AddPoint.ToString(CultureInfo.InvariantCulture)))))));

        // The three files are written one after another. If a later write fails, the earlier files
        // are already replaced.
        WriteXml(regionXmlPath, regionRoot);

        // Each limit-evo record holds only the map ID, centre and radius fields.
        var limitEvoRoot = new XElement("MapLimitEvoTable",
            data.LimitEvoGroups.Select(group =>
                new XElement("LimitEvoGroup",
                    new XElement("RegionCount", group.Regions.Count.ToString(CultureInfo.InvariantCulture)),
                    group.Regions.Select(region =>
                        new XElement("LimitEvoRegion",
                            new XElement("s_dwMapID", region.s_dwMapID.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nCenterX", region.s_nCenterX.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nCenterY", region.s_nCenterY.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nRadius", region.s_nRadius.ToString(CultureInfo.InvariantCulture)))))));

        WriteXml(limitEvoXmlPath, limitEvoRoot);

        // Element names match the BuffRegionInfo property names, which ImportFromXml looks up by
        // the same strings.
        var buffRoot = new XElement("MapBuffRegionTable",
            data.BuffRegionGroups.Select(group =>
                new XElement("BuffRegionGroup",
                    new XElement("RegionCount", group.Regions.Count.ToString(CultureInfo.InvariantCulture)),
                    group.Regions.Select(region =>
                        new XElement("BuffRegion",
                            new XElement("regionIdx", region.regionIdx.ToString(CultureInfo.InvariantCulture)),
                            new XElement("mapidx", region.mapidx.ToString(CultureInfo.InvariantCulture)),
                            new XElement("centerx", region.centerx.ToString(CultureInfo.InvariantCulture)),
                            new XElement("centery", region.centery.ToString(CultureInfo.InvariantCulture)),
                            new XElement("radius", region.radius.ToString(CultureInfo.InvariantCulture)),
                            new XElement("act", region.act.ToString(CultureInfo.InvariantCulture)),
                            new XElement("buffidx", region.buffidx.ToString(CultureInfo.InvariantCulture)),
                            new XElement("time", region.time.ToString(CultureInfo.InvariantCulture)),
                            new XElement("layerno", region.layerno.ToString(CultureInfo.InvariantCulture)),
                            new XElement("applytype", region.applytype.ToString(CultureInfo.InvariantCulture)),
                            new XElement("requirement_1",
                                region.requirement_1.ToString(CultureInfo.InvariantCulture)),
                            new XElement("requirement_2",
                                region.requirement_2.ToString(CultureInfo.InvariantCulture)),
                            new XElement("objuniqid", region.objuniqid.ToString(CultureInfo.InvariantCulture)))))));

        WriteXml(buffRegionXmlPath, buffRoot);
    }

    /// <summary>
    /// Builds the model from the three files written by ExportToXml. Group and record counts come
    /// from how many matching child elements exist, and elements with other names are skipped. A
    /// missing root or numeric element throws InvalidOperationException. A missing text element
    /// becomes an empty string.
    /// </summary>
    public static MapRegionData ImportFromXml(
        string regionXmlPath,
        string limitEvoXmlPath,
        string buffRegionXmlPath)
    {
        var result = new MapRegionData();

        var regionDocument = XDocument.Load(regionXmlPath);
        var regionRoot = regionDocument.Element("MapRegionTable")
                         ?? throw new InvalidOperationException("MapRegionTable root element not found.");

        foreach (var groupElement in regionRoot.Elements("MapRegionGroup"))
        {
            var group = new MapRegionGroup();
            foreach (var regionElement in groupElement.Elements("Region"))
            {
                // XML carries no padding value, so records read from XML always write zero there.
                // For example, a binary → XML → binary trip with nonzero padding changes those two
                // bytes.
                group.Regions.Add(new MapRegionInfo
                {
                    s_dwMapID = ParseUInt(regionElement, "s_dwMapID"),
                    s_nCenterX = ParseInt(regionElement, "s_nCenterX"),
                    s_nCenterY = ParseInt(regionElement, "s_nCenterY"),
                    s_nRadius = ParseInt(regionElement, "s_nRadius"),
                    s_szDiscript = ParseString(regionElement, "s_szDiscript"),
                    s_szDiscript_Eng = ParseString(regionElement, "s_szDiscript_Eng"),
                    s_cBGSound = ParseString(regionElement, "s_cBGSound"),
                    s_nFatigue_Type = ParseUShort(regionElement, "s_nFatigue_Type"),
                    s_nFatigue_DeBuff = ParseUShort(regionElement, "s_nFatigue_DeBuff"),
                    s_nFatigue_StartTime = ParseUShort(regionElement, "s_nFatigue_StartTime"),
                    s_nFatigue_AddTime = ParseUShort(regionElement, "s_nFatigue_AddTime"),
                    s_nFatigue_AddPoint = ParseShort(regionElement, "s_nFatigue_AddPoint"),
                    TailPadding = 0,
                });
            }

            result.RegionGroups.Add(group);
        }

        // Each file is loaded only after the previous section is fully parsed. An error in a later
        // file therefore discards the earlier sections, because nothing is returned.
        var limitEvoDocument = XDocument.Load(limitEvoXmlPath);
        var limitEvoRoot = limitEvoDocument.Element("MapLimitEvoTable")
                           ?? throw new InvalidOperationException("MapLimitEvoTable root element not found.");

        foreach (var groupElement in limitEvoRoot.Elements("LimitEvoGroup"))
        {
            var group = new LimitEvoGroup();
            foreach (var regionElement in groupElement.Elements("LimitEvoRegion"))
            {
                group.Regions.Add(new LimitEvoRegionInfo
                {
                    s_dwMapID = ParseUInt(regionElement, "s_dwMapID"),
                    s_nCenterX = ParseInt(regionElement, "s_nCenterX"),
                    s_nCenterY = ParseInt(regionElement, "s_nCenterY"),
                    s_nRadius = ParseInt(regionElement, "s_nRadius"),
                });
            }

            result.LimitEvoGroups.Add(group);
        }

        // Same pattern as the other two sections, but over BuffRegion elements.
        var buffDocument = XDocument.Load(buffRegionXmlPath);
        var buffRoot = buffDocument.Element("MapBuffRegionTable")
                       ?? throw new InvalidOperationException("MapBuffRegionTable root element not found.");

        foreach (var groupElement in buffRoot.Elements("BuffRegionGroup"))
        {
            var group = new BuffRegionGroup();
            foreach (var regionElement in groupElement.Elements("BuffRegion"))
            {
                group.Regions.Add(new BuffRegionInfo
                {
                    regionIdx = ParseInt(regionElement, "regionIdx"),
                    mapidx = ParseUInt(regionElement, "mapidx"),
                    centerx = ParseInt(regionElement, "centerx"),
                    centery = ParseInt(regionElement, "centery"),
                    radius = ParseInt(regionElement, "radius"),
                    act = ParseInt(regionElement, "act"),
                    buffidx = ParseInt(regionElement, "buffidx"),
                    time = ParseInt(regionElement, "time"),
                    layerno = ParseInt(regionElement, "layerno"),
                    applytype = ParseInt(regionElement, "applytype"),
                    requirement_1 = ParseInt(regionElement, "requirement_1"),
                    requirement_2 = ParseInt(regionElement, "requirement_2"),
                    objuniqid = ParseInt(regionElement, "objuniqid"),
                });
            }

            result.BuffRegionGroups.Add(group);
        }

        return result;
    }

    /// <summary>
    /// FileMode.Create truncates any existing file. Every count is taken from the list's Count at
    /// write time, so the headers always match the records that follow. BinaryWriter writes numbers
    /// little-endian.
    /// </summary>
    public static void WriteToBinary(MapRegionData data, string outputPath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

        using var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None));

        // The field order below must match ReadFromBinary exactly; the file has no markers to
        // resynchronise a mismatch.
        writer.Write(data.RegionGroups.Count);
        foreach (var group in data.RegionGroups)
        {
            writer.Write(group.Regions.Count);
            foreach (var region in group.Regions)
            {
                writer.Write(region.s_dwMapID);
                writer.Write(region.s_nCenterX);
                writer.Write(region.s_nCenterY);
                writer.Write(region.s_nRadius);
                // Longer text is cut at the field width. For example, a 130-character description
                // encodes to 260 bytes and only the first 256 (128 characters) are kept.
                WriteFixedUnicodeString(writer, region.s_szDiscript, RegionDescriptionLength);
                WriteFixedUnicodeString(writer, region.s_szDiscript_Eng, RegionDescriptionLength);
                WriteFixedAsciiString(writer, region.s_cBGSound, BackgroundSoundLength);
                writer.Write(region.s_nFatigue_Type);
                writer.Write(region.s_nFatigue_DeBuff);
                writer.Write(region.s_nFatigue_StartTime);
                writer.Write(region.s_nFatigue_AddTime);
                // The Write overload is chosen by the property's static type, so short and ushort
                // each emit 2 bytes. Changing a property's type changes the binary layout.
                writer.Write(region.s_nFatigue_AddPoint);
                writer.Write(region.TailPadding);
            }
        }

        writer.Write(data.LimitEvoGroups.Count);
        foreach (var group in data.LimitEvoGroups)
        {
            writer.Write(group.Regions.Count);
            foreach (var region in group.Regions)
            {
                writer.Write(region.s_dwMapID);
                writer.Write(region.s_nCenterX);
                writer.Write(region.s_nCenterY);
                writer.Write(region.s_nRadius);
            }
        }

        writer.Write(data.BuffRegionGroups.Count);
        foreach (var group in data.BuffRegionGroups)
        {
            writer.Write(group.Regions.Count);
            foreach (var region in group.Regions)
            {
                writer.Write(region.regionIdx);
                writer.Write(region.mapidx);
                writer.Write(region.centerx);
                writer.Write(region.centery);
                writer.Write(region.radius);
                writer.Write(region.act);
                writer.Write(region.buffidx);
                writer.Write(region.time);
                writer.Write(region.layerno);
                writer.Write(region.applytype);
                writer.Write(region.requirement_1);
                writer.Write(region.requirement_2);
                writer.Write(region.objuniqid);
            }
        }
    }

    /// <summary>
    /// Encoding.Unicode is UTF-16 little-endian. Only trailing NULs are trimmed here. A NUL
    /// followed by other characters stays in the string until SanitizeString removes it, since NUL
    /// is not a legal XML character. For example, "AB\0X" followed by zeros becomes "ABX".
    /// </summary>
    private static string ReadFixedUnicodeString(BitReader reader, int charCount)
    {
        var bytes = reader.ReadBytes(charCount * 2);
        return SanitizeString(Encoding.Unicode.GetString(bytes).TrimEnd('\0'));
    }

    /// <summary>
    /// Encoding.ASCII decodes bytes above 0x7F as '?', so such bytes do not come back unchanged on
    /// write.
    /// </summary>
    private static string ReadFixedAsciiString(BitReader reader, int byteCount)
    {
        var bytes = reader.ReadBytes(byteCount);
        return SanitizeString(Encoding.ASCII.GetString(bytes).TrimEnd('\0'));
    }

    /// <summary>
    /// The zero-filled buffer supplies the padding, so the output is always exactly charCount * 2
    /// bytes. A null value writes an all-zero field.
    /// </summary>
    private static void WriteFixedUnicodeString(BinaryWriter writer, string value, int charCount)
    {
        var bytes = Encoding.Unicode.GetBytes((value ?? string.Empty).TrimEnd('\0'));
        var buffer = new byte[charCount * 2];
        Array.Copy(bytes, buffer, Math.Min(bytes.Length, buffer.Length));
        writer.Write(buffer);
    }

    /// <summary>
    /// Characters outside ASCII encode as '?' before padding. The output is always exactly
    /// byteCount bytes.
    /// </summary>
    private static void WriteFixedAsciiString(BinaryWriter writer, string value, int byteCount)
    {
        var bytes = Encoding.ASCII.GetBytes((value ?? string.Empty).TrimEnd('\0'));
        var buffer = new byte[byteCount];
        Array.Copy(bytes, buffer, Math.Min(bytes.Length, buffer.Length));
        writer.Write(buffer);
    }

    /// <summary>
    /// Writes the XML to a temporary file first and only then puts it in place, so a failed save
    /// leaves the previous file untouched. The output is UTF-8 without a byte-order mark, and the
    /// declaration is kept. Entitize writes carriage returns in text as character references, so
    /// they survive the newline normalisation done when the XML is loaded again.
    /// </summary>
    private static void WriteXml(string outputPath, XElement root)
    {
        var document = new XDocument(new XDeclaration("1.0", "utf-8", null), root);
        var settings = new XmlWriterSettings
        {
            Encoding = new UTF8Encoding(false),
            Indent = true,
            OmitXmlDeclaration = false,
            NewLineHandling = NewLineHandling.Entitize,
        };

        var tempPath = outputPath + ".tmp";

        using (var xmlWriter = XmlWriter.Create(tempPath, settings))
        {
            document.Save(xmlWriter);
        }

        // File.Move without an overwrite flag throws if the target exists, so the old file is
        // removed first. Between the two calls, no file exists at outputPath.
        if (File.Exists(outputPath))
            File.Delete(outputPath);

        File.Move(tempPath, outputPath);
    }

    private static string SanitizeString(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        var builder = new StringBuilder(value.Length);
        for (var i = 0; i < value.Length; i++)
        {
            // IsXmlChar tests each UTF-16 unit on its own, so both halves of a valid surrogate
            // pair are let through here; only unpaired ones are removed.
            var ch = value[i];
            if (XmlConvert.IsXmlChar(ch) || char.IsSurrogatePair(value, i) || (i > 0 && char.IsSurrogatePair(value, i - 1)))
                builder.Append(ch);
        }

        return builder.ToString();
    }

    /// <summary>
    /// A missing element gives an empty string, which WriteToBinary then stores as an all-zero
    /// field.
    /// </summary>
    private static string ParseString(XElement parent, string name)
    {
        return parent.Element(name)?.Value ?? string.Empty;
    }

    /// <summary>
    /// Throws when the element is absent. int.Parse also throws on text that is not an
    /// invariant-culture integer or is out of range.
    /// </summary>
    private static int ParseInt(XElement parent, string name)
    {
        var value = parent.Element(name)?.Value ?? throw new InvalidOperationException(name + " element not found.");
        return int.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Same rule as ParseInt. A leading minus sign such as "-1" throws OverflowException rather
    /// than wrapping.
    /// </summary>
    private static uint ParseUInt(XElement parent, string name)
    {
        var value = parent.Element(name)?.Value ?? throw new InvalidOperationException(name + " element not found.");
        return uint.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Range 0 to 65535. For example, "70000" throws OverflowException, so values edited in the XML
    /// must stay within the 2-byte binary field.
    /// </summary>
    private static ushort ParseUShort(XElement parent, string name)
    {
        var value = parent.Element(name)?.Value ?? throw new InvalidOperationException(name + " element not found.");
        return ushort.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Range -32768 to 32767, matching the signed 2-byte binary field.
    /// </summary>
    private static short ParseShort(XElement parent, string name)
    {
        var value = parent.Element(name)?.Value ?? throw new InvalidOperationException(name + " element not found.");
        return short.Parse(value, CultureInfo.InvariantCulture);
    }
}

/// <summary>
/// All three lists start empty. A new instance therefore writes as three zero counts, 12 bytes in
/// all.
/// </summary>
public sealed class MapRegionData
{
    public List<MapRegionGroup> RegionGroups { get; set; } = [];
    public List<LimitEvoGroup> LimitEvoGroups { get; set; } = [];
    public List<BuffRegionGroup> BuffRegionGroups { get; set; } = [];
}

/// <summary>
/// One group's records; their count becomes the group header in the binary file.
/// </summary>
public sealed class MapRegionGroup
{
    public List<MapRegionInfo> Regions { get; set; } = [];
}

/// <summary>
/// Property order here is not what sets the binary layout; the read and write code does.
/// TailPadding is internal and is kept only so a binary-to-binary trip can write back the two bytes
/// that ReadFromBinary read.
/// </summary>
public sealed class MapRegionInfo
{
    public uint s_dwMapID { get; set; }
    public int s_nCenterX { get; set; }
    public int s_nCenterY { get; set; }
    public int s_nRadius { get; set; }
    public string s_szDiscript { get; set; } = string.Empty;
    public string s_szDiscript_Eng { get; set; } = string.Empty;
    public string s_cBGSound { get; set; } = string.Empty;
    public ushort s_nFatigue_Type { get; set; }
    public ushort s_nFatigue_DeBuff { get; set; }
    public ushort s_nFatigue_StartTime { get; set; }
    public ushort s_nFatigue_AddTime { get; set; }
    public short s_nFatigue_AddPoint { get; set; }
    internal ushort TailPadding { get; set; }
}

/// <summary>
/// Holds the 16-byte records of one limit-evo group.
/// </summary>
public sealed class LimitEvoGroup
{
    public List<LimitEvoRegionInfo> Regions { get; set; } = [];
}

/// <summary>
/// Same first four fields as MapRegionInfo, but with no text, fatigue or padding fields.
/// </summary>
public sealed class LimitEvoRegionInfo
{
    public uint s_dwMapID { get; set; }
    public int s_nCenterX { get; set; }
    public int s_nCenterY { get; set; }
    public int s_nRadius { get; set; }
}

/// <summary>
/// Holds the 52-byte records of one buff-region group.
/// </summary>
public sealed class BuffRegionGroup
{
    public List<BuffRegionInfo> Regions { get; set; } = [];
}

/// <summary>
/// All fields are 4 bytes. Only mapidx is unsigned, so negative text in its XML element fails to
/// parse.
/// </summary>
public sealed class BuffRegionInfo
{
    public int regionIdx { get; set; }
    public uint mapidx { get; set; }
    public int centerx { get; set; }
    public int centery { get; set; }
    public int radius { get; set; }
    public int act { get; set; }
    public int buffidx { get; set; }
    public int time { get; set; }
    public int layerno { get; set; }
    public int applytype { get; set; }
    public int requirement_1 { get; set; }
    public int requirement_2 { get; set; }
    public int objuniqid { get; set; }
}
