/*
 * Converts an evolution table between a little-endian binary file and a pair of XML files, in both
 * directions. ReadFromBinary and ImportFromXml each build a DigimonEvolutionPackage, and
 * WriteToBinary and ExportToXml each consume one, so any reader can be paired with any writer. The
 * binary side walks fixed-width records with reader and writer helpers that mirror each other
 * field for field, including the unused gap bytes. The XML side maps each field to a child element
 * by name. Import and write pad collections to fixed counts: nine links per evolution, six
 * elements per battle type and five battle types.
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

public static class DigimonEvo
{
    /// <summary>
    /// Number of link records stored per evolution. The binary always holds exactly this many, and
    /// XML import pads each evolution up to it.
    /// </summary>
    private const int MaxEvolution = 9;
    /// <summary>
    /// Width in bytes of each fixed text field. WriteFixedAscii stores at most 31 characters, so
    /// the last byte of the field is always zero.
    /// </summary>
    private const int MaxEffectLength = 32;
    /// <summary>
    /// Length of the tactics array on each evolution. XML Tactic entries with an Index outside 1..3
    /// are ignored on import.
    /// </summary>
    private const int MaxJointTacticsLength = 3;
    /// <summary>
    /// Elements per battle type. Each takes 8 bytes on disk: a flag byte, a pad byte and three
    /// ushorts.
    /// </summary>
    private const int BattleEvoElementCount = 6;
    /// <summary>
    /// Number of battle types WriteToBinary always writes. After sorting by TypeIndex it drops
    /// extras or pads with defaults to reach this count.
    /// </summary>
    private const int BattleEvoTypeCount = 5;

    /// <summary>
    /// Parses the whole file in one pass. It reads an int32 Digimon count, then for each Digimon
    /// its id, battle type, an int32 evolution count and that many 328-byte evolution records. It
    /// then reads an int32 battle type count followed by 50-byte battle records. A truncated file
    /// makes BinaryReader throw EndOfStreamException, and a zero or negative count reads no
    /// records.
    /// </summary>
    public static DigimonEvolutionPackage ReadFromBinary(string inputPath)
    {
        var package = new DigimonEvolutionPackage();

        using (var reader = new BinaryReader(File.OpenRead(inputPath), Encoding.ASCII, false))
        {
            int digimonCount = reader.ReadInt32();
            for (int i = 0; i < digimonCount; i++)
            {
                // Initializer members are assigned in source order, so the id is read before the
                // battle type, matching their order in the file.
                var digimon = new DigimonEvolutionInfo
                {
                    DigimonId = reader.ReadUInt32(),
                    BattleEvoType = reader.ReadUInt32()
                };

                int evolutionCount = reader.ReadInt32();
                for (int evoIndex = 0; evoIndex < evolutionCount; evoIndex++)
                {
                    digimon.Evolutions.Add(ReadEvolutionObject(reader));
                }

                package.Digimons.Add(digimon);
            }

            int battleEvoCount = reader.ReadInt32();
            // The binary stores no type index, so each battle record is numbered by position
            // starting at 1; the third record gets TypeIndex 3.
            for (int i = 0; i < battleEvoCount; i++)
            {
                package.BattleInfos.Add(ReadBattleEvolutionInfo(reader, i + 1));
            }

            // Trailing bytes mean the layout did not line up, so parsing fails instead of
            // returning a partial table. For example, a file 4 bytes longer than expected reports
            // 4 remaining bytes.
            if (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                throw new InvalidDataException($"DigimonEvo.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");
            }
        }

        return package;
    }

    /// <summary>
    /// Both paths are made full paths first. A bare file name makes GetDirectoryName return an
    /// empty string, and CreateDirectory throws on that.
    /// </summary>
    public static void ExportToXml(string digimonOutputPath, string battleOutputPath, DigimonEvolutionPackage package)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(digimonOutputPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(battleOutputPath))!);

        // The two documents are saved one after the other, so a failure while saving the battle
        // file leaves the Digimon file already replaced.
        SaveXDocument(BuildDigimonDocument(package), digimonOutputPath);
        SaveXDocument(BuildBattleDocument(package), battleOutputPath);
    }

    /// <summary>
    /// Rebuilds a package by looking up children by element name, so element order inside each
    /// record does not matter. A missing numeric element becomes 0, a missing IsEnabled becomes
    /// false and a missing string becomes empty. Text that is not a number, or does not fit the
    /// target type (such as 70000 for a ushort), makes Parse throw. The battle file is optional.
    /// </summary>
    public static DigimonEvolutionPackage ImportFromXml(string digimonInputPath, string battleInputPath)
    {
        var package = new DigimonEvolutionPackage();

        var digimonDocument = XDocument.Load(digimonInputPath);
        // Only direct Digimon children of the root are read; other elements are ignored.
        foreach (var digimonElement in digimonDocument.Root?.Elements("Digimon") ?? Enumerable.Empty<XElement>())
        {
            var digimon = new DigimonEvolutionInfo
            {
                DigimonId = ParseUIntElement(digimonElement, "DigimonId"),
                BattleEvoType = ParseUIntElement(digimonElement, "BattleEvoType")
            };

            foreach (var evolutionElement in digimonElement.Elements("Evolution"))
            {
                // Strings are taken from XML as written and are not shortened here.
                // WriteFixedAscii cuts them to 31 characters when the binary is written.
                var evolution = new EvolutionObject
                {
                    DigimonId = ParseUIntElement(evolutionElement, "DigimonId"),
                    EvoSlot = ParseUShortElement(evolutionElement, "EvoSlot"),
                    IconPos = ReadPoint(evolutionElement.Element("IconPos")),
                    EnableSlot = ParseUShortElement(evolutionElement, "EnableSlot"),
                    OpenQualification = ParseUShortElement(evolutionElement, "OpenQualification"),
                    OpenLevel = ParseUShortElement(evolutionElement, "OpenLevel"),
                    OpenQuest = ParseUShortElement(evolutionElement, "OpenQuest"),
                    OpenItemTypeS = ParseUShortElement(evolutionElement, "OpenItemTypeS"),
                    OpenItemNum = ParseUShortElement(evolutionElement, "OpenItemNum"),
                    UseItem = ParseUShortElement(evolutionElement, "UseItem"),
                    UseItemNum = ParseUShortElement(evolutionElement, "UseItemNum"),
                    Intimacy = ParseUShortElement(evolutionElement, "Intimacy"),
                    OpenCrest = ParseUShortElement(evolutionElement, "OpenCrest"),
                    EvoCard1 = ParseUShortElement(evolutionElement, "EvoCard1"),
                    EvoCard2 = ParseUShortElement(evolutionElement, "EvoCard2"),
                    EvoCard3 = ParseUShortElement(evolutionElement, "EvoCard3"),
                    EvoDigimental = ParseUShortElement(evolutionElement, "EvoDigimental"),
                    EvoTamerDS = ParseUShortElement(evolutionElement, "EvoTamerDS"),
                    Dummy = ParseUShortElement(evolutionElement, "Dummy"),
                    Render = ParseIntElement(evolutionElement, "Render"),
                    TargetStartPos = ReadPoint(evolutionElement.Element("TargetStartPos")),
                    StartHeight = ParseIntElement(evolutionElement, "StartHeight"),
                    StartRot = ParseIntElement(evolutionElement, "StartRot"),
                    TargetEndPos = ReadPoint(evolutionElement.Element("TargetEndPos")),
                    EndHeight = ParseIntElement(evolutionElement, "EndHeight"),
                    EndRot = ParseIntElement(evolutionElement, "EndRot"),
                    Speed = ParseIntElement(evolutionElement, "Speed"),
                    AnimationId = ParseUIntElement(evolutionElement, "AnimationId"),
                    StartTime = ParseDoubleElement(evolutionElement, "StartTime"),
                    EndTime = ParseDoubleElement(evolutionElement, "EndTime"),
                    R = ParseIntElement(evolutionElement, "R"),
                    G = ParseIntElement(evolutionElement, "G"),
                    B = ParseIntElement(evolutionElement, "B"),
                    LevelEffect = GetElementValue(evolutionElement, "LevelEffect"),
                    EnchantEffect = GetElementValue(evolutionElement, "EnchantEffect"),
                    SizeEffect = GetElementValue(evolutionElement, "SizeEffect"),
                    EvolutionTree = ParseIntElement(evolutionElement, "EvolutionTree"),
                    JoGressQuestCheck = ParseUIntElement(evolutionElement, "JoGressQuestCheck"),
                    ChipsetType = ParseUShortElement(evolutionElement, "ChipsetType"),
                    ChipsetTypeC = ParseUShortElement(evolutionElement, "ChipsetTypeC"),
                    ChipsetNum = ParseUShortElement(evolutionElement, "ChipsetNum"),
                    ChipsetTypeP = ParseUShortElement(evolutionElement, "ChipsetTypeP"),
                    JoGressesNum = ParseUShortElement(evolutionElement, "JoGressesNum")
                };

                // Links are appended in document order. More than nine are kept in memory, but
                // only the first nine are written to binary or exported again.
                foreach (var linkElement in evolutionElement.Elements("EvolutionLink"))
                {
                    evolution.EvolutionLinks.Add(new EvolutionLink
                    {
                        Slot = ParseUShortElement(linkElement, "Slot"),
                        Type = ParseUShortElement(linkElement, "Type"),
                        DigimonId = ParseUIntElement(linkElement, "DigimonId")
                    });
                }

                // Pads with all-zero links, so an evolution with two links in XML still ends up
                // with nine entries, like one read from binary.
                while (evolution.EvolutionLinks.Count < MaxEvolution)
                {
                    evolution.EvolutionLinks.Add(new EvolutionLink());
                }

                // Tactics missing from the XML stay 0, because the array starts as three zeros.
                var tacticsElement = evolutionElement.Element("JoGressTacticses");
                if (tacticsElement is not null)
                {
                    foreach (var tacticElement in tacticsElement.Elements("Tactic"))
                    {
                        // Index is 1-based, so Index 2 with Value 7 sets array slot 1.
                        // Out-of-range indexes are skipped, and when an index repeats, the last
                        // value wins.
                        int index = ParseIntAttribute(tacticElement, "Index");
                        if (index >= 1 && index <= MaxJointTacticsLength)
                        {
                            evolution.JoGressTacticses[index - 1] = ParseIntAttribute(tacticElement, "Value");
                        }
                    }
                }

                digimon.Evolutions.Add(evolution);
            }

            package.Digimons.Add(digimon);
        }

        // When the battle file does not exist, this block is skipped and the loop below supplies
        // five default types.
        if (File.Exists(battleInputPath))
        {
            var battleDocument = XDocument.Load(battleInputPath);
            foreach (var battleElement in battleDocument.Root?.Elements("BattleEvolution") ?? Enumerable.Empty<XElement>())
            {
                // TypeIndex is taken from XML as written, not from position, so the writer's sort
                // by TypeIndex decides the binary order.
                var battleInfo = new BattleEvolutionInfo
                {
                    TypeIndex = ParseIntElement(battleElement, "TypeIndex"),
                    MaxEP = ParseUShortElement(battleElement, "MaxEP")
                };

                // Elements are kept in document order. Their ElementIndex is read but not used to
                // place them, and WriteBattleEvolutionInfo writes by list position.
                foreach (var elementElement in battleElement.Elements("Element"))
                {
                    battleInfo.Elements.Add(new BattleEvolutionElement
                    {
                        ElementIndex = ParseIntElement(elementElement, "ElementIndex"),
                        IsEnabled = ParseBoolElement(elementElement, "IsEnabled"),
                        EvolStep = ParseUShortElement(elementElement, "EvolStep"),
                        RequiredEvoEP = ParseUShortElement(elementElement, "RequiredEvoEP"),
                        DecreaseEP = ParseUShortElement(elementElement, "DecreaseEP")
                    });
                }

                // Missing elements are added disabled and zeroed and numbered by position; with
                // four read, the added ones get 5 and 6.
                while (battleInfo.Elements.Count < BattleEvoElementCount)
                {
                    battleInfo.Elements.Add(new BattleEvolutionElement { ElementIndex = battleInfo.Elements.Count + 1 });
                }

                package.BattleInfos.Add(battleInfo);
            }
        }

        // Tops up to five battle types with defaults numbered by the current count; if three were
        // read, types 4 and 5 are added. More than five are left as they are here and trimmed only
        // when writing binary.
        while (package.BattleInfos.Count < BattleEvoTypeCount)
        {
            package.BattleInfos.Add(CreateDefaultBattleEvolutionInfo(package.BattleInfos.Count + 1));
        }

        return package;
    }

    /// <summary>
    /// Writes the package in the layout ReadFromBinary parses. Digimon and evolution counts come
    /// from the lists, so any number is written. Each evolution record is fixed-width, and the
    /// battle section always holds exactly five types.
    /// </summary>
    public static void WriteToBinary(string outputPath, DigimonEvolutionPackage package)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

        // FileMode.Create replaces any existing file at the path. The writer closes the stream
        // when disposed.
        using (var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None), Encoding.ASCII, false))
        {
            writer.Write(package.Digimons.Count);
            foreach (var digimon in package.Digimons)
            {
                writer.Write(digimon.DigimonId);
                writer.Write(digimon.BattleEvoType);
                writer.Write(digimon.Evolutions.Count);

                foreach (var evolution in digimon.Evolutions)
                {
                    WriteEvolutionObject(writer, evolution);
                }
            }

            // Sorts by TypeIndex and keeps the first five, so with indexes 1 to 7 the entries 6
            // and 7 are dropped. OrderBy is stable, so entries with equal indexes keep their list
            // order.
            var battleInfos = package.BattleInfos.OrderBy(info => info.TypeIndex).Take(BattleEvoTypeCount).ToList();
            // Short lists are padded with defaults numbered by position; two kept entries get
            // defaults 3, 4 and 5 appended.
            while (battleInfos.Count < BattleEvoTypeCount)
            {
                battleInfos.Add(CreateDefaultBattleEvolutionInfo(battleInfos.Count + 1));
            }

            // Always 5 after the padding above, which is the count ReadFromBinary loops on.
            writer.Write(battleInfos.Count);
            foreach (var battleInfo in battleInfos)
            {
                WriteBattleEvolutionInfo(writer, battleInfo);
            }
        }
    }

    /// <summary>
    /// Reads one 328-byte evolution record field by field. The order and widths here must match
    /// WriteEvolutionObject exactly, because one misplaced field shifts every field after it.
    /// </summary>
    private static EvolutionObject ReadEvolutionObject(BinaryReader reader)
    {
        var evolution = new EvolutionObject
        {
            DigimonId = reader.ReadUInt32(),
            EvoSlot = reader.ReadUInt16()
        };

        // The two bytes after EvoSlot hold no field; reading them makes the links start at offset
        // 8 of the record.
        _ = reader.ReadUInt16();

        // Always exactly nine links of 8 bytes each (ushort, ushort, uint), 72 bytes in total,
        // even when the trailing ones are zero.
        for (int i = 0; i < MaxEvolution; i++)
        {
            evolution.EvolutionLinks.Add(new EvolutionLink
            {
                Slot = reader.ReadUInt16(),
                Type = reader.ReadUInt16(),
                DigimonId = reader.ReadUInt32()
            });
        }

        evolution.IconPos = ReadPoint(reader);
        evolution.EnableSlot = reader.ReadUInt16();
        evolution.OpenQualification = reader.ReadUInt16();
        evolution.OpenLevel = reader.ReadUInt16();
        evolution.OpenQuest = reader.ReadUInt16();
        evolution.OpenItemTypeS = reader.ReadUInt16();
        evolution.OpenItemNum = reader.ReadUInt16();
        evolution.UseItem = reader.ReadUInt16();
        evolution.UseItemNum = reader.ReadUInt16();
        evolution.Intimacy = reader.ReadUInt16();
        evolution.OpenCrest = reader.ReadUInt16();
        evolution.EvoCard1 = reader.ReadUInt16();
        evolution.EvoCard2 = reader.ReadUInt16();
        evolution.EvoCard3 = reader.ReadUInt16();
        evolution.EvoDigimental = reader.ReadUInt16();
        evolution.EvoTamerDS = reader.ReadUInt16();
        evolution.Dummy = reader.ReadUInt16();
        evolution.Render = reader.ReadInt32();
        evolution.TargetStartPos = ReadPoint(reader);
        evolution.StartHeight = reader.ReadInt32();
        evolution.StartRot = reader.ReadInt32();
        evolution.TargetEndPos = ReadPoint(reader);
        evolution.EndHeight = reader.ReadInt32();
        evolution.EndRot = reader.ReadInt32();
        evolution.Speed = reader.ReadInt32();
        evolution.AnimationId = reader.ReadUInt32();
        // Four unused bytes follow AnimationId; skipping them puts StartTime at offset 168 of the
        // record.
        _ = reader.ReadUInt32();
        evolution.StartTime = reader.ReadDouble();
        evolution.EndTime = reader.ReadDouble();
        evolution.R = reader.ReadInt32();
        evolution.G = reader.ReadInt32();
        evolution.B = reader.ReadInt32();
        // Three 32-byte text fields follow, each cut at its first zero byte.
        evolution.LevelEffect = ReadFixedAscii(reader, MaxEffectLength);
        evolution.EnchantEffect = ReadFixedAscii(reader, MaxEffectLength);
        evolution.SizeEffect = ReadFixedAscii(reader, MaxEffectLength);
        evolution.EvolutionTree = reader.ReadInt32();
        evolution.JoGressQuestCheck = reader.ReadUInt32();
        evolution.ChipsetType = reader.ReadUInt16();
        evolution.ChipsetTypeC = reader.ReadUInt16();
        evolution.ChipsetNum = reader.ReadUInt16();
        evolution.ChipsetTypeP = reader.ReadUInt16();
        evolution.JoGressesNum = reader.ReadUInt16();
        // Two unused bytes follow JoGressesNum; after them the three tactics start at offset 312.
        _ = reader.ReadUInt16();

        for (int i = 0; i < MaxJointTacticsLength; i++)
        {
            evolution.JoGressTacticses[i] = reader.ReadInt32();
        }

        // The final four unused bytes end the record at 328 bytes, and the next evolution starts
        // right after.
        _ = reader.ReadUInt32();
        return evolution;
    }

    /// <summary>
    /// Mirror of ReadEvolutionObject. The unused gaps are written as zeros, so whatever they held
    /// in a source file is not carried over.
    /// </summary>
    private static void WriteEvolutionObject(BinaryWriter writer, EvolutionObject evolution)
    {
        writer.Write(evolution.DigimonId);
        writer.Write(evolution.EvoSlot);
        writer.Write((ushort)0);

        for (int i = 0; i < MaxEvolution; i++)
        {
            // Lists shorter than nine are padded on the fly with zero links, and longer lists are
            // cut at nine, so the record size stays fixed.
            var link = i < evolution.EvolutionLinks.Count ? evolution.EvolutionLinks[i] : new EvolutionLink();
            writer.Write(link.Slot);
            writer.Write(link.Type);
            writer.Write(link.DigimonId);
        }

        WritePoint(writer, evolution.IconPos);
        writer.Write(evolution.EnableSlot);
        writer.Write(evolution.OpenQualification);
        writer.Write(evolution.OpenLevel);
        writer.Write(evolution.OpenQuest);
        writer.Write(evolution.OpenItemTypeS);
        writer.Write(evolution.OpenItemNum);
        writer.Write(evolution.UseItem);
        writer.Write(evolution.UseItemNum);
        writer.Write(evolution.Intimacy);
        writer.Write(evolution.OpenCrest);
        writer.Write(evolution.EvoCard1);
        writer.Write(evolution.EvoCard2);
        writer.Write(evolution.EvoCard3);
        writer.Write(evolution.EvoDigimental);
        writer.Write(evolution.EvoTamerDS);
        writer.Write(evolution.Dummy);
        writer.Write(evolution.Render);
        WritePoint(writer, evolution.TargetStartPos);
        writer.Write(evolution.StartHeight);
        writer.Write(evolution.StartRot);
        WritePoint(writer, evolution.TargetEndPos);
        writer.Write(evolution.EndHeight);
        writer.Write(evolution.EndRot);
        writer.Write(evolution.Speed);
        writer.Write(evolution.AnimationId);
        // The int literal 0 selects the int overload and writes the four-byte gap; two-byte gaps
        // use a (ushort) cast instead.
        writer.Write(0);
        writer.Write(evolution.StartTime);
        writer.Write(evolution.EndTime);
        writer.Write(evolution.R);
        writer.Write(evolution.G);
        writer.Write(evolution.B);
        WriteFixedAscii(writer, evolution.LevelEffect, MaxEffectLength);
        WriteFixedAscii(writer, evolution.EnchantEffect, MaxEffectLength);
        WriteFixedAscii(writer, evolution.SizeEffect, MaxEffectLength);
        writer.Write(evolution.EvolutionTree);
        writer.Write(evolution.JoGressQuestCheck);
        writer.Write(evolution.ChipsetType);
        writer.Write(evolution.ChipsetTypeC);
        writer.Write(evolution.ChipsetNum);
        writer.Write(evolution.ChipsetTypeP);
        writer.Write(evolution.JoGressesNum);
        writer.Write((ushort)0);

        for (int i = 0; i < MaxJointTacticsLength; i++)
        {
            writer.Write(i < evolution.JoGressTacticses.Length ? evolution.JoGressTacticses[i] : 0);
        }

        writer.Write(0);
    }

    /// <summary>
    /// Reads one 50-byte battle record: a ushort MaxEP followed by six 8-byte elements. The caller
    /// supplies the type index because the file stores none.
    /// </summary>
    private static BattleEvolutionInfo ReadBattleEvolutionInfo(BinaryReader reader, int typeIndex)
    {
        var battleInfo = new BattleEvolutionInfo
        {
            TypeIndex = typeIndex,
            MaxEP = reader.ReadUInt16()
        };

        for (int i = 0; i < BattleEvoElementCount; i++)
        {
            // ReadBoolean treats any nonzero byte as true, and the writer stores true as 1, so a
            // stored 2 comes back as 1 after a round trip.
            battleInfo.Elements.Add(new BattleEvolutionElement
            {
                ElementIndex = i + 1,
                IsEnabled = reader.ReadBoolean()
            });

            // Skips the pad byte after the flag, so the three ushorts are read from offsets 2, 4
            // and 6 of the element.
            _ = reader.ReadByte();

            // The element was added above with only its flag set. The remaining fields are filled
            // through this reference to the list's last entry.
            var element = battleInfo.Elements[^1];
            element.EvolStep = reader.ReadUInt16();
            element.RequiredEvoEP = reader.ReadUInt16();
            element.DecreaseEP = reader.ReadUInt16();
        }

        return battleInfo;
    }

    /// <summary>
    /// Writes exactly six elements whatever the list length, padding with disabled zero elements.
    /// ElementIndex is not written; only list position counts.
    /// </summary>
    private static void WriteBattleEvolutionInfo(BinaryWriter writer, BattleEvolutionInfo battleInfo)
    {
        writer.Write(battleInfo.MaxEP);

        for (int i = 0; i < BattleEvoElementCount; i++)
        {
            var element = i < battleInfo.Elements.Count ? battleInfo.Elements[i] : new BattleEvolutionElement { ElementIndex = i + 1 };
            writer.Write(element.IsEnabled);
            writer.Write((byte)0);
            writer.Write(element.EvolStep);
            writer.Write(element.RequiredEvoEP);
            writer.Write(element.DecreaseEP);
        }
    }

    /// <summary>
    /// A point is two int32 values, X then Y, taking 8 bytes.
    /// </summary>
    private static IntPoint ReadPoint(BinaryReader reader)
    {
        return new IntPoint
        {
            X = reader.ReadInt32(),
            Y = reader.ReadInt32()
        };
    }

    private static void WritePoint(BinaryWriter writer, IntPoint point)
    {
        writer.Write(point.X);
        writer.Write(point.Y);
    }

    /// <summary>
    /// Reads exactly length bytes and stops the text at the first zero byte; with no zero byte, all
    /// bytes are used. Under ASCII, bytes above 127 decode to '?', and characters XML cannot hold
    /// are then dropped, so the string can differ from the stored bytes.
    /// </summary>
    private static string ReadFixedAscii(BinaryReader reader, int length)
    {
        var buffer = reader.ReadBytes(length);
        int nullIndex = Array.IndexOf(buffer, (byte)0);
        int valueLength = nullIndex >= 0 ? nullIndex : buffer.Length;
        var value = Encoding.ASCII.GetString(buffer, 0, valueLength);
        return RemoveInvalidXmlCharacters(value);
    }

    /// <summary>
    /// Copies at most length minus one characters into a zero-filled buffer of the full width, so
    /// the field always ends in a zero byte. "abc" gives three bytes then 29 zeros, a 40-character
    /// string keeps its first 31, and null writes 32 zeros. Non-ASCII characters encode as '?'.
    /// </summary>
    private static void WriteFixedAscii(BinaryWriter writer, string value, int length)
    {
        var buffer = new byte[length];
        Encoding.ASCII.GetBytes((value ?? string.Empty).AsSpan(0, Math.Min(value?.Length ?? 0, length - 1)), buffer);
        writer.Write(buffer);
    }

    // DigimonEvo strings are exported to XML and may contain raw bytes that XML cannot represent.
    // Strip those control/non-XML characters at the boundary so exported files remain valid.
    private static string RemoveInvalidXmlCharacters(string value)
    {
        // Null and empty both map to empty, so callers never get null back.
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        var safeValue = new StringBuilder(value.Length);
        for (int i = 0; i < value.Length; i++)
        {
            char ch = value[i];
            if (XmlConvert.IsXmlChar(ch) || char.IsSurrogatePair(value, i) || (i > 0 && char.IsSurrogatePair(value, i - 1)))
            {
                safeValue.Append(ch);
            }
        }

        return safeValue.ToString();
    }

    /// <summary>
    /// Each Evolution element gets its scalar fields first, then up to nine EvolutionLink elements,
    /// then a JoGressTacticses block of three Tactic entries with 1-based Index and Value
    /// attributes. ImportFromXml reads all of these back by name.
    /// </summary>
    private static XDocument BuildDigimonDocument(DigimonEvolutionPackage package)
    {
        var root = new XElement("DigimonEvolutionTable");

        foreach (var digimon in package.Digimons)
        {
            var digimonElement = new XElement("Digimon",
                new XElement("DigimonId", digimon.DigimonId),
                new XElement("BattleEvoType", digimon.BattleEvoType));

            foreach (var evolution in digimon.Evolutions)
            {
                // Doubles use the "R" format under the invariant culture, so parsing the text back
                // gives the same value. Other numbers are turned into text by XElement itself.
                var evolutionElement = new XElement("Evolution",
                    new XElement("DigimonId", evolution.DigimonId),
                    new XElement("EvoSlot", evolution.EvoSlot),
                    WritePointElement("IconPos", evolution.IconPos),
                    new XElement("EnableSlot", evolution.EnableSlot),
                    new XElement("OpenQualification", evolution.OpenQualification),
                    new XElement("OpenLevel", evolution.OpenLevel),
                    new XElement("OpenQuest", evolution.OpenQuest),
                    new XElement("OpenItemTypeS", evolution.OpenItemTypeS),
                    new XElement("OpenItemNum", evolution.OpenItemNum),
                    new XElement("UseItem", evolution.UseItem),
                    new XElement("UseItemNum", evolution.UseItemNum),
                    new XElement("Intimacy", evolution.Intimacy),
                    new XElement("OpenCrest", evolution.OpenCrest),
                    new XElement("EvoCard1", evolution.EvoCard1),
                    new XElement("EvoCard2", evolution.EvoCard2),
                    new XElement("EvoCard3", evolution.EvoCard3),
                    new XElement("EvoDigimental", evolution.EvoDigimental),
                    new XElement("EvoTamerDS", evolution.EvoTamerDS),
                    new XElement("Dummy", evolution.Dummy),
                    new XElement("Render", evolution.Render),
                    WritePointElement("TargetStartPos", evolution.TargetStartPos),
                    new XElement("StartHeight", evolution.StartHeight),
                    new XElement("StartRot", evolution.StartRot),
                    WritePointElement("TargetEndPos", evolution.TargetEndPos),
                    new XElement("EndHeight", evolution.EndHeight),
                    new XElement("EndRot", evolution.EndRot),
                    new XElement("Speed", evolution.Speed),
                    new XElement("AnimationId", evolution.AnimationId),
                    new XElement("StartTime", evolution.StartTime.ToString("R", CultureInfo.InvariantCulture)),
                    new XElement("EndTime", evolution.EndTime.ToString("R", CultureInfo.InvariantCulture)),
                    new XElement("R", evolution.R),
                    new XElement("G", evolution.G),
                    new XElement("B", evolution.B),
                    new XElement("LevelEffect", evolution.LevelEffect ?? string.Empty),
                    new XElement("EnchantEffect", evolution.EnchantEffect ?? string.Empty),
                    new XElement("SizeEffect", evolution.SizeEffect ?? string.Empty),
                    new XElement("EvolutionTree", evolution.EvolutionTree),
                    new XElement("JoGressQuestCheck", evolution.JoGressQuestCheck),
                    new XElement("ChipsetType", evolution.ChipsetType),
                    new XElement("ChipsetTypeC", evolution.ChipsetTypeC),
                    new XElement("ChipsetNum", evolution.ChipsetNum),
                    new XElement("ChipsetTypeP", evolution.ChipsetTypeP),
                    new XElement("JoGressesNum", evolution.JoGressesNum));

                // Only the first nine links are exported, matching the nine the binary holds.
                foreach (var link in evolution.EvolutionLinks.Take(MaxEvolution))
                {
                    evolutionElement.Add(new XElement("EvolutionLink",
                        new XElement("Slot", link.Slot),
                        new XElement("Type", link.Type),
                        new XElement("DigimonId", link.DigimonId)));
                }

                var tacticsElement = new XElement("JoGressTacticses");
                for (int i = 0; i < MaxJointTacticsLength; i++)
                {
                    tacticsElement.Add(new XElement("Tactic",
                        new XAttribute("Index", i + 1),
                        new XAttribute("Value", evolution.JoGressTacticses[i])));
                }

                evolutionElement.Add(tacticsElement);
                digimonElement.Add(evolutionElement);
            }

            root.Add(digimonElement);
        }

        // The declaration names UTF-8, and SaveXDocument's writer settings also encode UTF-8,
        // without a byte order mark.
        return new XDocument(new XDeclaration("1.0", "utf-8", null), root);
    }

    /// <summary>
    /// Exports every battle type sorted by TypeIndex, even if there are more than five. An empty
    /// list exports five default types numbered 1 to 5 instead. Each type lists at most six
    /// elements.
    /// </summary>
    private static XDocument BuildBattleDocument(DigimonEvolutionPackage package)
    {
        var infos = package.BattleInfos.Any()
            ? package.BattleInfos.OrderBy(info => info.TypeIndex)
            : Enumerable.Range(1, BattleEvoTypeCount).Select(CreateDefaultBattleEvolutionInfo);

        var root = new XElement("BattleEvolutionTable");
        foreach (var battleInfo in infos)
        {
            var battleElement = new XElement("BattleEvolution",
                new XElement("TypeIndex", battleInfo.TypeIndex),
                new XElement("MaxEP", battleInfo.MaxEP));

            foreach (var element in battleInfo.Elements.Take(BattleEvoElementCount))
            {
                battleElement.Add(new XElement("Element",
                    new XElement("ElementIndex", element.ElementIndex),
                    new XElement("IsEnabled", element.IsEnabled),
                    new XElement("EvolStep", element.EvolStep),
                    new XElement("RequiredEvoEP", element.RequiredEvoEP),
                    new XElement("DecreaseEP", element.DecreaseEP)));
            }

            root.Add(battleElement);
        }

        return new XDocument(new XDeclaration("1.0", "utf-8", null), root);
    }

    private static XElement WritePointElement(string name, IntPoint point)
    {
        return new XElement(name, new XElement("X", point.X), new XElement("Y", point.Y));
    }

    /// <summary>
    /// A missing point element gives (0, 0). A present one with a missing X or Y gets 0 for that
    /// coordinate.
    /// </summary>
    private static IntPoint ReadPoint(XElement? pointElement)
    {
        if (pointElement is null)
        {
            return new IntPoint();
        }

        return new IntPoint
        {
            X = ParseIntElement(pointElement, "X"),
            Y = ParseIntElement(pointElement, "Y")
        };
    }

    /// <summary>
    /// A missing element counts as 0. Present text is parsed with the invariant culture and throws
    /// on non-numeric or out-of-range text; the other numeric parsers below follow the same rule.
    /// </summary>
    private static int ParseIntElement(XElement element, string name)
    {
        return int.Parse(element.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }

    private static uint ParseUIntElement(XElement element, string name)
    {
        return uint.Parse(element.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }

    private static ushort ParseUShortElement(XElement element, string name)
    {
        return ushort.Parse(element.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }

    private static double ParseDoubleElement(XElement element, string name)
    {
        return double.Parse(element.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }

    private static bool ParseBoolElement(XElement element, string name)
    {
        // bool.Parse ignores case, so the "true" and "false" text that XElement writes is
        // accepted. A missing element is false, and text such as "1" throws.
        return bool.Parse(element.Element(name)?.Value ?? "False");
    }

    private static int ParseIntAttribute(XElement element, string name)
    {
        // The same missing-means-zero rule as the element parsers, applied to an attribute.
        return int.Parse(element.Attribute(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }

    private static string GetElementValue(XElement element, string name)
    {
        return element.Element(name)?.Value ?? string.Empty;
    }

    /// <summary>
    /// Writes to a sibling ".tmp" file first and replaces the target only after that write has
    /// finished. If writing throws, the old target is untouched. Between Delete and Move there is
    /// briefly no file at the target path. A leftover .tmp file from an earlier run is overwritten.
    /// </summary>
    private static void SaveXDocument(XDocument document, string outputPath)
    {
        string tempPath = outputPath + ".tmp";
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false)
        };

        using (var writer = XmlWriter.Create(tempPath, settings))
        {
            document.Save(writer);
        }

        // File.Move without the overwrite flag throws when the destination exists, which is why
        // the old file is deleted first.
        if (File.Exists(outputPath))
        {
            File.Delete(outputPath);
        }

        File.Move(tempPath, outputPath);
    }

    /// <summary>
    /// Builds a type with MaxEP 0 and six disabled, zeroed elements indexed 1 to 6. It is used
    /// wherever a battle type must be filled in.
    /// </summary>
    private static BattleEvolutionInfo CreateDefaultBattleEvolutionInfo(int typeIndex)
    {
        var battleInfo = new BattleEvolutionInfo
        {
            TypeIndex = typeIndex
        };

        for (int i = 0; i < BattleEvoElementCount; i++)
        {
            battleInfo.Elements.Add(new BattleEvolutionElement { ElementIndex = i + 1 });
        }

        return battleInfo;
    }

    /// <summary>
    /// The object shared by every read and write path. Both lists are get-only and start empty.
    /// </summary>
    public sealed class DigimonEvolutionPackage
    {
        public List<DigimonEvolutionInfo> Digimons { get; } = new();
        public List<BattleEvolutionInfo> BattleInfos { get; } = new();
    }

    public sealed class DigimonEvolutionInfo
    {
        public uint DigimonId { get; set; }
        public uint BattleEvoType { get; set; }
        /// <summary>
        /// Written with its count ahead of the records, so its length is free, unlike the fixed
        /// counts inside each evolution.
        /// </summary>
        public List<EvolutionObject> Evolutions { get; } = new();
    }

    /// <summary>
    /// In-memory form of one 328-byte binary record. The record's unused gap bytes have no property
    /// and are written back as zeros.
    /// </summary>
    public sealed class EvolutionObject
    {
        public uint DigimonId { get; set; }
        public ushort EvoSlot { get; set; }
        public ushort EnableSlot { get; set; }
        public ushort OpenQualification { get; set; }
        public ushort OpenLevel { get; set; }
        public ushort OpenQuest { get; set; }
        public ushort OpenItemTypeS { get; set; }
        public ushort OpenItemNum { get; set; }
        public ushort UseItem { get; set; }
        public ushort UseItemNum { get; set; }
        public ushort Intimacy { get; set; }
        public ushort OpenCrest { get; set; }
        public ushort EvoCard1 { get; set; }
        public ushort EvoCard2 { get; set; }
        public ushort EvoCard3 { get; set; }
        public ushort EvoDigimental { get; set; }
        public ushort EvoTamerDS { get; set; }
        public ushort Dummy { get; set; }
        public int Render { get; set; }
        public int StartHeight { get; set; }
        public int StartRot { get; set; }
        public int EndHeight { get; set; }
        public int EndRot { get; set; }
        public int Speed { get; set; }
        public uint AnimationId { get; set; }
        public double StartTime { get; set; }
        public double EndTime { get; set; }
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public int EvolutionTree { get; set; }
        public uint JoGressQuestCheck { get; set; }
        public ushort ChipsetType { get; set; }
        public ushort ChipsetTypeC { get; set; }
        public ushort ChipsetNum { get; set; }
        public ushort ChipsetTypeP { get; set; }
        public ushort JoGressesNum { get; set; }
        /// <summary>
        /// Starts empty. ReadEvolutionObject fills nine and ImportFromXml pads to nine; a shorter
        /// list built elsewhere is padded by the writer.
        /// </summary>
        public List<EvolutionLink> EvolutionLinks { get; } = new();
        public IntPoint IconPos { get; set; } = new();
        public IntPoint TargetStartPos { get; set; } = new();
        public IntPoint TargetEndPos { get; set; } = new();
        /// <summary>
        /// On disk these text fields hold at most 31 characters each, and longer values are cut
        /// when written.
        /// </summary>
        public string LevelEffect { get; set; } = string.Empty;
        public string EnchantEffect { get; set; } = string.Empty;
        public string SizeEffect { get; set; } = string.Empty;
        /// <summary>
        /// Get-only and allocated with three slots, so its length stays MaxJointTacticsLength and
        /// only its contents change.
        /// </summary>
        public int[] JoGressTacticses { get; } = new int[MaxJointTacticsLength];
    }

    public sealed class EvolutionLink
    {
        public ushort Slot { get; set; }
        public ushort Type { get; set; }
        public uint DigimonId { get; set; }
    }

    public sealed class BattleEvolutionInfo
    {
        /// <summary>
        /// Not stored in the binary: on read it is assigned from record position, and before
        /// writing it orders the types.
        /// </summary>
        public int TypeIndex { get; set; }
        public ushort MaxEP { get; set; }
        public List<BattleEvolutionElement> Elements { get; } = new();
    }

    public sealed class BattleEvolutionElement
    {
        /// <summary>
        /// Used only in XML; the binary places elements by list position.
        /// </summary>
        public int ElementIndex { get; set; }
        public bool IsEnabled { get; set; }
        public ushort EvolStep { get; set; }
        public ushort RequiredEvoEP { get; set; }
        public ushort DecreaseEP { get; set; }
    }

    public sealed class IntPoint
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
