/*
 * Converts one headerless binary of twelve sections into twelve XML files, one per section, and
 * back. ReadFromBinary fills a Package section by section in file order and rejects trailing
 * bytes. ExportToXml writes each section to its own file in a folder, and ImportFromXml loads all
 * twelve files to rebuild a Package. WriteToBinary then writes that Package in the read order with
 * the same field widths. ReadList, ReadArray and WriteList give each list its Int32 count, and
 * Number and the parse helpers keep all XML text culture-invariant. mapcount and nSubCount never
 * appear in the XML and are rebuilt from list lengths on import.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the base table package to twelve XML files and back, one file per section. The binary
/// has no header; its sections follow one another in this order, each list as an Int32 count and
/// its records, each field little-endian and Int32 unless its width is named:
/// tamer rows (model, Id, Level UInt16, Exp Int64, Hp, Ds, At, then De, Ev, Ct, Ht, Ms UInt16);
/// digimon rows (the same, then Unknow1 and Unknow2 UInt16);
/// map rows (s_nMapID, s_nShoutSec, then s_bEnableCheckMacro and unk UInt16);
/// jump boosters (dwItemID, mapcount, that many map ids, teste);
/// party (one float, no count); guild rows (eleven fields, s_nFame UInt32);
/// limit (four UInt16, two Int32, no count);
/// store (three floats, no count, then its item list: s_nItemID, s_nDigimonID, s_fScale float,
/// s_nSlotCount, s_szFileName); penalty rows (three fields);
/// evolution apply rows (EvolutionType, EvolutionName, EvolutionApplyValue, NameSize);
/// max skill rows (nEvoType, s_SkillExpStartLv, nSubCount, that many levels);
/// expansion rows (nOpenItemSubType, nExpansionRank, a list of evolution types).
/// </summary>
public static class DMBasePackage
{
    /// <summary>
    /// EvolutionName and s_szFileName are fixed UTF-16 fields of this many code units, 128 bytes.
    /// Their data classes name no width; 64 is the width of the sibling packages' name fields.
    /// </summary>
    private const int TextCharCount = 64;

    /// <summary>
    /// Reads the file front to back in one pass, with no seeking. The length check after the
    /// initializer is the only guard against a file whose sections parse but leave bytes over.
    /// </summary>
    public static Package ReadFromBinary(string inputPath)
    {
        // The reader owns the FileStream and disposes it on return. FileShare.Read lets other
        // readers open the file at the same time.
        using var reader = new BinaryReader(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read));

        // Object initializers run in the order written, and that order is the file's section
        // order; a negative count fails at the array allocation, and a short file throws
        // EndOfStreamException.
        var package = new Package
        {
            TamerBaseInfos = ReadList(reader, r => new TamerBaseInfo
            {
                characterModel = (BaseInfoCharacterModel)r.ReadInt32(),
                Id = r.ReadInt32(),
                Level = r.ReadUInt16(),
                Exp = r.ReadInt64(),
                Hp = r.ReadInt32(),
                Ds = r.ReadInt32(),
                At = r.ReadInt32(),
                De = r.ReadUInt16(),
                Ev = r.ReadUInt16(),
                Ct = r.ReadUInt16(),
                Ht = r.ReadUInt16(),
                Ms = r.ReadUInt16()
            }),
            DigimonBaseInfos = ReadList(reader, r => new DigiBaseInfo
            {
                digimonModel = (BaseInfoDigimonModel)r.ReadInt32(),
                Id = r.ReadInt32(),
                Level = r.ReadUInt16(),
                Exp = r.ReadInt64(),
                Hp = r.ReadInt32(),
                Ds = r.ReadInt32(),
                At = r.ReadInt32(),
                De = r.ReadUInt16(),
                Ev = r.ReadUInt16(),
                Ct = r.ReadUInt16(),
                Ht = r.ReadUInt16(),
                Ms = r.ReadUInt16(),
                Unknow1 = r.ReadUInt16(),
                Unknow2 = r.ReadUInt16()
            }),
            MapInfos = ReadList(reader, r => new CsBaseMapInfo
            {
                s_nMapID = r.ReadInt32(),
                s_nShoutSec = r.ReadInt32(),
                s_bEnableCheckMacro = r.ReadUInt16(),
                unk = r.ReadUInt16()
            }),
            JumpBoosters = ReadList(reader, r =>
            {
                // mapcount is the length of the next read, so it has to be in the record before
                // the map ids are read.
                var booster = new Jumpbooster { dwItemID = r.ReadInt32(), mapcount = r.ReadInt32() };
                // Reads exactly mapcount Int32 ids: with mapcount 3, 12 bytes follow before teste.
                // A count of 0 reads nothing.
                booster.dwMapID = ReadArray(r, booster.mapcount, x => x.ReadInt32());
                booster.teste = r.ReadInt32();
                return booster;
            }),
            Party = new Party { distc = reader.ReadSingle() },
            Guilds = ReadList(reader, r => new Guild
            {
                s_nLevel = r.ReadInt32(),
                s_nFame = r.ReadUInt32(),
                s_nItemNo1 = r.ReadInt32(),
                s_nItemCount1 = r.ReadInt32(),
                s_nItemNo2 = r.ReadInt32(),
                s_nItemCount2 = r.ReadInt32(),
                s_nMasterLevel = r.ReadInt32(),
                s_nNeedPerson = r.ReadInt32(),
                s_nMaxGuildPerson = r.ReadInt32(),
                s_nIncMember = r.ReadInt32(),
                s_nMaxGuild2Master = r.ReadInt32()
            }),
            Limit = new Limit
            {
                s_nMaxTacticsHouse = reader.ReadUInt16(),
                s_nMaxWareHouse = reader.ReadUInt16(),
                s_nUnionStore = reader.ReadUInt16(),
                s_nMaxShareStash = reader.ReadUInt16(),
                s_nConsume_XG = reader.ReadInt32(),
                s_nCharge_XG = reader.ReadInt32()
            },
            Store = new Store
            {
                s_fPerson_Charge = reader.ReadSingle(),
                s_fEmployment_Charge = reader.ReadSingle(),
                s_fStoreDist = reader.ReadSingle(),
                StoreItems = ReadList(reader, r => new StoreItems
                {
                    s_nItemID = r.ReadInt32(),
                    s_nDigimonID = r.ReadInt32(),
                    s_fScale = r.ReadSingle(),
                    s_nSlotCount = r.ReadInt32(),
                    s_szFileName = ReadFixedUnicodeString(r, TextCharCount)
                }).ToList()
            },
            PaneltyInfos = ReadList(reader, r => new PaneltyInfo
            {
                s_nPaneltyLevel = r.ReadInt32(),
                s_nExp = r.ReadInt32(),
                s_nDrop = r.ReadInt32()
            }),
            EvolutionBaseApplies = ReadList(reader, r => new EvolutionBaseApply
            {
                EvolutionType = r.ReadInt32(),
                EvolutionName = ReadFixedUnicodeString(r, TextCharCount),
                EvolutionApplyValue = r.ReadInt32(),
                NameSize = r.ReadInt32()
            }),
            EvoMaxSkillLevels = ReadList(reader, r =>
            {
                // nSubCount is a field of the row rather than a prefix read by ReadList. It is
                // read here and then used as the length of s_SkillMaxLvs.
                var level = new DigimonEvoMaxSkillLevel { nEvoType = r.ReadInt32(), s_SkillExpStartLv = r.ReadInt32(), nSubCount = r.ReadInt32() };
                level.s_SkillMaxLvs = ReadArray(r, level.nSubCount, x => x.ReadInt32());
                return level;
            }),
            ExpansionConditions = ReadList(reader, r => new ExpansionCondition
            {
                nOpenItemSubType = r.ReadInt32(),
                nExpansionRank = r.ReadInt32(),
                nEvoType = ReadList(r, x => x.ReadInt32())
            })
        };

        // Position equals Length only when every section took exactly its bytes. With 6 bytes left
        // after ExpansionConditions, the message names 6.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"DMBase.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return package;
    }

    /// <summary>
    /// Writes each section to its own file, one after another. A failure partway leaves the files
    /// before it written and the later ones as they were.
    /// </summary>
    public static void ExportToXml(string outputDirectory, Package package)
    {
        // Creates the folder and any missing parents. An existing folder is kept, and files of the
        // same names in it are replaced.
        Directory.CreateDirectory(outputDirectory);

        // The model goes through Number, so it is written as its enum member name. A row whose
        // model is null throws at .Value.
        SaveXml(Path.Combine(outputDirectory, "TamerBaseInfo.xml"), new XElement(
            "TamerBaseInfos",
            package.TamerBaseInfos.Select(row => new XElement(
                "TamerBaseInfo",
                Number("characterModel", row.characterModel!.Value),
                Number("Id", row.Id),
                Number("Level", row.Level),
                Number("Exp", row.Exp),
                Number("Hp", row.Hp),
                Number("Ds", row.Ds),
                Number("At", row.At),
                Number("De", row.De),
                Number("Ev", row.Ev),
                Number("Ct", row.Ct),
                Number("Ht", row.Ht),
                Number("Ms", row.Ms)))));

        // Same fields as the tamer rows, plus Unknow1 and Unknow2 at the end, matching the binary
        // order.
        SaveXml(Path.Combine(outputDirectory, "DigimonBaseInfo.xml"), new XElement(
            "DigimonBaseInfos",
            package.DigimonBaseInfos.Select(row => new XElement(
                "DigimonBaseInfo",
                Number("digimonModel", row.digimonModel!.Value),
                Number("Id", row.Id),
                Number("Level", row.Level),
                Number("Exp", row.Exp),
                Number("Hp", row.Hp),
                Number("Ds", row.Ds),
                Number("At", row.At),
                Number("De", row.De),
                Number("Ev", row.Ev),
                Number("Ct", row.Ct),
                Number("Ht", row.Ht),
                Number("Ms", row.Ms),
                Number("Unknow1", row.Unknow1),
                Number("Unknow2", row.Unknow2)))));

        // Written in binary field order, although ImportFromXml finds each field by name, so the
        // order of child elements does not matter on import.
        SaveXml(Path.Combine(outputDirectory, "CsBaseMapInfo.xml"), new XElement(
            "CsBaseMapInfos",
            package.MapInfos.Select(row => new XElement(
                "CsBaseMapInfo",
                Number("s_nMapID", row.s_nMapID),
                Number("s_nShoutSec", row.s_nShoutSec),
                Number("s_bEnableCheckMacro", row.s_bEnableCheckMacro),
                Number("unk", row.unk)))));

        // mapcount is left out. ImportFromXml sets it to the number of MapId elements inside Maps.
        SaveXml(Path.Combine(outputDirectory, "JumpBooster.xml"), new XElement(
            "JumpBoosters",
            package.JumpBoosters.Select(row => new XElement(
                "JumpBooster",
                Number("dwItemID", row.dwItemID),
                new XElement("Maps", row.dwMapID.Select(mapId => Number("MapId", mapId))),
                Number("teste", row.teste)))));

        // Party is a single value, so its root element holds distc directly, with no row element.
        SaveXml(Path.Combine(outputDirectory, "Party.xml"), new XElement("Party", Number("distc", package.Party.distc)));

        // s_nFame, the one UInt32 in the row, comes back through uint.Parse, so an edited negative
        // fame throws OverflowException on import.
        SaveXml(Path.Combine(outputDirectory, "Guild.xml"), new XElement(
            "Guilds",
            package.Guilds.Select(row => new XElement(
                "Guild",
                Number("s_nLevel", row.s_nLevel),
                Number("s_nFame", row.s_nFame),
                Number("s_nItemNo1", row.s_nItemNo1),
                Number("s_nItemCount1", row.s_nItemCount1),
                Number("s_nItemNo2", row.s_nItemNo2),
                Number("s_nItemCount2", row.s_nItemCount2),
                Number("s_nMasterLevel", row.s_nMasterLevel),
                Number("s_nNeedPerson", row.s_nNeedPerson),
                Number("s_nMaxGuildPerson", row.s_nMaxGuildPerson),
                Number("s_nIncMember", row.s_nIncMember),
                Number("s_nMaxGuild2Master", row.s_nMaxGuild2Master)))));

        // Limit is a single record too. Its fields sit straight under the root, which is where
        // ImportFromXml reads them.
        var limit = package.Limit;
        SaveXml(Path.Combine(outputDirectory, "Limit.xml"), new XElement(
            "Limit",
            Number("s_nMaxTacticsHouse", limit.s_nMaxTacticsHouse),
            Number("s_nMaxWareHouse", limit.s_nMaxWareHouse),
            Number("s_nUnionStore", limit.s_nUnionStore),
            Number("s_nMaxShareStash", limit.s_nMaxShareStash),
            Number("s_nConsume_XG", limit.s_nConsume_XG),
            Number("s_nCharge_XG", limit.s_nCharge_XG)));

        // s_szFileName is written as the text ReadFixedUnicodeString returned, without its NUL
        // padding. A null name becomes an empty element.
        var store = package.Store;
        SaveXml(Path.Combine(outputDirectory, "Store.xml"), new XElement(
            "Store",
            Number("s_fPerson_Charge", store.s_fPerson_Charge),
            Number("s_fEmployment_Charge", store.s_fEmployment_Charge),
            Number("s_fStoreDist", store.s_fStoreDist),
            new XElement(
                "StoreItems",
                store.StoreItems.Select(item => new XElement(
                    "StoreItem",
                    Number("s_nItemID", item.s_nItemID),
                    Number("s_nDigimonID", item.s_nDigimonID),
                    Number("s_fScale", item.s_fScale),
                    Number("s_nSlotCount", item.s_nSlotCount),
                    new XElement("s_szFileName", item.s_szFileName ?? string.Empty))))));

        // Three Int32 fields per row. On import, each is required and parsed by ReadInt.
        SaveXml(Path.Combine(outputDirectory, "PaneltyInfo.xml"), new XElement(
            "PaneltyInfos",
            package.PaneltyInfos.Select(row => new XElement(
                "PaneltyInfo",
                Number("s_nPaneltyLevel", row.s_nPaneltyLevel),
                Number("s_nExp", row.s_nExp),
                Number("s_nDrop", row.s_nDrop)))));

        // NameSize is written as read, beside the name; nothing here derives it from the name.
        SaveXml(Path.Combine(outputDirectory, "EvolutionBaseApply.xml"), new XElement(
            "EvolutionBaseApplies",
            package.EvolutionBaseApplies.Select(row => new XElement(
                "EvolutionBaseApply",
                Number("EvolutionType", row.EvolutionType),
                new XElement("EvolutionName", row.EvolutionName ?? string.Empty),
                Number("EvolutionApplyValue", row.EvolutionApplyValue),
                Number("NameSize", row.NameSize)))));

        // nSubCount is left out, as mapcount is for boosters. The count of SkillMaxLv elements
        // stands in for it on import.
        SaveXml(Path.Combine(outputDirectory, "DigimonEvoMaxSkill.xml"), new XElement(
            "DigimonEvoMaxSkills",
            package.EvoMaxSkillLevels.Select(row => new XElement(
                "DigimonEvoMaxSkill",
                Number("nEvoType", row.nEvoType),
                Number("s_SkillExpStartLv", row.s_SkillExpStartLv),
                new XElement("SkillMaxLvs", row.s_SkillMaxLvs.Select(level => Number("SkillMaxLv", level)))))));

        // The evolution types are a counted list in the binary, so the EvoType elements are all
        // the XML needs to rebuild both the list and its count.
        SaveXml(Path.Combine(outputDirectory, "ExpansionData.xml"), new XElement(
            "ExpansionData",
            package.ExpansionConditions.Select(row => new XElement(
                "ExpansionCondition",
                Number("nOpenItemSubType", row.nOpenItemSubType),
                Number("nExpansionRank", row.nExpansionRank),
                new XElement("EvoTypes", row.nEvoType.Select(evoType => Number("EvoType", evoType)))))));
    }

    /// <summary>
    /// Root element names are not checked. Only children with the expected row names are read, and
    /// others are skipped. A missing scalar field throws through ReadValue, while a missing Maps,
    /// SkillMaxLvs, EvoTypes or StoreItems element gives an empty list.
    /// </summary>
    public static Package ImportFromXml(string inputDirectory)
    {
        // All twelve files are loaded before any row is parsed, so a missing or malformed file
        // throws before anything is built. Root is non-null for any document XDocument.Load
        // accepts.
        var tamers = XDocument.Load(Path.Combine(inputDirectory, "TamerBaseInfo.xml")).Root!;
        var digimons = XDocument.Load(Path.Combine(inputDirectory, "DigimonBaseInfo.xml")).Root!;
        var maps = XDocument.Load(Path.Combine(inputDirectory, "CsBaseMapInfo.xml")).Root!;
        var boosters = XDocument.Load(Path.Combine(inputDirectory, "JumpBooster.xml")).Root!;
        var party = XDocument.Load(Path.Combine(inputDirectory, "Party.xml")).Root!;
        var guilds = XDocument.Load(Path.Combine(inputDirectory, "Guild.xml")).Root!;
        var limit = XDocument.Load(Path.Combine(inputDirectory, "Limit.xml")).Root!;
        var store = XDocument.Load(Path.Combine(inputDirectory, "Store.xml")).Root!;
        var penalties = XDocument.Load(Path.Combine(inputDirectory, "PaneltyInfo.xml")).Root!;
        var applies = XDocument.Load(Path.Combine(inputDirectory, "EvolutionBaseApply.xml")).Root!;
        var maxSkills = XDocument.Load(Path.Combine(inputDirectory, "DigimonEvoMaxSkill.xml")).Root!;
        var expansions = XDocument.Load(Path.Combine(inputDirectory, "ExpansionData.xml")).Root!;

        // Every Select is materialised with ToArray or ToList inside the initializer, so each
        // parse error surfaces here, not later when the Package is written.
        return new Package
        {
            TamerBaseInfos = tamers.Elements("TamerBaseInfo").Select(e => new TamerBaseInfo
            {
                characterModel = ReadEnum<BaseInfoCharacterModel>(e, "characterModel"),
                Id = ReadInt(e, "Id"),
                Level = ReadUShort(e, "Level"),
                Exp = long.Parse(ReadValue(e, "Exp"), CultureInfo.InvariantCulture),
                Hp = ReadInt(e, "Hp"),
                Ds = ReadInt(e, "Ds"),
                At = ReadInt(e, "At"),
                De = ReadUShort(e, "De"),
                Ev = ReadUShort(e, "Ev"),
                Ct = ReadUShort(e, "Ct"),
                Ht = ReadUShort(e, "Ht"),
                Ms = ReadUShort(e, "Ms")
            }).ToArray(),
            DigimonBaseInfos = digimons.Elements("DigimonBaseInfo").Select(e => new DigiBaseInfo
            {
                digimonModel = ReadEnum<BaseInfoDigimonModel>(e, "digimonModel"),
                Id = ReadInt(e, "Id"),
                Level = ReadUShort(e, "Level"),
                Exp = long.Parse(ReadValue(e, "Exp"), CultureInfo.InvariantCulture),
                Hp = ReadInt(e, "Hp"),
                Ds = ReadInt(e, "Ds"),
                At = ReadInt(e, "At"),
                De = ReadUShort(e, "De"),
                Ev = ReadUShort(e, "Ev"),
                Ct = ReadUShort(e, "Ct"),
                Ht = ReadUShort(e, "Ht"),
                Ms = ReadUShort(e, "Ms"),
                Unknow1 = ReadUShort(e, "Unknow1"),
                Unknow2 = ReadUShort(e, "Unknow2")
            }).ToArray(),
            MapInfos = maps.Elements("CsBaseMapInfo").Select(e => new CsBaseMapInfo
            {
                s_nMapID = ReadInt(e, "s_nMapID"),
                s_nShoutSec = ReadInt(e, "s_nShoutSec"),
                s_bEnableCheckMacro = ReadUShort(e, "s_bEnableCheckMacro"),
                unk = ReadUShort(e, "unk")
            }).ToArray(),
            JumpBoosters = boosters.Elements("JumpBooster").Select(e =>
            {
                // mapcount is taken from the ids found, so an edited Maps list stays consistent
                // with its count. A booster with no Maps element gets mapcount 0 and no ids.
                var mapIds = ReadInts(e, "Maps", "MapId");
                return new Jumpbooster { dwItemID = ReadInt(e, "dwItemID"), mapcount = mapIds.Length, dwMapID = mapIds, teste = ReadInt(e, "teste") };
            }).ToArray(),
            Party = new Party { distc = ReadFloat(party, "distc") },
            Guilds = guilds.Elements("Guild").Select(e => new Guild
            {
                s_nLevel = ReadInt(e, "s_nLevel"),
                s_nFame = uint.Parse(ReadValue(e, "s_nFame"), CultureInfo.InvariantCulture),
                s_nItemNo1 = ReadInt(e, "s_nItemNo1"),
                s_nItemCount1 = ReadInt(e, "s_nItemCount1"),
                s_nItemNo2 = ReadInt(e, "s_nItemNo2"),
                s_nItemCount2 = ReadInt(e, "s_nItemCount2"),
                s_nMasterLevel = ReadInt(e, "s_nMasterLevel"),
                s_nNeedPerson = ReadInt(e, "s_nNeedPerson"),
                s_nMaxGuildPerson = ReadInt(e, "s_nMaxGuildPerson"),
                s_nIncMember = ReadInt(e, "s_nIncMember"),
                s_nMaxGuild2Master = ReadInt(e, "s_nMaxGuild2Master")
            }).ToArray(),
            Limit = new Limit
            {
                s_nMaxTacticsHouse = ReadUShort(limit, "s_nMaxTacticsHouse"),
                s_nMaxWareHouse = ReadUShort(limit, "s_nMaxWareHouse"),
                s_nUnionStore = ReadUShort(limit, "s_nUnionStore"),
                s_nMaxShareStash = ReadUShort(limit, "s_nMaxShareStash"),
                s_nConsume_XG = ReadInt(limit, "s_nConsume_XG"),
                s_nCharge_XG = ReadInt(limit, "s_nCharge_XG")
            },
            Store = new Store
            {
                s_fPerson_Charge = ReadFloat(store, "s_fPerson_Charge"),
                s_fEmployment_Charge = ReadFloat(store, "s_fEmployment_Charge"),
                s_fStoreDist = ReadFloat(store, "s_fStoreDist"),
                StoreItems = store.Element("StoreItems")?.Elements("StoreItem").Select(e => new StoreItems
                {
                    s_nItemID = ReadInt(e, "s_nItemID"),
                    s_nDigimonID = ReadInt(e, "s_nDigimonID"),
                    s_fScale = ReadFloat(e, "s_fScale"),
                    s_nSlotCount = ReadInt(e, "s_nSlotCount"),
                    s_szFileName = ReadValue(e, "s_szFileName")
                }).ToList() ?? []
            },
            PaneltyInfos = penalties.Elements("PaneltyInfo").Select(e => new PaneltyInfo
            {
                s_nPaneltyLevel = ReadInt(e, "s_nPaneltyLevel"),
                s_nExp = ReadInt(e, "s_nExp"),
                s_nDrop = ReadInt(e, "s_nDrop")
            }).ToArray(),
            EvolutionBaseApplies = applies.Elements("EvolutionBaseApply").Select(e => new EvolutionBaseApply
            {
                EvolutionType = ReadInt(e, "EvolutionType"),
                EvolutionName = ReadValue(e, "EvolutionName"),
                EvolutionApplyValue = ReadInt(e, "EvolutionApplyValue"),
                NameSize = ReadInt(e, "NameSize")
            }).ToArray(),
            EvoMaxSkillLevels = maxSkills.Elements("DigimonEvoMaxSkill").Select(e =>
            {
                // nSubCount likewise equals the number of SkillMaxLv elements, or 0 when
                // SkillMaxLvs is absent.
                var levels = ReadInts(e, "SkillMaxLvs", "SkillMaxLv");
                return new DigimonEvoMaxSkillLevel { nEvoType = ReadInt(e, "nEvoType"), s_SkillExpStartLv = ReadInt(e, "s_SkillExpStartLv"), nSubCount = levels.Length, s_SkillMaxLvs = levels };
            }).ToArray(),
            ExpansionConditions = expansions.Elements("ExpansionCondition").Select(e => new ExpansionCondition
            {
                nOpenItemSubType = ReadInt(e, "nOpenItemSubType"),
                nExpansionRank = ReadInt(e, "nExpansionRank"),
                nEvoType = ReadInts(e, "EvoTypes", "EvoType")
            }).ToArray()
        };
    }

    /// <summary>
    /// FileMode.Create empties an existing file before the first write. An exception partway, such
    /// as a null model at .Value, leaves a partial binary.
    /// </summary>
    public static void WriteToBinary(string outputPath, Package package)
    {
        // Creates the BIN folder, or any other parent of outputPath, when it does not exist yet.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

        // FileShare.None keeps other handles off the file until the writer is disposed at the end
        // of the method.
        using var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None));

        // Same order and widths as ReadFromBinary; every count is taken from its list, so mapcount
        // and nSubCount always match the ids written after them.
        WriteList(writer, package.TamerBaseInfos, row =>
        {
            // The enum is cast to int so it takes 4 bytes, matching ReadInt32 on the read side.
            writer.Write((int)row.characterModel!.Value);
            writer.Write(row.Id);
            // Each Write overload is chosen from the property's declared type, so the width
            // written follows that type. Changing a property's type changes the file layout.
            writer.Write(row.Level);
            writer.Write(row.Exp);
            writer.Write(row.Hp);
            writer.Write(row.Ds);
            writer.Write(row.At);
            writer.Write(row.De);
            writer.Write(row.Ev);
            writer.Write(row.Ct);
            writer.Write(row.Ht);
            writer.Write(row.Ms);
        });
        WriteList(writer, package.DigimonBaseInfos, row =>
        {
            // Same 4-byte cast as the tamer model. Unknow1 and Unknow2 close the row, as in the
            // read.
            writer.Write((int)row.digimonModel!.Value);
            writer.Write(row.Id);
            writer.Write(row.Level);
            writer.Write(row.Exp);
            writer.Write(row.Hp);
            writer.Write(row.Ds);
            writer.Write(row.At);
            writer.Write(row.De);
            writer.Write(row.Ev);
            writer.Write(row.Ct);
            writer.Write(row.Ht);
            writer.Write(row.Ms);
            writer.Write(row.Unknow1);
            writer.Write(row.Unknow2);
        });
        // Four fields per map row, in the read order, after the list's Int32 count.
        WriteList(writer, package.MapInfos, row =>
        {
            writer.Write(row.s_nMapID);
            writer.Write(row.s_nShoutSec);
            writer.Write(row.s_bEnableCheckMacro);
            writer.Write(row.unk);
        });
        WriteList(writer, package.JumpBoosters, row =>
        {
            writer.Write(row.dwItemID);
            // With T as int, writer.Write binds to Write(int), so each map id takes 4 bytes after
            // the count WriteList takes from dwMapID.
            WriteList(writer, row.dwMapID, writer.Write);
            writer.Write(row.teste);
        });
        // Party's single float has no count before it, so both read and write rely on position
        // alone.
        writer.Write(package.Party.distc);
        // Eleven fields per guild row, s_nFame second, in the read order.
        WriteList(writer, package.Guilds, row =>
        {
            writer.Write(row.s_nLevel);
            writer.Write(row.s_nFame);
            writer.Write(row.s_nItemNo1);
            writer.Write(row.s_nItemCount1);
            writer.Write(row.s_nItemNo2);
            writer.Write(row.s_nItemCount2);
            writer.Write(row.s_nMasterLevel);
            writer.Write(row.s_nNeedPerson);
            writer.Write(row.s_nMaxGuildPerson);
            writer.Write(row.s_nIncMember);
            writer.Write(row.s_nMaxGuild2Master);
        });
        // Limit's six fields go out in read order, with no count.
        writer.Write(package.Limit.s_nMaxTacticsHouse);
        writer.Write(package.Limit.s_nMaxWareHouse);
        writer.Write(package.Limit.s_nUnionStore);
        writer.Write(package.Limit.s_nMaxShareStash);
        writer.Write(package.Limit.s_nConsume_XG);
        writer.Write(package.Limit.s_nCharge_XG);
        // The three Store floats follow Limit directly and come before the item list's count.
        writer.Write(package.Store.s_fPerson_Charge);
        writer.Write(package.Store.s_fEmployment_Charge);
        writer.Write(package.Store.s_fStoreDist);
        // StoreItems is a List, which WriteList takes through IReadOnlyCollection like the arrays.
        WriteList(writer, package.Store.StoreItems, item =>
        {
            writer.Write(item.s_nItemID);
            writer.Write(item.s_nDigimonID);
            writer.Write(item.s_fScale);
            writer.Write(item.s_nSlotCount);
            // Always 128 bytes, 64 UTF-16 units: a 10-character name is followed by 54 NUL units.
            WriteFixedUnicodeString(writer, item.s_szFileName, TextCharCount);
        });
        WriteList(writer, package.PaneltyInfos, row =>
        {
            writer.Write(row.s_nPaneltyLevel);
            writer.Write(row.s_nExp);
            writer.Write(row.s_nDrop);
        });
        WriteList(writer, package.EvolutionBaseApplies, row =>
        {
            writer.Write(row.EvolutionType);
            // The name takes the same fixed 128-byte slot, so EvolutionApplyValue always starts
            // 132 bytes into the row, after the 4-byte EvolutionType.
            WriteFixedUnicodeString(writer, row.EvolutionName, TextCharCount);
            writer.Write(row.EvolutionApplyValue);
            writer.Write(row.NameSize);
        });
        WriteList(writer, package.EvoMaxSkillLevels, row =>
        {
            writer.Write(row.nEvoType);
            writer.Write(row.s_SkillExpStartLv);
            WriteList(writer, row.s_SkillMaxLvs, writer.Write);
        });
        // Each ExpansionCondition row ends with its evolution-type list. An empty list writes only
        // a 0 count, 4 bytes.
        WriteList(writer, package.ExpansionConditions, row =>
        {
            writer.Write(row.nOpenItemSubType);
            writer.Write(row.nExpansionRank);
            WriteList(writer, row.nEvoType, writer.Write);
        });
    }

    /// <summary>
    /// The Int32 count is read before any item, so it always sits directly in front of its records.
    /// </summary>
    private static T[] ReadList<T>(BinaryReader reader, Func<BinaryReader, T> read) => ReadArray(reader, reader.ReadInt32(), read);

    /// <summary>
    /// Called directly where the count is a field of the record rather than a prefix, as for
    /// mapcount and nSubCount. A count of 0 returns an empty array without reading.
    /// </summary>
    private static T[] ReadArray<T>(BinaryReader reader, int count, Func<BinaryReader, T> read)
    {
        // new T[count] with a negative count throws OverflowException before any record is read.
        var items = new T[count];
        for (var i = 0; i < count; i++)
            items[i] = read(reader);
        return items;
    }

    /// <summary>
    /// Arrays and List&lt;T&gt; both implement IReadOnlyCollection&lt;T&gt;, so the array sections
    /// and StoreItems share this writer. items.Count goes out as an Int32.
    /// </summary>
    private static void WriteList<T>(BinaryWriter writer, IReadOnlyCollection<T> items, Action<T> write)
    {
        // The count goes out before the items, matching ReadList, which reads the count first.
        writer.Write(items.Count);
        foreach (var item in items)
            write(item);
    }

    /// <summary>
    /// The text is cut at the first NUL, so the padding does not go into the XML.
    /// </summary>
    private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
    {
        // Takes charCount * 2 bytes, 128 for 64 units, whatever the text inside. Encoding.Unicode
        // decodes them as little-endian UTF-16.
        var text = Encoding.Unicode.GetString(reader.ReadBytes(charCount * 2));
        // Everything from the first NUL on is dropped: a slot holding "Ab", NUL, "Cd" comes back
        // as "Ab", and the "Cd" part is written back as NULs. With no NUL in the slot, all 64
        // units are kept.
        var terminator = text.IndexOf('\0');
        return terminator >= 0 ? text.Substring(0, terminator) : text;
    }

    /// <summary>
    /// Longer text is cut to charCount units and shorter text is NUL-padded, so the field is always
    /// charCount * 2 bytes.
    /// </summary>
    private static void WriteFixedUnicodeString(BinaryWriter writer, string? value, int charCount)
    {
        // A null value writes a slot of 64 NUL units, the same as an empty string.
        var text = value ?? string.Empty;
        // Each char goes out as a ushort, little-endian UTF-16; BinaryWriter.Write(char) would
        // encode it as UTF-8 instead.
        for (var i = 0; i < charCount; i++)
            writer.Write((ushort)(i < text.Length ? text[i] : '\0'));
    }

    /// <summary>
    /// Floats use "R" so they come back bit for bit; enums give their name, or the number when no
    /// member has that value.
    /// </summary>
    private static XElement Number(string name, IFormattable value) =>
        new(name, value.ToString(value is float ? "R" : null, CultureInfo.InvariantCulture));

    /// <summary>
    /// All twelve files use these settings: indentation, and UTF-8 with no byte-order mark.
    /// </summary>
    private static void SaveXml(string path, XElement root)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false)
        };

        // XmlWriter.Create replaces any file at path. The writer is disposed when SaveXml returns,
        // which flushes and closes the file.
        using var writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }

    /// <summary>
    /// Every field is required; a missing element throws with the element and parent names instead
    /// of being read as zero.
    /// </summary>
    private static string ReadValue(XElement parent, string name) =>
        (string?)parent.Element(name) ?? throw new InvalidDataException($"Missing XML element '{name}' under '{parent.Name}'.");

    /// <summary>
    /// int.Parse with the invariant culture accepts a leading sign and surrounding white space. An
    /// empty element throws FormatException, and a value past Int32's range throws
    /// OverflowException.
    /// </summary>
    private static int ReadInt(XElement element, string name) =>
        int.Parse(ReadValue(element, name), CultureInfo.InvariantCulture);

    /// <summary>
    /// ushort.Parse rejects negatives and anything above 65535 with OverflowException, so an edited
    /// 70000 fails here rather than wrapping.
    /// </summary>
    private static ushort ReadUShort(XElement element, string name) =>
        ushort.Parse(ReadValue(element, name), CultureInfo.InvariantCulture);

    /// <summary>
    /// Parses the "R" text that Number wrote, giving back the same float bits, since both sides use
    /// the invariant culture.
    /// </summary>
    private static float ReadFloat(XElement element, string name) =>
        float.Parse(ReadValue(element, name), CultureInfo.InvariantCulture);

    /// <summary>
    /// A member name or a plain number; text that is neither throws ArgumentException.
    /// </summary>
    private static T ReadEnum<T>(XElement element, string name) where T : struct =>
        (T)Enum.Parse(typeof(T), ReadValue(element, name));

    /// <summary>
    /// The list element may be absent, giving an empty array. Each item inside must parse, though:
    /// an empty MapId element throws FormatException.
    /// </summary>
    private static int[] ReadInts(XElement element, string listName, string itemName) =>
        element.Element(listName)?.Elements(itemName).Select(item => int.Parse(item.Value, CultureInfo.InvariantCulture)).ToArray() ?? [];

    /// <summary>
    /// The whole package in file order; Party, Limit and Store are single records with no count.
    /// </summary>
    public sealed class Package
    {
        /// <summary>
        /// Each list section defaults to an empty array, so a section left unset writes a count of
        /// 0 instead of failing.
        /// </summary>
        public TamerBaseInfo[] TamerBaseInfos { get; set; } = [];
        public DigiBaseInfo[] DigimonBaseInfos { get; set; } = [];
        public CsBaseMapInfo[] MapInfos { get; set; } = [];
        public Jumpbooster[] JumpBoosters { get; set; } = [];
        /// <summary>
        /// Party, Limit and Store default to new instances, so a Package built without them still
        /// has records whose fields can be written.
        /// </summary>
        public Party Party { get; set; } = new();
        public Guild[] Guilds { get; set; } = [];
        public Limit Limit { get; set; } = new();
        public Store Store { get; set; } = new();
        public PaneltyInfo[] PaneltyInfos { get; set; } = [];
        public EvolutionBaseApply[] EvolutionBaseApplies { get; set; } = [];
        public DigimonEvoMaxSkillLevel[] EvoMaxSkillLevels { get; set; } = [];
        public ExpansionCondition[] ExpansionConditions { get; set; } = [];
    }
}
