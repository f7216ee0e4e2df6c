/*
 * Converts a binary talk table to and from five XML files, one for each record section.
 * ReadFromBinary reads the five sections in a fixed order, each a 32-bit count followed by
 * fixed-size little-endian records. WriteToBinary writes the same order and layout, so the two
 * must always change together. ExportToXml and ImportFromXml map each section's entries to and
 * from a separate XML document, with one child element per entry property. Strings are stored in
 * the binary as zero-padded UTF-16 fields of fixed character width.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class TalkPackage
{
    /// <summary>
    /// Widths are counts of UTF-16 characters, so each field takes twice as many bytes; both text
    /// fields of a talk digimon record use this width, 200 bytes each.
    /// </summary>
    private const int TalkDigimonLen = 100;
    /// <summary>
    /// The event text field is 400 bytes.
    /// </summary>
    private const int EventTalkLen = 200;
    /// <summary>
    /// The message title field is 32 bytes and the body field below it is 512 bytes.
    /// </summary>
    private const int TalkMessageTitleLen = 16;
    private const int TalkMessageBodyLen = 256;
    /// <summary>
    /// Tips and loading tips share this width, so both text fields are 400 bytes.
    /// </summary>
    private const int TalkTipLen = 200;

    /// <summary>
    /// One record of the first section, 412 bytes in the binary: two uint32 values, a uint16, two
    /// 200-byte strings, and a trailing two-byte field that is not kept on the entry.
    /// </summary>
    public sealed class TalkDigimonEntry
    {
        public uint Id { get; set; }
        public uint s_dwParam { get; set; }
        public ushort s_nType { get; set; }
        public string s_szText { get; set; } = string.Empty;
        public string s_szList { get; set; } = string.Empty;
    }

    /// <summary>
    /// One record of the second section, 408 bytes: two uint32 values followed by a 400-byte
    /// string.
    /// </summary>
    public sealed class TalkEventEntry
    {
        public uint Id { get; set; }
        public uint s_dwTalkNum { get; set; }
        public string s_szText { get; set; } = string.Empty;
    }

    /// <summary>
    /// One record of the third section, 560 bytes: three 32-bit integers, a 32-byte title, a
    /// 512-byte body and a closing uint32. It has no Id property; s_dwID is written first.
    /// </summary>
    public sealed class TalkMessageEntry
    {
        public uint s_dwID { get; set; }
        public int s_MsgType { get; set; }
        public int s_Type { get; set; }
        public string s_TitleName { get; set; } = string.Empty;
        public string s_Message { get; set; } = string.Empty;
        public uint s_dwLinkID { get; set; }
    }

    /// <summary>
    /// One record of the fourth section, 404 bytes: a uint32 followed by a 400-byte string.
    /// </summary>
    public sealed class TalkTipEntry
    {
        public uint Id { get; set; }
        public string s_szTip { get; set; } = string.Empty;
    }

    /// <summary>
    /// One record of the fifth section, 408 bytes: a uint32, a 400-byte string and an int32.
    /// </summary>
    public sealed class TalkLoadingTipEntry
    {
        public uint Id { get; set; }
        public string s_szLoadingTip { get; set; } = string.Empty;
        public int s_nLevel { get; set; }
    }

    public static (TalkDigimonEntry[] Digimon, TalkEventEntry[] Events, TalkMessageEntry[] Messages, TalkTipEntry[] Tips, TalkLoadingTipEntry[] LoadingTips) ReadFromBinary(string inputPath)
    {
        // The reader is disposed when the method returns or throws, and FileShare.Read still lets
        // other readers open the file while it is being read.
        using var reader = new BinaryReader(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read));

        // The order matters because each section reader starts where the previous one stopped; the
        // file holds no offsets or markers between sections.
        var digimon = ReadTalkDigimon(reader);
        var events = ReadTalkEvents(reader);
        var messages = ReadTalkMessages(reader);
        var tips = ReadTalkTips(reader);
        var loadingTips = ReadTalkLoadingTips(reader);

        // A file that parses fully but still has bytes left over is rejected instead of being
        // silently truncated. For example, a file 10 bytes longer than its records throws and
        // reports 10 remaining bytes.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
        {
            throw new InvalidDataException(
                $"Talk.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");
        }

        return (digimon, events, messages, tips, loadingTips);
    }

    public static void ExportToXml(
        string talkDigimonPath,
        string talkEventPath,
        string talkMessagePath,
        string talkTipPath,
        string talkLoadingTipPath,
        TalkDigimonEntry[] digimon,
        TalkEventEntry[] events,
        TalkMessageEntry[] messages,
        TalkTipEntry[] tips,
        TalkLoadingTipEntry[] loadingTips)
    {
        // All five target folders are created before the first SaveXml call, so a path into a
        // folder that does not exist yet does not fail partway through the export.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(talkDigimonPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(talkEventPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(talkMessagePath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(talkTipPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(talkLoadingTipPath))!);

        // Numbers are written with the invariant culture, and ImportFromXml parses them with the
        // same culture, so values read back unchanged. ImportFromXml looks up child elements by
        // name, so their order inside an entry is not significant on import.
        SaveXml(talkDigimonPath, new XElement("TalkDigimonArray",
            digimon.Select(entry => new XElement("TalkDigimon",
                new XElement("Id", entry.Id.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_dwParam", entry.s_dwParam.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nType", entry.s_nType.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_szText", SanitizeXmlString(entry.s_szText)),
                new XElement("s_szList", SanitizeXmlString(entry.s_szList))))));

        SaveXml(talkEventPath, new XElement("TalkEventArray",
            events.Select(entry => new XElement("TalkEvent",
                new XElement("Id", entry.Id.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_dwTalkNum", entry.s_dwTalkNum.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_szText", SanitizeXmlString(entry.s_szText))))));

        SaveXml(talkMessagePath, new XElement("TalkMessageArray",
            messages.Select(entry => new XElement("TalkMessage",
                new XElement("s_dwID", entry.s_dwID.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_MsgType", entry.s_MsgType.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_Type", entry.s_Type.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_TitleName", SanitizeXmlString(entry.s_TitleName)),
                new XElement("s_Message", SanitizeXmlString(entry.s_Message)),
                new XElement("s_dwLinkID", entry.s_dwLinkID.ToString(CultureInfo.InvariantCulture))))));

        SaveXml(talkTipPath, new XElement("TalkTipArray",
            tips.Select(entry => new XElement("TalkTip",
                new XElement("Id", entry.Id.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_szTip", SanitizeXmlString(entry.s_szTip))))));

        SaveXml(talkLoadingTipPath, new XElement("TalkLoadingTipArray",
            loadingTips.Select(entry => new XElement("TalkLoadingTip",
                new XElement("Id", entry.Id.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_szLoadingTip", SanitizeXmlString(entry.s_szLoadingTip)),
                new XElement("s_nLevel", entry.s_nLevel.ToString(CultureInfo.InvariantCulture))))));
    }

    public static (TalkDigimonEntry[] Digimon, TalkEventEntry[] Events, TalkMessageEntry[] Messages, TalkTipEntry[] Tips, TalkLoadingTipEntry[] LoadingTips) ImportFromXml(
        string talkDigimonPath,
        string talkEventPath,
        string talkMessagePath,
        string talkTipPath,
        string talkLoadingTipPath)
    {
        // All five files are parsed before any entries are built, so a missing or malformed file
        // throws before any section is converted.
        var talkDigimonRoot = XElement.Load(talkDigimonPath);
        var talkEventRoot = XElement.Load(talkEventPath);
        var talkMessageRoot = XElement.Load(talkMessagePath);
        var talkTipRoot = XElement.Load(talkTipPath);
        var talkLoadingTipRoot = XElement.Load(talkLoadingTipPath);

        // Only direct children with the expected name become entries, in document order, and other
        // children of the root are ignored. Numeric elements are required, while a missing string
        // element becomes an empty string.
        var digimon = talkDigimonRoot.Elements("TalkDigimon").Select(element => new TalkDigimonEntry
        {
            Id = ReadUInt(element, "Id"),
            s_dwParam = ReadUInt(element, "s_dwParam"),
            s_nType = ReadUShort(element, "s_nType"),
            s_szText = ReadString(element, "s_szText"),
            s_szList = ReadString(element, "s_szList")
        }).ToArray();

        var events = talkEventRoot.Elements("TalkEvent").Select(element => new TalkEventEntry
        {
            Id = ReadUInt(element, "Id"),
            s_dwTalkNum = ReadUInt(element, "s_dwTalkNum"),
            s_szText = ReadString(element, "s_szText")
        }).ToArray();

        // The two type fields are parsed as signed ints, which matches the signed 32-bit values
        // that the binary reader and writer use for them.
        var messages = talkMessageRoot.Elements("TalkMessage").Select(element => new TalkMessageEntry
        {
            s_dwID = ReadUInt(element, "s_dwID"),
            s_MsgType = ReadInt(element, "s_MsgType"),
            s_Type = ReadInt(element, "s_Type"),
            s_TitleName = ReadString(element, "s_TitleName"),
            s_Message = ReadString(element, "s_Message"),
            s_dwLinkID = ReadUInt(element, "s_dwLinkID")
        }).ToArray();

        var tips = talkTipRoot.Elements("TalkTip").Select(element => new TalkTipEntry
        {
            Id = ReadUInt(element, "Id"),
            s_szTip = ReadString(element, "s_szTip")
        }).ToArray();

        var loadingTips = talkLoadingTipRoot.Elements("TalkLoadingTip").Select(element => new TalkLoadingTipEntry
        {
            Id = ReadUInt(element, "Id"),
            s_szLoadingTip = ReadString(element, "s_szLoadingTip"),
            s_nLevel = ReadInt(element, "s_nLevel")
        }).ToArray();

        return (digimon, events, messages, tips, loadingTips);
    }

    public static void WriteToBinary(
        string outputPath,
        TalkDigimonEntry[] digimon,
        TalkEventEntry[] events,
        TalkMessageEntry[] messages,
        TalkTipEntry[] tips,
        TalkLoadingTipEntry[] loadingTips)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

        // FileMode.Create truncates any existing file, and FileShare.None keeps other processes
        // from opening it until the writer is disposed.
        using var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None));

        // Each section starts with its entry count written as a little-endian int32 taken from the
        // array length, which is the value the section readers check.
        writer.Write(digimon.Length);
        foreach (var entry in digimon)
        {
            writer.Write(entry.Id);
            writer.Write(entry.s_dwParam);
            writer.Write(entry.s_nType);
            // Text longer than 99 characters is cut to fit, as described at
            // WriteFixedUnicodeString.
            WriteFixedUnicodeString(writer, entry.s_szText, TalkDigimonLen);
            WriteFixedUnicodeString(writer, entry.s_szList, TalkDigimonLen);
            // This writes zero into the two-byte field that ReadTalkDigimon skips, which keeps
            // each record at 412 bytes.
            writer.Write((ushort)0);
        }

        writer.Write(events.Length);
        foreach (var entry in events)
        {
            writer.Write(entry.Id);
            writer.Write(entry.s_dwTalkNum);
            WriteFixedUnicodeString(writer, entry.s_szText, EventTalkLen);
        }

        writer.Write(messages.Length);
        foreach (var entry in messages)
        {
            writer.Write(entry.s_dwID);
            writer.Write(entry.s_MsgType);
            writer.Write(entry.s_Type);
            WriteFixedUnicodeString(writer, entry.s_TitleName, TalkMessageTitleLen);
            WriteFixedUnicodeString(writer, entry.s_Message, TalkMessageBodyLen);
            writer.Write(entry.s_dwLinkID);
        }

        writer.Write(tips.Length);
        foreach (var entry in tips)
        {
            writer.Write(entry.Id);
            WriteFixedUnicodeString(writer, entry.s_szTip, TalkTipLen);
        }

        // Loading tips reuse the tip width and add an int32 after the text, so each record is 408
        // bytes against 404 for a plain tip.
        writer.Write(loadingTips.Length);
        foreach (var entry in loadingTips)
        {
            writer.Write(entry.Id);
            WriteFixedUnicodeString(writer, entry.s_szLoadingTip, TalkTipLen);
            writer.Write(entry.s_nLevel);
        }
    }

    private static TalkDigimonEntry[] ReadTalkDigimon(BinaryReader reader)
    {
        // A negative count cannot size an array and is rejected. A count larger than the remaining
        // data instead ends in an EndOfStreamException from a later read inside the loop.
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Talk digimon count cannot be negative.");

        var entries = new TalkDigimonEntry[count];
        for (var i = 0; i < count; i++)
        {
            entries[i] = new TalkDigimonEntry
            {
                Id = reader.ReadUInt32(),
                s_dwParam = reader.ReadUInt32(),
                s_nType = reader.ReadUInt16(),
                s_szText = ReadFixedUnicodeString(reader, TalkDigimonLen),
                s_szList = ReadFixedUnicodeString(reader, TalkDigimonLen)
            };

            // This consumes the two bytes after s_szList so that the next record starts at the
            // right offset. Their value is discarded, so a round trip writes zero in their place.
            reader.ReadUInt16();
        }

        return entries;
    }

    private static TalkEventEntry[] ReadTalkEvents(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Talk event count cannot be negative.");

        var entries = new TalkEventEntry[count];
        for (var i = 0; i < count; i++)
        {
            entries[i] = new TalkEventEntry
            {
                Id = reader.ReadUInt32(),
                s_dwTalkNum = reader.ReadUInt32(),
                s_szText = ReadFixedUnicodeString(reader, EventTalkLen)
            };
        }

        return entries;
    }

    private static TalkMessageEntry[] ReadTalkMessages(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Talk message count cannot be negative.");

        // Entries fill the array in file order, so index i matches the i-th record of the section.
        var entries = new TalkMessageEntry[count];
        for (var i = 0; i < count; i++)
        {
            entries[i] = new TalkMessageEntry
            {
                s_dwID = reader.ReadUInt32(),
                s_MsgType = reader.ReadInt32(),
                s_Type = reader.ReadInt32(),
                s_TitleName = ReadFixedUnicodeString(reader, TalkMessageTitleLen),
                s_Message = ReadFixedUnicodeString(reader, TalkMessageBodyLen),
                s_dwLinkID = reader.ReadUInt32()
            };
        }

        return entries;
    }

    private static TalkTipEntry[] ReadTalkTips(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Talk tip count cannot be negative.");

        var entries = new TalkTipEntry[count];
        for (var i = 0; i < count; i++)
        {
            entries[i] = new TalkTipEntry
            {
                Id = reader.ReadUInt32(),
                s_szTip = ReadFixedUnicodeString(reader, TalkTipLen)
            };
        }

        return entries;
    }

    private static TalkLoadingTipEntry[] ReadTalkLoadingTips(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        if (count < 0)
            throw new InvalidDataException("Talk loading tip count cannot be negative.");

        var entries = new TalkLoadingTipEntry[count];
        for (var i = 0; i < count; i++)
        {
            entries[i] = new TalkLoadingTipEntry
            {
                Id = reader.ReadUInt32(),
                s_szLoadingTip = ReadFixedUnicodeString(reader, TalkTipLen),
                s_nLevel = reader.ReadInt32()
            };
        }

        return entries;
    }

    private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
    {
        // Exactly charCount UTF-16 units are read; a 16-unit message title, for example, takes 32
        // bytes. ReadBytes returns fewer bytes at the end of the stream instead of throwing, so
        // the length check turns a short field into an EndOfStreamException.
        var buffer = reader.ReadBytes(charCount * 2);
        if (buffer.Length != charCount * 2)
            throw new EndOfStreamException("Unable to read fixed-size Talk string.");

        var value = System.Text.Encoding.Unicode.GetString(buffer);
        // Text ends at the first NUL, and any characters after it in the field are dropped and do
        // not survive a round trip. A field with no NUL keeps all charCount characters.
        var zeroIndex = value.IndexOf('\0');
        return SanitizeXmlString(zeroIndex >= 0 ? value[..zeroIndex] : value);
    }

    private static void WriteFixedUnicodeString(BinaryWriter writer, string value, int charCount)
    {
        // At most charCount - 1 characters are kept, so at least one NUL always follows the text.
        // For a 16-unit title, a 20-character name is cut to 15 characters, which is 30 bytes, and
        // then padded with zeros to 32 bytes.
        var text = value ?? string.Empty;
        if (text.Length > charCount - 1)
            text = text[..(charCount - 1)];

        // Encoding.Unicode is UTF-16 little-endian, and GetBytes emits no byte order mark, so each
        // char becomes exactly two bytes.
        var bytes = System.Text.Encoding.Unicode.GetBytes(text);
        // Array.Resize fills the new tail with zeros, which supplies both the terminator and the
        // padding, so every field is written as exactly charCount * 2 bytes.
        Array.Resize(ref bytes, charCount * 2);
        writer.Write(bytes);
    }

    private static void SaveXml(string path, XElement root)
    {
        // The output is indented UTF-8 without a byte order mark.
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new System.Text.UTF8Encoding(false)
        };

        using var writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }

    private static string SanitizeXmlString(string? value)
    {
        // IsXmlChar rejects control characters and also each half of a surrogate pair, so a valid
        // pair is let through beside it and only unpaired halves are dropped. This runs on both
        // read and export, so such text never makes it into the XML.
        return new string((value ?? string.Empty).Where((c, i) => XmlConvert.IsXmlChar(c) || char.IsSurrogatePair(value!, i) || (i > 0 && char.IsSurrogatePair(value!, i - 1))).ToArray());
    }

    private static int ReadInt(XElement parent, string name)
    {
        // A missing element throws and names that element. Text that does not parse as an int
        // throws from int.Parse, for example FormatException for "abc".
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return int.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    private static uint ReadUInt(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        // Negative text such as "-1" fails to parse here, because uint accepts only 0 to
        // 4294967295.
        return uint.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    private static ushort ReadUShort(XElement parent, string name)
    {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        // s_nType must fit 0 to 65535, so "70000" throws an OverflowException instead of wrapping
        // to a smaller value.
        return ushort.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    private static string ReadString(XElement parent, string name)
    {
        // XElement.Value concatenates all descendant text, so nested markup inside a string
        // element is flattened into plain text.
        return parent.Element(name)?.Value ?? string.Empty;
    }
}
