/*
 * Converts an NPC table between a little-endian binary file and three XML files (NPCs, model
 * infos, events), using the nested PackageData classes as the in-memory form. ReadFromBinary and
 * WriteToBinary walk the same record layout in the same order: an Int32 count followed by records,
 * first for NPCs, then for model infos, then for events. ImportFromXml and ExportToXml map the
 * same object graph to and from element trees. Each NPC record carries a payload chosen by its
 * Type value and then a list of quest extras, handled by paired read and write helpers that must
 * stay in step. Fixed-width UTF-16 text fields are zero-padded on write and cut at the first NUL
 * on read.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class NpcPackage
{
    /// <summary>
    /// Field widths are counted in characters, and each field takes twice as many bytes on disk, so
    /// a 32-character name uses 64 bytes.
    /// </summary>
    private const int NpcNameLength = 32;
    private const int NpcTalkLength = 512;
    private const int ModelCommentLength = 64;
    /// <summary>
    /// Number of item slots stored for every event in the binary file, whatever its real item
    /// count; slots with no item are zero-filled.
    /// </summary>
    private const int MaxCardItems = 5;

    /// <summary>
    /// Parses the whole file into a PackageData, reading every field by position, so the order of
    /// reads must match WriteToBinary exactly. It throws InvalidDataException on a negative count,
    /// an unknown extra type or leftover bytes. Reads past the end through ReadInt32 and similar
    /// calls raise EndOfStreamException.
    /// </summary>
    public static PackageData ReadFromBinary(string filePath)
    {
        using BinaryReader reader = new(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
        PackageData package = new();

        int npcCount = reader.ReadInt32();
        // A negative count would run the loop zero times and then read the following NPC bytes as
        // the next count, so it is rejected at once.
        EnsureNonNegative(npcCount, "Npc count");
        for (int index = 0; index < npcCount; index++)
        {
            // The fixed header is six 4-byte numbers and then three UTF-16 fields of 32, 32 and
            // 512 characters, which is 24 + 64 + 64 + 1024 = 1176 bytes before any payload.
            NpcEntry entry = new()
            {
                NpcId = reader.ReadUInt32(),
                MapId = reader.ReadUInt32(),
                Type = reader.ReadInt32(),
                MoveType = reader.ReadInt32(),
                DisplayFlag = reader.ReadUInt32(),
                ModelId = reader.ReadUInt32(),
                PenName = ReadFixedUnicodeString(reader, NpcNameLength),
                Name = ReadFixedUnicodeString(reader, NpcNameLength),
                Talk = ReadFixedUnicodeString(reader, NpcTalkLength),
            };

            // The type payload comes before the extras in the file, and its layout depends on
            // entry.Type, which is set above.
            ReadTypePayload(reader, entry);
            ReadExtraPayload(reader, entry);
            package.Npcs.Add(entry);
        }

        int modelCount = reader.ReadInt32();
        EnsureNonNegative(modelCount, "Model info count");
        for (int index = 0; index < modelCount; index++)
        {
            // Each model record holds 4 + 3×2 + 64×2 = 138 bytes of data followed by a 2-byte pad,
            // so it takes 140 bytes in all.
            ModelInfoEntry entry = new()
            {
                ModelId = reader.ReadUInt32(),
                Offset0 = reader.ReadInt16(),
                Offset1 = reader.ReadInt16(),
                Offset2 = reader.ReadInt16(),
                Comment = ReadFixedUnicodeString(reader, ModelCommentLength),
            };
            // Discards the 2 pad bytes; WriteToBinary writes zero there.
            reader.ReadUInt16();
            package.ModelInfos.Add(entry);
        }

        int eventCount = reader.ReadInt32();
        EnsureNonNegative(eventCount, "Npc event count");
        for (int index = 0; index < eventCount; index++)
        {
            NpcEventEntry entry = new()
            {
                NpcId = reader.ReadUInt32(),
                TryCount = reader.ReadInt16(),
            };
            // Discards two pad bytes after the Int16 TryCount, so ExhaustMoney starts 8 bytes into
            // the record.
            reader.ReadUInt16();
            entry.ExhaustMoney = reader.ReadUInt32();
            entry.ExhaustItemId = reader.ReadUInt32();

            // The count of used slots is unsigned, so it can't be negative. A value above
            // MaxCardItems keeps all five slots, because every index then passes the check below.
            uint itemCount = reader.ReadUInt32();
            // All five slots are read whether or not they are used, each taking 4 + 2 + 2 = 8
            // bytes. For example, an itemCount of 2 keeps slots 0 and 1 and throws away slots 2 to
            // 4.
            for (int itemIndex = 0; itemIndex < MaxCardItems; itemIndex++)
            {
                NpcEventItem item = new()
                {
                    ItemId = reader.ReadUInt32(),
                    Count = reader.ReadInt16(),
                };
                reader.ReadUInt16();
                if (itemIndex < itemCount)
                    entry.Items.Add(item);
            }

            package.Events.Add(entry);
        }

        // Leftover bytes mean the layout read did not cover the file, so the file is rejected
        // instead of returning a partial package.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"Npc.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return package;
    }

    /// <summary>
    /// Writes a PackageData in the exact order ReadFromBinary expects. Every count comes from a
    /// list's size, and FileMode.Create replaces any existing file.
    /// </summary>
    public static void WriteToBinary(string filePath, PackageData package)
    {
        // GetFullPath resolves a relative name against the current directory before the folder is
        // taken. CreateDirectory does nothing if the folder already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);

        using BinaryWriter writer = new(File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None));
        writer.Write(package.Npcs.Count);
        foreach (NpcEntry entry in package.Npcs)
        {
            writer.Write(entry.NpcId);
            writer.Write(entry.MapId);
            // Type is written before the payload and chooses which payload WriteTypePayload emits.
            // Setting it without filling the matching member writes an empty or default payload.
            writer.Write(entry.Type);
            writer.Write(entry.MoveType);
            writer.Write(entry.DisplayFlag);
            writer.Write(entry.ModelId);
            WriteFixedUnicodeString(writer, entry.PenName, NpcNameLength);
            WriteFixedUnicodeString(writer, entry.Name, NpcNameLength);
            WriteFixedUnicodeString(writer, entry.Talk, NpcTalkLength);
            WriteTypePayload(writer, entry);
            WriteExtraPayload(writer, entry);
        }

        writer.Write(package.ModelInfos.Count);
        foreach (ModelInfoEntry entry in package.ModelInfos)
        {
            writer.Write(entry.ModelId);
            writer.Write(entry.Offset0);
            writer.Write(entry.Offset1);
            writer.Write(entry.Offset2);
            WriteFixedUnicodeString(writer, entry.Comment, ModelCommentLength);
            // Two zero pad bytes, which ReadFromBinary discards.
            writer.Write((ushort)0);
        }

        writer.Write(package.Events.Count);
        foreach (NpcEventEntry entry in package.Events)
        {
            writer.Write(entry.NpcId);
            writer.Write(entry.TryCount);
            // Pad bytes after TryCount, mirroring the two bytes the reader skips.
            writer.Write((ushort)0);
            writer.Write(entry.ExhaustMoney);
            writer.Write(entry.ExhaustItemId);
            // The stored count is the full list size, while the slots below hold at most
            // MaxCardItems items. Seven items store a count of 7 but only items 0 to 4, which read
            // back as five items.
            writer.Write((uint)entry.Items.Count);
            // Always emits five 8-byte slots. Unused slots become ItemId 0 and Count 0, and every
            // slot ends with a 2-byte zero pad.
            for (int index = 0; index < MaxCardItems; index++)
            {
                if (index < entry.Items.Count)
                {
                    writer.Write(entry.Items[index].ItemId);
                    writer.Write(entry.Items[index].Count);
                }
                else
                {
                    writer.Write((uint)0);
                    writer.Write((short)0);
                }
                writer.Write((ushort)0);
            }
        }
    }

    /// <summary>
    /// Writes three files, creating the directory of each.
    /// </summary>
    public static void ExportToXml(
        string npcXmlPath,
        string modelXmlPath,
        string eventXmlPath,
        PackageData package)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(npcXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(modelXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(eventXmlPath))!);

        // Builds one Npc element per entry, with the fixed fields in binary order. Optional
        // sections are added only when they hold data, so an NPC with empty lists and a null
        // Portal and SpecialEvent gets no payload elements.
        XElement npcRoot = new("NpcTable",
            package.Npcs.Select(entry =>
            {
                XElement element = new("Npc",
                    new XElement("NpcId", entry.NpcId),
                    new XElement("MapId", entry.MapId),
                    new XElement("Type", entry.Type),
                    new XElement("MoveType", entry.MoveType),
                    new XElement("DisplayFlag", entry.DisplayFlag),
                    new XElement("ModelId", entry.ModelId),
                    new XElement("PenName", XmlSafe(entry.PenName)),
                    new XElement("Name", XmlSafe(entry.Name)),
                    new XElement("Talk", XmlSafe(entry.Talk)));

                // TradeItems and MastersMatchingItems are exported whenever they are non-empty,
                // whatever the Type; when writing binary, Type alone decides which member is used.
                if (entry.TradeItems.Count > 0)
                {
                    element.Add(new XElement("TradeItems",
                        entry.TradeItems.Select(itemId => new XElement("ItemId", itemId))));
                }

                if (entry.Portal is not null)
                {
                    // Requirements are exported as stored, so an NPC read from binary shows
                    // exactly three per portal, including zero-valued ones.
                    element.Add(new XElement("Portal",
                        new XElement("PortalType", entry.Portal.PortalType),
                        new XElement("Portals",
                            entry.Portal.Portals.Select(portal => new XElement("PortalEntry",
                                new XElement("EventId", portal.EventId),
                                new XElement("Requirements",
                                    portal.Requirements.Select(req => new XElement("Requirement",
                                        new XElement("EnableType", req.EnableType),
                                        new XElement("EnableId", req.EnableId),
                                        new XElement("EnableCount", req.EnableCount)))))))));
                }

                if (entry.MastersMatchingItems.Count > 0)
                {
                    element.Add(new XElement("MastersMatchingItems",
                        entry.MastersMatchingItems.Select(itemId => new XElement("ItemId", itemId))));
                }

                if (entry.SpecialEvent is not null)
                {
                    // The ItemIds container is emitted even when empty, which it is for binary
                    // input whose SubType is not 2.
                    element.Add(new XElement("SpecialEvent",
                        new XElement("SubType", entry.SpecialEvent.SubType),
                        new XElement("ItemIds",
                            entry.SpecialEvent.ItemIds.Select(itemId => new XElement("ItemId", itemId)))));
                }

                if (entry.QuestExtras.Count > 0)
                {
                    element.Add(new XElement("QuestExtras",
                        entry.QuestExtras.Select(extra => new XElement("QuestExtra",
                            new XElement("InitState", extra.InitState),
                            new XElement("Actions",
                                extra.Actions.Select(action => new XElement("Action",
                                    new XElement("ActionType", action.ActionType),
                                    new XElement("CompleteState", action.CompleteState),
                                    new XElement("QuestIds",
                                        action.QuestIds.Select(id => new XElement("QuestId", id))))))))));
                }

                return element;
            }));
        // Each table is saved as soon as it is built, so an exception on a later table leaves the
        // earlier files already written.
        SaveXml(npcXmlPath, npcRoot);

        XElement modelRoot = new("NpcModelInfoTable",
            package.ModelInfos.Select(entry => new XElement("ModelInfo",
                new XElement("ModelId", entry.ModelId),
                new XElement("Offset0", entry.Offset0),
                new XElement("Offset1", entry.Offset1),
                new XElement("Offset2", entry.Offset2),
                new XElement("Comment", XmlSafe(entry.Comment)))));
        SaveXml(modelXmlPath, modelRoot);

        // Only the used items are exported, not the five binary slots, so the number of Item
        // elements stands in for the stored count.
        XElement eventRoot = new("NpcEventTable",
            package.Events.Select(entry => new XElement("NpcEvent",
                new XElement("NpcId", entry.NpcId),
                new XElement("TryCount", entry.TryCount),
                new XElement("ExhaustMoney", entry.ExhaustMoney),
                new XElement("ExhaustItemId", entry.ExhaustItemId),
                new XElement("Items",
                    entry.Items.Select(item => new XElement("Item",
                        new XElement("ItemId", item.ItemId),
                        new XElement("Count", item.Count)))))));
        SaveXml(eventXmlPath, eventRoot);
    }

    /// <summary>
    /// Rebuilds a PackageData from the three XML files that ExportToXml writes. Missing scalar
    /// elements default to 0 or an empty string, and missing containers leave the lists empty. Text
    /// that is present but empty, malformed or out of range makes Parse throw FormatException or
    /// OverflowException, and unknown elements are ignored.
    /// </summary>
    public static PackageData ImportFromXml(
        string npcXmlPath,
        string modelXmlPath,
        string eventXmlPath)
    {
        PackageData package = new();

        // Only direct Npc children of the root are read; other children are skipped.
        XElement npcRoot = XElement.Load(npcXmlPath);
        foreach (XElement element in npcRoot.Elements("Npc"))
        {
            NpcEntry entry = new()
            {
                NpcId = ReadUInt(element, "NpcId"),
                MapId = ReadUInt(element, "MapId"),
                Type = ReadInt(element, "Type"),
                MoveType = ReadInt(element, "MoveType"),
                DisplayFlag = ReadUInt(element, "DisplayFlag"),
                ModelId = ReadUInt(element, "ModelId"),
                PenName = ReadString(element, "PenName"),
                Name = ReadString(element, "Name"),
                Talk = ReadString(element, "Talk"),
            };

            // Sections are imported whenever present, whatever the Type. WriteToBinary later uses
            // only the section that matches Type and leaves out the others.
            XElement? tradeItems = element.Element("TradeItems");
            if (tradeItems is not null)
            {
                foreach (XElement item in tradeItems.Elements("ItemId"))
                    entry.TradeItems.Add(ReadUInt(item));
            }

            XElement? portal = element.Element("Portal");
            if (portal is not null)
            {
                // A Portal element without PortalType gives 0, and one without Portals gives an
                // empty list.
                PortalData portalData = new()
                {
                    PortalType = ReadInt(portal, "PortalType"),
                };
                XElement? portals = portal.Element("Portals");
                if (portals is not null)
                {
                    foreach (XElement portalElement in portals.Elements("PortalEntry"))
                    {
                        PortalEntry portalEntry = new()
                        {
                            EventId = ReadUInt(portalElement, "EventId"),
                        };
                        XElement? requirements = portalElement.Element("Requirements");
                        if (requirements is not null)
                        {
                            foreach (XElement requirement in requirements.Elements("Requirement"))
                            {
                                // Any number of Requirement elements is accepted here.
                                // WriteToBinary emits exactly three per portal, padding with
                                // zero-valued requirements and writing only the first three.
                                portalEntry.Requirements.Add(new PortalRequirement
                                {
                                    EnableType = ReadInt(requirement, "EnableType"),
                                    EnableId = ReadUInt(requirement, "EnableId"),
                                    EnableCount = ReadUInt(requirement, "EnableCount"),
                                });
                            }
                        }
                        portalData.Portals.Add(portalEntry);
                    }
                }
                entry.Portal = portalData;
            }

            XElement? masters = element.Element("MastersMatchingItems");
            if (masters is not null)
            {
                foreach (XElement item in masters.Elements("ItemId"))
                    entry.MastersMatchingItems.Add(ReadUInt(item));
            }

            XElement? specialEvent = element.Element("SpecialEvent");
            if (specialEvent is not null)
            {
                SpecialEventData specialData = new()
                {
                    SubType = ReadInt(specialEvent, "SubType"),
                };
                XElement? itemIds = specialEvent.Element("ItemIds");
                if (itemIds is not null)
                {
                    foreach (XElement item in itemIds.Elements("ItemId"))
                        specialData.ItemIds.Add(ReadUInt(item));
                }
                // SpecialEvent is attached even when SubType is not 2; WriteToBinary then writes
                // only the SubType.
                entry.SpecialEvent = specialData;
            }

            XElement? questExtras = element.Element("QuestExtras");
            if (questExtras is not null)
            {
                foreach (XElement extraElement in questExtras.Elements("QuestExtra"))
                {
                    NpcQuestExtra extra = new()
                    {
                        InitState = ReadUInt(extraElement, "InitState"),
                    };
                    XElement? actions = extraElement.Element("Actions");
                    if (actions is not null)
                    {
                        foreach (XElement actionElement in actions.Elements("Action"))
                        {
                            NpcQuestAction action = new()
                            {
                                ActionType = ReadUInt(actionElement, "ActionType"),
                                CompleteState = ReadUInt(actionElement, "CompleteState"),
                            };
                            XElement? questIds = actionElement.Element("QuestIds");
                            if (questIds is not null)
                            {
                                // Quest ids are parsed as signed Int32, unlike the other ids,
                                // matching the binary field read with ReadInt32.
                                foreach (XElement questId in questIds.Elements("QuestId"))
                                    action.QuestIds.Add(ReadInt(questId));
                            }
                            extra.Actions.Add(action);
                        }
                    }
                    entry.QuestExtras.Add(extra);
                }
            }

            package.Npcs.Add(entry);
        }

        XElement modelRoot = XElement.Load(modelXmlPath);
        foreach (XElement element in modelRoot.Elements("ModelInfo"))
        {
            package.ModelInfos.Add(new ModelInfoEntry
            {
                ModelId = ReadUInt(element, "ModelId"),
                Offset0 = ReadShort(element, "Offset0"),
                Offset1 = ReadShort(element, "Offset1"),
                Offset2 = ReadShort(element, "Offset2"),
                Comment = ReadString(element, "Comment"),
            });
        }

        XElement eventRoot = XElement.Load(eventXmlPath);
        foreach (XElement element in eventRoot.Elements("NpcEvent"))
        {
            NpcEventEntry entry = new()
            {
                NpcId = ReadUInt(element, "NpcId"),
                TryCount = ReadShort(element, "TryCount"),
                ExhaustMoney = ReadUInt(element, "ExhaustMoney"),
                ExhaustItemId = ReadUInt(element, "ExhaustItemId"),
            };

            XElement? items = element.Element("Items");
            if (items is not null)
            {
                foreach (XElement itemElement in items.Elements("Item"))
                {
                    entry.Items.Add(new NpcEventItem
                    {
                        ItemId = ReadUInt(itemElement, "ItemId"),
                        Count = ReadShort(itemElement, "Count"),
                    });
                }
            }

            package.Events.Add(entry);
        }

        return package;
    }

    /// <summary>
    /// Reads the payload that follows an NPC's fixed header, chosen by entry.Type. Type values with
    /// no case have no payload and consume no bytes. Each case fills one member of NpcEntry and
    /// leaves the others empty or null.
    /// </summary>
    private static void ReadTypePayload(BinaryReader reader, NpcEntry entry)
    {
        switch (entry.Type)
        {
            // These type values share one layout: an Int32 count and then that many UInt32 item
            // ids, so a count of 2 takes 4 + 2×4 = 12 bytes.
            case 1:
            case 8:
            case 9:
            case 12:
            case 14:
            {
                int count = reader.ReadInt32();
                EnsureNonNegative(count, "Trade item count");
                for (int index = 0; index < count; index++)
                    entry.TradeItems.Add(reader.ReadUInt32());
                break;
            }
            // Layout: PortalType, then an Int32 portal count, then for each portal an EventId and
            // three 12-byte requirements, so each portal takes 4 + 36 = 40 bytes.
            case 3:
            {
                PortalData portal = new()
                {
                    PortalType = reader.ReadInt32(),
                };

                int portalCount = reader.ReadInt32();
                EnsureNonNegative(portalCount, "Portal count");
                for (int index = 0; index < portalCount; index++)
                {
                    PortalEntry portalEntry = new()
                    {
                        EventId = reader.ReadUInt32(),
                    };

                    // The file holds exactly three requirement slots per portal, and all three are
                    // kept, including zero-valued ones.
                    for (int requirementIndex = 0; requirementIndex < 3; requirementIndex++)
                    {
                        portalEntry.Requirements.Add(new PortalRequirement
                        {
                            EnableType = reader.ReadInt32(),
                            EnableId = reader.ReadUInt32(),
                            EnableCount = reader.ReadUInt32(),
                        });
                    }

                    portal.Portals.Add(portalEntry);
                }

                entry.Portal = portal;
                break;
            }
            // Same count-plus-ids layout as the trade lists, stored in MastersMatchingItems
            // instead.
            case 16:
            {
                int count = reader.ReadInt32();
                EnsureNonNegative(count, "Masters matching item count");
                for (int index = 0; index < count; index++)
                    entry.MastersMatchingItems.Add(reader.ReadUInt32());
                break;
            }
            case 19:
            {
                SpecialEventData special = new()
                {
                    SubType = reader.ReadInt32(),
                };

                // The item list exists only when SubType is 2; for any other SubType the payload
                // is just the 4-byte SubType.
                if (special.SubType == 2)
                {
                    int itemCount = reader.ReadInt32();
                    EnsureNonNegative(itemCount, "Special event item count");
                    for (int index = 0; index < itemCount; index++)
                        special.ItemIds.Add(reader.ReadUInt32());
                }

                entry.SpecialEvent = special;
                break;
            }
        }
    }

    /// <summary>
    /// Mirrors ReadTypePayload: the case list and field order must match it, or the reader loses
    /// its place in the stream. A null Portal or SpecialEvent is replaced by a default object, so
    /// types 3 and 19 still get a payload the reader can parse.
    /// </summary>
    private static void WriteTypePayload(BinaryWriter writer, NpcEntry entry)
    {
        switch (entry.Type)
        {
            case 1:
            case 8:
            case 9:
            case 12:
            case 14:
                writer.Write(entry.TradeItems.Count);
                foreach (uint itemId in entry.TradeItems)
                    writer.Write(itemId);
                break;
            case 3:
            {
                PortalData portal = entry.Portal ?? new PortalData();
                writer.Write(portal.PortalType);
                writer.Write(portal.Portals.Count);
                foreach (PortalEntry portalEntry in portal.Portals)
                {
                    writer.Write(portalEntry.EventId);
                    // Writes exactly three requirement slots. Missing slots are written from a
                    // fresh PortalRequirement with all fields zero, and requirements past the
                    // third are not written.
                    for (int index = 0; index < 3; index++)
                    {
                        PortalRequirement req = index < portalEntry.Requirements.Count
                            ? portalEntry.Requirements[index]
                            : new PortalRequirement();
                        writer.Write(req.EnableType);
                        writer.Write(req.EnableId);
                        writer.Write(req.EnableCount);
                    }
                }
                break;
            }
            case 16:
                writer.Write(entry.MastersMatchingItems.Count);
                foreach (uint itemId in entry.MastersMatchingItems)
                    writer.Write(itemId);
                break;
            case 19:
            {
                SpecialEventData special = entry.SpecialEvent ?? new SpecialEventData();
                writer.Write(special.SubType);
                // ItemIds is written only for SubType 2, matching the reader's condition.
                if (special.SubType == 2)
                {
                    writer.Write(special.ItemIds.Count);
                    foreach (uint itemId in special.ItemIds)
                        writer.Write(itemId);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Reads the quest-extra list that ends each NPC record: an Int32 count, then for each extra an
    /// Int32 type tag, InitState and a counted list of actions. Each action carries its own counted
    /// list of Int32 quest ids. Only tag 0 has a layout here, so any other tag stops the read,
    /// since no layout is known for it.
    /// </summary>
    private static void ReadExtraPayload(BinaryReader reader, NpcEntry entry)
    {
        int count = reader.ReadInt32();
        EnsureNonNegative(count, "Npc extra count");

        for (int index = 0; index < count; index++)
        {
            int type = reader.ReadInt32();
            if (type != 0)
                throw new InvalidDataException($"Unsupported NPC extra type: {type}.");

            NpcQuestExtra extra = new()
            {
                InitState = reader.ReadUInt32(),
            };

            int actionCount = reader.ReadInt32();
            EnsureNonNegative(actionCount, "Npc quest action count");
            // Each action is ActionType, CompleteState and a counted list of quest ids; one action
            // with two ids takes 4 + 4 + 4 + 2×4 = 20 bytes.
            for (int actionIndex = 0; actionIndex < actionCount; actionIndex++)
            {
                NpcQuestAction action = new()
                {
                    ActionType = reader.ReadUInt32(),
                    CompleteState = reader.ReadUInt32(),
                };

                int questIdCount = reader.ReadInt32();
                EnsureNonNegative(questIdCount, "Npc quest id count");
                for (int questIndex = 0; questIndex < questIdCount; questIndex++)
                    action.QuestIds.Add(reader.ReadInt32());

                extra.Actions.Add(action);
            }

            entry.QuestExtras.Add(extra);
        }
    }

    /// <summary>
    /// Writes quest extras in the layout ReadExtraPayload expects; an NPC with none still gets a
    /// 4-byte zero count.
    /// </summary>
    private static void WriteExtraPayload(BinaryWriter writer, NpcEntry entry)
    {
        writer.Write(entry.QuestExtras.Count);
        foreach (NpcQuestExtra extra in entry.QuestExtras)
        {
            // The type tag is always 0, the only tag the reader accepts.
            writer.Write(0);
            writer.Write(extra.InitState);
            writer.Write(extra.Actions.Count);
            foreach (NpcQuestAction action in extra.Actions)
            {
                writer.Write(action.ActionType);
                writer.Write(action.CompleteState);
                writer.Write(action.QuestIds.Count);
                foreach (int questId in action.QuestIds)
                    writer.Write(questId);
            }
        }
    }

    /// <summary>
    /// Writes indented XML in UTF-8 with no byte-order mark. XmlWriter.Create creates or overwrites
    /// the file, and disposing the writer flushes it.
    /// </summary>
    private static void SaveXml(string path, XElement root)
    {
        XmlWriterSettings settings = new()
        {
            Indent = true,
            Encoding = new UTF8Encoding(false),
        };

        using XmlWriter writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }

    /// <summary>
    /// Reads charCount UTF-16LE characters and keeps only the text before the first NUL, so "Bob"
    /// followed by 29 zero characters in a 32-character field yields "Bob".
    /// </summary>
    private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
    {
        byte[] data = reader.ReadBytes(charCount * 2);
        return CleanString(Encoding.Unicode.GetString(data));
    }

    /// <summary>
    /// Encodes the cleaned text, then resizes the bytes to exactly charCount×2, with Array.Resize
    /// zero-filling any growth. Longer text is cut, so 40 characters in a 32-character field keep
    /// the first 32. Text that fills the field exactly has no NUL, and the reader then keeps all of
    /// it.
    /// </summary>
    private static void WriteFixedUnicodeString(BinaryWriter writer, string value, int charCount)
    {
        // Cleaning first means nothing after an embedded NUL is written, which the reader would
        // drop anyway.
        string normalized = CleanString(value);
        byte[] data = Encoding.Unicode.GetBytes(normalized);
        Array.Resize(ref data, charCount * 2);
        writer.Write(data, 0, charCount * 2);
    }

    /// <summary>
    /// Returns the text before the first NUL, or an empty string for null or empty input, so a null
    /// property is written as an all-zero field.
    /// </summary>
    private static string CleanString(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        int nulIndex = value.IndexOf('\0');
        string trimmed = nulIndex >= 0 ? value[..nulIndex] : value;
        return trimmed.TrimEnd('\0');
    }

    /// <summary>
    /// Drops characters that XmlConvert.IsXmlChar rejects, such as control characters other than
    /// tab, line feed and carriage return. Both halves of a valid surrogate pair are kept, even
    /// though IsXmlChar rejects each half alone.
    /// </summary>
    private static string XmlSafe(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        StringBuilder builder = new(value.Length);
        for (int i = 0; i < value.Length; i++)
        {
            char ch = value[i];
            // The second test keeps a high surrogate that starts a pair, and the third keeps the
            // low surrogate after one. An emoji stored as two chars is kept whole, while an
            // unpaired surrogate fails all three tests and is removed.
            if (XmlConvert.IsXmlChar(ch) || char.IsSurrogatePair(value, i) || (i > 0 && char.IsSurrogatePair(value, i - 1)))
                builder.Append(ch);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Guards counts read as signed Int32 before they drive a loop.
    /// </summary>
    private static void EnsureNonNegative(int value, string name)
    {
        if (value < 0)
            throw new InvalidDataException($"{name} is invalid: {value}.");
    }

    /// <summary>
    /// Parses a child element's text with the invariant culture. A missing child reads as 0, while
    /// an empty or malformed child throws FormatException.
    /// </summary>
    private static int ReadInt(XElement parent, string name)
        => int.Parse(parent.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Parses an element's own text, used for list items such as ItemId and QuestId; unlike the
    /// named overload, it has no default.
    /// </summary>
    private static int ReadInt(XElement element)
        => int.Parse(element.Value, CultureInfo.InvariantCulture);

    private static short ReadShort(XElement parent, string name)
        => short.Parse(parent.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);

    /// <summary>
    /// uint.Parse rejects negative text such as -1 with OverflowException.
    /// </summary>
    private static uint ReadUInt(XElement parent, string name)
        => uint.Parse(parent.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);

    private static uint ReadUInt(XElement element)
        => uint.Parse(element.Value, CultureInfo.InvariantCulture);

    /// <summary>
    /// A missing child gives an empty string; imported text is not passed through XmlSafe.
    /// </summary>
    private static string ReadString(XElement parent, string name)
        => parent.Element(name)?.Value ?? string.Empty;

    /// <summary>
    /// Holds the three tables. The lists are get-only and start empty, so callers add to them
    /// rather than replace them, and their order is the order written in both formats.
    /// </summary>
    public sealed class PackageData
    {
        public List<NpcEntry> Npcs { get; } = [];
        public List<ModelInfoEntry> ModelInfos { get; } = [];
        public List<NpcEventEntry> Events { get; } = [];
    }

    /// <summary>
    /// One NPC record. Only the payload member that matches Type reaches the binary file, though
    /// the others may still be set from XML.
    /// </summary>
    public sealed class NpcEntry
    {
        public uint NpcId { get; set; }
        public uint MapId { get; set; }
        public int Type { get; set; }
        public int MoveType { get; set; }
        public uint DisplayFlag { get; set; }
        public uint ModelId { get; set; }
        public string PenName { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Talk { get; set; } = string.Empty;
        public List<uint> TradeItems { get; } = [];
        /// <summary>
        /// Set by the binary reader only for Type 3, and by the XML importer whenever a Portal
        /// element exists.
        /// </summary>
        public PortalData? Portal { get; set; }
        public List<uint> MastersMatchingItems { get; } = [];
        public SpecialEventData? SpecialEvent { get; set; }
        public List<NpcQuestExtra> QuestExtras { get; } = [];
    }

    public sealed class PortalData
    {
        public int PortalType { get; set; }
        public List<PortalEntry> Portals { get; } = [];
    }

    /// <summary>
    /// Requirements holds exactly three entries when read from binary, but any number when imported
    /// from XML.
    /// </summary>
    public sealed class PortalEntry
    {
        public uint EventId { get; set; }
        public List<PortalRequirement> Requirements { get; } = [];
    }

    public sealed class PortalRequirement
    {
        public int EnableType { get; set; }
        public uint EnableId { get; set; }
        public uint EnableCount { get; set; }
    }

    public sealed class SpecialEventData
    {
        public int SubType { get; set; }
        public List<uint> ItemIds { get; } = [];
    }

    public sealed class NpcQuestExtra
    {
        public uint InitState { get; set; }
        public List<NpcQuestAction> Actions { get; } = [];
    }

    public sealed class NpcQuestAction
    {
        public uint ActionType { get; set; }
        public uint CompleteState { get; set; }
        public List<int> QuestIds { get; } = [];
    }

    /// <summary>
    /// Comment fits 64 characters in the binary file; longer text is cut when written.
    /// </summary>
    public sealed class ModelInfoEntry
    {
        public uint ModelId { get; set; }
        public short Offset0 { get; set; }
        public short Offset1 { get; set; }
        public short Offset2 { get; set; }
        public string Comment { get; set; } = string.Empty;
    }

    /// <summary>
    /// Items holds only the used slots, while the binary form always stores five.
    /// </summary>
    public sealed class NpcEventEntry
    {
        public uint NpcId { get; set; }
        public short TryCount { get; set; }
        public uint ExhaustMoney { get; set; }
        public uint ExhaustItemId { get; set; }
        public List<NpcEventItem> Items { get; } = [];
    }

    public sealed class NpcEventItem
    {
        public uint ItemId { get; set; }
        public short Count { get; set; }
    }
}
