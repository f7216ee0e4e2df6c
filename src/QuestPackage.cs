/*
 * Converts a quest table between a packed little-endian binary file and an indented XML document,
 * in both directions. ReadFromBinary and WriteToBinary mirror each other field for field, as do
 * ExportToXml and ImportFromXml, so a table can go from binary to XML, be edited, and go back.
 * Each quest is a fixed-size header, then eight UTF-16 text fields of fixed width, then five lists
 * that each start with a count. Text passes through XmlSafe on read and on export, and its line
 * breaks are rebuilt as CRLF on import. All methods are static and keep no state between calls.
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

public static class QuestPackage
{
    /// <summary>
    /// Widths of the text fields in UTF-16 code units, not bytes, so each field takes twice its
    /// value on disk; a title uses 160 bytes. Reading and writing share these constants, so
    /// changing one changes the file layout for both. QuestProcessLength sizes both ProcessText and
    /// ExpertText.
    /// </summary>
    private const int QuestTitleLength = 80;
    private const int QuestBodyLength = 2048;
    private const int QuestSimpleLength = 128;
    private const int QuestHelperLength = 512;
    private const int QuestProcessLength = 320;
    private const int QuestCompleateLength = 700;

    /// <summary>
    /// Reads the file in one forward pass: an int32 quest count, then for each quest a 49-byte
    /// header, 8376 bytes of text (4188 characters across the eight fields), and five count-led
    /// lists. A quest whose lists are all empty therefore takes 8445 bytes. A file that is too
    /// short fails with EndOfStreamException from a later read; the check at the end catches one
    /// that is too long.
    /// </summary>
    public static QuestEntry[] ReadFromBinary(string filePath)
    {
        // FileShare.Read lets other readers open the file at the same time; the using declaration
        // closes the stream on return or on an exception.
        using var reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));

        int count = reader.ReadInt32();
        // A negative count would make the array allocation fail, so it is rejected here with a
        // message naming the field.
        EnsureNonNegative(count, "Quest count");
        var entries = new QuestEntry[count];

        for (int i = 0; i < count; i++)
        {
            // Object initializer assignments run in source order, and that order is what matches
            // the reads to the file layout; reordering them changes the bytes expected. Each
            // string read consumes its full fixed width even when the text is shorter.
            var entry = new QuestEntry
            {
                UniqID = reader.ReadUInt32(),
                ModelID_Recv = reader.ReadUInt32(),
                ModelID_Comp = reader.ReadUInt32(),
                Level = reader.ReadInt16(),
                ToolPosX = reader.ReadInt32(),
                ToolPosY = reader.ReadInt32(),
                ManageID = reader.ReadUInt32(),
                Active = reader.ReadBoolean(),
                Immediate = reader.ReadBoolean(),
                ResetQuest = reader.ReadBoolean(),
                QuestType = reader.ReadUInt32(),
                StartTargetType = reader.ReadUInt32(),
                StartTargetID = reader.ReadUInt32(),
                QuestTarget = reader.ReadUInt32(),
                QuestTargetValue1 = reader.ReadInt32(),
                TitleTab = ReadFixedUnicodeString(reader, QuestTitleLength),
                TitleText = ReadFixedUnicodeString(reader, QuestTitleLength),
                BodyText = ReadFixedUnicodeString(reader, QuestBodyLength),
                SimpleText = ReadFixedUnicodeString(reader, QuestSimpleLength),
                HelperText = ReadFixedUnicodeString(reader, QuestHelperLength),
                ProcessText = ReadFixedUnicodeString(reader, QuestProcessLength),
                CompleateText = ReadFixedUnicodeString(reader, QuestCompleateLength),
                ExpertText = ReadFixedUnicodeString(reader, QuestProcessLength),
            };

            // With a negative count the loop would simply not run and every later read would start
            // at the wrong offset, so it is stopped here. Apply-requite and pre-require items take
            // 12 bytes each.
            int applyRequiteCount = reader.ReadInt32();
            EnsureNonNegative(applyRequiteCount, "Quest apply-requite count");
            for (int j = 0; j < applyRequiteCount; j++)
            {
                entry.ApplyRequites.Add(new ApplyRequiteEntry
                {
                    Type = reader.ReadUInt32(),
                    TypeID = reader.ReadUInt32(),
                    TypeCount = reader.ReadInt32(),
                });
            }

            int preRequireCount = reader.ReadInt32();
            EnsureNonNegative(preRequireCount, "Quest pre-require count");
            for (int j = 0; j < preRequireCount; j++)
            {
                entry.PreRequires.Add(new PreRequireEntry
                {
                    Type = reader.ReadUInt32(),
                    TypeID = reader.ReadUInt32(),
                    TypeCount = reader.ReadInt32(),
                });
            }

            // Comp-require items are the widest: six 4-byte values, 24 bytes each.
            int compRequireCount = reader.ReadInt32();
            EnsureNonNegative(compRequireCount, "Quest comp-require count");
            for (int j = 0; j < compRequireCount; j++)
            {
                entry.CompRequires.Add(new CompRequireEntry
                {
                    Type = reader.ReadUInt32(),
                    TypeID = reader.ReadUInt32(),
                    TypeCount = reader.ReadInt32(),
                    TargetID = reader.ReadUInt32(),
                    SubValue1 = reader.ReadInt32(),
                    SubValue2 = reader.ReadInt32(),
                });
            }

            // Requite items add a leading Method value, 16 bytes each.
            int requiteCount = reader.ReadInt32();
            EnsureNonNegative(requiteCount, "Quest requite count");
            for (int j = 0; j < requiteCount; j++)
            {
                entry.Requites.Add(new RequiteEntry
                {
                    Method = reader.ReadUInt32(),
                    Type = reader.ReadUInt32(),
                    TypeID = reader.ReadUInt32(),
                    TypeCount = reader.ReadInt32(),
                });
            }

            // Events are bare int32 values, four bytes each.
            int eventCount = reader.ReadInt32();
            EnsureNonNegative(eventCount, "Quest event count");
            for (int j = 0; j < eventCount; j++)
            {
                entry.Events.Add(reader.ReadInt32());
            }

            entries[i] = entry;
        }

        // Reaching here means every read succeeded, but bytes can remain when counts or widths
        // disagree with the file; this makes that an error instead of dropping the tail. Example:
        // one valid quest followed by two stray bytes fails with Remaining bytes: 2.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
        {
            throw new InvalidDataException($"Quest.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");
        }

        return entries;
    }

    /// <summary>
    /// Builds the whole tree in memory before SaveXml opens the file, so an exception while
    /// building creates no output file. Numbers use InvariantCulture so they parse back the same on
    /// any machine; booleans go to XElement directly and are written as true or false.
    /// </summary>
    public static void ExportToXml(QuestEntry[] entries, string outputPath)
    {
        // The null-forgiving operator assumes outputPath is not a root path. A root path makes
        // GetDirectoryName return null, and CreateDirectory then throws.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

        // ImportFromXml looks children up by name, so the order here only affects how the file
        // reads. Text is run through XmlSafe again because entries may be filled by code other
        // than ReadFromBinary, and the XmlWriter by default refuses characters XML does not allow.
        var doc = new XElement("QuestTable",
            entries.Select(entry => new XElement("Quest",
                new XElement("UniqID", entry.UniqID.ToString(CultureInfo.InvariantCulture)),
                new XElement("ModelID_Recv", entry.ModelID_Recv.ToString(CultureInfo.InvariantCulture)),
                new XElement("ModelID_Comp", entry.ModelID_Comp.ToString(CultureInfo.InvariantCulture)),
                new XElement("Level", entry.Level.ToString(CultureInfo.InvariantCulture)),
                new XElement("ToolPosX", entry.ToolPosX.ToString(CultureInfo.InvariantCulture)),
                new XElement("ToolPosY", entry.ToolPosY.ToString(CultureInfo.InvariantCulture)),
                new XElement("ManageID", entry.ManageID.ToString(CultureInfo.InvariantCulture)),
                new XElement("Active", entry.Active),
                new XElement("Immediate", entry.Immediate),
                new XElement("ResetQuest", entry.ResetQuest),
                new XElement("QuestType", entry.QuestType.ToString(CultureInfo.InvariantCulture)),
                new XElement("StartTargetType", entry.StartTargetType.ToString(CultureInfo.InvariantCulture)),
                new XElement("StartTargetID", entry.StartTargetID.ToString(CultureInfo.InvariantCulture)),
                new XElement("QuestTarget", entry.QuestTarget.ToString(CultureInfo.InvariantCulture)),
                new XElement("QuestTargetValue1", entry.QuestTargetValue1.ToString(CultureInfo.InvariantCulture)),
                new XElement("TitleTab", XmlSafe(entry.TitleTab)),
                new XElement("TitleText", XmlSafe(entry.TitleText)),
                new XElement("BodyText", XmlSafe(entry.BodyText)),
                new XElement("SimpleText", XmlSafe(entry.SimpleText)),
                new XElement("HelperText", XmlSafe(entry.HelperText)),
                new XElement("ProcessText", XmlSafe(entry.ProcessText)),
                new XElement("CompleateText", XmlSafe(entry.CompleateText)),
                new XElement("ExpertText", XmlSafe(entry.ExpertText)),
                new XElement("ApplyRequites", entry.ApplyRequites.Select(item => new XElement("ApplyRequite",
                    new XElement("Type", item.Type.ToString(CultureInfo.InvariantCulture)),
                    new XElement("TypeID", item.TypeID.ToString(CultureInfo.InvariantCulture)),
                    new XElement("TypeCount", item.TypeCount.ToString(CultureInfo.InvariantCulture))))),
                new XElement("PreRequires", entry.PreRequires.Select(item => new XElement("PreRequire",
                    new XElement("Type", item.Type.ToString(CultureInfo.InvariantCulture)),
                    new XElement("TypeID", item.TypeID.ToString(CultureInfo.InvariantCulture)),
                    new XElement("TypeCount", item.TypeCount.ToString(CultureInfo.InvariantCulture))))),
                new XElement("CompRequires", entry.CompRequires.Select(item => new XElement("CompRequire",
                    new XElement("Type", item.Type.ToString(CultureInfo.InvariantCulture)),
                    new XElement("TypeID", item.TypeID.ToString(CultureInfo.InvariantCulture)),
                    new XElement("TypeCount", item.TypeCount.ToString(CultureInfo.InvariantCulture)),
                    new XElement("TargetID", item.TargetID.ToString(CultureInfo.InvariantCulture)),
                    new XElement("SubValue1", item.SubValue1.ToString(CultureInfo.InvariantCulture)),
                    new XElement("SubValue2", item.SubValue2.ToString(CultureInfo.InvariantCulture))))),
                new XElement("Requites", entry.Requites.Select(item => new XElement("Requite",
                    new XElement("Method", item.Method.ToString(CultureInfo.InvariantCulture)),
                    new XElement("Type", item.Type.ToString(CultureInfo.InvariantCulture)),
                    new XElement("TypeID", item.TypeID.ToString(CultureInfo.InvariantCulture)),
                    new XElement("TypeCount", item.TypeCount.ToString(CultureInfo.InvariantCulture))))),
                new XElement("Events", entry.Events.Select(value => new XElement("EventValue", value.ToString(CultureInfo.InvariantCulture)))))));

        SaveXml(outputPath, doc);
    }

    /// <summary>
    /// Returns quests in document order. Numeric and boolean children must be present and parse, or
    /// the call throws; a missing text element becomes an empty string and a missing list container
    /// an empty list. Elements the code does not ask for are ignored.
    /// </summary>
    public static QuestEntry[] ImportFromXml(string inputPath)
    {
        var doc = XDocument.Load(inputPath);
        // Only the document element is checked, so a file with a differently named root is
        // rejected before any quest is read.
        var root = doc.Element("QuestTable") ?? throw new InvalidOperationException("QuestTable root element not found.");
        var entries = new List<QuestEntry>();

        // Elements returns direct children only, so Quest elements nested deeper are skipped.
        foreach (var questElement in root.Elements("Quest"))
        {
            // Text is not cut to its binary width here; that happens only in WriteToBinary, so an
            // over-long value survives import and is shortened when written.
            var entry = new QuestEntry
            {
                UniqID = ParseUInt(questElement, "UniqID"),
                ModelID_Recv = ParseUInt(questElement, "ModelID_Recv"),
                ModelID_Comp = ParseUInt(questElement, "ModelID_Comp"),
                Level = ParseShort(questElement, "Level"),
                ToolPosX = ParseInt(questElement, "ToolPosX"),
                ToolPosY = ParseInt(questElement, "ToolPosY"),
                ManageID = ParseUInt(questElement, "ManageID"),
                Active = ParseBool(questElement, "Active"),
                Immediate = ParseBool(questElement, "Immediate"),
                ResetQuest = ParseBool(questElement, "ResetQuest"),
                QuestType = ParseUInt(questElement, "QuestType"),
                StartTargetType = ParseUInt(questElement, "StartTargetType"),
                StartTargetID = ParseUInt(questElement, "StartTargetID"),
                QuestTarget = ParseUInt(questElement, "QuestTarget"),
                QuestTargetValue1 = ParseInt(questElement, "QuestTargetValue1"),
                TitleTab = NormalizeQuestText(ParseString(questElement, "TitleTab")),
                TitleText = NormalizeQuestText(ParseString(questElement, "TitleText")),
                BodyText = NormalizeQuestText(ParseString(questElement, "BodyText")),
                SimpleText = NormalizeQuestText(ParseString(questElement, "SimpleText")),
                HelperText = NormalizeQuestText(ParseString(questElement, "HelperText")),
                ProcessText = NormalizeQuestText(ParseString(questElement, "ProcessText")),
                CompleateText = NormalizeQuestText(ParseString(questElement, "CompleateText")),
                ExpertText = NormalizeQuestText(ParseString(questElement, "ExpertText")),
            };

            // Each list container is optional, but items inside a present one are parsed strictly,
            // so one bad TypeCount fails the whole import.
            var applyRequitesElement = questElement.Element("ApplyRequites");
            if (applyRequitesElement is not null)
            {
                foreach (var item in applyRequitesElement.Elements("ApplyRequite"))
                {
                    entry.ApplyRequites.Add(new ApplyRequiteEntry
                    {
                        Type = ParseUInt(item, "Type"),
                        TypeID = ParseUInt(item, "TypeID"),
                        TypeCount = ParseInt(item, "TypeCount"),
                    });
                }
            }

            var preRequiresElement = questElement.Element("PreRequires");
            if (preRequiresElement is not null)
            {
                foreach (var item in preRequiresElement.Elements("PreRequire"))
                {
                    entry.PreRequires.Add(new PreRequireEntry
                    {
                        Type = ParseUInt(item, "Type"),
                        TypeID = ParseUInt(item, "TypeID"),
                        TypeCount = ParseInt(item, "TypeCount"),
                    });
                }
            }

            var compRequiresElement = questElement.Element("CompRequires");
            if (compRequiresElement is not null)
            {
                foreach (var item in compRequiresElement.Elements("CompRequire"))
                {
                    entry.CompRequires.Add(new CompRequireEntry
                    {
                        Type = ParseUInt(item, "Type"),
                        TypeID = ParseUInt(item, "TypeID"),
                        TypeCount = ParseInt(item, "TypeCount"),
                        TargetID = ParseUInt(item, "TargetID"),
                        SubValue1 = ParseInt(item, "SubValue1"),
                        SubValue2 = ParseInt(item, "SubValue2"),
                    });
                }
            }

            var requitesElement = questElement.Element("Requites");
            if (requitesElement is not null)
            {
                foreach (var item in requitesElement.Elements("Requite"))
                {
                    entry.Requites.Add(new RequiteEntry
                    {
                        Method = ParseUInt(item, "Method"),
                        Type = ParseUInt(item, "Type"),
                        TypeID = ParseUInt(item, "TypeID"),
                        TypeCount = ParseInt(item, "TypeCount"),
                    });
                }
            }

            // Event values are parsed from the element's own text rather than from a named child.
            var eventsElement = questElement.Element("Events");
            if (eventsElement is not null)
            {
                foreach (var item in eventsElement.Elements("EventValue"))
                {
                    entry.Events.Add(ParseInt(item));
                }
            }

            entries.Add(entry);
        }

        return entries.ToArray();
    }

    /// <summary>
    /// Writes the layout ReadFromBinary reads, in the same order, so the two must change together.
    /// Each property's C# type picks the BinaryWriter overload and thus the byte width: Level is a
    /// short and writes two bytes, each bool one byte. List counts are taken from the lists
    /// themselves, so they always match the items written.
    /// </summary>
    public static void WriteToBinary(string outputPath, QuestEntry[] entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

        // FileMode.Create truncates an existing file, and FileShare.None keeps others from opening
        // it until the writer is disposed.
        using var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None));
        writer.Write(entries.Length);

        foreach (var entry in entries)
        {
            writer.Write(entry.UniqID);
            writer.Write(entry.ModelID_Recv);
            writer.Write(entry.ModelID_Comp);
            writer.Write(entry.Level);
            writer.Write(entry.ToolPosX);
            writer.Write(entry.ToolPosY);
            writer.Write(entry.ManageID);
            writer.Write(entry.Active);
            writer.Write(entry.Immediate);
            writer.Write(entry.ResetQuest);
            writer.Write(entry.QuestType);
            writer.Write(entry.StartTargetType);
            writer.Write(entry.StartTargetID);
            writer.Write(entry.QuestTarget);
            writer.Write(entry.QuestTargetValue1);

            // Each call writes exactly twice the width in bytes whatever the text length, which
            // keeps every later field at a fixed offset.
            WriteFixedUnicodeString(writer, entry.TitleTab, QuestTitleLength);
            WriteFixedUnicodeString(writer, entry.TitleText, QuestTitleLength);
            WriteFixedUnicodeString(writer, entry.BodyText, QuestBodyLength);
            WriteFixedUnicodeString(writer, entry.SimpleText, QuestSimpleLength);
            WriteFixedUnicodeString(writer, entry.HelperText, QuestHelperLength);
            WriteFixedUnicodeString(writer, entry.ProcessText, QuestProcessLength);
            WriteFixedUnicodeString(writer, entry.CompleateText, QuestCompleateLength);
            WriteFixedUnicodeString(writer, entry.ExpertText, QuestProcessLength);

            writer.Write(entry.ApplyRequites.Count);
            foreach (var item in entry.ApplyRequites)
            {
                writer.Write(item.Type);
                writer.Write(item.TypeID);
                writer.Write(item.TypeCount);
            }

            writer.Write(entry.PreRequires.Count);
            foreach (var item in entry.PreRequires)
            {
                writer.Write(item.Type);
                writer.Write(item.TypeID);
                writer.Write(item.TypeCount);
            }

            writer.Write(entry.CompRequires.Count);
            foreach (var item in entry.CompRequires)
            {
                writer.Write(item.Type);
                writer.Write(item.TypeID);
                writer.Write(item.TypeCount);
                writer.Write(item.TargetID);
                writer.Write(item.SubValue1);
                writer.Write(item.SubValue2);
            }

            writer.Write(entry.Requites.Count);
            foreach (var item in entry.Requites)
            {
                writer.Write(item.Method);
                writer.Write(item.Type);
                writer.Write(item.TypeID);
                writer.Write(item.TypeCount);
            }

            writer.Write(entry.Events.Count);
            foreach (var value in entry.Events)
            {
                writer.Write(value);
            }
        }
    }

    /// <summary>
    /// UTF8Encoding(false) leaves out the byte order mark. XmlWriter.Create with a path creates the
    /// file or overwrites an existing one.
    /// </summary>
    private static void SaveXml(string path, XElement root)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using var writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }

    /// <summary>
    /// Decodes charCount * 2 bytes as UTF-16 little-endian and hands the result to CleanString.
    /// Example: a title field reads 160 bytes; if it holds Hello, the first ten bytes decode to
    /// that and the rest are zero characters that CleanString cuts off. At end of stream ReadBytes
    /// returns fewer bytes instead of throwing.
    /// </summary>
    private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
        => CleanString(Encoding.Unicode.GetString(reader.ReadBytes(charCount * 2)));

    /// <summary>
    /// Keeps at most charCount - 1 code units so a zero character always follows the text, then
    /// pads with zero bytes to the full width. Example: width 80 and a 100-character string keeps
    /// 79 characters, 158 bytes, and Array.Resize adds two zero bytes to reach 160. Null is written
    /// as an empty string.
    /// </summary>
    private static void WriteFixedUnicodeString(BinaryWriter writer, string value, int charCount)
    {
        string safe = value ?? string.Empty;
        if (safe.Length > charCount - 1)
        {
            safe = safe.Substring(0, charCount - 1);
        }

        byte[] bytes = Encoding.Unicode.GetBytes(safe);
        Array.Resize(ref bytes, charCount * 2);
        writer.Write(bytes);
    }

    /// <summary>
    /// Keeps only the text before the first zero character, so anything after it in the field is
    /// dropped. Example: A, zero, B decodes to A. A field with no zero character is kept whole.
    /// </summary>
    private static string CleanString(string value)
    {
        int nullIndex = value.IndexOf('\0');
        string trimmed = nullIndex >= 0 ? value.Substring(0, nullIndex) : value;
        return XmlSafe(trimmed);
    }

    /// <summary>
    /// XmlConvert.IsXmlChar checks single chars, so both halves of a valid surrogate pair are let
    /// through beside it; unpaired halves are removed, along with control characters XML does not
    /// allow.
    /// </summary>
    private static string XmlSafe(string value)
        => new string((value ?? string.Empty).Where((c, i) => XmlConvert.IsXmlChar(c) || char.IsSurrogatePair(value!, i) || (i > 0 && char.IsSurrogatePair(value!, i - 1))).ToArray());

    /// <summary>
    /// The named helpers throw InvalidOperationException naming a missing element; a bad value
    /// instead throws FormatException or OverflowException from the parse. Leading and trailing
    /// whitespace in a value is accepted.
    /// </summary>
    private static uint ParseUInt(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return ParseUInt(element);
    }

    /// <summary>
    /// A negative value or one above 4294967295 throws OverflowException.
    /// </summary>
    private static uint ParseUInt(XElement element)
        => uint.Parse(element.Value, CultureInfo.InvariantCulture);

    private static int ParseInt(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return ParseInt(element);
    }

    private static int ParseInt(XElement element)
        => int.Parse(element.Value, CultureInfo.InvariantCulture);

    /// <summary>
    /// Level must lie between -32768 and 32767; a value outside that range throws rather than being
    /// truncated.
    /// </summary>
    private static short ParseShort(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return short.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// bool.Parse ignores case, so the true and false from ExportToXml and a hand-edited True both
    /// parse; 1 and 0 do not.
    /// </summary>
    private static bool ParseBool(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return bool.Parse(element.Value);
    }

    /// <summary>
    /// Unlike the numeric helpers this never throws: an absent element and an empty one both give
    /// an empty string.
    /// </summary>
    private static string ParseString(XElement parent, string name)
        => parent.Element(name)?.Value ?? string.Empty;

    /// <summary>
    /// XML parsing turns CRLF line breaks into LF, so this rebuilds CRLF for the binary file. The
    /// order matters: CRLF and lone CR first become LF, then every LF becomes CRLF. Example: a CRLF
    /// b CR c LF d ends as a CRLF b CRLF c CRLF d. Running the last step first would turn an
    /// existing CRLF into CR CR LF.
    /// </summary>
    private static string NormalizeQuestText(string value)
        => (value ?? string.Empty)
            .Replace("\r\n", "\n")
            .Replace("\r", "\n")
            .Replace("\n", "\r\n");

    /// <summary>
    /// Applied to every count read from the binary file before it sizes an array or drives a loop.
    /// </summary>
    private static void EnsureNonNegative(int value, string label)
    {
        if (value < 0)
        {
            throw new InvalidDataException($"{label} cannot be negative.");
        }
    }

    /// <summary>
    /// One quest. Text properties start empty and the list properties are get-only and created with
    /// the object, so readers and writers add to and count them without null checks; callers fill
    /// the lists but cannot replace them.
    /// </summary>
    public sealed class QuestEntry
    {
        public uint UniqID { get; set; }
        public uint ModelID_Recv { get; set; }
        public uint ModelID_Comp { get; set; }
        public short Level { get; set; }
        public int ToolPosX { get; set; }
        public int ToolPosY { get; set; }
        public uint ManageID { get; set; }
        public bool Active { get; set; }
        public bool Immediate { get; set; }
        public bool ResetQuest { get; set; }
        public uint QuestType { get; set; }
        public uint StartTargetType { get; set; }
        public uint StartTargetID { get; set; }
        public uint QuestTarget { get; set; }
        public int QuestTargetValue1 { get; set; }
        public string TitleTab { get; set; } = string.Empty;
        public string TitleText { get; set; } = string.Empty;
        public string BodyText { get; set; } = string.Empty;
        public string SimpleText { get; set; } = string.Empty;
        public string HelperText { get; set; } = string.Empty;
        public string ProcessText { get; set; } = string.Empty;
        public string CompleateText { get; set; } = string.Empty;
        public string ExpertText { get; set; } = string.Empty;
        public List<ApplyRequiteEntry> ApplyRequites { get; } = new();
        public List<PreRequireEntry> PreRequires { get; } = new();
        public List<CompRequireEntry> CompRequires { get; } = new();
        public List<RequiteEntry> Requites { get; } = new();
        public List<int> Events { get; } = new();
    }

    /// <summary>
    /// Same three fields and the same 12-byte layout as PreRequireEntry, kept as a separate type.
    /// </summary>
    public sealed class ApplyRequiteEntry
    {
        public uint Type { get; set; }
        public uint TypeID { get; set; }
        public int TypeCount { get; set; }
    }

    public sealed class PreRequireEntry
    {
        public uint Type { get; set; }
        public uint TypeID { get; set; }
        public int TypeCount { get; set; }
    }

    public sealed class CompRequireEntry
    {
        public uint Type { get; set; }
        public uint TypeID { get; set; }
        public int TypeCount { get; set; }
        public uint TargetID { get; set; }
        public int SubValue1 { get; set; }
        public int SubValue2 { get; set; }
    }

    /// <summary>
    /// Method comes first in both the binary and the XML form.
    /// </summary>
    public sealed class RequiteEntry
    {
        public uint Method { get; set; }
        public uint Type { get; set; }
        public uint TypeID { get; set; }
        public int TypeCount { get; set; }
    }
}
