using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the monster table between one little-endian binary file and four XML files, one per
/// section. The file holds four sections in this order, each an Int32 count followed by that many
/// records: monsters (UInt32 MonsterId, 4 bytes), monster hits (UInt32 MonsterId, Int32 Hit, 8
/// bytes), monster skills (UInt32 MonsterId, UInt32 SkillId, 8 bytes) and monster skill terms
/// (UInt32 SkillId, Int32 Term, 8 bytes). Every field is 4 bytes wide, so no record carries padding.
/// </summary>
public static class MonsterPackage
{
    public sealed class MonsterEntry
    {
        public uint MonsterId { get; set; }
    }

    public sealed class MonsterHitEntry
    {
        public uint MonsterId { get; set; }
        public int Hit { get; set; }
    }

    public sealed class MonsterSkillEntry
    {
        public uint MonsterId { get; set; }
        public uint SkillId { get; set; }
    }

    public sealed class MonsterSkillTermEntry
    {
        public uint SkillId { get; set; }
        public int Term { get; set; }
    }

    /// <summary>
    /// A negative count fails at the array allocation, and a short file throws
    /// EndOfStreamException. Bytes after the last section are not read.
    /// </summary>
    public static (MonsterEntry[] Monsters, MonsterHitEntry[] Hits, MonsterSkillEntry[] Skills, MonsterSkillTermEntry[] SkillTerms) ReadFromBinary(string inputFile)
    {
        using BinaryReader reader = new(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        MonsterEntry[] monsters = ReadSection(reader, () => new MonsterEntry { MonsterId = reader.ReadUInt32() });
        MonsterHitEntry[] hits = ReadSection(reader, () => new MonsterHitEntry { MonsterId = reader.ReadUInt32(), Hit = reader.ReadInt32() });
        MonsterSkillEntry[] skills = ReadSection(reader, () => new MonsterSkillEntry { MonsterId = reader.ReadUInt32(), SkillId = reader.ReadUInt32() });
        MonsterSkillTermEntry[] skillTerms = ReadSection(reader, () => new MonsterSkillTermEntry { SkillId = reader.ReadUInt32(), Term = reader.ReadInt32() });
        return (monsters, hits, skills, skillTerms);
    }

    public static void ExportToXml(string folderPath, MonsterEntry[] monsters, MonsterHitEntry[] hits, MonsterSkillEntry[] skills, MonsterSkillTermEntry[] skillTerms)
    {
        Directory.CreateDirectory(folderPath);

        SaveXml(Path.Combine(folderPath, "Monster.xml"), new XElement("MonsterTable",
            monsters.Select(entry => new XElement("Monster",
                new XElement("MonsterId", entry.MonsterId)))));

        SaveXml(Path.Combine(folderPath, "MonsterHit.xml"), new XElement("MonsterHitTable",
            hits.Select(entry => new XElement("MonsterHit",
                new XElement("MonsterId", entry.MonsterId),
                new XElement("Hit", entry.Hit)))));

        SaveXml(Path.Combine(folderPath, "MonsterSkill.xml"), new XElement("MonsterSkillTable",
            skills.Select(entry => new XElement("MonsterSkill",
                new XElement("MonsterId", entry.MonsterId),
                new XElement("SkillId", entry.SkillId)))));

        SaveXml(Path.Combine(folderPath, "MonsterSkillTerms.xml"), new XElement("MonsterSkillTermTable",
            skillTerms.Select(entry => new XElement("MonsterSkillTerm",
                new XElement("SkillId", entry.SkillId),
                new XElement("Term", entry.Term)))));
    }

    /// <summary>
    /// A missing field reads as 0. A value that is not an invariant-culture integer, or a negative
    /// one in an unsigned field, throws FormatException or OverflowException.
    /// </summary>
    public static (MonsterEntry[] Monsters, MonsterHitEntry[] Hits, MonsterSkillEntry[] Skills, MonsterSkillTermEntry[] SkillTerms) ImportFromXml(string folderPath)
    {
        MonsterEntry[] monsters = LoadElements(Path.Combine(folderPath, "Monster.xml"), "Monster")
            .Select(element => new MonsterEntry { MonsterId = ReadUInt(element, "MonsterId") }).ToArray();
        MonsterHitEntry[] hits = LoadElements(Path.Combine(folderPath, "MonsterHit.xml"), "MonsterHit")
            .Select(element => new MonsterHitEntry { MonsterId = ReadUInt(element, "MonsterId"), Hit = ReadInt(element, "Hit") }).ToArray();
        MonsterSkillEntry[] skills = LoadElements(Path.Combine(folderPath, "MonsterSkill.xml"), "MonsterSkill")
            .Select(element => new MonsterSkillEntry { MonsterId = ReadUInt(element, "MonsterId"), SkillId = ReadUInt(element, "SkillId") }).ToArray();
        MonsterSkillTermEntry[] skillTerms = LoadElements(Path.Combine(folderPath, "MonsterSkillTerms.xml"), "MonsterSkillTerm")
            .Select(element => new MonsterSkillTermEntry { SkillId = ReadUInt(element, "SkillId"), Term = ReadInt(element, "Term") }).ToArray();
        return (monsters, hits, skills, skillTerms);
    }

    public static void WriteToBinary(string outputFile, MonsterEntry[] monsters, MonsterHitEntry[] hits, MonsterSkillEntry[] skills, MonsterSkillTermEntry[] skillTerms)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);

        using BinaryWriter writer = new(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        // Sections and fields go out in the order ReadFromBinary takes them, each count first.
        writer.Write(monsters.Length);
        foreach (MonsterEntry entry in monsters)
        {
            writer.Write(entry.MonsterId);
        }

        writer.Write(hits.Length);
        foreach (MonsterHitEntry entry in hits)
        {
            writer.Write(entry.MonsterId);
            writer.Write(entry.Hit);
        }

        writer.Write(skills.Length);
        foreach (MonsterSkillEntry entry in skills)
        {
            writer.Write(entry.MonsterId);
            writer.Write(entry.SkillId);
        }

        writer.Write(skillTerms.Length);
        foreach (MonsterSkillTermEntry entry in skillTerms)
        {
            writer.Write(entry.SkillId);
            writer.Write(entry.Term);
        }
    }

    private static T[] ReadSection<T>(BinaryReader reader, Func<T> readEntry)
    {
        T[] entries = new T[reader.ReadInt32()];
        for (int i = 0; i < entries.Length; i++)
        {
            entries[i] = readEntry();
        }

        return entries;
    }

    /// <summary>
    /// Writes UTF-8 without a BOM and with indentation.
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

    private static IEnumerable<XElement> LoadElements(string path, string elementName)
    {
        return XDocument.Load(path).Root?.Elements(elementName) ?? Enumerable.Empty<XElement>();
    }

    private static int ReadInt(XElement element, string name)
    {
        return int.Parse(element.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }

    private static uint ReadUInt(XElement element, string name)
    {
        return uint.Parse(element.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }
}
