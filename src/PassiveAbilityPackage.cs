/*
 * Converts a passive-ability table between a fixed binary layout and an indented XML document, in
 * both directions. ReadFromBinary and ImportFromXml each build a list of PassiveTypeGroup objects
 * holding PassiveAbilityEntry records, and WriteToBinary and ExportToXml consume that same list.
 * Converting binary to XML or XML to binary therefore passes through this shared model. The binary
 * methods walk type numbers from PassiveStart up to, but not including, PassiveMax, which with
 * these constants is only type 1. The class keeps no state, and each method opens and closes its
 * own file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class PassiveAbilityPackage
{
    private const int PassiveStart = 1;
    /// <summary>
    /// Exclusive upper bound, so a value of 2 makes every binary loop run once, for type 1.
    /// </summary>
    private const int PassiveMax = 2;

    public static List<PassiveTypeGroup> ReadFromBinary(string filePath)
    {
        using BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
        List<PassiveTypeGroup> groups = new List<PassiveTypeGroup>();

        for (int type = PassiveStart; type < PassiveMax; type++)
        {
            // Each type section begins with a 32-bit entry count, followed by 16-byte entries; a
            // count of 3 spans 4 + 3 × 16 = 52 bytes.
            int count = reader.ReadInt32();
            if (count < 0)
            {
                throw new InvalidDataException($"Passive ability count is invalid for type {type}: {count}.");
            }

            PassiveTypeGroup group = new PassiveTypeGroup
            {
                Type = type
            };

            for (int index = 0; index < count; index++)
            {
                PassiveAbilityEntry entry = new PassiveAbilityEntry
                {
                    DigimonId = reader.ReadUInt32(),
                    EvolutionNumber = reader.ReadInt16()
                };
                // Two bytes sit between EvolutionNumber and Type; they are read and dropped here,
                // and WriteToBinary writes them back as zero.
                reader.ReadUInt16();
                entry.Type = reader.ReadInt32();
                entry.Value1 = reader.ReadInt32();
                group.Entries.Add(entry);
            }

            groups.Add(group);
        }

        // Trailing bytes mean the file holds more sections or a different layout than this loop
        // expects, so it fails instead of silently dropping data.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
        {
            throw new InvalidDataException($"Passive_Ability.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");
        }

        return groups;
    }

    public static void WriteToBinary(string filePath, List<PassiveTypeGroup> groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
        // Throws if two groups share a Type; groups whose Type falls outside
        // PassiveStart..PassiveMax-1 are never looked up and so are not written.
        Dictionary<int, PassiveTypeGroup> lookup = groups.ToDictionary(group => group.Type);

        using BinaryWriter writer = new BinaryWriter(File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None));
        for (int type = PassiveStart; type < PassiveMax; type++)
        {
            // A missing type still gets its section, written as a count of zero, so the file keeps
            // one section per expected type.
            PassiveTypeGroup group = lookup.GetValueOrDefault(type) ?? new PassiveTypeGroup { Type = type };
            writer.Write(group.Entries.Count);
            foreach (PassiveAbilityEntry entry in group.Entries)
            {
                writer.Write(entry.DigimonId);
                writer.Write(entry.EvolutionNumber);
                // Zero fill for the two dropped bytes, keeping each entry at 16 bytes.
                writer.Write((ushort)0);
                writer.Write(entry.Type);
                writer.Write(entry.Value1);
            }
        }
    }

    public static void ExportToXml(string filePath, List<PassiveTypeGroup> groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
        // Unlike WriteToBinary, every group is exported in list order, including duplicates or
        // out-of-range types.
        XElement root = new XElement("PassiveAbilityTable",
            groups.Select(group => new XElement("PassiveType",
                new XElement("Type", group.Type),
                new XElement("Entries",
                    group.Entries.Select(entry => new XElement("PassiveAbility",
                        new XElement("DigimonId", entry.DigimonId),
                        new XElement("EvolutionNumber", entry.EvolutionNumber),
                        new XElement("Type", entry.Type),
                        new XElement("Value1", entry.Value1)))))));

        SaveXml(filePath, root);
    }

    public static List<PassiveTypeGroup> ImportFromXml(string filePath)
    {
        XElement root = XElement.Load(filePath);
        List<PassiveTypeGroup> groups = new List<PassiveTypeGroup>();

        foreach (XElement groupElement in root.Elements("PassiveType"))
        {
            PassiveTypeGroup group = new PassiveTypeGroup
            {
                Type = int.Parse(groupElement.Element("Type")?.Value ?? "0", CultureInfo.InvariantCulture)
            };

            XElement? entriesElement = groupElement.Element("Entries");
            if (entriesElement != null)
            {
                foreach (XElement entryElement in entriesElement.Elements("PassiveAbility"))
                {
                    group.Entries.Add(new PassiveAbilityEntry
                    {
                        DigimonId = uint.Parse(entryElement.Element("DigimonId")?.Value ?? "0", CultureInfo.InvariantCulture),
                        EvolutionNumber = short.Parse(entryElement.Element("EvolutionNumber")?.Value ?? "0", CultureInfo.InvariantCulture),
                        Type = int.Parse(entryElement.Element("Type")?.Value ?? "0", CultureInfo.InvariantCulture),
                        Value1 = int.Parse(entryElement.Element("Value1")?.Value ?? "0", CultureInfo.InvariantCulture)
                    });
                }
            }

            groups.Add(group);
        }

        return groups;
    }

    private static void SaveXml(string path, XElement root)
    {
        // Writes UTF-8 without a byte-order mark and indents nested elements.
        XmlWriterSettings settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false)
        };
        using XmlWriter writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }

    public sealed class PassiveTypeGroup
    {
        public int Type { get; set; }
        /// <summary>
        /// Get-only but mutable: callers fill the list in place rather than replacing it.
        /// </summary>
        public List<PassiveAbilityEntry> Entries { get; } = new List<PassiveAbilityEntry>();
    }

    public sealed class PassiveAbilityEntry
    {
        public uint DigimonId { get; set; }
        public short EvolutionNumber { get; set; }
        public int Type { get; set; }
        public int Value1 { get; set; }
    }
}
