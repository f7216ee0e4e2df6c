/*
 * Converts a binary reward table to XML and back. ReadFromBinary parses count-prefixed server
 * groups of fixed-size reward records, ExportToXml writes them as an indented XML tree,
 * ImportFromXml rebuilds the same object graph from that XML, and WriteToBinary serializes it back
 * into the same layout. Strings are stored as null-padded fixed-width fields, and the padding
 * fields are dropped on export and written as zero after import. Both directions share
 * CommentLength and DateLength, so the binary layout is defined once by those constants.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class RewardPackage
{
    /// <summary>
    /// Width of the comment field in UTF-16 characters, which is 2048 bytes on disk.
    /// </summary>
    private const int CommentLength = 1024;
    /// <summary>
    /// Width of each date field in ASCII bytes.
    /// </summary>
    private const int DateLength = 64;

    /// <summary>
    /// Layout is an int32 group count, then per group an int32 server index, an int32 reward count
    /// and that many records of 2188 bytes each, all little-endian as BinaryReader reads them.
    /// </summary>
    public static RewardServerGroup[] ReadFromBinary(string filePath)
    {
        using var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var reader = new BinaryReader(stream);

        var serverGroupCount = reader.ReadInt32();
        // A negative count is rejected here with InvalidDataException before it reaches the array
        // allocation.
        EnsureNonNegative(serverGroupCount, "Reward server group count");

        var groups = new RewardServerGroup[serverGroupCount];
        for (var i = 0; i < serverGroupCount; i++)
        {
            var group = new RewardServerGroup
            {
                ServerIndex = reader.ReadInt32()
            };

            var rewardCount = reader.ReadInt32();
            EnsureNonNegative(rewardCount, "Reward count");

            for (var j = 0; j < rewardCount; j++)
            {
                // C# evaluates initializers in textual order, so this order is the on-disk field
                // order: 2 + 2048 + 64 + 64 + 2 + 4 + 2 + 2 = 2188 bytes, and it must match
                // WriteToBinary.
                var reward = new RewardEntry
                {
                    ID = reader.ReadUInt16(),
                    Comment = ReadFixedUnicodeString(reader, CommentLength),
                    StartDate = ReadFixedAsciiString(reader, DateLength),
                    ExpDate = ReadFixedAsciiString(reader, DateLength),
                    ItemCodePadding = reader.ReadUInt16(),
                    ItemCode1 = reader.ReadUInt32(),
                    ItemCount1 = reader.ReadUInt16(),
                    TailPadding = reader.ReadUInt16()
                };

                group.Rewards.Add(reward);
            }

            groups[i] = group;
        }

        // Leftover bytes mean the file does not match the assumed layout, so it fails instead of
        // dropping data on a later round trip.
        if (stream.Position != stream.Length)
            throw new InvalidDataException($"Reward.bin was not fully consumed. Remaining bytes: {stream.Length - stream.Position}.");

        return groups;
    }

    public static void ExportToXml(string outputPath, RewardServerGroup[] groups)
    {
        // GetFullPath makes a bare file name resolve to the current directory, so GetDirectoryName
        // has a directory to create.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

        var root = new XElement("RewardTable");

        foreach (var group in groups)
        {
            var groupElement = new XElement("ServerGroup",
                new XElement("ServerIndex", group.ServerIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)));

            var rewardsElement = new XElement("Rewards");
            foreach (var reward in group.Rewards)
            {
                // Numbers use the invariant culture so ImportFromXml parses them back identically,
                // and strings are filtered again because the groups may not come from
                // ReadFromBinary.
                rewardsElement.Add(
                    new XElement("Reward",
                        new XElement("ID", reward.ID.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                        new XElement("Comment", XmlSafe(reward.Comment)),
                        new XElement("StartDate", XmlSafe(reward.StartDate)),
                        new XElement("ExpDate", XmlSafe(reward.ExpDate)),
                        new XElement("ItemCode1", reward.ItemCode1.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                        new XElement("ItemCount1", reward.ItemCount1.ToString(System.Globalization.CultureInfo.InvariantCulture))
                        // Padding is not exported. It is reconstructed as zero on import.
                    ));
            }

            groupElement.Add(rewardsElement);
            root.Add(groupElement);
        }

        SaveXml(outputPath, root);
    }

    public static RewardServerGroup[] ImportFromXml(string inputPath)
    {
        // Only the RewardTable root is accepted, and any other root element throws.
        var root = XDocument.Load(inputPath).Element("RewardTable")
            ?? throw new InvalidOperationException("RewardTable root element not found.");

        var groups = new List<RewardServerGroup>();

        foreach (var groupElement in root.Elements("ServerGroup"))
        {
            var group = new RewardServerGroup
            {
                ServerIndex = ParseInt(groupElement, "ServerIndex")
            };

            // A group without a Rewards element imports as an empty group, while a missing
            // ServerIndex throws in ParseInt.
            var rewardsElement = groupElement.Element("Rewards");
            if (rewardsElement is not null)
            {
                foreach (var rewardElement in rewardsElement.Elements("Reward"))
                {
                    // Missing text elements become empty strings, but missing or out-of-range
                    // numbers throw, for example an ItemCount1 of 70000 overflows ushort.
                    var reward = new RewardEntry
                    {
                        ID = ParseUShort(rewardElement, "ID"),
                        Comment = ParseString(rewardElement, "Comment"),
                        StartDate = ParseString(rewardElement, "StartDate"),
                        ExpDate = ParseString(rewardElement, "ExpDate"),
                        ItemCode1 = ParseUInt(rewardElement, "ItemCode1"),
                        ItemCount1 = ParseUShort(rewardElement, "ItemCount1"),
                        ItemCodePadding = 0,
                        TailPadding = 0
                    };

                    group.Rewards.Add(reward);
                }
            }

            groups.Add(group);
        }

        return groups.ToArray();
    }

    public static void WriteToBinary(string outputPath, RewardServerGroup[] groups)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

        // FileMode.Create truncates an existing file rather than appending to it.
        using var stream = File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None);
        using var writer = new BinaryWriter(stream);

        writer.Write(groups.Length);

        foreach (var group in groups)
        {
            writer.Write(group.ServerIndex);
            writer.Write(group.Rewards.Count);

            foreach (var reward in group.Rewards)
            {
                // Writes each field in the same order and width that ReadFromBinary reads them.
                writer.Write(reward.ID);
                WriteFixedUnicodeString(writer, reward.Comment, CommentLength);
                WriteFixedAsciiString(writer, reward.StartDate, DateLength);
                WriteFixedAsciiString(writer, reward.ExpDate, DateLength);
                writer.Write(reward.ItemCodePadding);
                writer.Write(reward.ItemCode1);
                writer.Write(reward.ItemCount1);
                writer.Write(reward.TailPadding);
            }
        }
    }

    private static void SaveXml(string path, XElement root)
    {
        // UTF8Encoding(false) writes the XML without a byte order mark.
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false)
        };

        using var xmlWriter = XmlWriter.Create(path, settings);
        root.Save(xmlWriter);
    }

    private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
    {
        // Encoding.Unicode is UTF-16 little-endian, two bytes per char, so 1024 chars need 2048
        // bytes.
        var bytes = reader.ReadBytes(charCount * 2);
        return CleanString(Encoding.Unicode.GetString(bytes));
    }

    private static string ReadFixedAsciiString(BinaryReader reader, int byteCount)
    {
        var bytes = reader.ReadBytes(byteCount);
        return CleanString(Encoding.ASCII.GetString(bytes));
    }

    private static void WriteFixedUnicodeString(BinaryWriter writer, string? value, int charCount)
    {
        var safe = value ?? string.Empty;

        // Keeps at most charCount - 1 chars so at least one zero char terminates the field: a
        // 1030-char comment is cut to 1023 chars, 2046 bytes, then padded to 2048.
        if (safe.Length > charCount - 1)
            safe = safe[..(charCount - 1)];

        var bytes = Encoding.Unicode.GetBytes(safe);
        Array.Resize(ref bytes, charCount * 2);
        writer.Write(bytes);
    }

    /// <summary>
    /// Non-ASCII characters become '?' under Encoding.ASCII, and the value is capped at byteCount -
    /// 1 bytes, then zero-padded: a 10-character date becomes 10 bytes followed by 54 zero bytes.
    /// </summary>
    private static void WriteFixedAsciiString(BinaryWriter writer, string? value, int byteCount)
    {
        var bytes = Encoding.ASCII.GetBytes(value ?? string.Empty);

        if (bytes.Length > byteCount - 1)
            Array.Resize(ref bytes, byteCount - 1);

        Array.Resize(ref bytes, byteCount);
        writer.Write(bytes);
    }

    /// <summary>
    /// Cuts at the first null char, so the padding and anything after a terminator are dropped.
    /// </summary>
    private static string CleanString(string value)
    {
        var zeroIndex = value.IndexOf('\0');
        var trimmed = zeroIndex >= 0 ? value[..zeroIndex] : value;
        return XmlSafe(trimmed);
    }

    /// <summary>
    /// Keeps only characters legal in XML; surrogate halves fail IsXmlChar alone, so a char is also
    /// kept when it starts a pair at i or ends one started at i - 1, while lone surrogates and
    /// control characters are removed.
    /// </summary>
    private static string XmlSafe(string value)
        => new string((value ?? string.Empty).Where((c, i) => XmlConvert.IsXmlChar(c) || char.IsSurrogatePair(value!, i) || (i > 0 && char.IsSurrogatePair(value!, i - 1))).ToArray());

    private static int ParseInt(XElement parent, string name)
    {
        var element = parent.Element(name)
            ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return int.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static uint ParseUInt(XElement parent, string name)
    {
        var element = parent.Element(name)
            ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return uint.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static ushort ParseUShort(XElement parent, string name)
    {
        var element = parent.Element(name)
            ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return ushort.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// An absent element yields an empty string, which WriteToBinary stores as an all-zero field.
    /// </summary>
    private static string ParseString(XElement parent, string name)
    {
        return parent.Element(name)?.Value ?? string.Empty;
    }

    private static void EnsureNonNegative(int value, string label)
    {
        if (value < 0)
            throw new InvalidDataException($"{label} cannot be negative.");
    }

    /// <summary>
    /// Rewards is get-only and created with the group, so readers fill it with Add rather than
    /// assigning a list.
    /// </summary>
    public sealed class RewardServerGroup
    {
        public int ServerIndex { get; set; }
        public List<RewardEntry> Rewards { get; } = new();
    }

    public sealed class RewardEntry
    {
        public ushort ID { get; set; }
        public string Comment { get; set; } = string.Empty;
        public string StartDate { get; set; } = string.Empty;
        public string ExpDate { get; set; } = string.Empty;
        /// <summary>
        /// Kept only for the binary round trip, and it is not written to XML.
        /// </summary>
        internal ushort ItemCodePadding { get; set; }
        public uint ItemCode1 { get; set; }
        public ushort ItemCount1 { get; set; }
        internal ushort TailPadding { get; set; }
    }
}
