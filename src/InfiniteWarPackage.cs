/*
 * Converts a binary file of five grouped tables to five XML files and back. ReadFromBinary reads
 * the tables in a fixed order: stage infos, summon monsters, daily rewards, rank rewards, award
 * NPCs. Each table is stored as a group count, then for each group a key and an entry count
 * followed by the entries, and the group key is copied into every flattened entry. ExportToXml
 * writes one XML file per table, ImportFromXml reads those files back, and WriteToBinary regroups
 * the entries by key and writes them in the same table and field order that ReadFromBinary
 * expects.
 */
using System.Globalization;
using System.Text;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class InfiniteWarPackage
{
    /// <summary>
    /// One stage record. In the binary layout NpcId is stored once per group rather than per
    /// record, so every entry read from one group shares the same NpcId.
    /// </summary>
    public sealed class StageInfoEntry
    {
        public uint NpcId { get; set; }
        public int Stage { get; set; }
        public int SummonType { get; set; }
        public uint RewardItemId { get; set; }
        public int WinPoint { get; set; }
        public int LosePoint { get; set; }
        public int MonsterInfoIndex { get; set; }
    }

    /// <summary>
    /// One monster line of a summon set; SummonKey is the group key in the binary layout, so
    /// entries sharing a key are written together under one header.
    /// </summary>
    public sealed class SummonMonsterEntry
    {
        public int SummonKey { get; set; }
        public uint MonsterId { get; set; }
        public int Count { get; set; }
    }

    public sealed class RewardItemEntry
    {
        public uint ItemCode { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// One daily reward option. RewardDay is the group key in the binary layout, and each option
    /// carries its own count-prefixed list of reward items.
    /// </summary>
    public sealed class DailyRewardEntry
    {
        public int RewardDay { get; set; }
        public uint NeedItemCode { get; set; }
        public int NeedPoint { get; set; }
        /// <summary>
        /// Has no setter, so readers fill it with Add; a new entry starts with an empty list, which
        /// WriteToBinary writes as a zero item count.
        /// </summary>
        public List<RewardItemEntry> RewardItems { get; } = new List<RewardItemEntry>();
    }

    /// <summary>
    /// One rank band's reward. RewardType is the group key in the binary layout; RankType, RankMin
    /// and RankMax are stored per entry.
    /// </summary>
    public sealed class RankRewardEntry
    {
        public int RewardType { get; set; }
        public int RankType { get; set; }
        public int RankMin { get; set; }
        public int RankMax { get; set; }
        public List<RewardItemEntry> RewardItems { get; } = new List<RewardItemEntry>();
    }

    /// <summary>
    /// One award NPC. ServerIndex is the group key in the binary layout, and the four text fields
    /// are written as length-prefixed UTF-16 strings.
    /// </summary>
    public sealed class AwardNpcEntry
    {
        public int ServerIndex { get; set; }
        public uint TableId { get; set; }
        public uint ModelId { get; set; }
        /// <summary>
        /// Defaults to empty so an entry built without text still writes a zero-length string
        /// instead of passing null.
        /// </summary>
        public string TamerName { get; set; } = string.Empty;
        public string TitleName { get; set; } = string.Empty;
        public string GuildName { get; set; } = string.Empty;
        public string TalkMessage { get; set; } = string.Empty;
    }

    /// <summary>
    /// Reads the five tables strictly in sequence, so any count that does not match the data shifts
    /// every later field. A zero or negative count skips its loop, and a file that ends early makes
    /// BinaryReader throw EndOfStreamException.
    /// </summary>
    public static (StageInfoEntry[] StageInfos, SummonMonsterEntry[] SummonMonsters, DailyRewardEntry[] DailyRewards, RankRewardEntry[] RankRewards, AwardNpcEntry[] AwardNpcs) ReadFromBinary(string filePath)
    {
        using BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));

        List<StageInfoEntry> stageInfos = new List<StageInfoEntry>();
        // Stage table layout: int32 group count, then per group a uint32 NpcId, an int32 entry
        // count and six 4-byte fields per entry. For example, one group with two stages takes 4 +
        // 4 + 4 + 2 × 24 = 60 bytes.
        int stageGroupCount = reader.ReadInt32();
        for (int groupIndex = 0; groupIndex < stageGroupCount; groupIndex++)
        {
            uint npcId = reader.ReadUInt32();
            int currentSetSize = reader.ReadInt32();
            for (int setIndex = 0; setIndex < currentSetSize; setIndex++)
            {
                // Object initializer assignments run in textual order, so the property order here
                // must match the field order in the file and in WriteToBinary.
                stageInfos.Add(new StageInfoEntry
                {
                    NpcId = npcId,
                    Stage = reader.ReadInt32(),
                    SummonType = reader.ReadInt32(),
                    RewardItemId = reader.ReadUInt32(),
                    WinPoint = reader.ReadInt32(),
                    LosePoint = reader.ReadInt32(),
                    MonsterInfoIndex = reader.ReadInt32()
                });
            }
        }

        List<SummonMonsterEntry> summonMonsters = new List<SummonMonsterEntry>();
        // Summon table: each group has an int32 key and an entry count, and each entry holds a
        // uint32 MonsterId and an int32 Count, 8 bytes.
        int summonGroupCount = reader.ReadInt32();
        for (int groupIndex = 0; groupIndex < summonGroupCount; groupIndex++)
        {
            int summonKey = reader.ReadInt32();
            int currentSetSize = reader.ReadInt32();
            for (int setIndex = 0; setIndex < currentSetSize; setIndex++)
            {
                summonMonsters.Add(new SummonMonsterEntry
                {
                    SummonKey = summonKey,
                    MonsterId = reader.ReadUInt32(),
                    Count = reader.ReadInt32()
                });
            }
        }

        List<DailyRewardEntry> dailyRewards = new List<DailyRewardEntry>();
        // Daily table: each entry ends with its own item list, so the table's size cannot be
        // worked out from the counts alone and must be read through.
        int dailyDayCount = reader.ReadInt32();
        for (int dayIndex = 0; dayIndex < dailyDayCount; dayIndex++)
        {
            int rewardDay = reader.ReadInt32();
            int currentSetSize = reader.ReadInt32();
            for (int setIndex = 0; setIndex < currentSetSize; setIndex++)
            {
                DailyRewardEntry entry = new DailyRewardEntry
                {
                    RewardDay = rewardDay,
                    NeedItemCode = reader.ReadUInt32(),
                    NeedPoint = reader.ReadInt32()
                };

                // The item count follows NeedPoint directly; each item is a uint32 code and an
                // int32 count.
                int rewardItemCount = reader.ReadInt32();
                for (int rewardIndex = 0; rewardIndex < rewardItemCount; rewardIndex++)
                {
                    entry.RewardItems.Add(new RewardItemEntry
                    {
                        ItemCode = reader.ReadUInt32(),
                        Count = reader.ReadInt32()
                    });
                }

                dailyRewards.Add(entry);
            }
        }

        List<RankRewardEntry> rankRewards = new List<RankRewardEntry>();
        // Rank table uses the same nested shape as the daily table, with three int32 range fields
        // before the item count.
        int rankGroupCount = reader.ReadInt32();
        for (int groupIndex = 0; groupIndex < rankGroupCount; groupIndex++)
        {
            int rewardType = reader.ReadInt32();
            int currentSetSize = reader.ReadInt32();
            for (int setIndex = 0; setIndex < currentSetSize; setIndex++)
            {
                RankRewardEntry entry = new RankRewardEntry
                {
                    RewardType = rewardType,
                    RankType = reader.ReadInt32(),
                    RankMin = reader.ReadInt32(),
                    RankMax = reader.ReadInt32()
                };

                int rewardItemCount = reader.ReadInt32();
                for (int rewardIndex = 0; rewardIndex < rewardItemCount; rewardIndex++)
                {
                    entry.RewardItems.Add(new RewardItemEntry
                    {
                        ItemCode = reader.ReadUInt32(),
                        Count = reader.ReadInt32()
                    });
                }

                rankRewards.Add(entry);
            }
        }

        List<AwardNpcEntry> awardNpcs = new List<AwardNpcEntry>();
        // Award NPC table: each entry has two uint32 ids, then four length-prefixed strings read
        // by ReadUnicodeString.
        int awardServerCount = reader.ReadInt32();
        for (int serverIndex = 0; serverIndex < awardServerCount; serverIndex++)
        {
            int serverSetIndex = reader.ReadInt32();
            int currentSetSize = reader.ReadInt32();
            for (int setIndex = 0; setIndex < currentSetSize; setIndex++)
            {
                awardNpcs.Add(new AwardNpcEntry
                {
                    ServerIndex = serverSetIndex,
                    TableId = reader.ReadUInt32(),
                    ModelId = reader.ReadUInt32(),
                    TamerName = ReadUnicodeString(reader),
                    TitleName = ReadUnicodeString(reader),
                    GuildName = ReadUnicodeString(reader),
                    TalkMessage = ReadUnicodeString(reader)
                });
            }
        }

        // Arrays keep the file's order; the grouping is flattened away and only survives in the
        // copied key fields.
        return (stageInfos.ToArray(), summonMonsters.ToArray(), dailyRewards.ToArray(), rankRewards.ToArray(), awardNpcs.ToArray());
    }

    /// <summary>
    /// Creates the folder if needed and saves each table to a fixed file name, replacing any
    /// existing file. XElement formats numeric content in invariant form, which matches the
    /// invariant parsing in ReadInt and ReadUInt.
    /// </summary>
    public static void ExportToXml(string folderPath, IEnumerable<StageInfoEntry> stageInfos, IEnumerable<SummonMonsterEntry> summonMonsters, IEnumerable<DailyRewardEntry> dailyRewards, IEnumerable<RankRewardEntry> rankRewards, IEnumerable<AwardNpcEntry> awardNpcs)
    {
        Directory.CreateDirectory(folderPath);

        XElement stageInfoRoot = new XElement("StageInfoTable",
            stageInfos.Select(entry => new XElement("StageInfo",
                new XElement("NpcId", entry.NpcId),
                new XElement("Stage", entry.Stage),
                new XElement("SummonType", entry.SummonType),
                new XElement("RewardItemId", entry.RewardItemId),
                new XElement("WinPoint", entry.WinPoint),
                new XElement("LosePoint", entry.LosePoint),
                new XElement("MonsterInfoIndex", entry.MonsterInfoIndex))));

        XElement summonMonsterRoot = new XElement("SummonMonsterTable",
            summonMonsters.Select(entry => new XElement("SummonMonster",
                new XElement("SummonKey", entry.SummonKey),
                new XElement("MonsterId", entry.MonsterId),
                new XElement("Count", entry.Count))));

        // Each daily reward nests its items under RewardItems; an empty item list produces an
        // empty RewardItems element.
        XElement dailyRewardRoot = new XElement("DailyRewardTable",
            dailyRewards.Select(entry => new XElement("DailyReward",
                new XElement("RewardDay", entry.RewardDay),
                new XElement("NeedItemCode", entry.NeedItemCode),
                new XElement("NeedPoint", entry.NeedPoint),
                new XElement("RewardItems", entry.RewardItems.Select(item => new XElement("RewardItem",
                    new XElement("ItemCode", item.ItemCode),
                    new XElement("Count", item.Count)))))));

        XElement rankRewardRoot = new XElement("RankRewardTable",
            rankRewards.Select(entry => new XElement("RankReward",
                new XElement("RewardType", entry.RewardType),
                new XElement("RankType", entry.RankType),
                new XElement("RankMin", entry.RankMin),
                new XElement("RankMax", entry.RankMax),
                new XElement("RewardItems", entry.RewardItems.Select(item => new XElement("RewardItem",
                    new XElement("ItemCode", item.ItemCode),
                    new XElement("Count", item.Count)))))));

        XElement awardNpcRoot = new XElement("AwardNpcTable",
            awardNpcs.Select(entry => new XElement("AwardNpc",
                new XElement("ServerIndex", entry.ServerIndex),
                new XElement("TableId", entry.TableId),
                new XElement("ModelId", entry.ModelId),
                new XElement("TamerName", entry.TamerName ?? string.Empty),
                new XElement("TitleName", entry.TitleName ?? string.Empty),
                new XElement("GuildName", entry.GuildName ?? string.Empty),
                new XElement("TalkMessage", entry.TalkMessage ?? string.Empty))));

        // These file names must match the ones ImportFromXml loads, or the matching table imports
        // as empty.
        SaveDocument(Path.Combine(folderPath, "StageInfo.xml"), stageInfoRoot);
        SaveDocument(Path.Combine(folderPath, "SummonMonster.xml"), summonMonsterRoot);
        SaveDocument(Path.Combine(folderPath, "DailyReward.xml"), dailyRewardRoot);
        SaveDocument(Path.Combine(folderPath, "RankReward.xml"), rankRewardRoot);
        SaveDocument(Path.Combine(folderPath, "AwardNpc.xml"), awardNpcRoot);
    }

    /// <summary>
    /// A missing file yields an empty table, and a missing child element yields 0 or an empty
    /// string. Text that is not a number throws FormatException, and a value outside the field's
    /// range throws OverflowException.
    /// </summary>
    public static (StageInfoEntry[] StageInfos, SummonMonsterEntry[] SummonMonsters, DailyRewardEntry[] DailyRewards, RankRewardEntry[] RankRewards, AwardNpcEntry[] AwardNpcs) ImportFromXml(string folderPath)
    {
        StageInfoEntry[] stageInfos = LoadElements(Path.Combine(folderPath, "StageInfo.xml"), "StageInfo")
            .Select(element => new StageInfoEntry
            {
                NpcId = ReadUInt(element, "NpcId"),
                Stage = ReadInt(element, "Stage"),
                SummonType = ReadInt(element, "SummonType"),
                RewardItemId = ReadUInt(element, "RewardItemId"),
                WinPoint = ReadInt(element, "WinPoint"),
                LosePoint = ReadInt(element, "LosePoint"),
                MonsterInfoIndex = ReadInt(element, "MonsterInfoIndex")
            })
            .ToArray();

        SummonMonsterEntry[] summonMonsters = LoadElements(Path.Combine(folderPath, "SummonMonster.xml"), "SummonMonster")
            .Select(element => new SummonMonsterEntry
            {
                SummonKey = ReadInt(element, "SummonKey"),
                MonsterId = ReadUInt(element, "MonsterId"),
                Count = ReadInt(element, "Count")
            })
            .ToArray();

        DailyRewardEntry[] dailyRewards = LoadElements(Path.Combine(folderPath, "DailyReward.xml"), "DailyReward")
            .Select(element =>
            {
                DailyRewardEntry entry = new DailyRewardEntry
                {
                    RewardDay = ReadInt(element, "RewardDay"),
                    NeedItemCode = ReadUInt(element, "NeedItemCode"),
                    NeedPoint = ReadInt(element, "NeedPoint")
                };

                // A missing RewardItems element gives the entry no items, not an error.
                foreach (XElement rewardElement in element.Element("RewardItems")?.Elements("RewardItem") ?? Enumerable.Empty<XElement>())
                {
                    entry.RewardItems.Add(new RewardItemEntry
                    {
                        ItemCode = ReadUInt(rewardElement, "ItemCode"),
                        Count = ReadInt(rewardElement, "Count")
                    });
                }

                return entry;
            })
            .ToArray();

        RankRewardEntry[] rankRewards = LoadElements(Path.Combine(folderPath, "RankReward.xml"), "RankReward")
            .Select(element =>
            {
                RankRewardEntry entry = new RankRewardEntry
                {
                    RewardType = ReadInt(element, "RewardType"),
                    RankType = ReadInt(element, "RankType"),
                    RankMin = ReadInt(element, "RankMin"),
                    RankMax = ReadInt(element, "RankMax")
                };

                // Same item parsing as the daily table, so both tables share one XML shape for
                // their item lists.
                foreach (XElement rewardElement in element.Element("RewardItems")?.Elements("RewardItem") ?? Enumerable.Empty<XElement>())
                {
                    entry.RewardItems.Add(new RewardItemEntry
                    {
                        ItemCode = ReadUInt(rewardElement, "ItemCode"),
                        Count = ReadInt(rewardElement, "Count")
                    });
                }

                return entry;
            })
            .ToArray();

        // Text fields go through ReadText, so a missing element becomes an empty string that
        // WriteUnicodeString writes as a zero length.
        AwardNpcEntry[] awardNpcs = LoadElements(Path.Combine(folderPath, "AwardNpc.xml"), "AwardNpc")
            .Select(element => new AwardNpcEntry
            {
                ServerIndex = ReadInt(element, "ServerIndex"),
                TableId = ReadUInt(element, "TableId"),
                ModelId = ReadUInt(element, "ModelId"),
                TamerName = ReadText(element, "TamerName"),
                TitleName = ReadText(element, "TitleName"),
                GuildName = ReadText(element, "GuildName"),
                TalkMessage = ReadText(element, "TalkMessage")
            })
            .ToArray();

        return (stageInfos, summonMonsters, dailyRewards, rankRewards, awardNpcs);
    }

    public static void WriteToBinary(string filePath, IEnumerable<StageInfoEntry> stageInfos, IEnumerable<SummonMonsterEntry> summonMonsters, IEnumerable<DailyRewardEntry> dailyRewards, IEnumerable<RankRewardEntry> rankRewards, IEnumerable<AwardNpcEntry> awardNpcs)
    {
        // GetDirectoryName returns an empty string or null for a bare file name, and those cases
        // skip directory creation.
        string? directoryPath = Path.GetDirectoryName(filePath);
        if (!String.IsNullOrEmpty(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        using BinaryWriter writer = new BinaryWriter(File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None));

        // The entries are sorted and then grouped. GroupBy keeps the order in which keys first
        // appear and the order of entries inside each group, so groups come out in ascending key
        // order. For example, NpcId 7 stage 2, NpcId 3 stage 1 and NpcId 7 stage 1 become group 3
        // [1], then group 7 [1, 2].
        StageInfoEntry[] orderedStageInfos = stageInfos.OrderBy(entry => entry.NpcId).ThenBy(entry => entry.Stage).ToArray();
        IGrouping<uint, StageInfoEntry>[] stageInfoGroups = orderedStageInfos.GroupBy(entry => entry.NpcId).ToArray();
        // The group count comes first and each group header follows, mirroring the loops in
        // ReadFromBinary.
        writer.Write(stageInfoGroups.Length);
        foreach (IGrouping<uint, StageInfoEntry> stageInfoGroup in stageInfoGroups)
        {
            // The key is a uint, so this writes 4 bytes that ReadFromBinary reads back with
            // ReadUInt32.
            writer.Write(stageInfoGroup.Key);
            StageInfoEntry[] currentSetEntries = stageInfoGroup.OrderBy(entry => entry.Stage).ToArray();
            writer.Write(currentSetEntries.Length);
            foreach (StageInfoEntry stageInfo in currentSetEntries)
            {
                writer.Write(stageInfo.Stage);
                writer.Write(stageInfo.SummonType);
                writer.Write(stageInfo.RewardItemId);
                writer.Write(stageInfo.WinPoint);
                writer.Write(stageInfo.LosePoint);
                writer.Write(stageInfo.MonsterInfoIndex);
            }
        }

        // Summon entries are sorted by key, then by MonsterId, so the output order inside each set
        // does not depend on the input order.
        SummonMonsterEntry[] orderedSummonMonsters = summonMonsters.OrderBy(entry => entry.SummonKey).ThenBy(entry => entry.MonsterId).ToArray();
        IGrouping<int, SummonMonsterEntry>[] summonGroups = orderedSummonMonsters.GroupBy(entry => entry.SummonKey).ToArray();
        writer.Write(summonGroups.Length);
        foreach (IGrouping<int, SummonMonsterEntry> summonGroup in summonGroups)
        {
            writer.Write(summonGroup.Key);
            SummonMonsterEntry[] currentSetEntries = summonGroup.ToArray();
            writer.Write(currentSetEntries.Length);
            foreach (SummonMonsterEntry summonMonster in currentSetEntries)
            {
                writer.Write(summonMonster.MonsterId);
                writer.Write(summonMonster.Count);
            }
        }

        // Only RewardDay is sorted. OrderBy is stable, so options with the same day keep the order
        // in which they were passed in.
        DailyRewardEntry[] orderedDailyRewards = dailyRewards.OrderBy(entry => entry.RewardDay).ToArray();
        IGrouping<int, DailyRewardEntry>[] dailyRewardGroups = orderedDailyRewards.GroupBy(entry => entry.RewardDay).ToArray();
        writer.Write(dailyRewardGroups.Length);
        foreach (IGrouping<int, DailyRewardEntry> dailyRewardGroup in dailyRewardGroups)
        {
            writer.Write(dailyRewardGroup.Key);
            DailyRewardEntry[] currentSetEntries = dailyRewardGroup.ToArray();
            writer.Write(currentSetEntries.Length);
            foreach (DailyRewardEntry dailyReward in currentSetEntries)
            {
                writer.Write(dailyReward.NeedItemCode);
                writer.Write(dailyReward.NeedPoint);
                // The item count is written before the items, matching the nested read loop that
                // stops after that many pairs.
                writer.Write(dailyReward.RewardItems.Count);
                foreach (RewardItemEntry rewardItem in dailyReward.RewardItems)
                {
                    writer.Write(rewardItem.ItemCode);
                    writer.Write(rewardItem.Count);
                }
            }
        }

        // Rank entries are sorted by all four range fields, so equal RewardType groups list their
        // bands by RankType, then RankMin, then RankMax.
        RankRewardEntry[] orderedRankRewards = rankRewards.OrderBy(entry => entry.RewardType).ThenBy(entry => entry.RankType).ThenBy(entry => entry.RankMin).ThenBy(entry => entry.RankMax).ToArray();
        IGrouping<int, RankRewardEntry>[] rankRewardGroups = orderedRankRewards.GroupBy(entry => entry.RewardType).ToArray();
        writer.Write(rankRewardGroups.Length);
        foreach (IGrouping<int, RankRewardEntry> rankRewardGroup in rankRewardGroups)
        {
            writer.Write(rankRewardGroup.Key);
            RankRewardEntry[] currentSetEntries = rankRewardGroup.ToArray();
            writer.Write(currentSetEntries.Length);
            foreach (RankRewardEntry rankReward in currentSetEntries)
            {
                writer.Write(rankReward.RankType);
                writer.Write(rankReward.RankMin);
                writer.Write(rankReward.RankMax);
                writer.Write(rankReward.RewardItems.Count);
                foreach (RewardItemEntry rewardItem in rankReward.RewardItems)
                {
                    writer.Write(rewardItem.ItemCode);
                    writer.Write(rewardItem.Count);
                }
            }
        }

        // Award NPCs are sorted by ServerIndex and then TableId; string fields take no part in the
        // order.
        AwardNpcEntry[] orderedAwardNpcs = awardNpcs.OrderBy(entry => entry.ServerIndex).ThenBy(entry => entry.TableId).ToArray();
        IGrouping<int, AwardNpcEntry>[] awardNpcGroups = orderedAwardNpcs.GroupBy(entry => entry.ServerIndex).ToArray();
        writer.Write(awardNpcGroups.Length);
        foreach (IGrouping<int, AwardNpcEntry> awardNpcGroup in awardNpcGroups)
        {
            writer.Write(awardNpcGroup.Key);
            AwardNpcEntry[] currentSetEntries = awardNpcGroup.ToArray();
            writer.Write(currentSetEntries.Length);
            foreach (AwardNpcEntry awardNpc in currentSetEntries)
            {
                writer.Write(awardNpc.TableId);
                writer.Write(awardNpc.ModelId);
                // The four strings must stay in this order, since ReadFromBinary assigns them by
                // position.
                WriteUnicodeString(writer, awardNpc.TamerName);
                WriteUnicodeString(writer, awardNpc.TitleName);
                WriteUnicodeString(writer, awardNpc.GuildName);
                WriteUnicodeString(writer, awardNpc.TalkMessage);
            }
        }
    }

    /// <summary>
    /// Returns only the direct children of the root with the given name; other elements, and a
    /// document without a root, give nothing.
    /// </summary>
    private static IEnumerable<XElement> LoadElements(string filePath, string elementName)
    {
        if (!File.Exists(filePath))
        {
            return Enumerable.Empty<XElement>();
        }

        // Malformed XML makes XDocument.Load throw XmlException, which stops the whole import.
        XDocument document = XDocument.Load(filePath);
        return document.Root?.Elements(elementName) ?? Enumerable.Empty<XElement>();
    }

    private static void SaveDocument(string filePath, XElement root)
    {
        XDocument document = new XDocument(root);
        document.Save(filePath);
    }

    /// <summary>
    /// Returns 0 only when the element is missing; an empty element has the value "", which
    /// Int32.Parse rejects with FormatException.
    /// </summary>
    private static int ReadInt(XElement element, string name)
    {
        return Int32.Parse(element.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A missing element gives 0; negative text such as "-1" throws OverflowException, not a
    /// wrapped value.
    /// </summary>
    private static uint ReadUInt(XElement element, string name)
    {
        return UInt32.Parse(element.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
    }

    private static string ReadText(XElement element, string name)
    {
        // Value joins all descendant text, so nested markup inside the element is flattened into
        // one string.
        return element.Element(name)?.Value ?? string.Empty;
    }

    /// <summary>
    /// Format: an int32 count of UTF-16 code units, then two bytes per unit, with no terminator.
    /// For example, "Ab" is stored as 2 followed by 4 bytes. A count of zero or less reads nothing
    /// after the prefix.
    /// </summary>
    private static string ReadUnicodeString(BinaryReader reader)
    {
        int characterCount = reader.ReadInt32();
        if (characterCount <= 0)
        {
            return string.Empty;
        }

        // ReadBytes returns fewer bytes instead of throwing when the stream ends early, so a
        // cut-off string decodes only what was present.
        byte[] rawBytes = reader.ReadBytes(characterCount * 2);
        return Encoding.Unicode.GetString(rawBytes);
    }

    /// <summary>
    /// Length counts UTF-16 code units, which equals the Encoding.Unicode byte count divided by
    /// two, so the prefix matches what ReadUnicodeString expects.
    /// </summary>
    private static void WriteUnicodeString(BinaryWriter writer, string value)
    {
        string safeValue = value ?? string.Empty;
        writer.Write(safeValue.Length);
        if (safeValue.Length <= 0)
        {
            return;
        }

        // Writing a byte array adds no length prefix of its own; the count written above is the
        // only prefix.
        writer.Write(Encoding.Unicode.GetBytes(safeValue));
    }
}
