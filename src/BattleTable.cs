/*
 * Converts a battle table between one binary file and three XML files, using the nested group
 * classes as the shared in-memory form. The binary file holds three sections in a fixed order:
 * battle mode groups, then reward groups, then enterable groups. Each section is a 32-bit group
 * count followed by, for each group, a header int, an item count and the items. ReadFromBinary and
 * WriteToBinary walk the sections in that order, so each private reader must consume exactly the
 * fields its matching writer emits. Each section exports to and imports from its own XML document,
 * and no state is kept between calls.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes
{
    public static class BattleTable
    {
        /// <summary>
        /// One battle mode record. In the binary form it takes 41 bytes plus the length of
        /// MapImageFile: a one-byte flag, two 4-byte values, a 4-byte length with the ASCII bytes,
        /// then seven 4-byte values.
        /// </summary>
        public sealed class BattleModeInfo
        {
            public bool Active { get; set; }
            public int VsType { get; set; }
            public uint MapId { get; set; }
            /// <summary>
            /// Defaults to empty rather than null, so a record built without this property still
            /// writes as a zero length prefix.
            /// </summary>
            public string MapImageFile { get; set; } = string.Empty;
            public uint LimitDigimonLevel { get; set; }
            public uint NeedTicket { get; set; }
            public uint LimitJoinCount { get; set; }
            public int WinRankPoint { get; set; }
            public int LoseRankPoint { get; set; }
            public int WinRewardTableIndex { get; set; }
            public int LoseRewardTableIndex { get; set; }
        }

        /// <summary>
        /// ModeType is a stored value read from the data, not the group's position; the groups keep
        /// file order and nothing here checks that ModeType values are unique.
        /// </summary>
        public sealed class BattleModeGroup
        {
            public int ModeType { get; set; }
            /// <summary>
            /// Get-only; readers and importers fill it through Add, in file order.
            /// </summary>
            public List<BattleModeInfo> Modes { get; } = new();
        }

        /// <summary>
        /// Serialized as two 4-byte values, ItemCode then Count, with nothing in between.
        /// </summary>
        public sealed class BattleRewardItem
        {
            public uint ItemCode { get; set; }
            public uint Count { get; set; }
        }

        /// <summary>
        /// Nothing here links RewardIndex to the WinRewardTableIndex or LoseRewardTableIndex values
        /// of the mode records; both are copied as plain numbers.
        /// </summary>
        public sealed class BattleRewardGroup
        {
            public int RewardIndex { get; set; }
            public List<BattleRewardItem> Items { get; } = new();
        }

        /// <summary>
        /// Each id is stored as one 4-byte unsigned value after the group's SeasonIndex and count.
        /// </summary>
        public sealed class BattleEnterableGroup
        {
            public int SeasonIndex { get; set; }
            public List<uint> DigimonIds { get; } = new();
        }

        /// <summary>
        /// The reader is positioned after the battle section before the reward section is read, so
        /// the three calls must stay in this order. Bytes after the enterable section are never
        /// read.
        /// </summary>
        public static (BattleModeGroup[] BattleInfos, BattleRewardGroup[] RewardInfos, BattleEnterableGroup[] EnterableInfos) ReadFromBinary(string filePath)
        {
            using var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var reader = new BinaryReader(stream);

            // Consumes the battle section and leaves the reader at the first byte of the reward
            // section's count.
            var battleInfos = ReadBattleInfos(reader);
            var rewardInfos = ReadRewardInfos(reader);
            var enterableInfos = ReadEnterableInfos(reader);
            return (battleInfos, rewardInfos, enterableInfos);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. filePath is made a full path first, because
        /// GetDirectoryName gives an empty string for a bare file name and CreateDirectory rejects
        /// that.
        /// </summary>
        public static void WriteToBinary(string filePath, BattleModeGroup[] battleInfos, BattleRewardGroup[] rewardInfos, BattleEnterableGroup[] enterableInfos)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
            using var stream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
            using var writer = new BinaryWriter(stream);

            // Writes the sections in the same order ReadFromBinary reads them; swapping any two
            // calls would make the file unreadable by ReadFromBinary.
            WriteBattleInfos(writer, battleInfos);
            WriteRewardInfos(writer, rewardInfos);
            WriteEnterableInfos(writer, enterableInfos);
        }

        /// <summary>
        /// Produces a BattleInfoTable root with one BattleModeGroup element per group, each holding
        /// ModeType and then one BattleMode element per mode. Element names here must match the
        /// names ImportBattleInfoFromXml looks up, or those fields import as 0, false or empty.
        /// </summary>
        public static void ExportBattleInfoToXml(string filePath, BattleModeGroup[] groups)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
            var settings = CreateWriterSettings();
            using var writer = XmlWriter.Create(filePath, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement("BattleInfoTable");

            foreach (var group in groups)
            {
                writer.WriteStartElement("BattleModeGroup");
                // Invariant culture keeps negative numbers and digits in a form that the invariant
                // parse on import accepts, whatever the machine's culture.
                writer.WriteElementString("ModeType", group.ModeType.ToString(CultureInfo.InvariantCulture));
                foreach (var mode in group.Modes)
                {
                    writer.WriteStartElement("BattleMode");
                    // Written as lowercase true/false, which ParseBool accepts.
                    writer.WriteElementString("Active", mode.Active ? "true" : "false");
                    writer.WriteElementString("VsType", mode.VsType.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("MapId", mode.MapId.ToString(CultureInfo.InvariantCulture));
                    // Goes through WriteFullStringElement so an empty name is written as an open
                    // and close tag pair rather than a self-closing tag.
                    WriteFullStringElement(writer, "MapImageFile", mode.MapImageFile);
                    writer.WriteElementString("LimitDigimonLevel", mode.LimitDigimonLevel.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("NeedTicket", mode.NeedTicket.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("LimitJoinCount", mode.LimitJoinCount.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("WinRankPoint", mode.WinRankPoint.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("LoseRankPoint", mode.LoseRankPoint.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("WinRewardTableIndex", mode.WinRewardTableIndex.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("LoseRewardTableIndex", mode.LoseRewardTableIndex.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Same shape as the battle export: a BattleRewardTable root, one BattleRewardGroup per
        /// group with its RewardIndex and BattleRewardItem children.
        /// </summary>
        public static void ExportBattleRewardToXml(string filePath, BattleRewardGroup[] groups)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
            var settings = CreateWriterSettings();
            using var writer = XmlWriter.Create(filePath, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement("BattleRewardTable");

            foreach (var group in groups)
            {
                writer.WriteStartElement("BattleRewardGroup");
                writer.WriteElementString("RewardIndex", group.RewardIndex.ToString(CultureInfo.InvariantCulture));
                foreach (var item in group.Items)
                {
                    writer.WriteStartElement("BattleRewardItem");
                    writer.WriteElementString("ItemCode", item.ItemCode.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("Count", item.Count.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Each id gets its own Digimon element wrapping a DigimonId element, which is the nesting
        /// ImportBattleEnterableFromXml reads back.
        /// </summary>
        public static void ExportBattleEnterableToXml(string filePath, BattleEnterableGroup[] groups)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
            var settings = CreateWriterSettings();
            using var writer = XmlWriter.Create(filePath, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement("BattleEnterableTable");

            foreach (var group in groups)
            {
                writer.WriteStartElement("BattleEnterableGroup");
                writer.WriteElementString("SeasonIndex", group.SeasonIndex.ToString(CultureInfo.InvariantCulture));
                foreach (var digimonId in group.DigimonIds)
                {
                    writer.WriteStartElement("Digimon");
                    writer.WriteElementString("DigimonId", digimonId.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Only direct children of the root named BattleModeGroup are read, and only BattleMode
        /// children inside them; any other element is ignored and the root's own name is not
        /// checked.
        /// </summary>
        public static BattleModeGroup[] ImportBattleInfoFromXml(string filePath)
        {
            var document = XDocument.Load(filePath);
            var root = document.Root;
            // Returns an empty array instead of throwing when the document has no root element.
            if (root == null)
            {
                return Array.Empty<BattleModeGroup>();
            }

            var groups = new List<BattleModeGroup>();
            foreach (var groupElement in root.Elements("BattleModeGroup"))
            {
                var group = new BattleModeGroup { ModeType = ParseInt(groupElement, "ModeType") };
                foreach (var modeElement in groupElement.Elements("BattleMode"))
                {
                    // A missing child element gives 0, false or an empty string through the
                    // helpers, but a present element with empty or non-numeric text makes
                    // int.Parse or uint.Parse throw FormatException.
                    group.Modes.Add(new BattleModeInfo
                    {
                        Active = ParseBool(modeElement, "Active"),
                        VsType = ParseInt(modeElement, "VsType"),
                        MapId = ParseUInt(modeElement, "MapId"),
                        MapImageFile = ReadString(modeElement, "MapImageFile"),
                        LimitDigimonLevel = ParseUInt(modeElement, "LimitDigimonLevel"),
                        NeedTicket = ParseUInt(modeElement, "NeedTicket"),
                        LimitJoinCount = ParseUInt(modeElement, "LimitJoinCount"),
                        WinRankPoint = ParseInt(modeElement, "WinRankPoint"),
                        LoseRankPoint = ParseInt(modeElement, "LoseRankPoint"),
                        WinRewardTableIndex = ParseInt(modeElement, "WinRewardTableIndex"),
                        LoseRewardTableIndex = ParseInt(modeElement, "LoseRewardTableIndex")
                    });
                }
                groups.Add(group);
            }

            return groups.ToArray();
        }

        /// <summary>
        /// Reads BattleRewardGroup elements in document order; the resulting array keeps that order
        /// regardless of RewardIndex values.
        /// </summary>
        public static BattleRewardGroup[] ImportBattleRewardFromXml(string filePath)
        {
            var document = XDocument.Load(filePath);
            var root = document.Root;
            if (root == null)
            {
                return Array.Empty<BattleRewardGroup>();
            }

            var groups = new List<BattleRewardGroup>();
            foreach (var groupElement in root.Elements("BattleRewardGroup"))
            {
                var group = new BattleRewardGroup { RewardIndex = ParseInt(groupElement, "RewardIndex") };
                foreach (var itemElement in groupElement.Elements("BattleRewardItem"))
                {
                    group.Items.Add(new BattleRewardItem
                    {
                        ItemCode = ParseUInt(itemElement, "ItemCode"),
                        Count = ParseUInt(itemElement, "Count")
                    });
                }
                groups.Add(group);
            }

            return groups.ToArray();
        }

        /// <summary>
        /// A group with no Digimon children imports with an empty DigimonIds list and writes as a
        /// zero count.
        /// </summary>
        public static BattleEnterableGroup[] ImportBattleEnterableFromXml(string filePath)
        {
            var document = XDocument.Load(filePath);
            var root = document.Root;
            if (root == null)
            {
                return Array.Empty<BattleEnterableGroup>();
            }

            var groups = new List<BattleEnterableGroup>();
            foreach (var groupElement in root.Elements("BattleEnterableGroup"))
            {
                var group = new BattleEnterableGroup { SeasonIndex = ParseInt(groupElement, "SeasonIndex") };
                foreach (var digimonElement in groupElement.Elements("Digimon"))
                {
                    // A Digimon element without a DigimonId child adds 0, not nothing, so the id
                    // count still matches the element count.
                    group.DigimonIds.Add(ParseUInt(digimonElement, "DigimonId"));
                }
                groups.Add(group);
            }

            return groups.ToArray();
        }

        /// <summary>
        /// The group array is sized from the first 4-byte value, read little-endian as BinaryReader
        /// always does.
        /// </summary>
        private static BattleModeGroup[] ReadBattleInfos(BinaryReader reader)
        {
            var groupCount = reader.ReadInt32();
            var groups = new BattleModeGroup[groupCount];

            for (var groupIndex = 0; groupIndex < groupCount; groupIndex++)
            {
                // ModeType comes before the mode count, matching the write order in
                // WriteBattleInfos.
                var group = new BattleModeGroup { ModeType = reader.ReadInt32() };
                var modeCount = reader.ReadInt32();
                for (var modeIndex = 0; modeIndex < modeCount; modeIndex++)
                {
                    // Object initializer members are evaluated in written order, so the order of
                    // these assignments is the byte order of the record. For a MapImageFile of two
                    // characters the record spans 43 bytes: 1 flag, 8 for VsType and MapId, 4 plus
                    // 2 for the string, 12 for the three unsigned values and 16 for the four
                    // signed ones.
                    group.Modes.Add(new BattleModeInfo
                    {
                        Active = reader.ReadBoolean(),
                        VsType = reader.ReadInt32(),
                        MapId = reader.ReadUInt32(),
                        MapImageFile = ReadLengthPrefixedAscii(reader),
                        LimitDigimonLevel = reader.ReadUInt32(),
                        NeedTicket = reader.ReadUInt32(),
                        LimitJoinCount = reader.ReadUInt32(),
                        WinRankPoint = reader.ReadInt32(),
                        LoseRankPoint = reader.ReadInt32(),
                        WinRewardTableIndex = reader.ReadInt32(),
                        LoseRewardTableIndex = reader.ReadInt32()
                    });
                }
                groups[groupIndex] = group;
            }

            return groups;
        }

        /// <summary>
        /// Each group is an 8-byte header (RewardIndex and item count) followed by 8 bytes per
        /// item; a group with three items takes 32 bytes.
        /// </summary>
        private static BattleRewardGroup[] ReadRewardInfos(BinaryReader reader)
        {
            var groupCount = reader.ReadInt32();
            var groups = new BattleRewardGroup[groupCount];

            for (var groupIndex = 0; groupIndex < groupCount; groupIndex++)
            {
                var group = new BattleRewardGroup { RewardIndex = reader.ReadInt32() };
                var itemCount = reader.ReadInt32();
                for (var itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    group.Items.Add(new BattleRewardItem
                    {
                        ItemCode = reader.ReadUInt32(),
                        Count = reader.ReadUInt32()
                    });
                }
                groups[groupIndex] = group;
            }

            return groups;
        }

        /// <summary>
        /// Each group is SeasonIndex, a count, then that many 4-byte ids; two ids make a 16-byte
        /// group.
        /// </summary>
        private static BattleEnterableGroup[] ReadEnterableInfos(BinaryReader reader)
        {
            var groupCount = reader.ReadInt32();
            var groups = new BattleEnterableGroup[groupCount];

            for (var groupIndex = 0; groupIndex < groupCount; groupIndex++)
            {
                var group = new BattleEnterableGroup { SeasonIndex = reader.ReadInt32() };
                var digimonCount = reader.ReadInt32();
                for (var digimonIndex = 0; digimonIndex < digimonCount; digimonIndex++)
                {
                    group.DigimonIds.Add(reader.ReadUInt32());
                }
                groups[groupIndex] = group;
            }

            return groups;
        }

        /// <summary>
        /// The count written is the array length and each group writes its own list count, so the
        /// counts in the file always match the data that follows them.
        /// </summary>
        private static void WriteBattleInfos(BinaryWriter writer, BattleModeGroup[] groups)
        {
            writer.Write(groups.Length);
            foreach (var group in groups)
            {
                writer.Write(group.ModeType);
                writer.Write(group.Modes.Count);
                foreach (var mode in group.Modes)
                {
                    // Write(bool) emits a single byte, 1 or 0, which ReadBoolean reads back.
                    writer.Write(mode.Active);
                    writer.Write(mode.VsType);
                    writer.Write(mode.MapId);
                    // The string sits between MapId and LimitDigimonLevel; moving it would shift
                    // every later field.
                    WriteLengthPrefixedAscii(writer, mode.MapImageFile);
                    writer.Write(mode.LimitDigimonLevel);
                    writer.Write(mode.NeedTicket);
                    writer.Write(mode.LimitJoinCount);
                    writer.Write(mode.WinRankPoint);
                    writer.Write(mode.LoseRankPoint);
                    writer.Write(mode.WinRewardTableIndex);
                    writer.Write(mode.LoseRewardTableIndex);
                }
            }
        }

        /// <summary>
        /// Mirrors ReadRewardInfos field for field.
        /// </summary>
        private static void WriteRewardInfos(BinaryWriter writer, BattleRewardGroup[] groups)
        {
            writer.Write(groups.Length);
            foreach (var group in groups)
            {
                writer.Write(group.RewardIndex);
                writer.Write(group.Items.Count);
                foreach (var item in group.Items)
                {
                    writer.Write(item.ItemCode);
                    writer.Write(item.Count);
                }
            }
        }

        /// <summary>
        /// Mirrors ReadEnterableInfos: SeasonIndex, the id count, then the ids.
        /// </summary>
        private static void WriteEnterableInfos(BinaryWriter writer, BattleEnterableGroup[] groups)
        {
            writer.Write(groups.Length);
            foreach (var group in groups)
            {
                writer.Write(group.SeasonIndex);
                writer.Write(group.DigimonIds.Count);
                foreach (var digimonId in group.DigimonIds)
                {
                    writer.Write(digimonId);
                }
            }
        }

        /// <summary>
        /// A zero or negative length returns an empty string and reads no further bytes, so only
        /// the 4-byte prefix is consumed. A length of 2 followed by the bytes 61 62 yields "ab".
        /// </summary>
        private static string ReadLengthPrefixedAscii(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            if (length <= 0)
            {
                return string.Empty;
            }

            var bytes = reader.ReadBytes(length);
            // Encoding.ASCII turns any byte above 127 into a question mark.
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Null and empty both write a zero length and no bytes, which ReadLengthPrefixedAscii
        /// reads back as an empty string.
        /// </summary>
        private static void WriteLengthPrefixedAscii(BinaryWriter writer, string value)
        {
            // Encoding.ASCII writes a question mark for each character outside the ASCII range, so
            // such names do not round-trip. The length prefix is the byte count, which equals the
            // character count under ASCII.
            var bytes = System.Text.Encoding.ASCII.GetBytes(value ?? string.Empty);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        /// <summary>
        /// Shared by the three exports; UTF8Encoding(false) writes UTF-8 without a byte order mark,
        /// and Indent puts each element on its own line.
        /// </summary>
        private static XmlWriterSettings CreateWriterSettings()
        {
            return new XmlWriterSettings
            {
                Indent = true,
                Encoding = new System.Text.UTF8Encoding(false)
            };
        }

        /// <summary>
        /// WriteFullEndElement forces a separate closing tag even when the value is empty. On
        /// import either form reads back as an empty string, so this affects only how the file
        /// looks.
        /// </summary>
        private static void WriteFullStringElement(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement(name);
            writer.WriteString(value ?? string.Empty);
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Casting a missing element to string gives null, mapped here to empty; a present element
        /// gives its text, which may itself be empty.
        /// </summary>
        private static string ReadString(XElement element, string name)
        {
            return (string?)element.Element(name) ?? string.Empty;
        }

        /// <summary>
        /// The "0" fallback covers only a missing element; an element whose text is empty still
        /// reaches int.Parse and throws.
        /// </summary>
        private static int ParseInt(XElement element, string name)
        {
            return int.Parse((string?)element.Element(name) ?? "0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same rule as ParseInt, and a negative number in the text throws OverflowException
        /// because the target is unsigned.
        /// </summary>
        private static uint ParseUInt(XElement element, string name)
        {
            return uint.Parse((string?)element.Element(name) ?? "0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts "1" or "true" in any letter case; "0", "false", a missing element and any other
        /// text all give false.
        /// </summary>
        private static bool ParseBool(XElement element, string name)
        {
            var text = (string?)element.Element(name) ?? "false";
            return text.Equals("1", StringComparison.OrdinalIgnoreCase) || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
