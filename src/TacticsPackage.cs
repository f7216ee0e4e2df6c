/*
 * Converts a binary tactics table file to eight XML files and back, using Package as the in-memory
 * form for both directions. ReadFromBinary and WriteToBinary walk the same fixed order of
 * sections. Each section is a signed 32-bit record count followed by records, and some records
 * carry nested counted lists; one bare integer sits between two of the sections. ExportToXml saves
 * one XML file per section, and ImportFromXml loads them and rebuilds each record through the
 * Parse* methods and the typed Read* element helpers. Strings are fixed-width UTF-16 fields on
 * disk, cut at the first null on read, and filtered to XML-legal characters whenever they are
 * read, exported or written.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Holds no state beyond the three layout constants, so every method works only on its arguments
/// and the files it opens.
/// </summary>
public static class TacticsPackage
{
    /// <summary>
    /// Number of per-grade slots in each tactic record; it sets both the array sizes and how many
    /// values of each kind are read and written, so each extra grade adds 4 + 2 + 1 + 1 = 8 bytes
    /// to a record.
    /// </summary>
    private const int DataGrades = 2;
    /// <summary>
    /// Width of the name field in UTF-16 characters, so 128 bytes on disk; at most 63 text
    /// characters fit because the last slot is always written as a null.
    /// </summary>
    private const int TacticsNameLength = 64;
    /// <summary>
    /// Width of the explanation field in UTF-16 characters, so 1024 bytes on disk, of which at most
    /// 511 characters carry text.
    /// </summary>
    private const int TacticsExplainLength = 512;

    /// <summary>
    /// A file that ends inside a section makes BinaryReader throw EndOfStreamException, and a
    /// negative count in any section throws InvalidDataException from the matching Read* method.
    /// </summary>
    public static Package ReadFromBinary(string inputPath)
    {
        // FileShare.Read lets other processes read the file while it is open, and the using
        // declaration closes the stream when the method returns or throws.
        using var reader = new BinaryReader(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read));

        // An object initializer assigns in source order, which here is the on-disk section order;
        // moving one of these lines makes every later section read the wrong bytes. The bare
        // default-correct integer lies between the enchant stats and the same-type groups.
        var package = new Package
        {
            Tactics = ReadTactics(reader),
            Explains = ReadExplains(reader),
            EnchantItems = ReadEnchantItems(reader),
            EnchantStats = ReadEnchantStats(reader),
            nEnchentDefaultCorrect = reader.ReadInt32(),
            SameTypeGroups = ReadSameTypeGroups(reader),
            TranscendInfos = ReadTranscendInfos(reader),
            TranscendEvos = ReadTranscendEvos(reader),
            ExpDigimonGroups = ReadExpDigimonGroups(reader)
        };

        // Rejects trailing bytes after the last section, which signal a layout mismatch; a file
        // with four extra bytes at the end fails with "Remaining bytes: 4".
        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"Tactics.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return package;
    }

    /// <summary>
    /// Builds one XElement tree per section and saves each one through SaveXml, replacing any
    /// existing files of the same names. All numbers are formatted with the invariant culture, so
    /// the output does not depend on the machine's locale.
    /// </summary>
    public static void ExportToXml(string outputDirectory, Package package)
    {
        // Creates any missing parent folders and does nothing if the folder already exists.
        Directory.CreateDirectory(outputDirectory);

        // Each tactic's four parallel arrays become one Requirement element per grade, carrying an
        // explicit GradeIndex that ParseTactic uses to put the values back in their slots; with
        // DataGrades at 2 every TDBTactic gets exactly two Requirement children.
        var tdbTactic = new XElement(
            "TDBTactics",
            package.Tactics.Select(entry => new XElement(
                    "TDBTactic",
                    new XElement("Id", entry.Id.ToString(CultureInfo.InvariantCulture)),
                    new XElement("s_nDigimonID", entry.s_nDigimonID.ToString(CultureInfo.InvariantCulture)),
                    new XElement(
                        "Requirements",
                        Enumerable.Range(0, DataGrades).Select(index => new XElement(
                            "Requirement",
                            new XElement("GradeIndex", index.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nReqItemS_Type", entry.s_nReqItemS_Type[index].ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nReqItemCount", entry.s_nReqItemCount[index].ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nLimitLevel", entry.s_nLimitLevel[index].ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nViewWarning", entry.s_nViewWarning[index].ToString(CultureInfo.InvariantCulture))))))));
        SaveXml(Path.Combine(outputDirectory, "TDBTactic.xml"), tdbTactic);

        // Names and explanations are filtered through SanitizeXmlString because XmlWriter by
        // default rejects characters that XML cannot carry. Without the filter, a Package filled
        // in by a caller with such characters would fail to save.
        var tacticsPlain = new XElement(
            "TacticsPlainList",
            package.Explains.Select(entry => new XElement(
                "TacticsPlain",
                new XElement("Id", entry.Id.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_dwTacticsMonID", entry.s_dwTacticsMonID.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_szTacticsName", SanitizeXmlString(entry.s_szTacticsName)),
                new XElement("s_szTacticsExplain", SanitizeXmlString(entry.s_szTacticsExplain)))));
        SaveXml(Path.Combine(outputDirectory, "TacticsPlain.xml"), tacticsPlain);

        // Enchant items are flat records, so each one maps to a single element with four numeric
        // children in the order they appear in the binary.
        var enchantItemInfo = new XElement(
            "EnchantItemInfos",
            package.EnchantItems.Select(entry => new XElement(
                "EnchantItemInfo",
                new XElement("ItemCode", entry.ItemCode.ToString(CultureInfo.InvariantCulture)),
                new XElement("nLowLevel", entry.nLowLevel.ToString(CultureInfo.InvariantCulture)),
                new XElement("nHighLevel", entry.nHighLevel.ToString(CultureInfo.InvariantCulture)),
                new XElement("dwNeedMoney", entry.dwNeedMoney.ToString(CultureInfo.InvariantCulture)))));
        SaveXml(Path.Combine(outputDirectory, "EnchantItemInfo.xml"), enchantItemInfo);

        // Each stat group nests its value list under EnchantValues, which mirrors the inner count
        // that precedes those values in the binary.
        var enchantStatInfo = new XElement(
            "EnchantStatInfos",
            package.EnchantStats.Select(group => new XElement(
                "EnchantStatInfo",
                new XElement("StatId", group.StatId.ToString(CultureInfo.InvariantCulture)),
                new XElement(
                    "EnchantValues",
                    group.EnchantValues.Select(value => new XElement(
                        "EnchantValueInfo",
                        new XElement("nLowEnchantLv", value.nLowEnchantLv.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nHighEnchantLv", value.nHighEnchantLv.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nDigimonGrowMinLv", value.nDigimonGrowMinLv.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nDigimonGrowMaxLv", value.nDigimonGrowMaxLv.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nNormalEnchantMinValue", value.nNormalEnchantMinValue.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nNormalEnchantMaxValue", value.nNormalEnchantMaxValue.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nSpecialEnchantValue", value.nSpecialEnchantValue.ToString(CultureInfo.InvariantCulture))))))));
        SaveXml(Path.Combine(outputDirectory, "EnchantStatInfo.xml"), enchantStatInfo);

        // Carries two binary sections in one file: the bare default-correct integer and the
        // same-type groups that follow it on disk. Float values use the "G9" format because nine
        // significant digits round-trip any single-precision value exactly; for example 0.1f is
        // written as 0.100000001 and parses back to the same float.
        var transcendCorrect = new XElement(
            "TranscendCorrectTable",
            new XElement("nEnchentDefaultCorrect", package.nEnchentDefaultCorrect.ToString(CultureInfo.InvariantCulture)),
            new XElement(
                "SameTypeGroups",
                package.SameTypeGroups.Select(group => new XElement(
                    "SameTypeGroup",
                    new XElement("SameType", group.SameType.ToString(CultureInfo.InvariantCulture)),
                    new XElement(
                        "CorrectValues",
                        group.CorrectValues.Select(value => new XElement(
                            "CorrectValue",
                            new XElement("Growth", value.Growth.ToString(CultureInfo.InvariantCulture)),
                            new XElement("Value", value.Value.ToString("G9", CultureInfo.InvariantCulture)))))))));
        SaveXml(Path.Combine(outputDirectory, "TranscendCorrect.xml"), transcendCorrect);

        // Groups transcend entries by CurrentEvoType, and each entry writes its eleven fields in
        // binary order.
        var transcendInfo = new XElement(
            "TranscendInfoTable",
            package.TranscendInfos.Select(group => new XElement(
                "TranscendGroup",
                new XElement("CurrentEvoType", group.CurrentEvoType.ToString(CultureInfo.InvariantCulture)),
                new XElement(
                    "Entries",
                    group.Entries.Select(entry => new XElement(
                        "TranscendInfo",
                        new XElement("CurrentGrowth", entry.CurrentGrowth.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nNeedDigimonLv", entry.nNeedDigimonLv.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nNeedEnchantLv", entry.nNeedEnchantLv.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nNeedEvoMinType", entry.nNeedEvoMinType.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nNeedEvoMaxType", entry.nNeedEvoMaxType.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nNeedScale", entry.nNeedScale.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nNextDigimonGrowth", entry.nNextDigimonGrowth.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nNeedHatchLvMin", entry.nNeedHatchLvMin.ToString(CultureInfo.InvariantCulture)),
                        new XElement("nNeedHatchLvMax", entry.nNeedHatchLvMax.ToString(CultureInfo.InvariantCulture)),
                        new XElement("dwTransCost", entry.dwTransCost.ToString(CultureInfo.InvariantCulture)),
                        new XElement("dwMaxExp", entry.dwMaxExp.ToString(CultureInfo.InvariantCulture))))))));
        SaveXml(Path.Combine(outputDirectory, "TranscendInfo.xml"), transcendInfo);

        // Nests three levels deep: a digimon index, its use types and each use type's materials.
        // The UseType element holds a child also named UseType that carries the number, and
        // ParseTranscendEvo reads it by that child name.
        var transcendEvo = new XElement(
            "TranscendEvoTable",
            package.TranscendEvos.Select(group => new XElement(
                "TranscendEvo",
                new XElement("dwDigimonIndex", group.dwDigimonIndex.ToString(CultureInfo.InvariantCulture)),
                new XElement(
                    "UseTypes",
                    group.UseTypes.Select(useType => new XElement(
                        "UseType",
                        new XElement("UseType", useType.UseType.ToString(CultureInfo.InvariantCulture)),
                        new XElement(
                            "Materials",
                            useType.Materials.Select(material => new XElement(
                                "Material",
                                new XElement("nNeedCount", material.nNeedCount.ToString(CultureInfo.InvariantCulture)),
                                new XElement("dwItemType", material.dwItemType.ToString(CultureInfo.InvariantCulture)),
                                new XElement("dwMinExp", material.dwMinExp.ToString(CultureInfo.InvariantCulture)))))))))));
        SaveXml(Path.Combine(outputDirectory, "TranscendEvo.xml"), transcendEvo);

        // Each experience group holds a list of growth and experience pairs, exported in the order
        // they were read.
        var expDigimon = new XElement(
            "ExpDigimonTable",
            package.ExpDigimonGroups.Select(group => new XElement(
                "ExpDigimon",
                new XElement("DigimonId", group.DigimonId.ToString(CultureInfo.InvariantCulture)),
                new XElement(
                    "Values",
                    group.Values.Select(value => new XElement(
                        "Value",
                        new XElement("Growth", value.Growth.ToString(CultureInfo.InvariantCulture)),
                        new XElement("Exp", value.Exp.ToString(CultureInfo.InvariantCulture))))))));
        SaveXml(Path.Combine(outputDirectory, "ExpDigimon.xml"), expDigimon);
    }

    /// <summary>
    /// Loads all eight files before parsing any of them, so a missing or malformed file fails
    /// before any record is built. Root element names are never checked; only the child element
    /// names looked up here count, and children with any other name are ignored.
    /// </summary>
    public static Package ImportFromXml(string inputDirectory)
    {
        // ResolveXmlPath lets the caller pass either the folder or the path of any file inside it.
        var tdbTacticPath = ResolveXmlPath(inputDirectory, "TDBTactic.xml");
        var tacticsPlainPath = ResolveXmlPath(inputDirectory, "TacticsPlain.xml");
        var enchantItemInfoPath = ResolveXmlPath(inputDirectory, "EnchantItemInfo.xml");
        var enchantStatInfoPath = ResolveXmlPath(inputDirectory, "EnchantStatInfo.xml");
        var transcendCorrectPath = ResolveXmlPath(inputDirectory, "TranscendCorrect.xml");
        var transcendInfoPath = ResolveXmlPath(inputDirectory, "TranscendInfo.xml");
        var transcendEvoPath = ResolveXmlPath(inputDirectory, "TranscendEvo.xml");
        var expDigimonPath = ResolveXmlPath(inputDirectory, "ExpDigimon.xml");

        // XElement.Load throws FileNotFoundException for a missing file and XmlException for
        // malformed XML.
        var tdbTactic = XElement.Load(tdbTacticPath);
        var tacticsPlain = XElement.Load(tacticsPlainPath);
        var enchantItemInfo = XElement.Load(enchantItemInfoPath);
        var enchantStatInfo = XElement.Load(enchantStatInfoPath);
        var transcendCorrect = XElement.Load(transcendCorrectPath);
        var transcendInfo = XElement.Load(transcendInfoPath);
        var transcendEvo = XElement.Load(transcendEvoPath);
        var expDigimon = XElement.Load(expDigimonPath);

        // Record order follows the document order of the elements and becomes the binary record
        // order in WriteToBinary. A missing SameTypeGroups element yields an empty array, but
        // nEnchentDefaultCorrect is required and its absence throws InvalidDataException.
        var package = new Package
        {
            Tactics = tdbTactic.Elements("TDBTactic").Select(ParseTactic).ToArray(),
            Explains = tacticsPlain.Elements("TacticsPlain").Select(ParseExplain).ToArray(),
            EnchantItems = enchantItemInfo.Elements("EnchantItemInfo").Select(ParseEnchantItem).ToArray(),
            EnchantStats = enchantStatInfo.Elements("EnchantStatInfo").Select(ParseEnchantStat).ToArray(),
            nEnchentDefaultCorrect = ReadInt(transcendCorrect, "nEnchentDefaultCorrect"),
            SameTypeGroups = transcendCorrect.Element("SameTypeGroups")?.Elements("SameTypeGroup").Select(ParseSameTypeGroup).ToArray() ?? Array.Empty<SameTypeGroupEntry>(),
            TranscendInfos = transcendInfo.Elements("TranscendGroup").Select(ParseTranscendGroup).ToArray(),
            TranscendEvos = transcendEvo.Elements("TranscendEvo").Select(ParseTranscendEvo).ToArray(),
            ExpDigimonGroups = expDigimon.Elements("ExpDigimon").Select(ParseExpDigimonGroup).ToArray()
        };

        return package;
    }

    /// <summary>
    /// Mirrors ReadFromBinary field for field. BinaryWriter.Write picks its byte width from each
    /// property's static type (int and uint take 4 bytes, ushort 2, byte 1, float 4, all
    /// little-endian), so changing a property's type silently changes the file layout.
    /// </summary>
    public static void WriteToBinary(string outputPath, Package package)
    {
        // GetFullPath makes a bare file name resolve under the current directory, so
        // GetDirectoryName always has a folder to create.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

        // FileMode.Create truncates any existing file, and FileShare.None keeps other processes
        // from opening it until the writer is disposed.
        using var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None));

        // Each count comes from the array's Length or the list's Count, so it always matches the
        // number of records that follow it.
        writer.Write(package.Tactics.Length);
        foreach (var entry in package.Tactics)
        {
            writer.Write(entry.Id);
            writer.Write(entry.s_nDigimonID);
            // The four arrays are written one whole array at a time, not interleaved per grade:
            // both types, then both counts, then both levels, then both warnings. Each array needs
            // at least DataGrades elements, or indexing throws IndexOutOfRangeException.
            for (var index = 0; index < DataGrades; index++)
                writer.Write(entry.s_nReqItemS_Type[index]);
            for (var index = 0; index < DataGrades; index++)
                writer.Write(entry.s_nReqItemCount[index]);
            for (var index = 0; index < DataGrades; index++)
                writer.Write(entry.s_nLimitLevel[index]);
            for (var index = 0; index < DataGrades; index++)
                writer.Write(entry.s_nViewWarning[index]);
        }

        writer.Write(package.Explains.Length);
        foreach (var entry in package.Explains)
        {
            writer.Write(entry.Id);
            writer.Write(entry.s_dwTacticsMonID);
            // Strings are truncated or null-padded to their fixed widths, so every explain record
            // is exactly 1160 bytes.
            WriteFixedUnicodeString(writer, entry.s_szTacticsName, TacticsNameLength);
            WriteFixedUnicodeString(writer, entry.s_szTacticsExplain, TacticsExplainLength);
        }

        writer.Write(package.EnchantItems.Length);
        foreach (var entry in package.EnchantItems)
        {
            writer.Write(entry.ItemCode);
            writer.Write(entry.nLowLevel);
            writer.Write(entry.nHighLevel);
            writer.Write(entry.dwNeedMoney);
        }

        // Each stat group is written as its id, then its inner count, then that many seven-integer
        // value records.
        writer.Write(package.EnchantStats.Length);
        foreach (var group in package.EnchantStats)
        {
            writer.Write(group.StatId);
            writer.Write(group.EnchantValues.Count);
            foreach (var value in group.EnchantValues)
            {
                writer.Write(value.nLowEnchantLv);
                writer.Write(value.nHighEnchantLv);
                writer.Write(value.nDigimonGrowMinLv);
                writer.Write(value.nDigimonGrowMaxLv);
                writer.Write(value.nNormalEnchantMinValue);
                writer.Write(value.nNormalEnchantMaxValue);
                writer.Write(value.nSpecialEnchantValue);
            }
        }

        // The bare integer goes between the enchant stats and the same-type groups, which is where
        // ReadFromBinary expects it.
        writer.Write(package.nEnchentDefaultCorrect);
        writer.Write(package.SameTypeGroups.Length);
        foreach (var group in package.SameTypeGroups)
        {
            writer.Write(group.SameType);
            writer.Write(group.CorrectValues.Count);
            foreach (var value in group.CorrectValues)
            {
                writer.Write(value.Growth);
                // The float is written as a 4-byte IEEE single.
                writer.Write(value.Value);
            }
        }

        writer.Write(package.TranscendInfos.Length);
        foreach (var group in package.TranscendInfos)
        {
            writer.Write(group.CurrentEvoType);
            writer.Write(group.Entries.Count);
            foreach (var entry in group.Entries)
            {
                writer.Write(entry.CurrentGrowth);
                writer.Write(entry.nNeedDigimonLv);
                writer.Write(entry.nNeedEnchantLv);
                writer.Write(entry.nNeedEvoMinType);
                writer.Write(entry.nNeedEvoMaxType);
                writer.Write(entry.nNeedScale);
                writer.Write(entry.nNextDigimonGrowth);
                writer.Write(entry.nNeedHatchLvMin);
                writer.Write(entry.nNeedHatchLvMax);
                writer.Write(entry.dwTransCost);
                writer.Write(entry.dwMaxExp);
            }
        }

        // Materials are counted per use type, and use types are counted per group, giving two
        // levels of inner counts.
        writer.Write(package.TranscendEvos.Length);
        foreach (var group in package.TranscendEvos)
        {
            writer.Write(group.dwDigimonIndex);
            writer.Write(group.UseTypes.Count);
            foreach (var useType in group.UseTypes)
            {
                writer.Write(useType.UseType);
                writer.Write(useType.Materials.Count);
                foreach (var material in useType.Materials)
                {
                    writer.Write(material.nNeedCount);
                    writer.Write(material.dwItemType);
                    writer.Write(material.dwMinExp);
                }
            }
        }

        // The experience groups form the last section, and ReadFromBinary requires the stream to
        // end right after them.
        writer.Write(package.ExpDigimonGroups.Length);
        foreach (var group in package.ExpDigimonGroups)
        {
            writer.Write(group.DigimonId);
            writer.Write(group.Values.Count);
            foreach (var value in group.Values)
            {
                writer.Write(value.Growth);
                writer.Write(value.Exp);
            }
        }
    }

    /// <summary>
    /// Each tactic record is 24 bytes: 4 for Id, 4 for s_nDigimonID, then 2 × 4, 2 × 2, 2 × 1 and 2
    /// × 1 for the per-grade arrays. A count of 3 therefore consumes 4 + 72 bytes.
    /// </summary>
    private static TacticEntry[] ReadTactics(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        // Without this check, a negative count would surface as an OverflowException from the
        // array allocation instead of an error that names the section.
        if (count < 0)
            throw new InvalidDataException("Tactics count cannot be negative.");

        var entries = new TacticEntry[count];
        for (var i = 0; i < count; i++)
        {
            var entry = new TacticEntry
            {
                Id = reader.ReadUInt32(),
                s_nDigimonID = reader.ReadInt32()
            };

            // The values are stored column-wise, all grades of one field before the next field, in
            // the same order that WriteToBinary writes them.
            for (var index = 0; index < DataGrades; index++)
                entry.s_nReqItemS_Type[index] = reader.ReadInt32();
            for (var index = 0; index < DataGrades; index++)
                entry.s_nReqItemCount[index] = reader.ReadUInt16();
            for (var index = 0; index < DataGrades; index++)
                entry.s_nLimitLevel[index] = reader.ReadByte();
            for (var index = 0; index < DataGrades; index++)
                entry.s_nViewWarning[index] = reader.ReadByte();

            entries[i] = entry;
        }

        return entries;
    }

    /// <summary>
    /// Each explain record is 1160 bytes: two 4-byte ids, then a 128-byte name field and a
    /// 1024-byte explanation field.
    /// </summary>
    private static TacticsExplainEntry[] ReadExplains(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Tactics explain count cannot be negative.");

        var entries = new TacticsExplainEntry[count];
        for (var i = 0; i < count; i++)
        {
            entries[i] = new TacticsExplainEntry
            {
                Id = reader.ReadUInt32(),
                s_dwTacticsMonID = reader.ReadUInt32(),
                s_szTacticsName = ReadFixedUnicodeString(reader, TacticsNameLength),
                s_szTacticsExplain = ReadFixedUnicodeString(reader, TacticsExplainLength)
            };
        }

        return entries;
    }

    /// <summary>
    /// Each enchant item record is 16 bytes: four 4-byte fields.
    /// </summary>
    private static EnchantItemEntry[] ReadEnchantItems(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Enchant item count cannot be negative.");

        var entries = new EnchantItemEntry[count];
        for (var i = 0; i < count; i++)
        {
            entries[i] = new EnchantItemEntry
            {
                ItemCode = reader.ReadUInt32(),
                nLowLevel = reader.ReadInt32(),
                nHighLevel = reader.ReadInt32(),
                dwNeedMoney = reader.ReadUInt32()
            };
        }

        return entries;
    }

    /// <summary>
    /// A stat group is its id, an inner count, then 28-byte value records; a group with two values
    /// takes 4 + 4 + 56 = 64 bytes.
    /// </summary>
    private static EnchantStatGroupEntry[] ReadEnchantStats(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Enchant stat count cannot be negative.");

        var entries = new EnchantStatGroupEntry[count];
        for (var i = 0; i < count; i++)
        {
            var statId = reader.ReadInt32();
            var innerCount = reader.ReadInt32();
            // Inner counts are checked separately, because a negative inner count would otherwise
            // skip the loop silently and misalign every later read.
            if (innerCount < 0)
                throw new InvalidDataException("Enchant stat subcount cannot be negative.");

            var group = new EnchantStatGroupEntry
            {
                StatId = statId
            };

            for (var inner = 0; inner < innerCount; inner++)
            {
                group.EnchantValues.Add(new EnchantValueInfoEntry
                {
                    nLowEnchantLv = reader.ReadInt32(),
                    nHighEnchantLv = reader.ReadInt32(),
                    nDigimonGrowMinLv = reader.ReadInt32(),
                    nDigimonGrowMaxLv = reader.ReadInt32(),
                    nNormalEnchantMinValue = reader.ReadInt32(),
                    nNormalEnchantMaxValue = reader.ReadInt32(),
                    nSpecialEnchantValue = reader.ReadInt32()
                });
            }

            entries[i] = group;
        }

        return entries;
    }

    /// <summary>
    /// A same-type group is its type, an inner count, then 8-byte growth and float pairs.
    /// </summary>
    private static SameTypeGroupEntry[] ReadSameTypeGroups(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Same-type group count cannot be negative.");

        var entries = new SameTypeGroupEntry[count];
        for (var i = 0; i < count; i++)
        {
            var group = new SameTypeGroupEntry
            {
                SameType = reader.ReadInt32()
            };

            var innerCount = reader.ReadInt32();
            if (innerCount < 0)
                throw new InvalidDataException("Same-type subcount cannot be negative.");

            for (var inner = 0; inner < innerCount; inner++)
            {
                group.CorrectValues.Add(new TranscendCorrectEntry
                {
                    Growth = reader.ReadInt32(),
                    Value = reader.ReadSingle()
                });
            }

            entries[i] = group;
        }

        return entries;
    }

    /// <summary>
    /// A transcend group is its evo type, an inner count, then 44-byte entries made of nine signed
    /// and two unsigned 32-bit fields.
    /// </summary>
    private static TacticsTranscendGroupEntry[] ReadTranscendInfos(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Transcend info group count cannot be negative.");

        var groups = new TacticsTranscendGroupEntry[count];
        for (var i = 0; i < count; i++)
        {
            var group = new TacticsTranscendGroupEntry
            {
                CurrentEvoType = reader.ReadInt32()
            };

            var innerCount = reader.ReadInt32();
            if (innerCount < 0)
                throw new InvalidDataException("Transcend info subcount cannot be negative.");

            for (var inner = 0; inner < innerCount; inner++)
            {
                group.Entries.Add(new TacticsTranscendInfoEntry
                {
                    CurrentGrowth = reader.ReadInt32(),
                    nNeedDigimonLv = reader.ReadInt32(),
                    nNeedEnchantLv = reader.ReadInt32(),
                    nNeedEvoMinType = reader.ReadInt32(),
                    nNeedEvoMaxType = reader.ReadInt32(),
                    nNeedScale = reader.ReadInt32(),
                    nNextDigimonGrowth = reader.ReadInt32(),
                    nNeedHatchLvMin = reader.ReadInt32(),
                    nNeedHatchLvMax = reader.ReadInt32(),
                    dwTransCost = reader.ReadUInt32(),
                    dwMaxExp = reader.ReadUInt32()
                });
            }

            groups[i] = group;
        }

        return groups;
    }

    /// <summary>
    /// Reads three levels, each with its own count. A group with one use type holding two 12-byte
    /// materials takes 4 + 4 + (4 + 4 + 24) = 40 bytes.
    /// </summary>
    private static TacticsTranscendEvoEntry[] ReadTranscendEvos(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Transcend evo group count cannot be negative.");

        var groups = new TacticsTranscendEvoEntry[count];
        for (var i = 0; i < count; i++)
        {
            var group = new TacticsTranscendEvoEntry
            {
                dwDigimonIndex = reader.ReadUInt32()
            };

            var innerCount = reader.ReadInt32();
            if (innerCount < 0)
                throw new InvalidDataException("Transcend evo use-type count cannot be negative.");

            for (var inner = 0; inner < innerCount; inner++)
            {
                var useType = new TacticsTranscendUseTypeEntry
                {
                    UseType = reader.ReadInt32()
                };

                var materialCount = reader.ReadInt32();
                if (materialCount < 0)
                    throw new InvalidDataException("Transcend material count cannot be negative.");

                for (var materialIndex = 0; materialIndex < materialCount; materialIndex++)
                {
                    useType.Materials.Add(new TacticsTranscendMaterialEntry
                    {
                        nNeedCount = reader.ReadInt32(),
                        dwItemType = reader.ReadUInt32(),
                        dwMinExp = reader.ReadUInt32()
                    });
                }

                group.UseTypes.Add(useType);
            }

            groups[i] = group;
        }

        return groups;
    }

    /// <summary>
    /// An experience group is its id, an inner count, then 8-byte growth and experience pairs.
    /// </summary>
    private static ExpDigimonGroupEntry[] ReadExpDigimonGroups(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Exp digimon group count cannot be negative.");

        var groups = new ExpDigimonGroupEntry[count];
        for (var i = 0; i < count; i++)
        {
            var group = new ExpDigimonGroupEntry
            {
                DigimonId = reader.ReadUInt32()
            };

            var innerCount = reader.ReadInt32();
            if (innerCount < 0)
                throw new InvalidDataException("Exp digimon subcount cannot be negative.");

            for (var inner = 0; inner < innerCount; inner++)
            {
                group.Values.Add(new ExpDigimonValueEntry
                {
                    Growth = reader.ReadInt32(),
                    Exp = reader.ReadUInt32()
                });
            }

            groups[i] = group;
        }

        return groups;
    }

    /// <summary>
    /// Fills grades by GradeIndex rather than by position. A missing Requirement leaves its slot at
    /// zero, a duplicate index is overwritten by the later element, and a missing Requirements
    /// element leaves all grades at zero.
    /// </summary>
    private static TacticEntry ParseTactic(XElement element)
    {
        var entry = new TacticEntry
        {
            Id = ReadUInt(element, "Id"),
            s_nDigimonID = ReadInt(element, "s_nDigimonID")
        };

        // The fresh TacticEntry already holds zeroed arrays of length DataGrades, so the loop only
        // overwrites the slots that appear.
        foreach (var requirement in element.Element("Requirements")?.Elements("Requirement") ?? Enumerable.Empty<XElement>())
        {
            var index = ReadInt(requirement, "GradeIndex");
            // Guards the array indexing; with DataGrades at 2, a GradeIndex of 2 throws with the
            // message "outside the supported range 0-1".
            if (index < 0 || index >= DataGrades)
                throw new InvalidDataException($"GradeIndex {index} is outside the supported range 0-{DataGrades - 1}.");

            entry.s_nReqItemS_Type[index] = ReadInt(requirement, "s_nReqItemS_Type");
            // ReadUShort and ReadByte throw OverflowException outside 0 to 65535 and 0 to 255; for
            // example, an s_nLimitLevel of 256 fails.
            entry.s_nReqItemCount[index] = ReadUShort(requirement, "s_nReqItemCount");
            entry.s_nLimitLevel[index] = ReadByte(requirement, "s_nLimitLevel");
            entry.s_nViewWarning[index] = ReadByte(requirement, "s_nViewWarning");
        }

        return entry;
    }

    /// <summary>
    /// Strings are not length-checked here; WriteFixedUnicodeString truncates them later to 63 and
    /// 511 characters.
    /// </summary>
    private static TacticsExplainEntry ParseExplain(XElement element) => new()
    {
        Id = ReadUInt(element, "Id"),
        s_dwTacticsMonID = ReadUInt(element, "s_dwTacticsMonID"),
        s_szTacticsName = ReadString(element, "s_szTacticsName"),
        s_szTacticsExplain = ReadString(element, "s_szTacticsExplain")
    };

    /// <summary>
    /// All four children are required, and each must parse into its own numeric type.
    /// </summary>
    private static EnchantItemEntry ParseEnchantItem(XElement element) => new()
    {
        ItemCode = ReadUInt(element, "ItemCode"),
        nLowLevel = ReadInt(element, "nLowLevel"),
        nHighLevel = ReadInt(element, "nHighLevel"),
        dwNeedMoney = ReadUInt(element, "dwNeedMoney")
    };

    /// <summary>
    /// A missing EnchantValues element gives an empty list, while each EnchantValueInfo present
    /// must have all seven children.
    /// </summary>
    private static EnchantStatGroupEntry ParseEnchantStat(XElement element)
    {
        var group = new EnchantStatGroupEntry
        {
            StatId = ReadInt(element, "StatId"),
            EnchantValues = element.Element("EnchantValues")?.Elements("EnchantValueInfo").Select(value => new EnchantValueInfoEntry
            {
                nLowEnchantLv = ReadInt(value, "nLowEnchantLv"),
                nHighEnchantLv = ReadInt(value, "nHighEnchantLv"),
                nDigimonGrowMinLv = ReadInt(value, "nDigimonGrowMinLv"),
                nDigimonGrowMaxLv = ReadInt(value, "nDigimonGrowMaxLv"),
                nNormalEnchantMinValue = ReadInt(value, "nNormalEnchantMinValue"),
                nNormalEnchantMaxValue = ReadInt(value, "nNormalEnchantMaxValue"),
                nSpecialEnchantValue = ReadInt(value, "nSpecialEnchantValue")
            }).ToList() ?? []
        };

        return group;
    }

    /// <summary>
    /// A missing CorrectValues element gives an empty list; each Value is parsed with ReadFloat so
    /// the "G9" text from export round-trips.
    /// </summary>
    private static SameTypeGroupEntry ParseSameTypeGroup(XElement element)
    {
        var group = new SameTypeGroupEntry
        {
            SameType = ReadInt(element, "SameType"),
            CorrectValues = element.Element("CorrectValues")?.Elements("CorrectValue").Select(value => new TranscendCorrectEntry
            {
                Growth = ReadInt(value, "Growth"),
                Value = ReadFloat(value, "Value")
            }).ToList() ?? []
        };

        return group;
    }

    /// <summary>
    /// A missing Entries element gives an empty list, and every TranscendInfo present needs all
    /// eleven children.
    /// </summary>
    private static TacticsTranscendGroupEntry ParseTranscendGroup(XElement element)
    {
        var group = new TacticsTranscendGroupEntry
        {
            CurrentEvoType = ReadInt(element, "CurrentEvoType"),
            Entries = element.Element("Entries")?.Elements("TranscendInfo").Select(entry => new TacticsTranscendInfoEntry
            {
                CurrentGrowth = ReadInt(entry, "CurrentGrowth"),
                nNeedDigimonLv = ReadInt(entry, "nNeedDigimonLv"),
                nNeedEnchantLv = ReadInt(entry, "nNeedEnchantLv"),
                nNeedEvoMinType = ReadInt(entry, "nNeedEvoMinType"),
                nNeedEvoMaxType = ReadInt(entry, "nNeedEvoMaxType"),
                nNeedScale = ReadInt(entry, "nNeedScale"),
                nNextDigimonGrowth = ReadInt(entry, "nNextDigimonGrowth"),
                nNeedHatchLvMin = ReadInt(entry, "nNeedHatchLvMin"),
                nNeedHatchLvMax = ReadInt(entry, "nNeedHatchLvMax"),
                dwTransCost = ReadUInt(entry, "dwTransCost"),
                dwMaxExp = ReadUInt(entry, "dwMaxExp")
            }).ToList() ?? []
        };

        return group;
    }

    /// <summary>
    /// Missing UseTypes or Materials containers give empty lists at their own level, so a use type
    /// may have no materials.
    /// </summary>
    private static TacticsTranscendEvoEntry ParseTranscendEvo(XElement element)
    {
        var group = new TacticsTranscendEvoEntry
        {
            dwDigimonIndex = ReadUInt(element, "dwDigimonIndex"),
            UseTypes = element.Element("UseTypes")?.Elements("UseType").Select(useType => new TacticsTranscendUseTypeEntry
            {
                UseType = ReadInt(useType, "UseType"),
                Materials = useType.Element("Materials")?.Elements("Material").Select(material => new TacticsTranscendMaterialEntry
                {
                    nNeedCount = ReadInt(material, "nNeedCount"),
                    dwItemType = ReadUInt(material, "dwItemType"),
                    dwMinExp = ReadUInt(material, "dwMinExp")
                }).ToList() ?? []
            }).ToList() ?? []
        };

        return group;
    }

    /// <summary>
    /// A missing Values element gives an empty list for that group.
    /// </summary>
    private static ExpDigimonGroupEntry ParseExpDigimonGroup(XElement element)
    {
        var group = new ExpDigimonGroupEntry
        {
            DigimonId = ReadUInt(element, "DigimonId"),
            Values = element.Element("Values")?.Elements("Value").Select(value => new ExpDigimonValueEntry
            {
                Growth = ReadInt(value, "Growth"),
                Exp = ReadUInt(value, "Exp")
            }).ToList() ?? []
        };

        return group;
    }

    private static string ResolveXmlPath(string inputDirectory, string fileName)
    {
        // A directory resolves to the named file inside it, and so does the path of a file in that
        // directory; a missing path is returned unchanged and left for XElement.Load to fail on.
        if (Directory.Exists(inputDirectory))
            return Path.Combine(inputDirectory, fileName);
        if (File.Exists(inputDirectory))
            return Path.Combine(Path.GetDirectoryName(inputDirectory)!, fileName);

        return inputDirectory;
    }

    /// <summary>
    /// Serializes to a temporary file and then moves it over the target, so a failure during
    /// serialization leaves any existing target file in place.
    /// </summary>
    private static void SaveXml(string path, XElement root)
    {
        // The temporary file sits next to the target, so the move stays within one directory.
        var tempPath = path + ".tmp";
        // Writes UTF-8 without a byte order mark, with indentation and an XML declaration.
        // NewLineHandling.Replace rewrites line breaks in text content as Environment.NewLine.
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
            NewLineChars = Environment.NewLine,
            NewLineHandling = NewLineHandling.Replace,
            OmitXmlDeclaration = false
        };

        // The using block closes the writer, flushing and releasing the file, before the move
        // touches it.
        using (var writer = XmlWriter.Create(tempPath, settings))
        {
            root.Save(writer);
        }

        // File.Move without an overwrite flag throws when the destination exists, so the old file
        // is deleted first.
        if (File.Exists(path))
            File.Delete(path);

        File.Move(tempPath, path);
    }

    /// <summary>
    /// Reads charCount × 2 bytes as UTF-16 little-endian; for the name field that is 128 bytes. The
    /// text is then trimmed at the first null and filtered.
    /// </summary>
    private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
    {
        var bytes = reader.ReadBytes(charCount * 2);
        return CleanString(Encoding.Unicode.GetString(bytes));
    }

    /// <summary>
    /// Always emits exactly charCount × 2 bytes, which is what ReadFixedUnicodeString consumes for
    /// the same width.
    /// </summary>
    private static void WriteFixedUnicodeString(BinaryWriter writer, string value, int charCount)
    {
        // Filtering removes '\0' along with other non-XML characters, so an embedded null cannot
        // end the string early when it is read back.
        var sanitized = SanitizeXmlString(value);
        // A new char array is all '\0', so unused slots become null padding.
        var chars = new char[charCount];
        // Reserving the last slot keeps a terminating null. With a width of 64, a 70-character
        // name copies 63 characters, and a 10-character name copies 10 followed by 54 nulls.
        var length = Math.Min(sanitized.Length, charCount - 1);

        sanitized.CopyTo(0, chars, 0, length);

        // Encoding.Unicode gives two bytes per char, so the field fills its fixed width exactly.
        writer.Write(Encoding.Unicode.GetBytes(chars));
    }

    /// <summary>
    /// Keeps only the text before the first null, then filters it. "Abc\0xyz" becomes "Abc", and a
    /// field with no null keeps all its characters.
    /// </summary>
    private static string CleanString(string value)
    {
        var terminator = value.IndexOf('\0');
        var trimmed = terminator >= 0 ? value[..terminator] : value;
        return SanitizeXmlString(trimmed);
    }

    /// <summary>
    /// Returns an empty string for null or empty input. Otherwise it drops each character that
    /// XmlConvert.IsXmlChar rejects, such as U+0001 or '\0', while tab, line feed and carriage
    /// return survive.
    /// </summary>
    private static string SanitizeXmlString(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        var builder = new StringBuilder(value.Length);
        for (var i = 0; i < value.Length; i++)
        {
            var ch = value[i];
            // Surrogates fail IsXmlChar on their own, so a high surrogate is kept when it starts a
            // valid pair and a low surrogate when it ends one; a lone surrogate is dropped.
            if (XmlConvert.IsXmlChar(ch) || char.IsSurrogatePair(value, i) || (i > 0 && char.IsSurrogatePair(value, i - 1)))
                builder.Append(ch);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Every Read* helper first requires the child element, then parses its text with the invariant
    /// culture. Empty or non-numeric text throws FormatException and an out-of-range value throws
    /// OverflowException. Surrounding whitespace and a leading sign are allowed, so " 5 " parses,
    /// but "-1" passed to ReadUInt fails.
    /// </summary>
    private static int ReadInt(XElement element, string name) =>
        int.Parse(ReadRequiredElement(element, name).Value, CultureInfo.InvariantCulture);

    private static uint ReadUInt(XElement element, string name) =>
        uint.Parse(ReadRequiredElement(element, name).Value, CultureInfo.InvariantCulture);

    private static ushort ReadUShort(XElement element, string name) =>
        ushort.Parse(ReadRequiredElement(element, name).Value, CultureInfo.InvariantCulture);

    private static byte ReadByte(XElement element, string name) =>
        byte.Parse(ReadRequiredElement(element, name).Value, CultureInfo.InvariantCulture);

    /// <summary>
    /// Accepts the "G9" text written by ExportToXml, including exponent forms.
    /// </summary>
    private static float ReadFloat(XElement element, string name) =>
        float.Parse(ReadRequiredElement(element, name).Value, CultureInfo.InvariantCulture);

    /// <summary>
    /// Value joins all descendant text of the element, and the result is filtered the same way as
    /// exported strings.
    /// </summary>
    private static string ReadString(XElement element, string name) =>
        SanitizeXmlString(ReadRequiredElement(element, name).Value);

    /// <summary>
    /// Looks only at direct children and takes the first match; the error message names both the
    /// missing element and its parent.
    /// </summary>
    private static XElement ReadRequiredElement(XElement parent, string name)
    {
        var element = parent.Element(name);
        if (element is null)
            throw new InvalidDataException($"Missing XML element '{name}' under '{parent.Name}'.");

        return element;
    }

    /// <summary>
    /// One tactic record, 24 bytes on disk with DataGrades at 2. Its arrays start as zeroed
    /// DataGrades-length arrays, which ParseTactic relies on when it fills slots by index.
    /// </summary>
    public sealed class TacticEntry
    {
        public uint Id { get; set; }
        public int s_nDigimonID { get; set; }
        /// <summary>
        /// One slot per grade; the read, write and parse loops index up to DataGrades - 1.
        /// </summary>
        public int[] s_nReqItemS_Type { get; set; } = new int[DataGrades];
        /// <summary>
        /// Counts are written as 2 bytes per grade, and the two byte arrays as 1 byte per grade;
        /// replacing any of these with a shorter array makes WriteToBinary throw.
        /// </summary>
        public ushort[] s_nReqItemCount { get; set; } = new ushort[DataGrades];
        public byte[] s_nLimitLevel { get; set; } = new byte[DataGrades];
        public byte[] s_nViewWarning { get; set; } = new byte[DataGrades];
    }

    /// <summary>
    /// A tactic's name and explanation. Both strings are stored in fixed-width fields, and longer
    /// values are truncated on write.
    /// </summary>
    public sealed class TacticsExplainEntry
    {
        public uint Id { get; set; }
        public uint s_dwTacticsMonID { get; set; }
        public string s_szTacticsName { get; set; } = string.Empty;
        public string s_szTacticsExplain { get; set; } = string.Empty;
    }

    /// <summary>
    /// A 16-byte record whose fields are written in property order.
    /// </summary>
    public sealed class EnchantItemEntry
    {
        public uint ItemCode { get; set; }
        public int nLowLevel { get; set; }
        public int nHighLevel { get; set; }
        public uint dwNeedMoney { get; set; }
    }

    /// <summary>
    /// Seven 32-bit fields, 28 bytes per value, read and written in property order.
    /// </summary>
    public sealed class EnchantValueInfoEntry
    {
        public int nLowEnchantLv { get; set; }
        public int nHighEnchantLv { get; set; }
        public int nDigimonGrowMinLv { get; set; }
        public int nDigimonGrowMaxLv { get; set; }
        public int nNormalEnchantMinValue { get; set; }
        public int nNormalEnchantMaxValue { get; set; }
        public int nSpecialEnchantValue { get; set; }
    }

    /// <summary>
    /// A stat id and its values; on disk the list is preceded by its count.
    /// </summary>
    public sealed class EnchantStatGroupEntry
    {
        public int StatId { get; set; }
        public List<EnchantValueInfoEntry> EnchantValues { get; set; } = [];
    }

    /// <summary>
    /// A growth key with a single-precision value, written as an int followed by a float, 8 bytes
    /// in all.
    /// </summary>
    public sealed class TranscendCorrectEntry
    {
        public int Growth { get; set; }
        public float Value { get; set; }
    }

    /// <summary>
    /// A same-type key and its correction values; the list count is written before the values.
    /// </summary>
    public sealed class SameTypeGroupEntry
    {
        public int SameType { get; set; }
        public List<TranscendCorrectEntry> CorrectValues { get; set; } = [];
    }

    /// <summary>
    /// Eleven 32-bit fields, 44 bytes per entry, read and written in property order.
    /// </summary>
    public sealed class TacticsTranscendInfoEntry
    {
        public int CurrentGrowth { get; set; }
        public int nNeedDigimonLv { get; set; }
        public int nNeedEnchantLv { get; set; }
        public int nNeedEvoMinType { get; set; }
        public int nNeedEvoMaxType { get; set; }
        public int nNeedScale { get; set; }
        public int nNextDigimonGrowth { get; set; }
        public int nNeedHatchLvMin { get; set; }
        public int nNeedHatchLvMax { get; set; }
        public uint dwTransCost { get; set; }
        public uint dwMaxExp { get; set; }
    }

    /// <summary>
    /// Transcend entries grouped under one evo type, with the entry count written before them.
    /// </summary>
    public sealed class TacticsTranscendGroupEntry
    {
        public int CurrentEvoType { get; set; }
        public List<TacticsTranscendInfoEntry> Entries { get; set; } = [];
    }

    /// <summary>
    /// A 12-byte material record: a count and two unsigned values.
    /// </summary>
    public sealed class TacticsTranscendMaterialEntry
    {
        public int nNeedCount { get; set; }
        public uint dwItemType { get; set; }
        public uint dwMinExp { get; set; }
    }

    /// <summary>
    /// A use type and its materials; the material count is written before the materials.
    /// </summary>
    public sealed class TacticsTranscendUseTypeEntry
    {
        public int UseType { get; set; }
        public List<TacticsTranscendMaterialEntry> Materials { get; set; } = [];
    }

    /// <summary>
    /// One digimon index with its use types, the outer level of the three-level transcend evo
    /// section.
    /// </summary>
    public sealed class TacticsTranscendEvoEntry
    {
        public uint dwDigimonIndex { get; set; }
        public List<TacticsTranscendUseTypeEntry> UseTypes { get; set; } = [];
    }

    /// <summary>
    /// An 8-byte growth and experience pair.
    /// </summary>
    public sealed class ExpDigimonValueEntry
    {
        public int Growth { get; set; }
        public uint Exp { get; set; }
    }

    /// <summary>
    /// One digimon id with its growth and experience pairs, prefixed on disk by their count.
    /// </summary>
    public sealed class ExpDigimonGroupEntry
    {
        public uint DigimonId { get; set; }
        public List<ExpDigimonValueEntry> Values { get; set; } = [];
    }

    /// <summary>
    /// Holds a whole file in memory. Every list starts empty, so writing a new Package produces
    /// nine zero-valued 32-bit integers (36 bytes) that ReadFromBinary reads back without error.
    /// </summary>
    public sealed class Package
    {
        /// <summary>
        /// The only scalar section; it is written between EnchantStats and SameTypeGroups and
        /// exported inside TranscendCorrect.xml.
        /// </summary>
        public int nEnchentDefaultCorrect { get; set; }
        public TacticEntry[] Tactics { get; set; } = Array.Empty<TacticEntry>();
        public TacticsExplainEntry[] Explains { get; set; } = Array.Empty<TacticsExplainEntry>();
        public EnchantItemEntry[] EnchantItems { get; set; } = Array.Empty<EnchantItemEntry>();
        public EnchantStatGroupEntry[] EnchantStats { get; set; } = Array.Empty<EnchantStatGroupEntry>();
        public SameTypeGroupEntry[] SameTypeGroups { get; set; } = Array.Empty<SameTypeGroupEntry>();
        public TacticsTranscendGroupEntry[] TranscendInfos { get; set; } = Array.Empty<TacticsTranscendGroupEntry>();
        public TacticsTranscendEvoEntry[] TranscendEvos { get; set; } = Array.Empty<TacticsTranscendEvoEntry>();
        public ExpDigimonGroupEntry[] ExpDigimonGroups { get; set; } = Array.Empty<ExpDigimonGroupEntry>();
    }
}
