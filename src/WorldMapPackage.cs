/*
 * Converts WorldMap.bin between its fixed-layout binary form and two XML files, one for the world
 * records and one for the area records. ReadFromBinary reads the world table and then the area
 * table, and rejects the file unless the stream ends right after them. ExportToXml writes both
 * arrays as indented UTF-8 XML. ImportFromXml rebuilds the arrays from that XML, and WriteToBinary
 * writes them back in the same field order, padding strings and blur arrays to their fixed sizes.
 * Text goes through SanitizeXmlString when it is read from binary, exported and written to binary,
 * so chars that XML cannot hold are lost.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes
{
    /// <summary>
    /// Minimal, encoding-preserving handler for WorldMap.bin.
    ///
    /// Binary layout:
    ///   int32 worldCount
    ///   worldCount * 616 bytes:
    ///       UINT16 nID
    ///       WCHAR  szName[48]
    ///       WCHAR  szComment[256]
    ///       BYTE   nWorldType
    ///       BYTE   alignment
    ///       UINT16 nUI_X
    ///       UINT16 nUI_Y
    ///
    ///   int32 areaCount
    ///   areaCount * 632 bytes:
    ///       UINT16 nMapID
    ///       WCHAR  szName[48]
    ///       WCHAR  szComment[256]
    ///       BYTE   nAreaType
    ///       BYTE   nFieldType
    ///       int32  nFTDetail
    ///       UINT16 nUI_X
    ///       UINT16 nUI_Y
    ///       float  fGaussianBlur[3]
    ///
    /// Text is stored as UTF-16LE in fixed-size null-padded buffers.
    /// </summary>
    public static class WorldMapPackage
    {
        /// <summary>
        /// Lengths count UTF-16 chars, so a name takes 96 bytes and a comment 512 bytes. With these
        /// sizes a world record is 2+96+512+1+1+2+2 = 616 bytes and an area record is
        /// 2+96+512+1+1+4+2+2+12 = 632 bytes.
        /// </summary>
        private const int WorldMapNameLength = 48;
        private const int WorldMapCommentLength = 256;

        public static (WorldMapEntry[] Worlds, AreaMapEntry[] Areas) ReadFromBinary(string inputPath)
        {
            using var reader = new BinaryReader(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read));

            // A count of zero gives an empty array, and a negative count is rejected before any
            // allocation.
            var worldCount = reader.ReadInt32();
            if (worldCount < 0)
                throw new InvalidDataException("World map count cannot be negative.");

            var worlds = new WorldMapEntry[worldCount];
            for (var i = 0; i < worldCount; i++)
            {
                worlds[i] = new WorldMapEntry
                {
                    s_nID = reader.ReadUInt16(),
                    s_szName = ReadFixedUnicodeString(reader, WorldMapNameLength),
                    s_szComment = ReadFixedUnicodeString(reader, WorldMapCommentLength),
                    s_nWorldType = reader.ReadByte(),
                    s_nUI_X = ReadAlignedUShort(reader),
                    s_nUI_Y = reader.ReadUInt16()
                };
            }

            var areaCount = reader.ReadInt32();
            if (areaCount < 0)
                throw new InvalidDataException("Area map count cannot be negative.");

            var areas = new AreaMapEntry[areaCount];
            for (var i = 0; i < areaCount; i++)
            {
                // No byte is skipped here because the two type bytes already place nFTDetail at
                // record offset 612, which is a multiple of four.
                areas[i] = new AreaMapEntry
                {
                    s_nMapID = reader.ReadUInt16(),
                    s_szName = ReadFixedUnicodeString(reader, WorldMapNameLength),
                    s_szComment = ReadFixedUnicodeString(reader, WorldMapCommentLength),
                    s_nAreaType = reader.ReadByte(),
                    s_nFieldType = reader.ReadByte(),
                    s_nFTDetail = reader.ReadInt32(),
                    s_nUI_X = reader.ReadUInt16(),
                    s_nUI_Y = reader.ReadUInt16(),
                    s_fGaussianBlur = new[]
                    {
                        reader.ReadSingle(),
                        reader.ReadSingle(),
                        reader.ReadSingle()
                    }
                };
            }

            // Any trailing byte counts as an error, so a file whose layout differs from the
            // records above is rejected and not partly read.
            if (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                throw new InvalidDataException(
                    "WorldMap.bin was not fully consumed. Remaining bytes: "
                    + (reader.BaseStream.Length - reader.BaseStream.Position) + ".");
            }

            return (worlds, areas);
        }

        /// <summary>
        /// The folders are created first because opening a file in a missing directory fails.
        /// </summary>
        public static void ExportToXml(string worldPath, string areaPath, WorldMapEntry[] worlds, AreaMapEntry[] areas)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(worldPath))!);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(areaPath))!);

            // Numbers are written with the invariant culture so that the parsers in ImportFromXml,
            // which also use it, read them the same way on any locale.
            SaveXml(worldPath,
                new XElement("WorldMapTable",
                    worlds.Select(entry =>
                        new XElement("WorldMap",
                            new XElement("s_nID", entry.s_nID.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_szName", SanitizeXmlString(entry.s_szName)),
                            new XElement("s_szComment", SanitizeXmlString(entry.s_szComment)),
                            new XElement("s_nWorldType", entry.s_nWorldType.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nUI_X", entry.s_nUI_X.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nUI_Y", entry.s_nUI_Y.ToString(CultureInfo.InvariantCulture))))));

            SaveXml(areaPath,
                new XElement("AreaMapTable",
                    areas.Select(entry =>
                        new XElement("AreaMap",
                            new XElement("s_nMapID", entry.s_nMapID.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_szName", SanitizeXmlString(entry.s_szName)),
                            new XElement("s_szComment", SanitizeXmlString(entry.s_szComment)),
                            new XElement("s_nAreaType", entry.s_nAreaType.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nFieldType", entry.s_nFieldType.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nFTDetail", entry.s_nFTDetail.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nUI_X", entry.s_nUI_X.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_nUI_Y", entry.s_nUI_Y.ToString(CultureInfo.InvariantCulture)),
                            new XElement("s_fGaussianBlur",
                                entry.s_fGaussianBlur.Select(value =>
                                    new XElement("Value", value.ToString("R", CultureInfo.InvariantCulture))))))));
        }

        /// <summary>
        /// A missing numeric element throws, while a missing string becomes empty. The order of the
        /// elements in the XML gives the order of the records. The root element names are not
        /// checked.
        /// </summary>
        public static (WorldMapEntry[] Worlds, AreaMapEntry[] Areas) ImportFromXml(string worldPath, string areaPath)
        {
            var worldDocument = XElement.Load(worldPath);
            var areaDocument = XElement.Load(areaPath);

            // Only direct WorldMap children of the root are read, and any other elements are
            // ignored.
            var worlds = worldDocument.Elements("WorldMap")
                .Select(element => new WorldMapEntry
                {
                    s_nID = ReadUShort(element, "s_nID"),
                    s_szName = ReadString(element, "s_szName"),
                    s_szComment = ReadString(element, "s_szComment"),
                    s_nWorldType = ReadByte(element, "s_nWorldType"),
                    s_nUI_X = ReadUShort(element, "s_nUI_X"),
                    s_nUI_Y = ReadUShort(element, "s_nUI_Y")
                })
                .ToArray();

            var areas = areaDocument.Elements("AreaMap")
                .Select(element => new AreaMapEntry
                {
                    s_nMapID = ReadUShort(element, "s_nMapID"),
                    s_szName = ReadString(element, "s_szName"),
                    s_szComment = ReadString(element, "s_szComment"),
                    s_nAreaType = ReadByte(element, "s_nAreaType"),
                    s_nFieldType = ReadByte(element, "s_nFieldType"),
                    s_nFTDetail = ReadInt(element, "s_nFTDetail"),
                    s_nUI_X = ReadUShort(element, "s_nUI_X"),
                    s_nUI_Y = ReadUShort(element, "s_nUI_Y"),
                    s_fGaussianBlur = ReadFloatArray(element, "s_fGaussianBlur", 3)
                })
                .ToArray();

            return (worlds, areas);
        }

        /// <summary>
        /// Fields are written in the order that ReadFromBinary reads them. A name that filled all
        /// 48 chars with no terminator comes back cut to 47 chars.
        /// </summary>
        public static void WriteToBinary(string outputPath, WorldMapEntry[] worlds, AreaMapEntry[] areas)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

            using var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None));

            writer.Write(worlds.Length);
            foreach (var entry in worlds)
            {
                writer.Write(entry.s_nID);
                WriteFixedUnicodeString(writer, entry.s_szName, WorldMapNameLength);
                WriteFixedUnicodeString(writer, entry.s_szComment, WorldMapCommentLength);
                writer.Write(entry.s_nWorldType);

                // Alignment byte that precedes the aligned UINT16 nUI_X.
                writer.Write((byte)0);
                writer.Write(entry.s_nUI_X);
                writer.Write(entry.s_nUI_Y);
            }

            writer.Write(areas.Length);
            foreach (var entry in areas)
            {
                writer.Write(entry.s_nMapID);
                WriteFixedUnicodeString(writer, entry.s_szName, WorldMapNameLength);
                WriteFixedUnicodeString(writer, entry.s_szComment, WorldMapCommentLength);
                writer.Write(entry.s_nAreaType);
                writer.Write(entry.s_nFieldType);
                writer.Write(entry.s_nFTDetail);
                writer.Write(entry.s_nUI_X);
                writer.Write(entry.s_nUI_Y);

                // A null or short blur array is padded with 0f, and values past the third are not
                // written, so each area record stays 632 bytes.
                var gaussianBlur = entry.s_fGaussianBlur ?? Array.Empty<float>();
                for (var i = 0; i < 3; i++)
                    writer.Write(i < gaussianBlur.Length ? gaussianBlur[i] : 0f);
            }
        }

        /// <summary>
        /// The padding byte's value is discarded; WriteToBinary always writes zero in its place.
        /// </summary>
        private static ushort ReadAlignedUShort(BinaryReader reader)
        {
            _ = reader.ReadByte();
            return reader.ReadUInt16();
        }

        private static string ReadFixedUnicodeString(BinaryReader reader, int charCount)
        {
            // BinaryReader.ReadBytes returns a shorter array at end of stream instead of throwing,
            // which is why the length is checked explicitly.
            var buffer = reader.ReadBytes(charCount * 2);
            if (buffer.Length != charCount * 2)
                throw new EndOfStreamException("Unable to read fixed-size WorldMap string.");

            var value = Encoding.Unicode.GetString(buffer);
            // Text ends at the first null char and anything after it in the buffer is dropped; for
            // example, a buffer holding "Abc" followed by nulls yields "Abc".
            var terminator = value.IndexOf('\0');
            return SanitizeXmlString(
                terminator >= 0 ? value.Substring(0, terminator) : value);
        }

        private static void WriteFixedUnicodeString(BinaryWriter writer, string? value, int charCount)
        {
            var sanitized = SanitizeXmlString(value ?? string.Empty);
            // Cutting to charCount - 1 chars keeps at least one zero char as a terminator: a
            // 300-char comment becomes 255 chars (510 bytes) and is then padded to 512 bytes.
            if (sanitized.Length > charCount - 1)
                sanitized = sanitized.Substring(0, charCount - 1);

            var bytes = Encoding.Unicode.GetBytes(sanitized);
            // Array.Resize fills the added slots with zero bytes, which gives the null padding of
            // the fixed-size buffer.
            Array.Resize(ref bytes, charCount * 2);
            writer.Write(bytes);
        }

        private static void SaveXml(string path, XElement root)
        {
            var settings = new XmlWriterSettings
            {
                Indent = true,
                Encoding = new UTF8Encoding(false)
            };
            using var writer = XmlWriter.Create(path, settings);
            root.Save(writer);
        }

        /// <summary>
        /// This drops the chars that XML cannot hold, such as most control chars and unpaired
        /// surrogates; a valid surrogate pair is kept. Such text cannot be restored on repack.
        /// </summary>
        private static string SanitizeXmlString(string? value)
            => new((value ?? string.Empty).Where((c, i) => XmlConvert.IsXmlChar(c) || char.IsSurrogatePair(value!, i) || (i > 0 && char.IsSurrogatePair(value!, i - 1))).ToArray());

        /// <summary>
        /// A missing element throws InvalidOperationException, while text that is not a number or
        /// is out of range throws from Parse; for example, "256" overflows a byte.
        /// </summary>
        private static byte ReadByte(XElement parent, string name)
            => byte.Parse((parent.Element(name) ?? throw new InvalidOperationException("Missing '" + name + "' element.")).Value, CultureInfo.InvariantCulture);

        private static ushort ReadUShort(XElement parent, string name)
            => ushort.Parse((parent.Element(name) ?? throw new InvalidOperationException("Missing '" + name + "' element.")).Value, CultureInfo.InvariantCulture);

        private static int ReadInt(XElement parent, string name)
            => int.Parse((parent.Element(name) ?? throw new InvalidOperationException("Missing '" + name + "' element.")).Value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Unlike the numeric readers, this returns an empty string when the element is missing.
        /// </summary>
        private static string ReadString(XElement parent, string name)
            => parent.Element(name)?.Value ?? string.Empty;

        private static float[] ReadFloatArray(XElement parent, string name, int expectedCount)
        {
            var array = parent.Element(name)
                ?? throw new InvalidOperationException("Missing '" + name + "' element.");
            var result = array.Elements("Value")
                .Select(element => float.Parse(element.Value, CultureInfo.InvariantCulture))
                .ToArray();

            // Array.Resize fills missing slots with 0f and drops any extras: two values a and b
            // become [a, b, 0], and an empty container becomes [0, 0, 0].
            if (result.Length != expectedCount)
                Array.Resize(ref result, expectedCount);

            return result;
        }

        /// <summary>
        /// Holds one world record. Its strings default to empty, so a new entry writes zero-filled
        /// text buffers.
        /// </summary>
        public sealed class WorldMapEntry
        {
            public ushort s_nID { get; set; }
            public string s_szName { get; set; } = string.Empty;
            public string s_szComment { get; set; } = string.Empty;
            public byte s_nWorldType { get; set; }
            public ushort s_nUI_X { get; set; }
            public ushort s_nUI_Y { get; set; }
        }

        /// <summary>
        /// Holds one area record. The blur array defaults to three zeros, which matches the fixed
        /// binary size.
        /// </summary>
        public sealed class AreaMapEntry
        {
            public ushort s_nMapID { get; set; }
            public string s_szName { get; set; } = string.Empty;
            public string s_szComment { get; set; } = string.Empty;
            public byte s_nAreaType { get; set; }
            public byte s_nFieldType { get; set; }
            public int s_nFTDetail { get; set; }
            public ushort s_nUI_X { get; set; }
            public ushort s_nUI_Y { get; set; }
            public float[] s_fGaussianBlur { get; set; } = new float[3];
        }
    }
}
