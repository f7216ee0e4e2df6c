/*
 * Converts monster spawn tables between a nested binary layout and an XML document, in both
 * directions, through one in-memory tree of FileGroup, MapGroup and MonsterSpawn objects.
 * ReadMapMonstersFromBinary and ImportMapMonstersFromXml each build that tree, and
 * ExportMapMonstersToXml and WriteMapMonstersToBinary each serialize it, so a conversion is one
 * reader call followed by one writer call. The binary form puts a count before each level: file
 * groups, then map groups, then fixed 48-byte monster records decoded by ReadMonster. The XML form
 * mirrors the same nesting with one element per field.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes {
    public static class MapMonsters {
        /// <summary>
        /// Byte length of one monster record: eleven 4-byte integers at offsets 0 through 40, a
        /// flag byte at 44, and three more bytes that the reader ignores and the writer leaves
        /// zero.
        /// </summary>
        private const int MonsterInfoSize = 48;

        /// <summary>
        /// Layout read here: an int32 file-group count, then per group a uint32 FileTableID and an
        /// int32 map-group count, then per map group a uint32 GroupMapID, an int32 monster count
        /// and that many 48-byte records. Example: one file group holding one map group with two
        /// monsters takes 4 + 4 + 4 + 4 + 4 + 2 * 48 = 116 bytes.
        /// </summary>
        public static MapMonsters.FileGroup[] ReadMapMonstersFromBinary(string filePath) {
            using BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
            // A negative count is reported as InvalidDataException; a count larger than the
            // remaining data instead ends in EndOfStreamException from a later read.
            int fileGroupCount = reader.ReadInt32();
            if (fileGroupCount < 0) {
                throw new InvalidDataException($"MapMonsterList file-group count is invalid: {fileGroupCount}.");
            }

            MapMonsters.FileGroup[] fileGroups = new MapMonsters.FileGroup[fileGroupCount];
            for (int fileIndex = 0; fileIndex < fileGroupCount; fileIndex++) {
                MapMonsters.FileGroup fileGroup = new MapMonsters.FileGroup {
                    FileTableID = reader.ReadUInt32()
                };
                int mapGroupCount = reader.ReadInt32();
                if (mapGroupCount < 0) {
                    throw new InvalidDataException($"FileTableID {fileGroup.FileTableID} has invalid map-group count {mapGroupCount}.");
                }

                for (int mapIndex = 0; mapIndex < mapGroupCount; mapIndex++) {
                    MapMonsters.MapGroup mapGroup = new MapMonsters.MapGroup {
                        GroupMapID = reader.ReadUInt32()
                    };
                    int monsterCount = reader.ReadInt32();
                    if (monsterCount < 0) {
                        throw new InvalidDataException($"FileTableID {fileGroup.FileTableID}, GroupMapID {mapGroup.GroupMapID} has invalid monster count {monsterCount}.");
                    }

                    for (int monsterIndex = 0; monsterIndex < monsterCount; monsterIndex++) {
                        // ReadBytes returns a shorter array instead of throwing when the stream
                        // ends early, so the length check is what turns a truncated record into an
                        // exception.
                        byte[] monsterBytes = reader.ReadBytes(MonsterInfoSize);
                        if (monsterBytes.Length != MonsterInfoSize) {
                            throw new EndOfStreamException("Unable to read the expected MapMonster info block.");
                        }

                        mapGroup.Monsters.Add(ReadMonster(monsterBytes));
                    }

                    fileGroup.MapGroups.Add(mapGroup);
                }

                fileGroups[fileIndex] = fileGroup;
            }

            // Trailing bytes after the last record mean the counts did not describe the whole
            // file, so the read fails rather than dropping them.
            if (reader.BaseStream.Position != reader.BaseStream.Length) {
                throw new InvalidDataException($"MapMonsterList.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");
            }

            return fileGroups;
        }

        /// <summary>
        /// Each level's count is written as its own element before the list, but
        /// ImportMapMonstersFromXml does not read these counts; it counts the child elements
        /// instead.
        /// </summary>
        public static void ExportMapMonstersToXml(MapMonsters.FileGroup[] fileGroups, string filePath) {
            // GetFullPath makes a bare name such as "out.xml" yield the current directory instead
            // of an empty string, which CreateDirectory would reject.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);

            // UTF8Encoding(false) keeps a byte-order mark out of the output.
            XmlWriterSettings settings = new XmlWriterSettings {
                Indent = true,
                Encoding = new UTF8Encoding(false)
            };

            using XmlWriter writer = XmlWriter.Create(filePath, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement("MapMonsterList");
            writer.WriteElementString("FileGroupCount", fileGroups.Length.ToString(CultureInfo.InvariantCulture));
            writer.WriteStartElement("FileGroups");

            foreach (MapMonsters.FileGroup fileGroup in fileGroups) {
                writer.WriteStartElement("FileGroup");
                // WriteElement formats with the invariant culture, so the text parses back through
                // ReadInt and ReadUInt regardless of the machine's culture settings.
                WriteElement(writer, "FileTableID", fileGroup.FileTableID);
                writer.WriteElementString("MapGroupCount", fileGroup.MapGroups.Count.ToString(CultureInfo.InvariantCulture));
                writer.WriteStartElement("MapGroups");
                foreach (MapMonsters.MapGroup mapGroup in fileGroup.MapGroups) {
                    writer.WriteStartElement("MapGroup");
                    WriteElement(writer, "GroupMapID", mapGroup.GroupMapID);
                    writer.WriteElementString("MonsterCount", mapGroup.Monsters.Count.ToString(CultureInfo.InvariantCulture));
                    writer.WriteStartElement("Monsters");
                    foreach (MapMonsters.MonsterSpawn monster in mapGroup.Monsters) {
                        writer.WriteStartElement("Monster");
                        WriteElement(writer, "s_dwMapID", monster.s_dwMapID);
                        WriteElement(writer, "s_dwMonsterTableID", monster.s_dwMonsterTableID);
                        WriteElement(writer, "s_nCenterX", monster.s_nCenterX);
                        WriteElement(writer, "s_nCenterY", monster.s_nCenterY);
                        WriteElement(writer, "s_nRadius", monster.s_nRadius);
                        WriteElement(writer, "s_nCount", monster.s_nCount);
                        WriteElement(writer, "s_nResponTime", monster.s_nResponTime);
                        WriteElement(writer, "s_nKillgen_MonFTID", monster.s_nKillgen_MonFTID);
                        WriteElement(writer, "s_nKillgen_Count", monster.s_nKillgen_Count);
                        WriteElement(writer, "s_nKillgen_ViewCnt", monster.s_nKillgen_ViewCnt);
                        WriteElement(writer, "s_nMoveType", monster.s_nMoveType);
                        // The flag is written as 1 or 0; ReadBool accepts that and also "true" in
                        // any letter case.
                        WriteElement(writer, "s_bInsRespon", monster.s_bInsRespon ? 1 : 0);
                        writer.WriteEndElement();
                    }
                    // Closes Monsters, then MapGroup; the two closes below end MapGroups and
                    // FileGroup, and the last pair ends FileGroups and the root.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        /// <summary>
        /// The root element's name is not checked, and FileGroups must exist. Missing MapGroups or
        /// Monsters containers give empty lists, missing value elements read as 0, and elements
        /// with other names are ignored.
        /// </summary>
        public static MapMonsters.FileGroup[] ImportMapMonstersFromXml(string filePath) {
            XDocument document = XDocument.Load(filePath);
            XElement root = document.Root ?? throw new InvalidDataException("MapMonsterList.xml is missing the root element.");
            XElement fileGroupsElement = root.Element("FileGroups") ?? throw new InvalidDataException("MapMonsterList.xml is missing the FileGroups element.");
            List<MapMonsters.FileGroup> fileGroups = new List<MapMonsters.FileGroup>();

            foreach (XElement fileGroupElement in fileGroupsElement.Elements("FileGroup")) {
                MapMonsters.FileGroup fileGroup = new MapMonsters.FileGroup {
                    FileTableID = ReadUInt(fileGroupElement, "FileTableID")
                };

                // The null-conditional and the Enumerable.Empty fallback let a FileGroup without a
                // MapGroups element import as a group with no maps instead of throwing.
                foreach (XElement mapGroupElement in fileGroupElement.Element("MapGroups")?.Elements("MapGroup") ?? Enumerable.Empty<XElement>()) {
                    MapMonsters.MapGroup mapGroup = new MapMonsters.MapGroup {
                        GroupMapID = ReadUInt(mapGroupElement, "GroupMapID")
                    };

                    foreach (XElement monsterElement in mapGroupElement.Element("Monsters")?.Elements("Monster") ?? Enumerable.Empty<XElement>()) {
                        mapGroup.Monsters.Add(new MapMonsters.MonsterSpawn {
                            s_dwMapID = ReadUInt(monsterElement, "s_dwMapID"),
                            s_dwMonsterTableID = ReadUInt(monsterElement, "s_dwMonsterTableID"),
                            s_nCenterX = ReadInt(monsterElement, "s_nCenterX"),
                            s_nCenterY = ReadInt(monsterElement, "s_nCenterY"),
                            s_nRadius = ReadInt(monsterElement, "s_nRadius"),
                            s_nCount = ReadInt(monsterElement, "s_nCount"),
                            s_nResponTime = ReadInt(monsterElement, "s_nResponTime"),
                            s_nKillgen_MonFTID = ReadInt(monsterElement, "s_nKillgen_MonFTID"),
                            s_nKillgen_Count = ReadInt(monsterElement, "s_nKillgen_Count"),
                            s_nKillgen_ViewCnt = ReadInt(monsterElement, "s_nKillgen_ViewCnt"),
                            s_nMoveType = ReadInt(monsterElement, "s_nMoveType"),
                            s_bInsRespon = ReadBool(monsterElement, "s_bInsRespon")
                        });
                    }

                    fileGroup.MapGroups.Add(mapGroup);
                }

                fileGroups.Add(fileGroup);
            }

            return fileGroups.ToArray();
        }

        /// <summary>
        /// Counts come from the list sizes, so a file written here reads back through
        /// ReadMapMonstersFromBinary with no leftover bytes. FileMode.Create replaces any existing
        /// file.
        /// </summary>
        public static void WriteMapMonstersToBinary(MapMonsters.FileGroup[] fileGroups, string filePath) {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);

            using BinaryWriter writer = new BinaryWriter(File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None));
            // Write(int) and Write(uint) emit 4 bytes each, matching the ReadInt32 and ReadUInt32
            // calls on the read side.
            writer.Write(fileGroups.Length);

            foreach (MapMonsters.FileGroup fileGroup in fileGroups) {
                writer.Write(fileGroup.FileTableID);
                writer.Write(fileGroup.MapGroups.Count);

                foreach (MapMonsters.MapGroup mapGroup in fileGroup.MapGroups) {
                    writer.Write(mapGroup.GroupMapID);
                    writer.Write(mapGroup.Monsters.Count);

                    foreach (MapMonsters.MonsterSpawn monster in mapGroup.Monsters) {
                        // A fresh zeroed buffer for each record means bytes 45 to 47 are always
                        // written as zero.
                        byte[] monsterBytes = new byte[MonsterInfoSize];
                        // Each field goes at the offset ReadMonster reads it from; changing one
                        // side needs the same change on the other.
                        Array.Copy(BitConverter.GetBytes(monster.s_dwMapID), 0, monsterBytes, 0, 4);
                        Array.Copy(BitConverter.GetBytes(monster.s_dwMonsterTableID), 0, monsterBytes, 4, 4);
                        Array.Copy(BitConverter.GetBytes(monster.s_nCenterX), 0, monsterBytes, 8, 4);
                        Array.Copy(BitConverter.GetBytes(monster.s_nCenterY), 0, monsterBytes, 12, 4);
                        Array.Copy(BitConverter.GetBytes(monster.s_nRadius), 0, monsterBytes, 16, 4);
                        Array.Copy(BitConverter.GetBytes(monster.s_nCount), 0, monsterBytes, 20, 4);
                        Array.Copy(BitConverter.GetBytes(monster.s_nResponTime), 0, monsterBytes, 24, 4);
                        Array.Copy(BitConverter.GetBytes(monster.s_nKillgen_MonFTID), 0, monsterBytes, 28, 4);
                        Array.Copy(BitConverter.GetBytes(monster.s_nKillgen_Count), 0, monsterBytes, 32, 4);
                        Array.Copy(BitConverter.GetBytes(monster.s_nKillgen_ViewCnt), 0, monsterBytes, 36, 4);
                        Array.Copy(BitConverter.GetBytes(monster.s_nMoveType), 0, monsterBytes, 40, 4);
                        monsterBytes[44] = (byte)(monster.s_bInsRespon ? 1 : 0);
                        writer.Write(monsterBytes);
                    }
                }
            }
        }

        /// <summary>
        /// Any nonzero value at byte 44 counts as true, so writing the record back stores it as 1.
        /// </summary>
        private static MapMonsters.MonsterSpawn ReadMonster(byte[] monsterBytes) {
            return new MapMonsters.MonsterSpawn {
                s_dwMapID = BitConverter.ToUInt32(monsterBytes, 0),
                s_dwMonsterTableID = BitConverter.ToUInt32(monsterBytes, 4),
                s_nCenterX = BitConverter.ToInt32(monsterBytes, 8),
                s_nCenterY = BitConverter.ToInt32(monsterBytes, 12),
                s_nRadius = BitConverter.ToInt32(monsterBytes, 16),
                s_nCount = BitConverter.ToInt32(monsterBytes, 20),
                s_nResponTime = BitConverter.ToInt32(monsterBytes, 24),
                s_nKillgen_MonFTID = BitConverter.ToInt32(monsterBytes, 28),
                s_nKillgen_Count = BitConverter.ToInt32(monsterBytes, 32),
                s_nKillgen_ViewCnt = BitConverter.ToInt32(monsterBytes, 36),
                s_nMoveType = BitConverter.ToInt32(monsterBytes, 40),
                s_bInsRespon = monsterBytes[44] != 0
            };
        }

        /// <summary>
        /// Values arrive boxed as object, so uint, int and the 0/1 flag all go through one
        /// invariant-culture formatting path.
        /// </summary>
        private static void WriteElement(XmlWriter writer, string name, object value) {
            writer.WriteElementString(name, Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
        }

        /// <summary>
        /// A missing element reads as 0, but present text that is not a number or is out of range
        /// makes int.Parse throw FormatException or OverflowException.
        /// </summary>
        private static int ReadInt(XElement parent, string name) {
            return int.Parse(parent.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
        }

        private static uint ReadUInt(XElement parent, string name) {
            return uint.Parse(parent.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Anything other than "1" or "true", such as "yes" or "2", reads as false rather than
        /// throwing.
        /// </summary>
        private static bool ReadBool(XElement parent, string name) {
            string value = parent.Element(name)?.Value ?? "0";
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// MapGroups is get-only and created with the object, so callers add to it rather than
        /// replace it; the same holds for MapGroup.Monsters.
        /// </summary>
        public sealed class FileGroup {
            public uint FileTableID { get; set; }
            public List<MapGroup> MapGroups { get; } = new List<MapGroup>();
        }

        public sealed class MapGroup {
            public uint GroupMapID { get; set; }
            public List<MonsterSpawn> Monsters { get; } = new List<MonsterSpawn>();
        }

        /// <summary>
        /// Properties follow the order of their byte offsets in the binary record.
        /// </summary>
        public sealed class MonsterSpawn {
            public uint s_dwMapID { get; set; }
            public uint s_dwMonsterTableID { get; set; }
            public int s_nCenterX { get; set; }
            public int s_nCenterY { get; set; }
            public int s_nRadius { get; set; }
            public int s_nCount { get; set; }
            public int s_nResponTime { get; set; }
            public int s_nKillgen_MonFTID { get; set; }
            public int s_nKillgen_Count { get; set; }
            public int s_nKillgen_ViewCnt { get; set; }
            public int s_nMoveType { get; set; }
            public bool s_bInsRespon { get; set; }
        }
    }
}
