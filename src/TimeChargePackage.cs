/*
 * Converts the TimeCharge.bin tables to and from three XML files (ChargeItem.xml, BitCode.xml and
 * CashCode.xml) through the in-memory Package model. ReadFromBinary reads the charge item, bit
 * code and cash code sections in the order the layout below gives, and it requires the stream to
 * end right after the last one. WriteToBinary writes the same sections back in that order.
 * ExportToXml and ImportFromXml map each section to its own file, so one folder holds a full
 * package. Entries whose leading code is zero are dropped while reading the binary, so they are
 * never written back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes
{
    // TimeCharge.bin file layout:
    //   int       iChargeCount
    //   {
    //       uint     dwItemCode
    //       int      nBitCode
    //       int      nCashCode
    //   } * iChargeCount
    //
    //   int       iBitCountArray
    //   {
    //       int      nBitCode
    //       int      nKeepTime
    //       int      nChargeTime
    //       uint     dwKeepPrice
    //   } * iBitCountArray
    //
    //   int       iCashCodeArray
    //   {
    //       int      nCashCode
    //       int      iArrayCount
    //       {
    //           int  nTimeIndex
    //           int  nNeedCount
    //       } * iArrayCount
    //   } * iCashCodeArray
    public static class TimeChargePackage
    {
        /// <summary>
        /// Each section starts with its own count, so the three readers must run in this order on
        /// the one reader. The object initializer evaluates its assignments top to bottom, which
        /// keeps that order.
        /// </summary>
        public static Package ReadFromBinary(string inputPath)
        {
            using var stream = File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var reader = new BinaryReader(stream);
            var package = new Package
            {
                ChargeItems = ReadChargeItems(reader),
                BitCodes = ReadBitCodes(reader),
                CashCodes = ReadCashCodes(reader)
            };

            // Bytes left after the cash code section mean the layout did not match, so the read
            // fails instead of returning a package built from misread data.
            if (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                throw new InvalidDataException($"TimeCharge.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");
            }

            return package;
        }

        /// <summary>
        /// Builds one XML tree per table and saves each under its fixed file name in
        /// outputDirectory, replacing files already there. Numbers use the invariant culture so
        /// ImportFromXml parses them back the same way on any machine.
        /// </summary>
        public static void ExportToXml(string outputDirectory, Package package)
        {
            Directory.CreateDirectory(outputDirectory);

            var chargeItemRoot = new XElement("ChargeItemTable",
                package.ChargeItems.Select(entry => new XElement("ChargeItem",
                    new XElement("ItemCode", entry.ItemCode.ToString(CultureInfo.InvariantCulture)),
                    new XElement("nBitCode", entry.nBitCode.ToString(CultureInfo.InvariantCulture)),
                    new XElement("nCashCode", entry.nCashCode.ToString(CultureInfo.InvariantCulture)))));

            // Each record element and its code child are both named BitCode. ImportFromXml calls
            // Elements on the root, which returns only direct children, so the inner code elements
            // are not taken for records.
            var bitCodeRoot = new XElement("BitCodeTable",
                package.BitCodes.Select(entry => new XElement("BitCode",
                    new XElement("BitCode", entry.BitCode.ToString(CultureInfo.InvariantCulture)),
                    new XElement("nKeepTime", entry.nKeepTime.ToString(CultureInfo.InvariantCulture)),
                    new XElement("nChargeTime", entry.nChargeTime.ToString(CultureInfo.InvariantCulture)),
                    new XElement("dwKeepPrice", entry.dwKeepPrice.ToString(CultureInfo.InvariantCulture)))));

            // Need pairs are nested under one NeedInfos element per cash code and keep their
            // order, which WriteToBinary later writes back as the inner array.
            var cashCodeRoot = new XElement("CashCodeTable",
                package.CashCodes.Select(entry => new XElement("CashCode",
                    new XElement("CashCode", entry.CashCode.ToString(CultureInfo.InvariantCulture)),
                    new XElement("NeedInfos",
                        entry.NeedInfos.Select(need => new XElement("NeedInfo",
                            new XElement("nTimeIndex", need.nTimeIndex.ToString(CultureInfo.InvariantCulture)),
                            new XElement("nNeedCount", need.nNeedCount.ToString(CultureInfo.InvariantCulture))))))));

            SaveXml(Path.Combine(outputDirectory, "ChargeItem.xml"), chargeItemRoot);
            SaveXml(Path.Combine(outputDirectory, "BitCode.xml"), bitCodeRoot);
            SaveXml(Path.Combine(outputDirectory, "CashCode.xml"), cashCodeRoot);
        }

        /// <summary>
        /// A missing file makes XElement.Load throw, a missing required child raises
        /// InvalidDataException, and non-numeric text fails in int.Parse or uint.Parse.
        /// </summary>
        public static Package ImportFromXml(string inputDirectory)
        {
            // If inputDirectory is the path of one of the three files, the tables are read from its
            // folder.
            string chargeItemPath = ResolveXmlPath(inputDirectory, "ChargeItem.xml");
            string bitCodePath = ResolveXmlPath(inputDirectory, "BitCode.xml");
            string cashCodePath = ResolveXmlPath(inputDirectory, "CashCode.xml");

            var chargeItemDoc = XElement.Load(chargeItemPath);
            var bitCodeDoc = XElement.Load(bitCodePath);
            var cashCodeDoc = XElement.Load(cashCodePath);

            // Record order in each file becomes the array order, and therefore the order
            // WriteToBinary writes. A CashCode element without NeedInfos gets an empty list and is
            // written with an inner count of zero.
            return new Package
            {
                ChargeItems = chargeItemDoc.Elements("ChargeItem")
                    .Select(element => new ChargeItemEntry
                    {
                        ItemCode = ReadUInt(element, "ItemCode"),
                        nBitCode = ReadInt(element, "nBitCode"),
                        nCashCode = ReadInt(element, "nCashCode")
                    })
                    .ToArray(),
                BitCodes = bitCodeDoc.Elements("BitCode")
                    .Select(element => new BitCodeEntry
                    {
                        BitCode = ReadInt(element, "BitCode"),
                        nKeepTime = ReadInt(element, "nKeepTime"),
                        nChargeTime = ReadInt(element, "nChargeTime"),
                        dwKeepPrice = ReadUInt(element, "dwKeepPrice")
                    })
                    .ToArray(),
                CashCodes = cashCodeDoc.Elements("CashCode")
                    .Select(element => new CashCodeEntry
                    {
                        CashCode = ReadInt(element, "CashCode"),
                        NeedInfos = element.Element("NeedInfos")?.Elements("NeedInfo")
                            .Select(need => new CashNeedEntry
                            {
                                nTimeIndex = ReadInt(need, "nTimeIndex"),
                                nNeedCount = ReadInt(need, "nNeedCount")
                            })
                            .ToList() ?? new List<CashNeedEntry>()
                    })
                    .ToArray()
            };
        }

        /// <summary>
        /// Writes little-endian counts and fields in layout order: a charge item takes 12 bytes, a
        /// bit code 16, and a cash code 8 plus 8 per need pair. For example, two charge items, one
        /// bit code and one cash code with three pairs give 4 + 24 + 4 + 16 + 4 + 32 = 84 bytes.
        /// </summary>
        public static void WriteToBinary(string outputPath, Package package)
        {
            // outputPath is made a full path first, because a bare file name gives an empty directory
            // name, which Directory.CreateDirectory rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

            using var stream = File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None);
            using var writer = new BinaryWriter(stream);
            writer.Write(package.ChargeItems.Length);
            foreach (var entry in package.ChargeItems)
            {
                writer.Write(entry.ItemCode);
                writer.Write(entry.nBitCode);
                writer.Write(entry.nCashCode);
            }

            writer.Write(package.BitCodes.Length);
            foreach (var entry in package.BitCodes)
            {
                writer.Write(entry.BitCode);
                writer.Write(entry.nKeepTime);
                writer.Write(entry.nChargeTime);
                writer.Write(entry.dwKeepPrice);
            }

            writer.Write(package.CashCodes.Length);
            foreach (var entry in package.CashCodes)
            {
                writer.Write(entry.CashCode);
                // The inner count comes from the list itself, so it always matches the pairs
                // written right after it.
                writer.Write(entry.NeedInfos.Count);
                foreach (var need in entry.NeedInfos)
                {
                    writer.Write(need.nTimeIndex);
                    writer.Write(need.nNeedCount);
                }
            }
        }

        /// <summary>
        /// A negative count is rejected before it reaches the List capacity, where it would throw
        /// ArgumentOutOfRangeException; a count of zero yields an empty array.
        /// </summary>
        private static ChargeItemEntry[] ReadChargeItems(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            if (count < 0) throw new InvalidDataException("Charge item count cannot be negative.");

            var items = new List<ChargeItemEntry>(count);
            for (int i = 0; i < count; i++)
            {
                // All three fields are read before the padding check, so the stream stays on the
                // next record's boundary even when this entry is skipped.
                uint itemCode = reader.ReadUInt32();
                int bitCode = reader.ReadInt32();
                int cashCode = reader.ReadInt32();
                if (itemCode == 0) continue; // Tail padding entries

                items.Add(new ChargeItemEntry
                {
                    ItemCode = itemCode,
                    nBitCode = bitCode,
                    nCashCode = cashCode
                });
            }

            return items.ToArray();
        }

        private static BitCodeEntry[] ReadBitCodes(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            if (count < 0) throw new InvalidDataException("Bit code count cannot be negative.");

            var codes = new List<BitCodeEntry>(count);
            for (int i = 0; i < count; i++)
            {
                // As with charge items, the whole 16-byte record is consumed before a zero bit
                // code causes it to be skipped.
                int bitCode = reader.ReadInt32();
                int keepTime = reader.ReadInt32();
                int chargeTime = reader.ReadInt32();
                uint keepPrice = reader.ReadUInt32();
                if (bitCode == 0) continue; // Tail padding entries

                codes.Add(new BitCodeEntry
                {
                    BitCode = bitCode,
                    nKeepTime = keepTime,
                    nChargeTime = chargeTime,
                    dwKeepPrice = keepPrice
                });
            }

            return codes.ToArray();
        }

        private static CashCodeEntry[] ReadCashCodes(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            if (count < 0) throw new InvalidDataException("Cash code count cannot be negative.");

            var codes = new List<CashCodeEntry>(count);
            for (int i = 0; i < count; i++)
            {
                int cashCode = reader.ReadInt32();
                int needCount = reader.ReadInt32();
                // A negative inner count would make the loop below read nothing and leave the
                // stream misaligned, so it is rejected here.
                if (needCount < 0) throw new InvalidDataException("Cash code subcount cannot be negative.");

                var entry = new CashCodeEntry { CashCode = cashCode };
                // The pairs are read even for an entry that will be skipped, because they sit
                // inline and the next cash code starts only after them; checking cashCode first
                // would misalign the rest of the section.
                for (int j = 0; j < needCount; j++)
                {
                    entry.NeedInfos.Add(new CashNeedEntry
                    {
                        nTimeIndex = reader.ReadInt32(),
                        nNeedCount = reader.ReadInt32()
                    });
                }

                if (cashCode == 0) continue; // Tail padding entries
                codes.Add(entry);
            }

            return codes.ToArray();
        }

        private static string ResolveXmlPath(string inputDirectory, string fileName)
        {
            // A file path stands for its folder, so a directory and a direct path are both accepted
            // and each table still comes from its own file.
            return Path.Combine(File.Exists(inputDirectory) ? Path.GetDirectoryName(inputDirectory)! : inputDirectory, fileName);
        }

        /// <summary>
        /// Writes to path plus .tmp and moves that into place only after the writer is disposed, so
        /// the target is replaced by a finished file. The old file is deleted first because
        /// File.Move without an overwrite flag throws when the destination exists. Output is UTF-8
        /// without a byte order mark and uses the platform newline.
        /// </summary>
        private static void SaveXml(string path, XElement root)
        {
            string tempPath = path + ".tmp";
            using (var writer = XmlWriter.Create(tempPath, new XmlWriterSettings
            {
                Indent = true,
                Encoding = new UTF8Encoding(false),
                NewLineChars = Environment.NewLine,
                NewLineHandling = NewLineHandling.Replace,
                OmitXmlDeclaration = false
            }))
            {
                root.Save(writer);
            }

            if (File.Exists(path))
                File.Delete(path);

            File.Move(tempPath, path);
        }

        /// <summary>
        /// Both parsers use the invariant culture to match ExportToXml; empty or non-numeric text
        /// throws FormatException and an out-of-range value OverflowException.
        /// </summary>
        private static int ReadInt(XElement element, string name) =>
            int.Parse(ReadRequiredElement(element, name).Value, CultureInfo.InvariantCulture);

        private static uint ReadUInt(XElement element, string name) =>
            uint.Parse(ReadRequiredElement(element, name).Value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Only a direct child with that name is looked at, and a missing one fails with the
        /// parent's element name in the message.
        /// </summary>
        private static XElement ReadRequiredElement(XElement parent, string name)
        {
            var element = parent.Element(name);
            if (element == null)
            {
                throw new InvalidDataException($"Missing XML element '{name}' under '{parent.Name}'.");
            }

            return element;
        }

        /// <summary>
        /// One 12-byte charge item record, written and read field by field in declared order.
        /// </summary>
        public sealed class ChargeItemEntry
        {
            public uint ItemCode { get; set; }
            public int nBitCode { get; set; }
            public int nCashCode { get; set; }
        }

        /// <summary>
        /// One 16-byte bit code record; dwKeepPrice is unsigned, matching the uint in the layout.
        /// </summary>
        public sealed class BitCodeEntry
        {
            public int BitCode { get; set; }
            public int nKeepTime { get; set; }
            public int nChargeTime { get; set; }
            public uint dwKeepPrice { get; set; }
        }

        /// <summary>
        /// One 8-byte pair in a cash code's inner array.
        /// </summary>
        public sealed class CashNeedEntry
        {
            public int nTimeIndex { get; set; }
            public int nNeedCount { get; set; }
        }

        /// <summary>
        /// NeedInfos starts as an empty list so ReadCashCodes can add pairs to it directly and
        /// WriteToBinary can read its Count.
        /// </summary>
        public sealed class CashCodeEntry
        {
            public int CashCode { get; set; }
            public List<CashNeedEntry> NeedInfos { get; set; } = new();
        }

        /// <summary>
        /// The arrays default to empty, so writing a new Package produces just three zero counts,
        /// 12 bytes.
        /// </summary>
        public sealed class Package
        {
            public ChargeItemEntry[] ChargeItems { get; set; } = Array.Empty<ChargeItemEntry>();
            public BitCodeEntry[] BitCodes { get; set; } = Array.Empty<BitCodeEntry>();
            public CashCodeEntry[] CashCodes { get; set; } = Array.Empty<CashCodeEntry>();
        }
    }
}
