/*
 * Converts a skill table between a packed little-endian binary layout and three XML files, one
 * each for skills, tamer skills and area checks. ReadFromBinary parses the three counted sections
 * in order into entry objects, and ExportToXml writes those objects as XML. ImportFromXml rebuilds
 * them from the XML, and WriteToBinary packs them back into the same byte layout. The four methods
 * form two round trips that share the entry classes and the size constants. The reader and writer
 * must agree field by field, including the unused two-byte words, and import looks up the same
 * element names that export writes.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class SkillPackage
{
    /// <summary>
    /// Width of the name field in UTF-16 code units, so it takes 64 bytes on disk and keeps at most
    /// 31 characters when written.
    /// </summary>
    private const int SkillNameLength = 32;
    /// <summary>
    /// Comment field width in code units: 512 bytes on disk and up to 255 characters kept when
    /// written.
    /// </summary>
    private const int SkillCommentLength = 256;
    /// <summary>
    /// Every skill record holds exactly this many 24-byte apply blocks in the binary form, used or
    /// not.
    /// </summary>
    private const int SkillApplyCount = 3;
    /// <summary>
    /// Each area check record carries this many ushort values, 60 bytes after its 4-byte index.
    /// </summary>
    private const int AreaCount = 30;

    /// <summary>
    /// Reads the whole file in one pass: an Int32 count then the skill records, an Int32 count then
    /// the tamer skill records, an Int32 count then the area check records. Each skill record is
    /// 736 bytes, each tamer skill 36 and each area check 64, so a file with 2 skills, 1 tamer
    /// skill and no area checks is 12 + 1472 + 36 = 1520 bytes long.
    /// </summary>
    public static (SkillEntry[] skills, TamerSkillEntry[] tamerSkills, AreaCheckEntry[] areaChecks) ReadFromBinary(string inputPath)
    {
        using BinaryReader reader = new(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read));

        int skillCount = reader.ReadInt32();
        // A negative count is rejected before it is used as an array size; zero is valid and gives
        // an empty array.
        if (skillCount < 0)
        {
            throw new InvalidDataException("Skill count cannot be negative.");
        }

        SkillEntry[] skills = new SkillEntry[skillCount];
        for (int i = 0; i < skillCount; i++)
        {
            SkillEntry skill = new()
            {
                s_dwID = reader.ReadUInt32(),
                s_szName = ReadFixedUnicodeString(reader, SkillNameLength),
                s_szComment = ReadFixedUnicodeString(reader, SkillCommentLength)
            };

            // The three apply blocks sit between the comment and the level-up point. Each is four
            // Int32 values, two UInt16, one Int16 and a two-byte word.
            for (int j = 0; j < SkillApplyCount; j++)
            {
                SkillApplyEntry apply = new()
                {
                    s_nA = reader.ReadInt32(),
                    s_nInvoke_Rate = reader.ReadInt32(),
                    s_nB = reader.ReadInt32(),
                    s_nC = reader.ReadInt32(),
                    s_nBuffCode = reader.ReadUInt16(),
                    s_nID = reader.ReadUInt16(),
                    s_nIncrease_B_Point = reader.ReadInt16()
                };

                // The closing word of each block is read and dropped; WriteToBinary writes zero in
                // its place.
                _ = reader.ReadUInt16();
                skill.SkillApply.Add(apply);
            }

            skill.s_nLevelupPoint = reader.ReadUInt16();
            skill.s_nMaxLevel = reader.ReadUInt16();
            skill.s_nAttributeType = reader.ReadUInt16();
            skill.s_nNatureType = reader.ReadUInt16();
            skill.s_nFamilyType = reader.ReadUInt16();
            skill.s_nUseHP = reader.ReadUInt16();
            skill.s_nUseDS = reader.ReadUInt16();
            skill.s_nIcon = reader.ReadUInt16();
            skill.s_nTarget = reader.ReadUInt16();
            skill.s_nAttType = reader.ReadUInt16();
            skill.s_fAttRange = reader.ReadSingle();
            skill.s_fAttRange_MinDmg = reader.ReadSingle();
            skill.s_fAttRange_NorDmg = reader.ReadSingle();
            skill.s_fAttRange_MaxDmg = reader.ReadSingle();
            skill.s_nAttSphere = reader.ReadUInt16();
            // Unused word after the ushort sphere value; skipping it puts the casting time at
            // offset 692 from the record start, a multiple of four. The same kind of skip follows
            // the damage-day and cooldown-day values.
            _ = reader.ReadUInt16();
            skill.s_fCastingTime = reader.ReadSingle();
            skill.s_fDamageTime = reader.ReadSingle();
            skill.s_nDamageDay = reader.ReadUInt16();
            _ = reader.ReadUInt16();
            // Read, exported, imported and written as a float despite the n prefix of its name.
            skill.s_nDistanceTime = reader.ReadSingle();
            skill.s_fCooldownTime = reader.ReadSingle();
            skill.s_nCooldownDay = reader.ReadUInt16();
            _ = reader.ReadUInt16();
            skill.s_fSkill_Velocity = reader.ReadSingle();
            skill.s_fSkill_Accel = reader.ReadSingle();
            skill.s_nSkillType = reader.ReadUInt16();
            skill.s_nLimitLevel = reader.ReadUInt16();
            skill.s_nSkillGroup = reader.ReadUInt16();
            skill.s_nSkillRank = reader.ReadUInt16();
            skill.s_nMemorySkill = reader.ReadUInt16();
            skill.s_nReq_Item = reader.ReadUInt16();
            skills[i] = skill;
        }

        // This count starts right after the last skill record, so any mismatch in the skill layout
        // shifts this value and everything after it.
        int tamerSkillCount = reader.ReadInt32();
        if (tamerSkillCount < 0)
        {
            throw new InvalidDataException("Tamer skill count cannot be negative.");
        }

        TamerSkillEntry[] tamerSkills = new TamerSkillEntry[tamerSkillCount];
        for (int i = 0; i < tamerSkillCount; i++)
        {
            TamerSkillEntry tamerSkill = new()
            {
                s_nIndex = reader.ReadUInt16()
            };

            // Two unused bytes follow the index and two more follow the type; the writer emits
            // zeros for both.
            _ = reader.ReadUInt16();
            tamerSkill.s_dwSkillCode = reader.ReadUInt32();
            tamerSkill.s_nType = reader.ReadUInt16();
            _ = reader.ReadUInt16();
            tamerSkill.s_dwFactor1 = reader.ReadUInt32();
            tamerSkill.s_dwFactor2 = reader.ReadUInt32();
            tamerSkill.s_dwTamer_SeqID = reader.ReadUInt32();
            tamerSkill.s_dwDigimon_SeqID = reader.ReadUInt32();
            tamerSkill.s_nUseState = reader.ReadUInt16();
            tamerSkill.s_nUse_Are_Check = reader.ReadUInt16();
            tamerSkill.s_nAvailable = reader.ReadUInt16();
            // Closing two-byte word of the 36-byte tamer record, also discarded.
            _ = reader.ReadUInt16();
            tamerSkills[i] = tamerSkill;
        }

        int areaCheckCount = reader.ReadInt32();
        if (areaCheckCount < 0)
        {
            throw new InvalidDataException("Area check count cannot be negative.");
        }

        AreaCheckEntry[] areaChecks = new AreaCheckEntry[areaCheckCount];
        for (int i = 0; i < areaCheckCount; i++)
        {
            AreaCheckEntry areaCheck = new()
            {
                s_dwIndex = reader.ReadUInt32()
            };

            // Fills the array from the entry's initializer in place, exactly AreaCount values per
            // record.
            for (int j = 0; j < AreaCount; j++)
            {
                areaCheck.s_nArea[j] = reader.ReadUInt16();
            }

            areaChecks[i] = areaCheck;
        }

        // Leftover bytes mean the layout did not match the file, so the method throws instead of
        // returning the parsed data. A file that is too short fails earlier, with
        // EndOfStreamException from the reader.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
        {
            throw new InvalidDataException($"Skill.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");
        }

        return (skills, tamerSkills, areaChecks);
    }

    /// <summary>
    /// Builds all three XML trees in memory and only then saves them, in skill, tamer skill, area
    /// check order. Integers use the invariant culture and floats use the round-trip "R" format, so
    /// ImportFromXml parses back the same values whatever the machine's locale.
    /// </summary>
    public static void ExportToXml(string skillXmlPath, string tamerSkillXmlPath, string areaCheckXmlPath, SkillEntry[] skills, TamerSkillEntry[] tamerSkills, AreaCheckEntry[] areaChecks)
    {
        // Each path is made a full path first, so a bare file name has a directory part too. The
        // `!` assumes no path is a root path, which gives null here.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(skillXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(tamerSkillXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(areaCheckXmlPath))!);

        // SanitizeXmlString runs here as well, so strings set outside ReadFromBinary are filtered
        // before they reach the writer. Each apply entry becomes an IncreaseApply element inside
        // SkillApply, the names ImportFromXml looks for.
        XElement skillRoot = new("SkillDataArray",
            skills.Select(skill => new XElement("SkillData",
                new XElement("s_dwID", skill.s_dwID.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_szName", SanitizeXmlString(skill.s_szName)),
                new XElement("s_szComment", SanitizeXmlString(skill.s_szComment)),
                new XElement("SkillApply",
                    skill.SkillApply.Select(apply => new XElement("IncreaseApply",
                        new XElement("s_nA", apply.s_nA.ToString(CultureInfo.InvariantCulture)),
                        new XElement("s_nInvoke_Rate", apply.s_nInvoke_Rate.ToString(CultureInfo.InvariantCulture)),
                        new XElement("s_nB", apply.s_nB.ToString(CultureInfo.InvariantCulture)),
                        new XElement("s_nC", apply.s_nC.ToString(CultureInfo.InvariantCulture)),
                        new XElement("s_nBuffCode", apply.s_nBuffCode.ToString(CultureInfo.InvariantCulture)),
                        new XElement("s_nID", apply.s_nID.ToString(CultureInfo.InvariantCulture)),
                        new XElement("s_nIncrease_B_Point", apply.s_nIncrease_B_Point.ToString(CultureInfo.InvariantCulture)))
                    )),
                new XElement("s_nLevelupPoint", skill.s_nLevelupPoint.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nMaxLevel", skill.s_nMaxLevel.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nAttributeType", skill.s_nAttributeType.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nNatureType", skill.s_nNatureType.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nFamilyType", skill.s_nFamilyType.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nUseHP", skill.s_nUseHP.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nUseDS", skill.s_nUseDS.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nIcon", skill.s_nIcon.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nTarget", skill.s_nTarget.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nAttType", skill.s_nAttType.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_fAttRange", skill.s_fAttRange.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("s_fAttRange_MinDmg", skill.s_fAttRange_MinDmg.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("s_fAttRange_NorDmg", skill.s_fAttRange_NorDmg.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("s_fAttRange_MaxDmg", skill.s_fAttRange_MaxDmg.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("s_nAttSphere", skill.s_nAttSphere.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_fCastingTime", skill.s_fCastingTime.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("s_fDamageTime", skill.s_fDamageTime.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("s_nDamageDay", skill.s_nDamageDay.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nDistanceTime", skill.s_nDistanceTime.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("s_fCooldownTime", skill.s_fCooldownTime.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("s_nCooldownDay", skill.s_nCooldownDay.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_fSkill_Velocity", skill.s_fSkill_Velocity.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("s_fSkill_Accel", skill.s_fSkill_Accel.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("s_nSkillType", skill.s_nSkillType.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nLimitLevel", skill.s_nLimitLevel.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nSkillGroup", skill.s_nSkillGroup.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nSkillRank", skill.s_nSkillRank.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nMemorySkill", skill.s_nMemorySkill.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nReq_Item", skill.s_nReq_Item.ToString(CultureInfo.InvariantCulture)))));

        XElement tamerSkillRoot = new("TamerSkillArray",
            tamerSkills.Select(tamerSkill => new XElement("TamerSkill",
                new XElement("s_nIndex", tamerSkill.s_nIndex.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_dwSkillCode", tamerSkill.s_dwSkillCode.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nType", tamerSkill.s_nType.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_dwFactor1", tamerSkill.s_dwFactor1.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_dwFactor2", tamerSkill.s_dwFactor2.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_dwTamer_SeqID", tamerSkill.s_dwTamer_SeqID.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_dwDigimon_SeqID", tamerSkill.s_dwDigimon_SeqID.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nUseState", tamerSkill.s_nUseState.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nUse_Are_Check", tamerSkill.s_nUse_Are_Check.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nAvailable", tamerSkill.s_nAvailable.ToString(CultureInfo.InvariantCulture)))));

        // Area values become Area children under s_nArea in array order; their count is not
        // checked on export.
        XElement areaCheckRoot = new("AreaCheckArray",
            areaChecks.Select(areaCheck => new XElement("AreaCheck",
                new XElement("s_dwIndex", areaCheck.s_dwIndex.ToString(CultureInfo.InvariantCulture)),
                new XElement("s_nArea", areaCheck.s_nArea.Select(area => new XElement("Area", area.ToString(CultureInfo.InvariantCulture)))))));

        // Each save creates or overwrites its file.
        SaveXml(skillXmlPath, skillRoot);
        SaveXml(tamerSkillXmlPath, tamerSkillRoot);
        SaveXml(areaCheckXmlPath, areaCheckRoot);
    }

    /// <summary>
    /// Reverses ExportToXml. A missing root or a missing numeric child throws
    /// InvalidOperationException. Text that does not parse, or is out of range for its field,
    /// throws from Parse, so "70000" in a ushort field raises OverflowException. Missing name or
    /// comment elements become empty strings instead.
    /// </summary>
    public static (SkillEntry[] skills, TamerSkillEntry[] tamerSkills, AreaCheckEntry[] areaChecks) ImportFromXml(string skillXmlPath, string tamerSkillXmlPath, string areaCheckXmlPath)
    {
        XElement skillRoot = XDocument.Load(skillXmlPath).Element("SkillDataArray") ?? throw new InvalidOperationException("SkillDataArray root element not found.");
        XElement tamerSkillRoot = XDocument.Load(tamerSkillXmlPath).Element("TamerSkillArray") ?? throw new InvalidOperationException("TamerSkillArray root element not found.");
        XElement areaCheckRoot = XDocument.Load(areaCheckXmlPath).Element("AreaCheckArray") ?? throw new InvalidOperationException("AreaCheckArray root element not found.");

        // Records are taken in document order, and only SkillData children of the root are read;
        // other elements are ignored.
        SkillEntry[] skills = skillRoot.Elements("SkillData").Select(skillElement =>
        {
            SkillEntry skill = new()
            {
                s_dwID = ReadUInt(skillElement, "s_dwID"),
                s_szName = ReadString(skillElement, "s_szName"),
                s_szComment = ReadString(skillElement, "s_szComment"),
                s_nLevelupPoint = ReadUShort(skillElement, "s_nLevelupPoint"),
                s_nMaxLevel = ReadUShort(skillElement, "s_nMaxLevel"),
                s_nAttributeType = ReadUShort(skillElement, "s_nAttributeType"),
                s_nNatureType = ReadUShort(skillElement, "s_nNatureType"),
                s_nFamilyType = ReadUShort(skillElement, "s_nFamilyType"),
                s_nUseHP = ReadUShort(skillElement, "s_nUseHP"),
                s_nUseDS = ReadUShort(skillElement, "s_nUseDS"),
                s_nIcon = ReadUShort(skillElement, "s_nIcon"),
                s_nTarget = ReadUShort(skillElement, "s_nTarget"),
                s_nAttType = ReadUShort(skillElement, "s_nAttType"),
                s_fAttRange = ReadFloat(skillElement, "s_fAttRange"),
                s_fAttRange_MinDmg = ReadFloat(skillElement, "s_fAttRange_MinDmg"),
                s_fAttRange_NorDmg = ReadFloat(skillElement, "s_fAttRange_NorDmg"),
                s_fAttRange_MaxDmg = ReadFloat(skillElement, "s_fAttRange_MaxDmg"),
                s_nAttSphere = ReadUShort(skillElement, "s_nAttSphere"),
                s_fCastingTime = ReadFloat(skillElement, "s_fCastingTime"),
                s_fDamageTime = ReadFloat(skillElement, "s_fDamageTime"),
                s_nDamageDay = ReadUShort(skillElement, "s_nDamageDay"),
                s_nDistanceTime = ReadFloat(skillElement, "s_nDistanceTime"),
                s_fCooldownTime = ReadFloat(skillElement, "s_fCooldownTime"),
                s_nCooldownDay = ReadUShort(skillElement, "s_nCooldownDay"),
                s_fSkill_Velocity = ReadFloat(skillElement, "s_fSkill_Velocity"),
                s_fSkill_Accel = ReadFloat(skillElement, "s_fSkill_Accel"),
                s_nSkillType = ReadUShort(skillElement, "s_nSkillType"),
                s_nLimitLevel = ReadUShort(skillElement, "s_nLimitLevel"),
                s_nSkillGroup = ReadUShort(skillElement, "s_nSkillGroup"),
                s_nSkillRank = ReadUShort(skillElement, "s_nSkillRank"),
                s_nMemorySkill = ReadUShort(skillElement, "s_nMemorySkill"),
                s_nReq_Item = ReadUShort(skillElement, "s_nReq_Item")
            };

            // A skill with no SkillApply element, or one with no IncreaseApply children, ends up
            // with three all-zero apply entries from the padding loop below.
            XElement? skillApply = skillElement.Element("SkillApply");
            if (skillApply is not null)
            {
                foreach (XElement applyElement in skillApply.Elements("IncreaseApply"))
                {
                    skill.SkillApply.Add(new SkillApplyEntry
                    {
                        s_nA = ReadInt(applyElement, "s_nA"),
                        s_nInvoke_Rate = ReadInt(applyElement, "s_nInvoke_Rate"),
                        s_nB = ReadInt(applyElement, "s_nB"),
                        s_nC = ReadInt(applyElement, "s_nC"),
                        s_nBuffCode = ReadUShort(applyElement, "s_nBuffCode"),
                        s_nID = ReadUShort(applyElement, "s_nID"),
                        s_nIncrease_B_Point = ReadShort(applyElement, "s_nIncrease_B_Point")
                    });
                }
            }

            // Pads to exactly three entries. For example, one IncreaseApply gives the read entry
            // plus two zeroed ones, matching the fixed block count of the binary layout.
            while (skill.SkillApply.Count < SkillApplyCount)
            {
                skill.SkillApply.Add(new SkillApplyEntry());
            }

            // Runs after padding, which never adds past three, so only input with four or more
            // IncreaseApply elements reaches the throw.
            if (skill.SkillApply.Count > SkillApplyCount)
            {
                throw new InvalidDataException($"Skill {skill.s_dwID} has more than {SkillApplyCount} apply entries.");
            }

            return skill;
        }).ToArray();

        TamerSkillEntry[] tamerSkills = tamerSkillRoot.Elements("TamerSkill").Select(tamerElement => new TamerSkillEntry
        {
            s_nIndex = ReadUShort(tamerElement, "s_nIndex"),
            s_dwSkillCode = ReadUInt(tamerElement, "s_dwSkillCode"),
            s_nType = ReadUShort(tamerElement, "s_nType"),
            s_dwFactor1 = ReadUInt(tamerElement, "s_dwFactor1"),
            s_dwFactor2 = ReadUInt(tamerElement, "s_dwFactor2"),
            s_dwTamer_SeqID = ReadUInt(tamerElement, "s_dwTamer_SeqID"),
            s_dwDigimon_SeqID = ReadUInt(tamerElement, "s_dwDigimon_SeqID"),
            s_nUseState = ReadUShort(tamerElement, "s_nUseState"),
            s_nUse_Are_Check = ReadUShort(tamerElement, "s_nUse_Are_Check"),
            s_nAvailable = ReadUShort(tamerElement, "s_nAvailable")
        }).ToArray();

        AreaCheckEntry[] areaChecks = areaCheckRoot.Elements("AreaCheck").Select(areaElement =>
        {
            // A missing s_nArea element yields an empty array, which then fails the count check
            // like any other wrong count.
            ushort[] areaValues = (areaElement.Element("s_nArea")?.Elements("Area")
                    .Select(areaValue => ushort.Parse(areaValue.Value, CultureInfo.InvariantCulture))
                    .ToArray()) ?? Array.Empty<ushort>();

            if (areaValues.Length != AreaCount)
            {
                // The message calls ReadUInt for the index, so a record that also lacks s_dwIndex
                // throws InvalidOperationException about that element instead of this one.
                throw new InvalidDataException($"AreaCheck {ReadUInt(areaElement, "s_dwIndex")} must contain exactly {AreaCount} Area values.");
            }

            // s_nArea is replaced by the parsed array, which by this point has exactly AreaCount
            // values.
            return new AreaCheckEntry
            {
                s_dwIndex = ReadUInt(areaElement, "s_dwIndex"),
                s_nArea = areaValues
            };
        }).ToArray();

        return (skills, tamerSkills, areaChecks);
    }

    /// <summary>
    /// Writes the layout ReadFromBinary reads, replacing any existing file. Each count is the Int32
    /// length of its array, and every unused two-byte word is written as zero.
    /// </summary>
    public static void WriteToBinary(string outputPath, SkillEntry[] skills, TamerSkillEntry[] tamerSkills, AreaCheckEntry[] areaChecks)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);
        using BinaryWriter writer = new(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None));

        writer.Write(skills.Length);
        foreach (SkillEntry skill in skills)
        {
            writer.Write(skill.s_dwID);
            // Text longer than the field is cut by WriteFixedUnicodeString, so a full 32-character
            // name read from binary comes back with 31.
            WriteFixedUnicodeString(writer, skill.s_szName, SkillNameLength);
            WriteFixedUnicodeString(writer, skill.s_szComment, SkillCommentLength);

            for (int i = 0; i < SkillApplyCount; i++)
            {
                // A skill with fewer than three apply entries gets zeroed blocks for the rest.
                // Entries past the third are not written, so the record stays 736 bytes.
                SkillApplyEntry apply = i < skill.SkillApply.Count ? skill.SkillApply[i] : new SkillApplyEntry();
                writer.Write(apply.s_nA);
                writer.Write(apply.s_nInvoke_Rate);
                writer.Write(apply.s_nB);
                writer.Write(apply.s_nC);
                writer.Write(apply.s_nBuffCode);
                writer.Write(apply.s_nID);
                writer.Write(apply.s_nIncrease_B_Point);
                // The closing word of the block, the one ReadFromBinary skips.
                writer.Write((ushort)0);
            }

            writer.Write(skill.s_nLevelupPoint);
            writer.Write(skill.s_nMaxLevel);
            writer.Write(skill.s_nAttributeType);
            writer.Write(skill.s_nNatureType);
            writer.Write(skill.s_nFamilyType);
            writer.Write(skill.s_nUseHP);
            writer.Write(skill.s_nUseDS);
            writer.Write(skill.s_nIcon);
            writer.Write(skill.s_nTarget);
            writer.Write(skill.s_nAttType);
            writer.Write(skill.s_fAttRange);
            writer.Write(skill.s_fAttRange_MinDmg);
            writer.Write(skill.s_fAttRange_NorDmg);
            writer.Write(skill.s_fAttRange_MaxDmg);
            writer.Write(skill.s_nAttSphere);
            // Zero word before the casting time, matching the skip in ReadFromBinary; the same
            // holds after the damage-day and cooldown-day values.
            writer.Write((ushort)0);
            writer.Write(skill.s_fCastingTime);
            writer.Write(skill.s_fDamageTime);
            writer.Write(skill.s_nDamageDay);
            writer.Write((ushort)0);
            writer.Write(skill.s_nDistanceTime);
            writer.Write(skill.s_fCooldownTime);
            writer.Write(skill.s_nCooldownDay);
            writer.Write((ushort)0);
            writer.Write(skill.s_fSkill_Velocity);
            writer.Write(skill.s_fSkill_Accel);
            writer.Write(skill.s_nSkillType);
            writer.Write(skill.s_nLimitLevel);
            writer.Write(skill.s_nSkillGroup);
            writer.Write(skill.s_nSkillRank);
            writer.Write(skill.s_nMemorySkill);
            writer.Write(skill.s_nReq_Item);
        }

        writer.Write(tamerSkills.Length);
        foreach (TamerSkillEntry tamerSkill in tamerSkills)
        {
            writer.Write(tamerSkill.s_nIndex);
            // This zero and the one after the type keep the tamer record at 36 bytes.
            writer.Write((ushort)0);
            writer.Write(tamerSkill.s_dwSkillCode);
            writer.Write(tamerSkill.s_nType);
            writer.Write((ushort)0);
            writer.Write(tamerSkill.s_dwFactor1);
            writer.Write(tamerSkill.s_dwFactor2);
            writer.Write(tamerSkill.s_dwTamer_SeqID);
            writer.Write(tamerSkill.s_dwDigimon_SeqID);
            writer.Write(tamerSkill.s_nUseState);
            writer.Write(tamerSkill.s_nUse_Are_Check);
            writer.Write(tamerSkill.s_nAvailable);
            writer.Write((ushort)0);
        }

        writer.Write(areaChecks.Length);
        foreach (AreaCheckEntry areaCheck in areaChecks)
        {
            // Checked for each record before any of its bytes are written. If it throws, the
            // records already written remain in the file, and the using declaration still disposes
            // the writer.
            if (areaCheck.s_nArea.Length != AreaCount)
            {
                throw new InvalidDataException($"AreaCheck {areaCheck.s_dwIndex} must contain exactly {AreaCount} Area values.");
            }

            writer.Write(areaCheck.s_dwIndex);
            foreach (ushort areaValue in areaCheck.s_nArea)
            {
                writer.Write(areaValue);
            }
        }
    }

    /// <summary>
    /// Reads a field of charCount UTF-16LE code units, ends the text at the first NUL and filters
    /// it to XML-legal characters. For the 32-unit name field, 64 bytes holding "Fire" followed by
    /// zeros give "Fire"; a field with no NUL keeps all 32 characters.
    /// </summary>
    private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
    {
        byte[] buffer = reader.ReadBytes(charCount * 2);
        // ReadBytes returns fewer bytes at end of stream rather than throwing, so the short read
        // is turned into an exception here.
        if (buffer.Length != charCount * 2)
        {
            throw new EndOfStreamException("Unable to read fixed-size Skill string.");
        }

        string decoded = System.Text.Encoding.Unicode.GetString(buffer);
        // Everything after the first NUL is dropped, including any non-zero bytes later in the
        // field.
        int terminatorIndex = decoded.IndexOf('\0');
        string trimmed = terminatorIndex >= 0 ? decoded[..terminatorIndex] : decoded;
        return SanitizeXmlString(trimmed);
    }

    /// <summary>
    /// Writes exactly charCount * 2 bytes. The text is truncated to charCount - 1 characters so at
    /// least one NUL always follows it. For example, a 40-character name becomes 31 characters plus
    /// one NUL, 64 bytes in total.
    /// </summary>
    private static void WriteFixedUnicodeString(BinaryWriter writer, string value, int charCount)
    {
        // A null value produces a field of all zeros.
        string safeValue = value ?? string.Empty;
        if (safeValue.Length > charCount - 1)
        {
            safeValue = safeValue[..(charCount - 1)];
        }

        // Encoding.Unicode is UTF-16LE at two bytes per code unit, so the truncated text is at
        // most (charCount - 1) * 2 bytes.
        byte[] encoded = System.Text.Encoding.Unicode.GetBytes(safeValue);
        // Growing the array fills the new tail with zeros, which gives the terminator and the
        // padding in one step.
        Array.Resize(ref encoded, charCount * 2);
        writer.Write(encoded);
    }

    /// <summary>
    /// Writes indented UTF-8 with no byte order mark. The XmlWriter is disposed when the method
    /// ends, which flushes the file.
    /// </summary>
    private static void SaveXml(string path, XElement root)
    {
        XmlWriterSettings settings = new()
        {
            Indent = true,
            Encoding = new System.Text.UTF8Encoding(false)
        };

        using XmlWriter xmlWriter = XmlWriter.Create(path, settings);
        root.Save(xmlWriter);
    }

    private static string SanitizeXmlString(string? value)
    {
        return new string((value ?? string.Empty).Where((c, i) => XmlConvert.IsXmlChar(c) || char.IsSurrogatePair(value!, i) || (i > 0 && char.IsSurrogatePair(value!, i - 1))).ToArray());
    }

    /// <summary>
    /// The numeric helpers share one pattern: a missing child throws InvalidOperationException
    /// naming it, and the text is parsed with the invariant culture. An empty element or a value
    /// outside the type's range throws from Parse.
    /// </summary>
    private static int ReadInt(XElement parent, string name)
    {
        XElement element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return int.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    private static uint ReadUInt(XElement parent, string name)
    {
        XElement element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return uint.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// For example, "-1" or "65536" here throws OverflowException.
    /// </summary>
    private static ushort ReadUShort(XElement parent, string name)
    {
        XElement element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return ushort.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    private static short ReadShort(XElement parent, string name)
    {
        XElement element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return short.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Accepts the round-trip text ExportToXml writes, such as "1.5" or "NaN".
    /// </summary>
    private static float ReadFloat(XElement parent, string name)
    {
        XElement element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return float.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Unlike the numeric helpers, a missing element is not an error and yields an empty string;
    /// the length is not checked here.
    /// </summary>
    private static string ReadString(XElement parent, string name)
    {
        XElement? element = parent.Element(name);
        return element?.Value ?? string.Empty;
    }

    /// <summary>
    /// One skill record. SkillApply has no setter and starts empty, so callers add to the list;
    /// after ReadFromBinary or ImportFromXml it holds exactly three entries.
    /// </summary>
    public sealed class SkillEntry
    {
        public uint s_dwID { get; set; }
        public string s_szName { get; set; } = string.Empty;
        public string s_szComment { get; set; } = string.Empty;
        public List<SkillApplyEntry> SkillApply { get; } = new();
        public ushort s_nLevelupPoint { get; set; }
        public ushort s_nMaxLevel { get; set; }
        public ushort s_nAttributeType { get; set; }
        public ushort s_nNatureType { get; set; }
        public ushort s_nFamilyType { get; set; }
        public ushort s_nUseHP { get; set; }
        public ushort s_nUseDS { get; set; }
        public ushort s_nIcon { get; set; }
        public ushort s_nTarget { get; set; }
        public ushort s_nAttType { get; set; }
        public float s_fAttRange { get; set; }
        public float s_fAttRange_MinDmg { get; set; }
        public float s_fAttRange_NorDmg { get; set; }
        public float s_fAttRange_MaxDmg { get; set; }
        public ushort s_nAttSphere { get; set; }
        public float s_fCastingTime { get; set; }
        public float s_fDamageTime { get; set; }
        public ushort s_nDamageDay { get; set; }
        public float s_nDistanceTime { get; set; }
        public float s_fCooldownTime { get; set; }
        public ushort s_nCooldownDay { get; set; }
        public float s_fSkill_Velocity { get; set; }
        public float s_fSkill_Accel { get; set; }
        public ushort s_nSkillType { get; set; }
        public ushort s_nLimitLevel { get; set; }
        public ushort s_nSkillGroup { get; set; }
        public ushort s_nSkillRank { get; set; }
        public ushort s_nMemorySkill { get; set; }
        public ushort s_nReq_Item { get; set; }
    }

    /// <summary>
    /// One apply block. A new instance is all zero, which is what the binary writer and the XML
    /// padding use for unused blocks.
    /// </summary>
    public sealed class SkillApplyEntry
    {
        public int s_nA { get; set; }
        public int s_nInvoke_Rate { get; set; }
        public int s_nB { get; set; }
        public int s_nC { get; set; }
        public ushort s_nBuffCode { get; set; }
        public ushort s_nID { get; set; }
        public short s_nIncrease_B_Point { get; set; }
    }

    /// <summary>
    /// One tamer record without its two-byte gaps, which exist only in the binary form.
    /// </summary>
    public sealed class TamerSkillEntry
    {
        public ushort s_nIndex { get; set; }
        public uint s_dwSkillCode { get; set; }
        public ushort s_nType { get; set; }
        public uint s_dwFactor1 { get; set; }
        public uint s_dwFactor2 { get; set; }
        public uint s_dwTamer_SeqID { get; set; }
        public uint s_dwDigimon_SeqID { get; set; }
        public ushort s_nUseState { get; set; }
        public ushort s_nUse_Are_Check { get; set; }
        public ushort s_nAvailable { get; set; }
    }

    /// <summary>
    /// The default array holds AreaCount zeros, but the setter accepts any length; ImportFromXml
    /// and WriteToBinary reject any other length.
    /// </summary>
    public sealed class AreaCheckEntry
    {
        public uint s_dwIndex { get; set; }
        public ushort[] s_nArea { get; set; } = new ushort[AreaCount];
    }
}
