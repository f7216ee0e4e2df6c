/*
 * Converts one binary table file into eight XML files and back again, with MasterCardPackage
 * carrying the data between the two forms. The binary form is eight sections in a fixed order:
 * cards, leaders, leader abilities, Digimon image paths, plate paths, elementals, attributes and
 * filters. Each section is an Int32 record count followed by the records.
 * ExportMastercardFromBinary and WriteBinary walk that same order byte for byte, and
 * ExportMastercardToXml and ImportMastercardsFromXml use one file per section with matching
 * element names. Every string passes through CleanString when read and again when written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes
{
    /// <summary>
    /// Has only static members and keeps no state, so each call works only on the path and package
    /// it is given.
    /// </summary>
    public class Mastercard
    {
        /// <summary>
        /// Card names take 64 UTF-16 code units, which is 128 bytes on disk. Longer names are cut
        /// to 64 units when written.
        /// </summary>
        private const int FixedNameLength = 64;
        /// <summary>
        /// Each card record on disk holds exactly six grade blocks. WriteBinary pads or truncates
        /// GradeInfos to keep that count.
        /// </summary>
        private const int GradeCount = 6;
        /// <summary>
        /// Each leader ability record on disk holds exactly three term blocks, and WriteBinary pads
        /// or truncates Terms to match.
        /// </summary>
        private const int AbilityTermCount = 3;

        /// <summary>
        /// Reads the sections strictly in sequence and never seeks, so every record must consume
        /// exactly its on-disk size or all later fields shift. A count of zero or less skips its
        /// section. Running out of data inside a ReadInt32 or ReadUInt32 throws
        /// EndOfStreamException.
        /// </summary>
        public static MasterCardPackage ExportMastercardFromBinary(string filePath)
        {
            using BinaryReader reader = new BinaryReader(File.OpenRead(filePath));

            MasterCardPackage package = new MasterCardPackage();

            // Cards are fixed-size records of 268 bytes: a 148-byte header plus six 20-byte grade
            // blocks.
            int cardCount = reader.ReadInt32();
            for (int i = 0; i < cardCount; i++)
            {
                MasterCardEntry card = new MasterCardEntry
                {
                    Id = reader.ReadUInt32(),
                    Name = ReadFixedUnicodeString(reader, FixedNameLength),
                    DigimonId = reader.ReadUInt32(),
                    Icon = reader.ReadUInt16()
                };

                // Two bytes are skipped after Icon. Header offsets: Id 0, name 4–131, DigimonId
                // 132, Icon 136, skip 138, so Leader is read at offset 140.
                reader.ReadUInt16();

                card.Leader = reader.ReadUInt32();
                card.Scale = reader.ReadUInt16();

                // Scale sits at 144, and these two skipped bytes bring the header to 148 bytes
                // before the grade blocks start.
                reader.ReadUInt16();

                // Each grade block holds one uint, seven ushorts and a 2-byte skip: 4 + 14 + 2 =
                // 20 bytes.
                for (int j = 0; j < GradeCount; j++)
                {
                    GradeInfoEntry grade = new GradeInfoEntry
                    {
                        ItemId = reader.ReadUInt32(),
                        Icon = reader.ReadUInt16(),
                        Max = reader.ReadUInt16(),
                        IdentityQuantity = reader.ReadUInt16(),
                        Effect1 = reader.ReadUInt16(),
                        Effect1Value = reader.ReadUInt16(),
                        Effect2 = reader.ReadUInt16(),
                        Effect2Value = reader.ReadUInt16()
                    };

                    // Closes the grade block at 20 bytes. Without this skip, the next grade's
                    // ItemId would start two bytes early.
                    reader.ReadUInt16();

                    card.GradeInfos.Add(grade);
                }

                package.Cards.Add(card);
            }

            // Leader records are 44 bytes: Id, DigimonId, a ushort PetId, 2 skipped bytes, then
            // eight uints from Ani1 through Ability4.
            int leaderCount = reader.ReadInt32();
            for (int i = 0; i < leaderCount; i++)
            {
                LeaderEntry leader = new LeaderEntry
                {
                    Id = reader.ReadUInt32(),
                    DigimonId = reader.ReadUInt32(),
                    PetId = reader.ReadUInt16()
                };

                // Skipping these two bytes puts Ani1 at offset 12 of the leader record, after 4 +
                // 4 + 2 + 2 bytes.
                reader.ReadUInt16();

                leader.Ani1 = reader.ReadUInt32();
                leader.Ani2 = reader.ReadUInt32();
                leader.Special1 = reader.ReadUInt32();
                leader.Special2 = reader.ReadUInt32();
                leader.Ability1 = reader.ReadUInt32();
                leader.Ability2 = reader.ReadUInt32();
                leader.Ability3 = reader.ReadUInt32();
                leader.Ability4 = reader.ReadUInt32();

                package.Leaders.Add(leader);
            }

            // Ability records are 40 bytes. The ushort Id takes 2 bytes and is followed directly
            // by three 12-byte terms, then 2 trailing bytes: 2 + 36 + 2.
            int abilityCount = reader.ReadInt32();
            for (int i = 0; i < abilityCount; i++)
            {
                LeaderAbilityEntry ability = new LeaderAbilityEntry
                {
                    Id = reader.ReadUInt16()
                };

                for (int j = 0; j < AbilityTermCount; j++)
                {
                    ability.Terms.Add(new AbilityTermEntry
                    {
                        Term = reader.ReadUInt32(),
                        TermValue = reader.ReadUInt32(),
                        Effect = reader.ReadUInt32()
                    });
                }

                reader.ReadUInt16(); // padding

                package.LeaderAbilities.Add(ability);
            }

            // These records vary in length: a uint id, then an Int32 byte count and that many
            // ASCII bytes.
            int digimonImgCount = reader.ReadInt32();
            for (int i = 0; i < digimonImgCount; i++)
            {
                package.DigimonImgPaths.Add(new DigimonImgPathEntry
                {
                    DigimonId = reader.ReadUInt32(),
                    ImagePath = ReadPrefixedAsciiString(reader)
                });
            }

            // A plate record is an Int32 Id and a name prefixed with its UTF-16 code-unit count.
            // Two paths follow, each prefixed with its ASCII byte count.
            int plateCount = reader.ReadInt32();
            for (int i = 0; i < plateCount; i++)
            {
                package.PlatePaths.Add(new PlatePathEntry
                {
                    Id = reader.ReadInt32(),
                    Name = ReadPrefixedUnicodeString(reader),
                    NifFilePath = ReadPrefixedAsciiString(reader),
                    GradeBackImagePath = ReadPrefixedAsciiString(reader)
                });
            }

            // Same shape as the image-path records, except that Type is signed.
            int elementalCount = reader.ReadInt32();
            for (int i = 0; i < elementalCount; i++)
            {
                package.Elementals.Add(new ElementalEntry
                {
                    Type = reader.ReadInt32(),
                    FilePath = ReadPrefixedAsciiString(reader)
                });
            }

            int attributeCount = reader.ReadInt32();
            for (int i = 0; i < attributeCount; i++)
            {
                package.Attributes.Add(new AttributeEntry
                {
                    Type = reader.ReadInt32(),
                    FilePath = ReadPrefixedAsciiString(reader)
                });
            }

            // Filters are fixed 12-byte records of three uints.
            int filterCount = reader.ReadInt32();
            for (int i = 0; i < filterCount; i++)
            {
                package.Filters.Add(new MasterFilterEntry
                {
                    MapGroupId = reader.ReadUInt32(),
                    MapAreaId = reader.ReadUInt32(),
                    SealItemId = reader.ReadUInt32()
                });
            }

            // Reading stops after the filters section; any bytes after it are not read.
            return package;
        }

        /// <summary>
        /// Creates the directory if it is not there, then writes one file per package list.
        /// Existing files of the same names are overwritten. The root and child element names must
        /// stay in step with ImportMastercardsFromXml, which looks them up by the same strings.
        /// </summary>
        public static void ExportMastercardToXml(string exportPath, MasterCardPackage package)
        {
            Directory.CreateDirectory(exportPath);

            // Strings go through XmlSafe so that characters XML cannot hold do not stop the save.
            // Numbers are written by XElement in invariant form.
            SaveXml(Path.Combine(exportPath, "MasterCards.xml"), new XElement("MasterCards", package.Cards.Select(card => new XElement("MasterCard",
                new XElement("Id", card.Id),
                new XElement("Name", XmlSafe(card.Name)),
                new XElement("DigimonId", card.DigimonId),
                new XElement("Icon", card.Icon),
                new XElement("Leader", card.Leader),
                new XElement("Scale", card.Scale),
                new XElement("GradeInfos", card.GradeInfos.Select(grade => new XElement("GradeInfo",
                    new XElement("ItemId", grade.ItemId),
                    new XElement("Icon", grade.Icon),
                    new XElement("Max", grade.Max),
                    new XElement("IdentityQuantity", grade.IdentityQuantity),
                    new XElement("Effect1", grade.Effect1),
                    new XElement("Effect1Value", grade.Effect1Value),
                    new XElement("Effect2", grade.Effect2),
                    new XElement("Effect2Value", grade.Effect2Value))))))));

            SaveXml(Path.Combine(exportPath, "Leaders.xml"), new XElement("Leaders", package.Leaders.Select(leader => new XElement("Leader",
                new XElement("Id", leader.Id),
                new XElement("DigimonId", leader.DigimonId),
                new XElement("PetId", leader.PetId),
                new XElement("Ani1", leader.Ani1),
                new XElement("Ani2", leader.Ani2),
                new XElement("Special1", leader.Special1),
                new XElement("Special2", leader.Special2),
                new XElement("Ability1", leader.Ability1),
                new XElement("Ability2", leader.Ability2),
                new XElement("Ability3", leader.Ability3),
                new XElement("Ability4", leader.Ability4)))));

            // The Term property is written under the tag TermId, and the importer reads it back
            // from TermId.
            SaveXml(Path.Combine(exportPath, "LeaderAbilities.xml"), new XElement("LeaderAbilities", package.LeaderAbilities.Select(ability => new XElement("LeaderAbility",
                new XElement("Id", ability.Id),
                new XElement("Terms", ability.Terms.Select(term => new XElement("Term",
                    new XElement("TermId", term.Term),
                    new XElement("TermValue", term.TermValue),
                    new XElement("Effect", term.Effect))))))));

            SaveXml(Path.Combine(exportPath, "DigimonImgPaths.xml"), new XElement("DigimonImgPaths", package.DigimonImgPaths.Select(path => new XElement("DigimonImgPath",
                new XElement("DigimonId", path.DigimonId),
                new XElement("ImagePath", XmlSafe(path.ImagePath))))));

            SaveXml(Path.Combine(exportPath, "PlatePaths.xml"), new XElement("PlatePaths", package.PlatePaths.Select(path => new XElement("PlatePath",
                new XElement("Id", path.Id),
                new XElement("Name", XmlSafe(path.Name)),
                new XElement("NifFilePath", XmlSafe(path.NifFilePath)),
                new XElement("GradeBackImagePath", XmlSafe(path.GradeBackImagePath))))));

            SaveXml(Path.Combine(exportPath, "Elementals.xml"), new XElement("Elementals", package.Elementals.Select(elemental => new XElement("Elemental",
                new XElement("Type", elemental.Type),
                new XElement("FilePath", XmlSafe(elemental.FilePath))))));

            SaveXml(Path.Combine(exportPath, "Attributes.xml"), new XElement("Attributes", package.Attributes.Select(attribute => new XElement("Attribute",
                new XElement("Type", attribute.Type),
                new XElement("FilePath", XmlSafe(attribute.FilePath))))));

            SaveXml(Path.Combine(exportPath, "MasterFilters.xml"), new XElement("MasterFilters", package.Filters.Select(filter => new XElement("MasterFilter",
                new XElement("MapGroupId", filter.MapGroupId),
                new XElement("MapAreaId", filter.MapAreaId),
                new XElement("SealItemId", filter.SealItemId)))));
        }

        /// <summary>
        /// All eight files must exist in importPath, or XDocument.Load throws. Under each root,
        /// only children with the expected element name are read, in document order; other children
        /// are ignored. Numeric child elements are required, while string elements may be absent
        /// and then become empty strings.
        /// </summary>
        public static MasterCardPackage ImportMastercardsFromXml(string importPath)
        {
            MasterCardPackage package = new MasterCardPackage();

            XDocument doc = XDocument.Load(Path.Combine(importPath, "MasterCards.xml"));
            foreach (XElement xml in doc.Root.Elements("MasterCard"))
            {
                MasterCardEntry card = new MasterCardEntry
                {
                    Id = ReadUInt(xml, "Id"),
                    Name = ReadString(xml, "Name"),
                    DigimonId = ReadUInt(xml, "DigimonId"),
                    Icon = ReadUShort(xml, "Icon"),
                    Leader = ReadUInt(xml, "Leader"),
                    Scale = ReadUShort(xml, "Scale")
                };

                // GradeInfos is optional. When it is missing, the card keeps an empty list, and
                // WriteBinary then writes six all-zero grade blocks for it.
                XElement grades = xml.Element("GradeInfos");
                if (grades != null)
                {
                    foreach (XElement node in grades.Elements("GradeInfo"))
                    {
                        card.GradeInfos.Add(new GradeInfoEntry
                        {
                            ItemId = ReadUInt(node, "ItemId"),
                            Icon = ReadUShort(node, "Icon"),
                            Max = ReadUShort(node, "Max"),
                            IdentityQuantity = ReadUShort(node, "IdentityQuantity"),
                            Effect1 = ReadUShort(node, "Effect1"),
                            Effect1Value = ReadUShort(node, "Effect1Value"),
                            Effect2 = ReadUShort(node, "Effect2"),
                            Effect2Value = ReadUShort(node, "Effect2Value")
                        });
                    }
                }

                package.Cards.Add(card);
            }

            doc = XDocument.Load(Path.Combine(importPath, "Leaders.xml"));
            foreach (XElement xml in doc.Root.Elements("Leader"))
            {
                package.Leaders.Add(new LeaderEntry
                {
                    Id = ReadUInt(xml, "Id"),
                    DigimonId = ReadUInt(xml, "DigimonId"),
                    PetId = ReadUShort(xml, "PetId"),
                    Ani1 = ReadUInt(xml, "Ani1"),
                    Ani2 = ReadUInt(xml, "Ani2"),
                    Special1 = ReadUInt(xml, "Special1"),
                    Special2 = ReadUInt(xml, "Special2"),
                    Ability1 = ReadUInt(xml, "Ability1"),
                    Ability2 = ReadUInt(xml, "Ability2"),
                    Ability3 = ReadUInt(xml, "Ability3"),
                    Ability4 = ReadUInt(xml, "Ability4")
                });
            }

            doc = XDocument.Load(Path.Combine(importPath, "LeaderAbilities.xml"));
            foreach (XElement xml in doc.Root.Elements("LeaderAbility"))
            {
                LeaderAbilityEntry ability = new LeaderAbilityEntry
                {
                    Id = ReadUShort(xml, "Id")
                };

                // Terms is optional as well. A missing or short list is filled with zero terms up
                // to three on write.
                XElement terms = xml.Element("Terms");
                if (terms != null)
                {
                    foreach (XElement node in terms.Elements("Term"))
                    {
                        ability.Terms.Add(new AbilityTermEntry
                        {
                            Term = ReadUInt(node, "TermId"),
                            TermValue = ReadUInt(node, "TermValue"),
                            Effect = ReadUInt(node, "Effect")
                        });
                    }
                }

                package.LeaderAbilities.Add(ability);
            }

            doc = XDocument.Load(Path.Combine(importPath, "DigimonImgPaths.xml"));
            foreach (XElement xml in doc.Root.Elements("DigimonImgPath"))
            {
                package.DigimonImgPaths.Add(new DigimonImgPathEntry
                {
                    DigimonId = ReadUInt(xml, "DigimonId"),
                    ImagePath = ReadString(xml, "ImagePath")
                });
            }

            doc = XDocument.Load(Path.Combine(importPath, "PlatePaths.xml"));
            foreach (XElement xml in doc.Root.Elements("PlatePath"))
            {
                package.PlatePaths.Add(new PlatePathEntry
                {
                    Id = ReadInt(xml, "Id"),
                    Name = ReadString(xml, "Name"),
                    NifFilePath = ReadString(xml, "NifFilePath"),
                    GradeBackImagePath = ReadString(xml, "GradeBackImagePath")
                });
            }

            doc = XDocument.Load(Path.Combine(importPath, "Elementals.xml"));
            foreach (XElement xml in doc.Root.Elements("Elemental"))
            {
                package.Elementals.Add(new ElementalEntry
                {
                    Type = ReadInt(xml, "Type"),
                    FilePath = ReadString(xml, "FilePath")
                });
            }

            doc = XDocument.Load(Path.Combine(importPath, "Attributes.xml"));
            foreach (XElement xml in doc.Root.Elements("Attribute"))
            {
                package.Attributes.Add(new AttributeEntry
                {
                    Type = ReadInt(xml, "Type"),
                    FilePath = ReadString(xml, "FilePath")
                });
            }

            doc = XDocument.Load(Path.Combine(importPath, "MasterFilters.xml"));
            foreach (XElement xml in doc.Root.Elements("MasterFilter"))
            {
                package.Filters.Add(new MasterFilterEntry
                {
                    MapGroupId = ReadUInt(xml, "MapGroupId"),
                    MapAreaId = ReadUInt(xml, "MapAreaId"),
                    SealItemId = ReadUInt(xml, "SealItemId")
                });
            }

            return package;
        }

        /// <summary>
        /// FileMode.Create truncates any existing file. Sections are written in exactly the order
        /// and sizes that ExportMastercardFromBinary reads, so a change to one side must be
        /// mirrored on the other.
        /// </summary>
        public static void WriteBinary(string filePath, MasterCardPackage package)
        {
            using BinaryWriter writer = new BinaryWriter(File.Open(filePath, FileMode.Create, FileAccess.Write));

            // List.Count is an int, so each section count is written as the Int32 the reader
            // expects.
            writer.Write(package.Cards.Count);
            foreach (MasterCardEntry card in package.Cards)
            {
                writer.Write(card.Id);
                // Always writes 128 bytes: names are padded with NUL or cut at 64 code units.
                WriteFixedUnicodeString(writer, card.Name, FixedNameLength);
                writer.Write(card.DigimonId);
                writer.Write(card.Icon);
                // Zero-filled padding that matches the two bytes the reader skips after Icon.
                writer.Write((ushort)0);
                writer.Write(card.Leader);
                writer.Write(card.Scale);
                writer.Write((ushort)0);

                for (int i = 0; i < GradeCount; i++)
                {
                    // Keeps the six-block layout. A card with 2 grades writes those 2 and then
                    // four zero blocks. A card with 8 grades writes the first six, and the last
                    // two are lost.
                    GradeInfoEntry grade = i < card.GradeInfos.Count ? card.GradeInfos[i] : new GradeInfoEntry();
                    writer.Write(grade.ItemId);
                    writer.Write(grade.Icon);
                    writer.Write(grade.Max);
                    writer.Write(grade.IdentityQuantity);
                    writer.Write(grade.Effect1);
                    writer.Write(grade.Effect1Value);
                    writer.Write(grade.Effect2);
                    writer.Write(grade.Effect2Value);
                    writer.Write((ushort)0);
                }
            }

            writer.Write(package.Leaders.Count);
            foreach (LeaderEntry leader in package.Leaders)
            {
                writer.Write(leader.Id);
                writer.Write(leader.DigimonId);
                writer.Write(leader.PetId);
                writer.Write((ushort)0);
                writer.Write(leader.Ani1);
                writer.Write(leader.Ani2);
                writer.Write(leader.Special1);
                writer.Write(leader.Special2);
                writer.Write(leader.Ability1);
                writer.Write(leader.Ability2);
                writer.Write(leader.Ability3);
                writer.Write(leader.Ability4);
            }

            writer.Write(package.LeaderAbilities.Count);
            foreach (LeaderAbilityEntry ability in package.LeaderAbilities)
            {
                // Id is a ushort, so only 2 bytes come before the first term.
                writer.Write(ability.Id);
                for (int i = 0; i < AbilityTermCount; i++)
                {
                    // Same rule as for grades: terms past the third are dropped, and missing ones
                    // are written as zeros.
                    AbilityTermEntry term = i < ability.Terms.Count ? ability.Terms[i] : new AbilityTermEntry();
                    writer.Write(term.Term);
                    writer.Write(term.TermValue);
                    writer.Write(term.Effect);
                }
                // The two trailing bytes that complete the 40-byte ability record.
                writer.Write((ushort)0);
            }

            writer.Write(package.DigimonImgPaths.Count);
            foreach (DigimonImgPathEntry path in package.DigimonImgPaths)
            {
                writer.Write(path.DigimonId);
                // The byte count comes before the bytes, in the layout ReadPrefixedAsciiString
                // reads.
                WritePrefixedAsciiString(writer, path.ImagePath);
            }

            writer.Write(package.PlatePaths.Count);
            foreach (PlatePathEntry plate in package.PlatePaths)
            {
                writer.Write(plate.Id);
                // The name's prefix counts UTF-16 code units, not bytes, unlike the two ASCII
                // paths that follow.
                WritePrefixedUnicodeString(writer, plate.Name);
                WritePrefixedAsciiString(writer, plate.NifFilePath);
                WritePrefixedAsciiString(writer, plate.GradeBackImagePath);
            }

            writer.Write(package.Elementals.Count);
            foreach (ElementalEntry elemental in package.Elementals)
            {
                writer.Write(elemental.Type);
                WritePrefixedAsciiString(writer, elemental.FilePath);
            }

            writer.Write(package.Attributes.Count);
            foreach (AttributeEntry attribute in package.Attributes)
            {
                writer.Write(attribute.Type);
                WritePrefixedAsciiString(writer, attribute.FilePath);
            }

            writer.Write(package.Filters.Count);
            foreach (MasterFilterEntry filter in package.Filters)
            {
                writer.Write(filter.MapGroupId);
                writer.Write(filter.MapAreaId);
                writer.Write(filter.SealItemId);
            }
        }

        /// <summary>
        /// Reads chars * 2 bytes as UTF-16 little-endian, then cuts at the first NUL. A 128-byte
        /// field holding "Agumon" and NULs returns "Agumon". If the stream ends early, ReadBytes
        /// returns fewer bytes rather than throwing.
        /// </summary>
        private static string ReadFixedUnicodeString(BinaryReader reader, int chars)
        {
            byte[] buffer = reader.ReadBytes(chars * 2);
            return CleanString(Encoding.Unicode.GetString(buffer));
        }

        /// <summary>
        /// The prefix is a byte count. Bytes above 0x7F decode to '?' under Encoding.ASCII, and the
        /// text is cut at its first NUL.
        /// </summary>
        private static string ReadPrefixedAsciiString(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            byte[] buffer = reader.ReadBytes(length);
            return CleanString(Encoding.ASCII.GetString(buffer));
        }

        /// <summary>
        /// The prefix counts characters, so a prefix of 3 reads 6 bytes.
        /// </summary>
        private static string ReadPrefixedUnicodeString(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            byte[] buffer = reader.ReadBytes(length * 2);
            return CleanString(Encoding.Unicode.GetString(buffer));
        }

        /// <summary>
        /// Writes each code unit as a little-endian ushort, the same byte order Encoding.Unicode
        /// uses on read. A name of exactly 64 units is written with no terminating NUL. The reader
        /// still handles it, because it reads the full fixed width.
        /// </summary>
        private static void WriteFixedUnicodeString(BinaryWriter writer, string value, int chars)
        {
            string cleaned = CleanString(value);
            for (int i = 0; i < chars; i++)
            {
                char c = i < cleaned.Length ? cleaned[i] : '\0';
                writer.Write((ushort)c);
            }
        }

        /// <summary>
        /// Characters outside ASCII become '?' here, so they do not survive a round trip. The
        /// prefix is the encoded byte count, which for ASCII equals the character count.
        /// </summary>
        private static void WritePrefixedAsciiString(BinaryWriter writer, string value)
        {
            string cleaned = CleanString(value);
            byte[] buffer = Encoding.ASCII.GetBytes(cleaned);
            writer.Write(buffer.Length);
            writer.Write(buffer);
        }

        /// <summary>
        /// The prefix is the string's UTF-16 length, and GetBytes yields 2 bytes per unit, which
        /// matches the reader's length * 2. For example, "Ab" writes 2 followed by 4 bytes.
        /// </summary>
        private static void WritePrefixedUnicodeString(BinaryWriter writer, string value)
        {
            string cleaned = CleanString(value);
            writer.Write(cleaned.Length);
            writer.Write(Encoding.Unicode.GetBytes(cleaned));
        }

        /// <summary>
        /// Writes indented UTF-8 without a byte-order mark but with an XML declaration.
        /// XmlWriter.Create replaces any existing file at the path.
        /// </summary>
        private static void SaveXml(string path, XElement root)
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                Encoding = new UTF8Encoding(false),
                OmitXmlDeclaration = false,
            };

            using XmlWriter writer = XmlWriter.Create(path, settings);
            root.Save(writer);
        }

        private static string XmlSafe(string value)
        {
            // Null becomes an empty string, so the element is written with empty content.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                // Characters XML cannot hold, such as control codes, are removed so that the
                // document can be saved. This is one-way: those characters are absent after a
                // re-import. Both halves of a valid surrogate pair are kept.
                char c = value[i];
                if (XmlConvert.IsXmlChar(c) || char.IsSurrogatePair(value, i) || (i > 0 && char.IsSurrogatePair(value, i - 1)))
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Null or empty input gives an empty string. Otherwise everything from the first NUL
        /// onward is dropped, so "Agu\0mon\0\0" becomes "Agu". Binary reads, binary writes and XML
        /// string reads all pass through here, so a NUL can never be stored inside a string.
        /// </summary>
        public static string CleanString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            int terminatorIndex = input.IndexOf('\0');
            string result = terminatorIndex >= 0 ? input.Substring(0, terminatorIndex) : input;
            return result.TrimEnd('\0');
        }

        /// <summary>
        /// Throws NullReferenceException if the named child is missing. The parse throws
        /// FormatException for non-numeric text and OverflowException when the value is out of
        /// range.
        /// </summary>
        private static uint ReadUInt(XElement element, string name)
        {
            return uint.Parse(element.Element(name).Value);
        }

        /// <summary>
        /// Values must fit 0–65535; for example, "70000" throws OverflowException.
        /// </summary>
        private static ushort ReadUShort(XElement element, string name)
        {
            return ushort.Parse(element.Element(name).Value);
        }

        private static int ReadInt(XElement element, string name)
        {
            return int.Parse(element.Element(name).Value);
        }

        /// <summary>
        /// A missing child yields null, which CleanString turns into an empty string instead of
        /// throwing.
        /// </summary>
        private static string ReadString(XElement element, string name)
        {
            return CleanString(element.Element(name)?.Value);
        }

        /// <summary>
        /// Each list is created once and is get-only, so callers fill it in place. List order is
        /// the record order both on disk and in the XML files.
        /// </summary>
        public sealed class MasterCardPackage
        {
            public List<MasterCardEntry> Cards { get; } = new List<MasterCardEntry>();
            public List<LeaderEntry> Leaders { get; } = new List<LeaderEntry>();
            public List<LeaderAbilityEntry> LeaderAbilities { get; } = new List<LeaderAbilityEntry>();
            public List<DigimonImgPathEntry> DigimonImgPaths { get; } = new List<DigimonImgPathEntry>();
            public List<PlatePathEntry> PlatePaths { get; } = new List<PlatePathEntry>();
            public List<ElementalEntry> Elementals { get; } = new List<ElementalEntry>();
            public List<AttributeEntry> Attributes { get; } = new List<AttributeEntry>();
            public List<MasterFilterEntry> Filters { get; } = new List<MasterFilterEntry>();
        }

        /// <summary>
        /// Name never starts as null. The number of GradeInfos is not limited here; only
        /// WriteBinary forces it to six.
        /// </summary>
        public sealed class MasterCardEntry
        {
            public uint Id { get; set; }
            public string Name { get; set; } = string.Empty;
            public uint DigimonId { get; set; }
            public ushort Icon { get; set; }
            public uint Leader { get; set; }
            public ushort Scale { get; set; }
            public List<GradeInfoEntry> GradeInfos { get; } = new List<GradeInfoEntry>();
        }

        /// <summary>
        /// On disk, the seven ushorts and one uint are followed by 2 padding bytes. A new instance
        /// is all zeros, which is what padded grade slots contain.
        /// </summary>
        public sealed class GradeInfoEntry
        {
            public uint ItemId { get; set; }
            public ushort Icon { get; set; }
            public ushort Max { get; set; }
            public ushort IdentityQuantity { get; set; }
            public ushort Effect1 { get; set; }
            public ushort Effect1Value { get; set; }
            public ushort Effect2 { get; set; }
            public ushort Effect2Value { get; set; }
        }

        /// <summary>
        /// Written as a 44-byte record, with 2 zero bytes after PetId.
        /// </summary>
        public sealed class LeaderEntry
        {
            public uint Id { get; set; }
            public uint DigimonId { get; set; }
            public ushort PetId { get; set; }
            public uint Ani1 { get; set; }
            public uint Ani2 { get; set; }
            public uint Special1 { get; set; }
            public uint Special2 { get; set; }
            public uint Ability1 { get; set; }
            public uint Ability2 { get; set; }
            public uint Ability3 { get; set; }
            public uint Ability4 { get; set; }
        }

        /// <summary>
        /// Id is 16 bits on disk, and Terms is padded or truncated to three entries on write.
        /// </summary>
        public sealed class LeaderAbilityEntry
        {
            public ushort Id { get; set; }
            public List<AbilityTermEntry> Terms { get; } = new List<AbilityTermEntry>();
        }

        /// <summary>
        /// Three uints, 12 bytes on disk. In XML, Term is stored under TermId.
        /// </summary>
        public sealed class AbilityTermEntry
        {
            public uint Term { get; set; }
            public uint TermValue { get; set; }
            public uint Effect { get; set; }
        }

        /// <summary>
        /// ImagePath is stored as ASCII on disk, so other characters become '?'.
        /// </summary>
        public sealed class DigimonImgPathEntry
        {
            public uint DigimonId { get; set; }
            public string ImagePath { get; set; } = string.Empty;
        }

        /// <summary>
        /// Name is the one length-prefixed string stored as UTF-16. Both paths are ASCII.
        /// </summary>
        public sealed class PlatePathEntry
        {
            public int Id { get; set; }
            public string Name { get; set; } = string.Empty;
            public string NifFilePath { get; set; } = string.Empty;
            public string GradeBackImagePath { get; set; } = string.Empty;
        }

        /// <summary>
        /// Type is a signed 32-bit value on disk, followed by a byte-count-prefixed ASCII path.
        /// </summary>
        public sealed class ElementalEntry
        {
            public int Type { get; set; }
            public string FilePath { get; set; } = string.Empty;
        }

        /// <summary>
        /// Same on-disk shape as ElementalEntry, in its own section.
        /// </summary>
        public sealed class AttributeEntry
        {
            public int Type { get; set; }
            public string FilePath { get; set; } = string.Empty;
        }

        /// <summary>
        /// Three uints written back to back, with no padding.
        /// </summary>
        public sealed class MasterFilterEntry
        {
            public uint MapGroupId { get; set; }
            public uint MapAreaId { get; set; }
            public uint SealItemId { get; set; }
        }
    }
}
